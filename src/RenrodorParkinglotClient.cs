/*
 * Start reads CTIConfiguration.ParkinglotURI, creates a notifier whose three events feed the On...
 * handlers, and then creates the API client; Stop detaches and stops the notifier and drops the
 * client. Every API wrapper needs parkClient__, so it throws NullReferenceException until Start
 * succeeds and again after Stop. The handlers pass event data on to RenrodorGlobalData.form__ on
 * whatever thread the notifier raises its events, and drop it when the argument or the form is
 * null. Each wrapper clears errmsg first, and on failure sets it to a 'request has failed' text
 * when the client returns null, or to 'ExceptionType = message' when the client throws.
 */
using Renrodor.Park.WebApiClient;
using Renrodor.Park.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace TorneLio
{
    /// <summary>
    /// Bridges the parking service and the UI form. It forwards notifier events to
    /// RenrodorGlobalData.form__ and wraps each park API call. A failed call returns null with a
    /// message in errmsg instead of throwing; only the precondition checks throw.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RenrodorParkinglotClient : IParkinglotClient
    {
        private readonly static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Once Start has created it, a Start that fails afterwards leaves it set, with its
        /// handlers attached.
        /// </summary>
        private RenrodorParkStateNotifier parkNotifier__;     // enables notifications from WireService if started else null

        /// <summary>
        /// Null until Start completes and again after Stop; each wrapper checks it before its try
        /// block, so the resulting exception reaches the caller instead of errmsg.
        /// </summary>
        private RenrodorParkClient parkClient__;      // WireService API client

        /// <summary>
        /// Constructor
        /// </summary>
        public RenrodorParkinglotClient()
        {

        }

        /// <summary>
        /// Parkinglot Message Reminder notification sent via RenrodorParkStateNotifier
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        public void OnParkinglotMessageReminder(object sender, RenrodorParkMessageReminderEventArgs arg)
        {
            // A null argument is ignored without any log line.
            if (arg != null)
            {
                log.Debug("OnParkinglotMessageReminder()");

                // form__ is shared static state; while it is null, reminders are dropped, not
                // queued.
                if (RenrodorGlobalData.form__ != null)
                {
                    RenrodorGlobalData.form__.OnParkinglotMessageReminder(arg);
                }
            }
        }

        /// <summary>
        /// Parkinglot Service Reset notification sent via RenrodorParkStateNotifier
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        public void OnParkinglotServiceReset(object sender, RenrodorParkServiceResetEventArgs arg)
        {
            if (arg != null)
            {
                log.Debug("OnParkinglotServiceReset()");

                // Only the ParkSlots list from the event is passed on, not the event argument.
                if (RenrodorGlobalData.form__ != null)
                {
                    // Reset park slot list with the new list of slots
                    RenrodorGlobalData.form__.OnParkinglotServiceReset(arg.ParkSlots);
                }
            }
        }

        /// <summary>
        /// Parkinglot notification handler called via RenrodorParkStateNotifier
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        public void OnParkinglotSlotUpdate(object sender, RenrodorParkStateEventArgs arg)
        {
            if (arg != null)
            {
                log.Debug("OnParkinglotSlotUpdate()");

                if (RenrodorGlobalData.form__ != null)
                {
                    // Only arg.ParkSlot, the single slot carried by this event, is passed on; a
                    // null form drops it as in the reminder handler.
                    RenrodorGlobalData.form__.UpdateParkSlot(arg.ParkSlot);
                }
            }
        }

        /// <summary>
        /// Start the parking lot notification and API client
        /// </summary>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public bool Start(out string errmsg)
        {
            // Cleared first, so a successful start returns true with an empty message.
            errmsg = string.Empty;

            try
            {
                // With no URI configured, nothing is created, errmsg says why and false is
                // returned; any notifier and client from an earlier Start are left as they were.
                if (string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
                {
                    errmsg = "Parking lot URI is not defined";
                    log.Warn(string.Format("Start: {0}", errmsg));
                    return false;
                }

                parkNotifier__ = new RenrodorParkStateNotifier();

                // Attach notification handler
                parkNotifier__.RenrodorParkSlotUpdate += OnParkinglotSlotUpdate;
                parkNotifier__.RenrodorParkMessageReminder += OnParkinglotMessageReminder;
                // Handlers are attached before the listener starts, so events raised as soon as it
                // is listening already reach them.
                parkNotifier__.RenrodorParkServiceReset += OnParkinglotServiceReset;

                // Start the tcp listener for park notifications
                parkNotifier__.Start();

                // Create the park API client
                parkClient__ = new RenrodorParkClient();

                // Reaching here means both the notifier and the client exist.
                return true;
            }
            catch (Exception ex)
            {
                // If the notifier's Start throws, parkNotifier__ stays assigned with handlers
                // attached and parkClient__ is not created, so API calls keep throwing until a
                // later Start succeeds; errmsg holds the full exception type name, ' = ', then the
                // message.
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);
                log.Error(string.Format("Start: {0}", errmsg));
            }

            return false;
        }

        /// <summary>
        /// Stop the parking lot notifications and API client
        /// </summary>
        public void Stop()
        {
            try
            {
                // Detach notification handler
                if (parkNotifier__ != null)
                {
                    // Detaching before Stop means no later event from this notifier reaches the
                    // handlers, including any raised while it is stopping.
                    parkNotifier__.RenrodorParkSlotUpdate -= OnParkinglotSlotUpdate;
                    parkNotifier__.RenrodorParkMessageReminder -= OnParkinglotMessageReminder;
                    parkNotifier__.RenrodorParkServiceReset -= OnParkinglotServiceReset;

                    parkNotifier__.Stop();
                    // Clearing the reference makes a repeated Stop do nothing and lets Start build
                    // a fresh notifier.
                    parkNotifier__ = null;
                }

                // Dispose of the park client
                if (parkClient__ != null)
                {
                    // This only drops the reference; nothing is disposed here. Later API calls
                    // throw until Start is called again.
                    parkClient__ = null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; if the notifier's Stop throws, parkNotifier__ stays
                // set with its handlers already detached and parkClient__ keeps its value.
                log.Error(string.Format("Stop: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
        }

        /// <summary>
        /// Client side API - Clear a park slot
        /// </summary>
        /// <param name="parkExtension"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public ParkSlot ClearParkSLot(string parkExtension, out string errmsg)
        {
            // errmsg stays empty whenever the call succeeds. Because parkSlot is assigned before
            // the logging lines, an exception thrown while logging leaves a non-null result
            // together with a non-empty errmsg.
            errmsg = string.Empty;

            log.Debug(string.Format("ClearParkSLot(parkExtension='{0}')", parkExtension));

            // The extension is checked before the client, so an empty extension throws
            // ArgumentNullException with parameter name 'park extension' even before Start; both
            // checks sit outside the try and reach the caller.
            if (string.IsNullOrEmpty(parkExtension))
            {
                log.Error("ClearParkSLot: invalid park extension");
                throw new ArgumentNullException("park extension");
            }

            // Reached only with a non-empty extension; if Start has not succeeded or Stop has run,
            // this throws before any request is sent.
            if (parkClient__ == null)
            {
                log.Error("ClearParkSLot: invalid park client");
                throw new NullReferenceException("invalid park client");
            }

            ParkSlot parkSlot = null;

            try
            {
                // Perform a clear park request
                parkSlot = parkClient__.ClearParkSlot(parkExtension);
                // A null reply without an exception also counts as a failure; errmsg names the
                // extension but not a reason.
                if (parkSlot == null)
                {
                    errmsg = string.Format("ClearParkSLot parkExtension='{0}' request has failed", parkExtension);

                    log.Error(string.Format("ClearParkSLot: park client ClearParkSLot '{0}' request has failed", parkExtension));
                }
                else
                {
                    log.Debug(string.Format("ClearParkSLot: park client ClearParkSLot '{0}' is successful state={1}", parkSlot.ParkAddress, parkSlot.State.ToString()));
                }
            }
            catch (RenrodorParkApiResponseException ex)
            {
                // Both catch blocks build the same errmsg; the more specific type has to come
                // before Exception for the code to compile.
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("ClearParkSLot: {0}", errmsg));
            }
            catch (Exception ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("ClearParkSLot: {0}", errmsg));
            }

            // Returns the slot the service reported, or null; the caller tells the cases apart by
            // the return value and errmsg.
            return parkSlot;
        }

        /// <summary>
        /// Client side API - Directed park a call
        /// </summary>
        /// <param name="parkExtension"></param>
        /// <param name="parkMessage"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public ParkSlot DirectedPark(string parkExtension, string parkMessage, out string errmsg)
        {
            errmsg = string.Empty;

            // Same preconditions, in the same order, as ClearParkSLot; parkMessage may be null or
            // empty.
            if (string.IsNullOrEmpty(parkExtension))
            {
                log.Error("DirectedPark: invalid park extension");
                throw new ArgumentNullException("park extension");
            }

            if (parkClient__ == null)
            {
                log.Error("DirectedPark: invalid park client");
                throw new NullReferenceException("invalid park client");
            }

            ParkSlot parkSlot = null;

            try
            {
                // Here the inputs are logged inside the try, after the precondition checks, so a
                // call rejected by those checks leaves no debug line.
                log.Debug(string.Format("DirectedPark(parkExtension='{0}',parkMessage='{1}')", parkExtension, parkMessage));

                // An empty message selects the extension-only overload; any other message travels
                // with the extension in a RenrodorParkSessionData with ParkAddress and SessionInfo
                // set.
                if (string.IsNullOrEmpty(parkMessage) == true)
                {
                    parkSlot = parkClient__.DirectedPark(parkExtension);
                }
                else
                {
                    RenrodorParkSessionData parkSessionData = new RenrodorParkSessionData
                    {
                        ParkAddress = parkExtension,
                        SessionInfo = parkMessage
                    };

                    parkSlot = parkClient__.DirectedPark(parkSessionData);
                }

                if (parkSlot == null)
                {
                    // errmsg names only the extension, while the log line also records the
                    // message.
                    errmsg = string.Format("DirectedPark parkExtension='{0}' request has failed", parkExtension);

                    log.Error(string.Format("DirectedPark: park client DirectedPark parkExtension='{0}' parkMessage='{1}' request has failed", parkExtension, parkMessage));
                }
                else
                {
                    log.Debug(string.Format("DirectedPark: park client DirectedPark '{0}' is successful state={1}", parkSlot.ParkAddress, parkSlot.State.ToString()));
                }
            }
            catch (RenrodorParkApiResponseException ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("DirectedPark: {0}", errmsg));
            }
            catch (Exception ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("DirectedPark: {0}", errmsg));
            }

            return parkSlot;
        }

        /// <summary>
        /// Client side API - Get park slot
        /// </summary>
        /// <param name="parkExtension"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public ParkSlot GetParkSlot(string parkExtension, out string errmsg)
        {
            errmsg = string.Empty;

            log.Debug(string.Format("GetParkSlot('{0}')", parkExtension));

            // parkExtension is not checked here; a null or empty value goes straight to
            // parkClient__.ParkSlot.
            if (parkClient__ == null)
            {
                log.Error("GetParkSlot: invalid park client");
                throw new NullReferenceException("invalid park client");
            }

            ParkSlot parkSlot = null;

            try
            {
                // Perform a get park slot request
                parkSlot = parkClient__.ParkSlot(parkExtension);
                if (parkSlot == null)
                {
                    errmsg = string.Format("ParkSlot parkExtension='{0}' request has failed", parkExtension);

                    log.Error(string.Format("GetParkSlot: park client ParkSlot parkExtension='{0}' request has failed", parkExtension));
                }
                else
                {
                    log.Debug(string.Format("GetParkSlot: parkSlot[site='{0}',address='{1}'] state={2}", parkSlot.SiteName, parkSlot.ParkAddress, parkSlot.State.ToString()));
                }
            }
            catch (RenrodorParkApiResponseException ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("GetParkSlot: {0}", errmsg));
            }
            catch (Exception ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("GetParkSlot: {0}", errmsg));
            }

            return parkSlot;
        }

        /// <summary>
        /// Client side API - Get all park slots
        /// </summary>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public List<ParkSlot> GetParkSlots(out string errmsg)
        {
            errmsg = string.Empty;

            if (parkClient__ == null)
            {
                log.Error("GetParkSlots: invalid park client");
                throw new NullReferenceException("invalid park client");
            }

            List<ParkSlot> parkSlots = null;

            try
            {
                parkSlots = parkClient__.ParkSlots();
                // An empty list is not a failure: it is returned with errmsg empty and no per-slot
                // log lines.
                if (parkSlots == null)
                {
                    errmsg = "ParkSlots request has failed";

                    log.Error("GetParkSlots: park client ParkSlots has failed");
                }
                else
                {
                    foreach (ParkSlot ps in parkSlots)
                    {
                        log.Debug(string.Format("GetParkSlots: parkSlot[site='{0}',address='{1}'] state={2}", ps.SiteName, ps.ParkAddress, ps.State.ToString()));
                    }
                }
            }
            catch (RenrodorParkApiResponseException ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("GetParkSlots: {0}", errmsg));
            }
            catch (Exception ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("GetParkSlots: {0}", errmsg));
            }

            return parkSlots;
        }

        /// <summary>
        /// Client side API - Get all park slots by site name
        /// </summary>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public List<ParkSlot> GetParkSlots(string siteName, out string errmsg)
        {
            errmsg = string.Empty;

            log.Debug(string.Format("GetParkSlots('{0}')", siteName));

            if (parkClient__ == null)
            {
                log.Error("GetParkSlots: invalid park client");
                throw new NullReferenceException("invalid park client");
            }

            List<ParkSlot> parkSlots = null;

            try
            {
                // siteName is not checked; null or empty is passed on to ParkSlots(siteName) and
                // does not fall back to the parameterless overload.
                parkSlots = parkClient__.ParkSlots(siteName);
                if (parkSlots == null)
                {
                    errmsg = string.Format("GetParkSlots siteName='{0}' request has failed", siteName);

                    log.Error(string.Format("GetParkSlots: park client ParkSlots siteName='{0}' request has failed", siteName));
                }
                else
                {
                    foreach (ParkSlot ps in parkSlots)
                    {
                        log.Debug(string.Format("GetParkSlots: parkSlot[site='{0}',address='{1}'] state={2}", ps.SiteName, ps.ParkAddress, ps.State.ToString()));
                    }
                }
            }
            catch (RenrodorParkApiResponseException ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("GetParkSlots: {0}", errmsg));
            }
            catch (Exception ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("GetParkSlots: {0}", errmsg));
            }

            return parkSlots;
        }

        /// <summary>
        /// Client side API - Redirect recalled call
        /// </summary>
        /// <param name="parkExtension"></param>
        /// <param name="destination"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public ParkSlot RedirectParkedCall(string parkExtension, string destination, out string errmsg)
        {
            errmsg = string.Empty;

            log.Debug(string.Format("RedirectParkedCall(parkExtension='{0}',destination='{1}')", parkExtension, destination));

            if (parkClient__ == null)
            {
                log.Error("RedirectParkedCall: invalid park client");
                throw new NullReferenceException("invalid park client");
            }

            ParkSlot parkSlot = null;

            try
            {
                // Neither parkExtension nor destination is checked here; both go to ParkRecall
                // unchanged.
                parkSlot = parkClient__.ParkRecall(parkExtension, destination);
                if (parkSlot == null)
                {
                    errmsg = string.Format("ParkRecall parkExtension='{0}' to destination='{1}' request has failed", parkExtension, destination);

                    log.Error(string.Format("RedirectParkedCall: park client ParkRecall(parkExtension='{0}',destination='{1}') request has failed", parkExtension, destination));
                }
                else
                {
                    // The success line logs the caller's extension and destination, not fields of
                    // the returned slot.
                    log.Debug(string.Format("RedirectParkedCall: park client ParkRecall '{0}' to '{1}' is successful state={2}",
                                                parkExtension, destination, parkSlot.State.ToString()));
                }
            }
            catch (RenrodorParkApiResponseException ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("RedirectParkedCall: {0}", errmsg));
            }
            catch (Exception ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("RedirectParkedCall: {0}", errmsg));
            }

            return parkSlot;
        }

        /// <summary>
        /// Client side API - Resume park a call
        /// </summary>
        /// <param name="parkExtension"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public ParkSlot ResumePark(string parkExtension, out string errmsg)
        {
            errmsg = string.Empty;

            log.Debug(string.Format("ResumePark('{0}')", parkExtension));

            if (parkClient__ == null)
            {
                log.Error("ResumePark: invalid park client");
                throw new NullReferenceException("invalid park client");
            }

            ParkSlot parkSlot = null;

            try
            {
                // parkExtension is passed on without a null or empty check, unlike in
                // ClearParkSLot and DirectedPark.
                parkSlot = parkClient__.ResumePark(parkExtension);
                if (parkSlot == null)
                {
                    errmsg = string.Format("ResumePark parkExtension='{0}' request has failed", parkExtension);

                    log.Error(string.Format("ResumePark: park client ResumePark parkExtension='{0}' request has failed", parkExtension));
                }
                else
                {
                    log.Debug(string.Format("ResumePark: park client ResumePark '{0} is successful state={1}", parkSlot.ParkAddress, parkSlot.State.ToString()));
                }
            }
            catch (RenrodorParkApiResponseException ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("ResumePark: {0}", errmsg));
            }
            catch (Exception ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("ResumePark: {0}", errmsg));
            }

            return parkSlot;
        }

        /// <summary>
        /// Client side API - System park a call
        /// </summary>
        /// <param name="parkMessage"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public ParkSlot SystemPark(string parkMessage, out string errmsg)
        {
            errmsg = string.Empty;

            log.Debug(string.Format("SystemPark(parkMessage='{0}')", parkMessage));

            if (parkClient__ == null)
            {
                log.Error("SystemPark: invalid park client");
                throw new NullReferenceException("invalid park client");
            }

            ParkSlot parkSlot = null;

            try
            {
                // No park address is given: an empty message calls the parameterless SystemPark,
                // and any other message goes in a RenrodorParkSessionData with only SessionInfo
                // set. The slot used is known only from the returned ParkSlot, whose SiteName and
                // ParkAddress are logged on success.
                if (string.IsNullOrEmpty(parkMessage) == true)
                {
                    parkSlot = parkClient__.SystemPark();
                }
                else
                {
                    RenrodorParkSessionData parkSessionData = new RenrodorParkSessionData
                    {
                        SessionInfo = parkMessage
                    };

                    parkSlot = parkClient__.SystemPark(parkSessionData);
                }

                if (parkSlot == null)
                {
                    // errmsg has no detail because this overload has no extension or site to name.
                    errmsg = "SystemPark request has failed";

                    log.Error(string.Format("SystemPark: park client SystemPark parkMessage='{0}' request has failed", parkMessage));
                }
                else
                {
                    log.Debug(string.Format("SystemPark: park client SystemPark is successful parkslot[siteName='{0}',address='{1}'] state={2}",
                                                                parkSlot.SiteName, parkSlot.ParkAddress, parkSlot.State.ToString()));
                }
            }
            catch (RenrodorParkApiResponseException ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("SystemPark: {0}", errmsg));
            }
            catch (Exception ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("SystemPark: {0}", errmsg));
            }

            return parkSlot;
        }

        /// <summary>
        /// Client side API - System park a call on a site park slot
        /// </summary>
        /// <param name="parkMessage"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public ParkSlot SystemPark(string siteName, string parkMessage, out string errmsg)
        {
            errmsg = string.Empty;

            log.Debug(string.Format("SystemPark(siteName='{0}',parkMessage='{1}')", siteName, parkMessage));

            if (parkClient__ == null)
            {
                log.Error("SystemPark: invalid park client");
                throw new NullReferenceException("invalid park client");
            }

            ParkSlot parkSlot = null;

            try
            {
                // An empty message calls SystemSitePark(siteName); otherwise the site travels
                // inside RenrodorParkSessionData to the same SystemPark(data) method the other
                // overload uses, with ParkAddress left unset. siteName itself is never checked.
                if (string.IsNullOrEmpty(parkMessage) == true)
                {
                    parkSlot = parkClient__.SystemSitePark(siteName);
                }
                else
                {
                    RenrodorParkSessionData parkSessionData = new RenrodorParkSessionData
                    {
                        SiteName = siteName,
                        SessionInfo = parkMessage
                    };

                    parkSlot = parkClient__.SystemPark(parkSessionData);
                }

                if (parkSlot == null)
                {
                    // errmsg names the site but not the message.
                    errmsg = string.Format("SystemPark siteName='{0}' request has failed", siteName);

                    log.Error(string.Format("SystemPark: park client SystemPark siteName='{0}' parkMessage='{1}' request has failed", siteName, parkMessage));
                }
                else
                {
                    log.Debug(string.Format("SystemPark: park client SystemPark is successful parkslot[siteName='{0}',address='{1}'] state={2}",
                                                                parkSlot.SiteName, parkSlot.ParkAddress, parkSlot.State.ToString()));
                }
            }
            catch (RenrodorParkApiResponseException ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("SystemPark: {0}", errmsg));
            }
            catch (Exception ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("SystemPark: {0}", errmsg));
            }

            return parkSlot;
        }

        /// <summary>
        /// Client side API - Update parked call's information
        /// </summary>
        /// <param name="parkExtension"></param>
        /// <param name="parkMessage"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public ParkSlot UpdateParkInfo(string parkExtension, string parkMessage, out string errmsg)
        {
            errmsg = string.Empty;

            log.Debug(string.Format("UpdateParkInfo(parkExtension='{0}',parkMessage='{1}')", parkExtension, parkMessage));

            // Three checks run in order, all outside the try: extension, message, then client.
            // Example: UpdateParkInfo("", "note") throws ArgumentNullException for the extension
            // even when Start has not been called. Unlike DirectedPark and SystemPark, a message
            // is required here.
            if (string.IsNullOrEmpty(parkExtension))
            {
                log.Error("UpdateParkInfo: invalid park extension");
                throw new ArgumentNullException("park extension");
            }

            if (string.IsNullOrEmpty(parkMessage))
            {
                log.Error("UpdateParkInfo: invalid park message");
                // The parameter name reported is 'park message', which tells this case apart from
                // a missing extension.
                throw new ArgumentNullException("park message");
            }

            if (parkClient__ == null)
            {
                log.Error("UpdateParkInfo: invalid park client");
                throw new NullReferenceException("invalid park client");
            }

            ParkSlot parkSlot = null;

            try
            {
                RenrodorParkSessionData parkSessionData = new RenrodorParkSessionData
                {
                    ParkAddress = parkExtension,
                    SessionInfo = parkMessage
                };

                // Success is logged with parkSlot.SessionInfo from the returned slot, so the log
                // shows the message the service reports back.
                parkSlot = parkClient__.UpdateParkInfo(parkSessionData);
                if (parkSlot == null)
                {
                    // Unlike the other wrappers' failure texts, this errmsg includes both the
                    // extension and the message.
                    errmsg = string.Format("UpdateParkInfo parkExtension='{0}' parkMessage='{1}' request has failed", parkExtension, parkMessage);

                    log.Error(string.Format("UpdateParkInfo: park client UpdateParkInfo parkExtension='{0}' parkMessage='{1}' request has failed", parkExtension, parkMessage));
                }
                else
                {
                    log.Debug(string.Format("UpdateParkInfo: park client UpdateParkInfo '{0}' is successful state={1} message='{2}'",
                                                            parkSlot.ParkAddress, parkSlot.State.ToString(), parkSlot.SessionInfo));
                }
            }
            catch (RenrodorParkApiResponseException ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("UpdateParkInfo: {0}", errmsg));
            }
            catch (Exception ex)
            {
                errmsg = string.Format("{0} = {1}", ex.GetType().ToString(), ex.Message);

                log.Error(string.Format("UpdateParkInfo: {0}", errmsg));
            }

            return parkSlot;
        }
    }
}
