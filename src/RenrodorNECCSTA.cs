/*
 * Turns NEC CSTA call events into call-state and tooltip updates on the main form, and answers
 * capability queries about which agent and call functions this adapter accepts. Each event handler
 * builds a labelled CallInformation list in a fixed order (parties, redirect, ANI, DNIS, park-lot
 * reminder details, then the joined Display text). It then picks the first matching target: a
 * button named by one of the parties, the configured own phone extension, or, for established
 * calls, the bare call. The class keeps no instance state; it relies on RenrodorGlobalData.form__,
 * CTIConfiguration.PhoneExtension and a static logger. For conferences, old calls are set idle
 * before the new connections are marked connected.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


using Renrodor_CSTA2OAI;

namespace TorneLio
{
  /// <summary>
  /// Adapter for NEC phone-system call events: each handler turns one event into
  /// caller/called/redirect/ANI/DNIS details, a tooltip string and a call state, and hands them to
  /// the main form through RenrodorGlobalData.form__.
  /// </summary>
  public class RenrodorNECCSTA : RenrodorGenericCSTA
  {
    #region properties : AdapterName, DefaultOriginatingExtension

    /// <summary>
    /// Fixed label for this adapter; it reads no configuration or state.
    /// </summary>
    public override string AdapterName
    {
      get { return "Renrodor CSTA CTI Client (NEC OAI)"; }
    }
    public override string DefaultOriginatingExtension
    {
      // Read from CTIConfiguration on every get, so a configuration change shows on the next read.
      // The event handlers compare the parsed connection device ID with the same setting to
      // recognise the agent's own phone.
      get { return CTIConfiguration.PhoneExtension; }
    }
    #endregion


    #region public interface

    /// <summary>
    /// Five ACD states are supported: login, logout, auxwork, notready and ready. Busy, and every
    /// other value through the default arm, returns false. For example, aftercall has no case of
    /// its own here, so it reaches default and yields false.
    /// </summary>
    public override bool SupportACDFunction(RenrodorApplicationClientBase.AgentState agentState)
    {
      log.Debug(string.Format("SupportACDFunction(agentState={0})", agentState.ToString()));

      switch (agentState)
      {
        case RenrodorApplicationClientBase.AgentState.login:
        case RenrodorApplicationClientBase.AgentState.logout:
        case RenrodorApplicationClientBase.AgentState.auxwork:
        case RenrodorApplicationClientBase.AgentState.notready:
        case RenrodorApplicationClientBase.AgentState.ready:
          return true;

        case RenrodorApplicationClientBase.AgentState.busy:
        default:
          return false;
      }
    }

    /// <summary>
    /// Only notready takes a reason code. Every other state, listed or not, falls through to false.
    /// </summary>
    public override bool SupportACDReasonCode(RenrodorApplicationClientBase.AgentState agentState)
    {
      log.Debug(string.Format("SupportACDReasonCode(agentState={0})", agentState.ToString()));

      switch (agentState)
      {
        case RenrodorApplicationClientBase.AgentState.notready:
          return true;

        case RenrodorApplicationClientBase.AgentState.login:
        case RenrodorApplicationClientBase.AgentState.logout:
        case RenrodorApplicationClientBase.AgentState.auxwork:
        case RenrodorApplicationClientBase.AgentState.aftercall:
        case RenrodorApplicationClientBase.AgentState.busy:
        case RenrodorApplicationClientBase.AgentState.ready:
        default:
          return false;
      }
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "agent ready" returns false. Two spellings are
    /// listed where the name can come with or without a space (for example "AGENT NOTREADY" and
    /// "AGENT NOT READY"). A null name matches no case and reaches default, so it returns false.
    /// </summary>
    public override bool SupportFunction(string fname)
    {
      log.Debug(string.Format("SupportFunction(name='{0}')", fname));
      
      switch (fname)
      {
        case "AGENT LOGIN":
        case "AGENT LOGOUT":
        case "AGENT NOT READY":
        case "AGENT NOTREADY":
        case "AGENT READY":
        case "AGENT WORK":
          return true;

        // Call-control operations this adapter accepts, alongside the agent-state group above.
        case "ALTERNATE HOLD":
        case "BLINDTRANSFER":
        case "BLIND TRANSFER":
        case "DTMF":
        case "GENERATE DIGITS":
        case "SINGLE STEP TRANSFER":
        case "SWAPHOLD":
        case "SWAP HOLD":
        case "UNHOLD":
          return true;

        // These names return the same false as default. Listing them only records that they were
        // considered.
        case "AGENT AFTERCALL":
        case "AGENT AFTER CALL":
        case "AGENT BUSY":
        case "DROP":
        case "JOIN":
        case "PICK":
        case "PICKUP":
        default:
          return false;
      }
    }

    /// <summary>
    /// Returns false even though SupportFunction accepts "SINGLE STEP TRANSFER". This property
    /// answers the parking-lot case on its own.
    /// </summary>
    public override bool SupportSingleStepTransferForParkinglot
    {
      get { return false; }
    }

    /// <summary>
    /// Logs the button number and passes the request on unchanged. Both the success flag and the
    /// message come from doApplicationDefinedButtonPress.
    /// </summary>
    public override bool HandleButtonPressRequest(int buttonId, out string error_message)
    {
      log.Debug(string.Format("HandleButtonPressRequest(button={0})", buttonId.ToString()));
      // The message is cleared first. As an out argument it is then assigned again by
      // doApplicationDefinedButtonPress, and that later value is what the caller receives.
      error_message = string.Empty;
      return doApplicationDefinedButtonPress(buttonId, out error_message);
    }
    #endregion


    #region emit events to user-interface

    /// <summary>
    /// Refreshes the details of an existing call by call ID only. Unlike the other handlers, it
    /// chooses no button and sets no call state; it passes just the reason (normal or reminder) and
    /// the list to UpdateCallInformation.
    /// </summary>
    public override void HandleCallInformationEvent(CallInformationEvent call_information_event)
    {
      // The event and its Connection are required, because the final update is keyed on
      // Connection.CallID. All the other parts are optional and are skipped when null or empty.
      if (null == call_information_event) { throw new ArgumentNullException("CallInformationEvent"); }
      if (null == call_information_event.Connection) { throw new ArgumentException("invalid CallInformationEvent.Connection"); }

      // create display string (to be displayed to user on the tooltip)
      string displayString = string.Empty;

      // endpoint IDs
      string buttonAdr = string.Empty;
      string buttonId = string.Empty;
      string deviceID = string.Empty;
      string assignmentAdr = string.Empty;
      ParseDeviceId(call_information_event.Connection.DeviceID, out deviceID, out assignmentAdr);

      // build call-information list
      List<CallInformation> call_info = new List<CallInformation>();

      // Caller
      if ((null != call_information_event.CallingDevice) && (false == string.IsNullOrEmpty(call_information_event.CallingDevice.Identifier)))
      {
        string idInfo = string.Empty;
        // ParseCallInfoId fills idInfo with the text shown to the user, plus button address and
        // button ID outputs. The tooltip starts with the caller.
        ParseCallInfoId(call_information_event.CallingDevice.Identifier, out idInfo, out buttonAdr, out buttonId);

        CallInformation tmp = new CallInformation("Caller", idInfo);
        call_info.Add(tmp);

        displayString = idInfo;
      }
      // Called
      if ((null != call_information_event.CalledDevice) && (false == string.IsNullOrEmpty(call_information_event.CalledDevice.Identifier)))
      {
        string idInfo = string.Empty;
        ParseCallInfoId(call_information_event.CalledDevice.Identifier, out idInfo, out buttonAdr, out buttonId);

        CallInformation tmp = new CallInformation("Called", idInfo);
        call_info.Add(tmp);

        // " to " is inserted only when a caller is already present. For example, caller 2001 and
        // called 2002 give "2001 to 2002", while a called party alone gives just "2002".
        if (false == string.IsNullOrEmpty(displayString)) { displayString += " to "; }
        displayString += idInfo;
      }
      // Redirecting
      if ((null != call_information_event.LastRedirectionDevice) && (RedirectionDeviceIDType.redirect == call_information_event.LastRedirectionDevice.RedirectionType) && (false == string.IsNullOrEmpty(call_information_event.LastRedirectionDevice.NumberDialed)))
      {
        string idInfo = string.Empty;
        // A redirect counts only when its type is redirect and NumberDialed is non-empty. Other
        // redirection types add nothing.
        ParseCallInfoId(call_information_event.LastRedirectionDevice.NumberDialed, out idInfo, out buttonAdr, out buttonId);

        CallInformation tmp = new CallInformation("Redirecting", idInfo);
        call_info.Add(tmp);

        // The redirect goes into the list every time it is present. It reaches the tooltip only
        // when there is already text to follow. For example, "2001 to 2002" becomes "2001 to 2002
        // Redirection: 2100", but with no caller or called party the tooltip stays empty.
        if (false == string.IsNullOrEmpty(displayString)) { displayString += string.Format(" Redirection: {0}", idInfo); }
      }

      // ANI
      if (false == string.IsNullOrEmpty(call_information_event.ANI))
      {
        string s = string.Empty;
        s = call_information_event.ANI;

        CallInformation tmp = new CallInformation("ANI", s);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += " "; }
        // ANI is appended with a separating space when text exists. For example, "2001 to 2002"
        // becomes "2001 to 2002 ANI: 5551234"; with no prior text it is just "ANI: 5551234".
        displayString += string.Format("ANI: {0}", s);
      }
      // DNIS
      if (false == string.IsNullOrEmpty(call_information_event.DNIS))
      {
        string s = string.Empty;
        s = call_information_event.DNIS;

        CallInformation tmp = new CallInformation("DNIS", s);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += " "; }
        displayString += string.Format("DNIS: {0}", s);
      }

      // determine reminder call - if DNIS is PDN
      RenrodorApplicationClientBase.CallReason use_reason = RenrodorApplicationClientBase.CallReason.normal;
      string parkDN = string.Empty;
      // The form is asked about a parking-lot ringback extension only when DNIS is non-empty. A
      // non-empty answer marks the call as a park reminder.
      if (false == string.IsNullOrEmpty(call_information_event.DNIS))
      {
        parkDN = RenrodorGlobalData.form__.IsParkinglotRingbackExtension(call_information_event.DNIS);
      }
      if (false == string.IsNullOrEmpty(parkDN))
      {
        // PDN information
        call_info.Add(new CallInformation("Park DN", parkDN));

        // reason information
        call_info.Add(new CallInformation("Reason", "Reminder"));

        // tooltip string
        if (false == string.IsNullOrEmpty(displayString)) { displayString += " "; }
        // The reminder adds Park DN and Reason entries, and it extends the tooltip. For example,
        // DNIS 3000 matching park DN 3000 turns "... DNIS: 3000" into "... DNIS: 3000 REASON:
        // Reminder PARK DN: 3000".
        displayString += string.Format("REASON: Reminder PARK DN: {0}", parkDN);

        // reason call
        use_reason = RenrodorApplicationClientBase.CallReason.reminder;
      }

      // tooltip string
      if (false == string.IsNullOrEmpty(displayString))
      {
        // Display is added last and only when some text was built. An event carrying none of the
        // optional fields therefore sends a list without a Display entry.
        CallInformation tmp = new CallInformation("Display", displayString);
        call_info.Add(tmp);
      }

      // update UI
      RenrodorGlobalData.form__.UpdateCallInformation(call_information_event.Connection.CallID, use_reason, call_info);
    }

    /// <summary>
    /// Removes the old call states. Add CallInformation object to Renrodor UI
    /// </summary>
    /// <param name="conferencedEvent"></param>
    /// <param name="lastNumberDialed"></param>
    public override void HandleConferencedEvent(ConferencedEvent conferencedEvent, string lastNumberDialed)
    {
      // Only the event itself is required. The old calls, the added party, the conferencing device
      // and the connection list are each skipped when null.
      if (null == conferencedEvent) { throw new ArgumentNullException("ConferencedEvent"); }

      // addressId is the form's address for the old call. The first non-empty result, from the
      // primary call, then the secondary call, then each old connection, is kept and later used to
      // place the new connections.
      string addressId = string.Empty;
      // One empty list is passed to every idle update in this method, so idled calls receive no
      // call details.
      List<CallInformation> idle_call_info = new List<CallInformation>();

      // update call states
      if (null != conferencedEvent.PrimaryOldCall)
      {
        // determine address
        addressId = RenrodorGlobalData.form__.GetAddressIdFromCallId(conferencedEvent.PrimaryOldCall.CallID);

        // update call id
        RenrodorGlobalData.form__.UpdateCallState(
            conferencedEvent.PrimaryOldCall.DeviceID
          , conferencedEvent.PrimaryOldCall.CallID
          , RenrodorApplicationClientBase.CallState.idle
          , RenrodorApplicationClientBase.CallType.normal
          , RenrodorApplicationClientBase.CallReason.normal
          , idle_call_info
        );
      }

      // The secondary old call is looked up only when the primary call gave no address. It is set
      // idle in either case.
      if (null != conferencedEvent.SecondaryOldCall)
      {
        // determine address
        if (string.IsNullOrEmpty(addressId))
        {
          addressId = RenrodorGlobalData.form__.GetAddressIdFromCallId(conferencedEvent.SecondaryOldCall.CallID);
        }

        // update call id
        RenrodorGlobalData.form__.UpdateCallState(
            conferencedEvent.SecondaryOldCall.DeviceID
          , conferencedEvent.SecondaryOldCall.CallID
          , RenrodorApplicationClientBase.CallState.idle
          , RenrodorApplicationClientBase.CallType.normal
          , RenrodorApplicationClientBase.CallReason.normal
          , idle_call_info
        );
      }
      // finally update call UI with most recent call state events
      string device = string.Empty;
      string buttonAdr = string.Empty;
      // conferencingId keeps the conferencing device's ID after the loop, so it can be checked as
      // a button when no address was found.
      string conferencingId = string.Empty;
      string buttonId = string.Empty;
      List<CallInformation> call_info = new List<CallInformation>();

      // AddedParty
      if ((null != conferencedEvent.AddedParty) && (false == string.IsNullOrEmpty(conferencedEvent.AddedParty.Identifier)))
      {
        string idInfo = string.Empty;
        // ParseCallInfoId overwrites buttonAdr and buttonId on each call, so these values describe
        // only the party just parsed.
        ParseCallInfoId(conferencedEvent.AddedParty.Identifier, out idInfo, out buttonAdr, out buttonId);
        if (false == string.IsNullOrEmpty(buttonAdr))
        {
          // When a button address exists, the label is the button ID (or the parsed ID if there is
          // none) followed by that address. For example, idInfo 2001, no button ID and button
          // address 7 give "2001 7".
          device = string.Format("{0} {1}", (string.IsNullOrEmpty(buttonId))? idInfo: buttonId, buttonAdr);
        }
        else
        {
          device = (string.IsNullOrEmpty(buttonId)) ? idInfo : buttonId;
        }
        call_info.Add(new CallInformation("AddedParty", device));
      }
      // EstablishedEvent may not be sent prior to ConferencedEvent
      else if (!string.IsNullOrEmpty(lastNumberDialed))
      {
        // When the event names no added party, the number the caller says was dialled last is
        // shown instead. The device label is not changed in this branch.
        call_info.Add(new CallInformation("AddedParty", lastNumberDialed));
      }

      // ConferencingDevice
      if ((null != conferencedEvent.ConferencingDevice) && (false == string.IsNullOrEmpty(conferencedEvent.ConferencingDevice.Identifier)))
      {
        // The same label rule as for the added party, but the parsed ID is kept in conferencingId
        // rather than a local.
        ParseCallInfoId(conferencedEvent.ConferencingDevice.Identifier, out conferencingId, out buttonAdr, out buttonId);
        if (false == string.IsNullOrEmpty(buttonAdr))
        {
          device = string.Format("{0} {1}", (string.IsNullOrEmpty(buttonId)) ? conferencingId : buttonId, buttonAdr);
        }
        else
        {
          device = (string.IsNullOrEmpty(buttonId)) ? conferencingId : buttonId;
        }
        call_info.Add(new CallInformation("ConferencingDevice", device));
      }

      // Display is always the fixed word "Conferenced". No joined tooltip is built for
      // conferences.
      call_info.Add(new CallInformation("Display", "Conferenced"));

      // finally update call UI with most recent call state events
      if (null != conferencedEvent.ConferenceConnections)
      {
        // Two passes over the same list: old connections are set idle first, and can supply the
        // address, before any new connection is marked connected.
        List<ConnectionListItem> connections = conferencedEvent.ConferenceConnections.ConnectionListItem;
        foreach (ConnectionListItem conn in connections)
        {
          // Each old connection is idled and may still fill addressId if both old calls left it
          // empty.
          if (conn.OldConnection != null)
          {
            if (string.IsNullOrEmpty(addressId))
            {
              // determine address
              addressId = RenrodorGlobalData.form__.GetAddressIdFromCallId(conn.OldConnection.CallID);
            }

            // update call id
            RenrodorGlobalData.form__.UpdateCallState(
              conn.OldConnection.DeviceID
              , conn.OldConnection.CallID
              , RenrodorApplicationClientBase.CallState.idle
              , RenrodorApplicationClientBase.CallType.normal
              , RenrodorApplicationClientBase.CallReason.normal
              , idle_call_info
              );
          }
        }

        // With a known address, each new connection is marked connected on that address and
        // carries the conference details.
        if (false == string.IsNullOrEmpty(addressId))
        {
          foreach (ConnectionListItem conn in connections)
          {
            if (conn.NewConnection != null)
            {
              // update call id
              RenrodorGlobalData.form__.UpdateAddressCallState(
                addressId
                , conn.NewConnection.DeviceID
                , conn.NewConnection.CallID
                , RenrodorApplicationClientBase.CallState.connected
                , RenrodorApplicationClientBase.CallType.normal
                , RenrodorApplicationClientBase.CallReason.normal
                , call_info
                );
            }
          }
        }
        else if (!string.IsNullOrEmpty(conferencingId) && RenrodorGlobalData.form__.ButtonExist(conferencingId))
        {
          // With no address, the new connections go to the conferencing device's button, if the
          // form has one. If neither an address nor such a button exists, the new connections get
          // no state update.
          foreach (ConnectionListItem conn in connections)
          {
            if (conn.NewConnection != null)
            {
              RenrodorGlobalData.form__.UpdateExtensionCallState(
                conn.NewConnection.DeviceID
                , conferencingId
                , conn.NewConnection.CallID
                , RenrodorApplicationClientBase.CallState.connected
                , RenrodorApplicationClientBase.CallType.normal
                , RenrodorApplicationClientBase.CallReason.normal
                , call_info
                );
            }
          }
        }
      }
    }

    /// <summary>
    /// DeliveredEvent update Renrodor UI
    /// Verify Connection.DeviceID is empty or DeviceID, then update UI for extension and button.
    /// </summary>
    /// <param name="delivered_event"></param>
    public override void HandleDeliveredEvent(DeliveredEvent delivered_event)
    {
      // Picks one target for an alerting call in priority order: the alerting device's button, the
      // called party's button, the calling party's button, then the own extension's assignment
      // button or device button. Once a branch is chosen, later ones are not tried, even when its
      // connection-state test fails, and then nothing is updated.
      if (null == delivered_event) { throw new ArgumentNullException("DeliveredEvent"); }
      if (null == delivered_event.Connection) { throw new ArgumentException("invalid DeliveredEvent.Connection"); }

      // create display string (to be displayed to user on the tooltip)
      string displayString = string.Empty;

      // endpoint IDs
      string callingExt = string.Empty;
      string calledExt = string.Empty;
      string calledAlertingExt = string.Empty;
      string buttonAdr = string.Empty;
      string buttonId = string.Empty;
      string deviceID = string.Empty;
      string assignmentAdr = string.Empty;

      // The connection device ID is split into a device ID and an assignment address. They are
      // used only in the last branch, where the device ID is compared with the configured phone
      // extension.
      ParseDeviceId(delivered_event.Connection.DeviceID, out deviceID, out assignmentAdr);

      List<CallInformation> call_info = new List<CallInformation>();

      // Caller
      if ((null != delivered_event.CallingDevice) && (false == string.IsNullOrEmpty(delivered_event.CallingDevice.Identifier)))
      {
        // callingExt, calledExt and calledAlertingExt are kept after parsing because the routing
        // below checks each of them as a button name.
        ParseCallInfoId(delivered_event.CallingDevice.Identifier, out callingExt, out buttonAdr, out buttonId);

        CallInformation tmp = new CallInformation("Caller", callingExt);
        call_info.Add(tmp);

        displayString = callingExt;
      }
      // Called
      if ((null != delivered_event.CalledDevice) && (false == string.IsNullOrEmpty(delivered_event.CalledDevice.Identifier)))
      {
        ParseCallInfoId(delivered_event.CalledDevice.Identifier, out calledExt, out buttonAdr, out buttonId);

        CallInformation tmp = new CallInformation("Called", calledExt);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += " to "; }
        displayString += calledExt;
      }
      // Alerting
      if ((null != delivered_event.AlertingDevice) && (false == string.IsNullOrEmpty(delivered_event.AlertingDevice.Identifier)))
      {
        ParseCallInfoId(delivered_event.AlertingDevice.Identifier, out calledAlertingExt, out buttonAdr, out buttonId);

        // With no called party, the alerting device stands in as "Called" and joins the tooltip.
        // Otherwise it is listed as "Alerting" and kept out of the tooltip.
        if (string.IsNullOrEmpty(calledExt))
        {
          CallInformation tmp = new CallInformation("Called", calledAlertingExt);
          call_info.Add(tmp);

          if (false == string.IsNullOrEmpty(displayString)) { displayString += " to "; }
          displayString += calledAlertingExt;
        }
        else
        {
          CallInformation tmp = new CallInformation("Alerting", calledAlertingExt);
          call_info.Add(tmp);
        }
      }
      // Redirecting
      string redirectingExt = string.Empty;
      // Same redirect rule as in the other handlers: the tooltip gains the redirect only when text
      // already exists.
      if ((null != delivered_event.LastRedirectionDevice) && (RedirectionDeviceIDType.redirect == delivered_event.LastRedirectionDevice.RedirectionType) && (false == string.IsNullOrEmpty(delivered_event.LastRedirectionDevice.NumberDialed)))
      {
        ParseCallInfoId(delivered_event.LastRedirectionDevice.NumberDialed, out redirectingExt, out buttonAdr, out buttonId);

        CallInformation tmp = new CallInformation("Redirecting", redirectingExt);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += string.Format(" Redirection: {0}", redirectingExt); }
      }

      // ANI
      if (false == string.IsNullOrEmpty(delivered_event.ANI))
      {
        CallInformation tmp = new CallInformation("ANI", delivered_event.ANI);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += " "; }
        displayString += string.Format("ANI: {0}", delivered_event.ANI);
      }
      // DNIS
      if (false == string.IsNullOrEmpty(delivered_event.DNIS))
      {
        CallInformation tmp = new CallInformation("DNIS", delivered_event.DNIS);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += " "; }
        displayString += string.Format("DNIS: {0}", delivered_event.DNIS);
      }

      // determine reminder call - if DNIS is PDN
      string parkDN = string.Empty;
      RenrodorApplicationClientBase.CallReason use_reason = RenrodorApplicationClientBase.CallReason.normal;
      // Park lookup as in the other handlers: a non-empty DNIS that the form maps to a parking-lot
      // ringback extension switches the reason to reminder.
      if (false == string.IsNullOrEmpty(delivered_event.DNIS))
      {
        parkDN = RenrodorGlobalData.form__.IsParkinglotRingbackExtension(delivered_event.DNIS);
      }
      if (false == string.IsNullOrEmpty(parkDN))
      {
        // PDN information
        call_info.Add(new CallInformation("Park DN", parkDN));

        // reason information
        call_info.Add(new CallInformation("Reason", "Reminder"));

        // tooltip string
        if (false == string.IsNullOrEmpty(displayString)) { displayString += " "; }
        displayString += string.Format("REASON: Reminder PARK DN: {0}", parkDN);

        // reason call
        use_reason = RenrodorApplicationClientBase.CallReason.reminder;
      }

      // tooltip string
      if (false == string.IsNullOrEmpty(displayString))
      {
        // Display is added last, only when non-empty. For example, caller 2001, alerting 2002 and
        // DNIS 3000 give "2001 to 2002 DNIS: 3000".
        CallInformation tmp = new CallInformation("Display", displayString);
        call_info.Add(tmp);
      }

      // CallType
      RenrodorApplicationClientBase.CallType callType = RenrodorApplicationClientBase.CallType.normal;
      // Cause is compared only when present. Consult type is passed only to the ringback updates;
      // the ring updates always use normal.
      if ((null != delivered_event.Cause) && (EventCause.etConsultCall == delivered_event.Cause))
      {
        callType = RenrodorApplicationClientBase.CallType.consult;
      }

      // update UI procedure
      if ((false == string.IsNullOrEmpty(calledAlertingExt)) && (GlobalDataButtonExist(calledAlertingExt)))
      {
        // Alerting button first. Only an offered or remote-offer local state sets ring on it; any
        // other state leaves the UI unchanged for this event.
        if ((ConnectionState.aOfferedCall == delivered_event.LocalConnectionInfo) || (ConnectionState.aRemoteOffer == delivered_event.LocalConnectionInfo))
        {
          // Original Call Received at Button, alert pattern = ON
          RenrodorGlobalData.form__.UpdateExtensionCallState(
            delivered_event.Connection.DeviceID
            , calledAlertingExt
            , delivered_event.Connection.CallID
            , RenrodorApplicationClientBase.CallState.ring
            , RenrodorApplicationClientBase.CallType.normal
            , use_reason
            , call_info
          );
        }
      }
      else if ((false == string.IsNullOrEmpty(calledExt)) && (GlobalDataButtonExist(calledExt)))
      {
        // Called-party button, checked only when no alerting button matched. The state test and
        // the ring result are the same as above.
        if ((ConnectionState.aOfferedCall == delivered_event.LocalConnectionInfo) || (ConnectionState.aRemoteOffer == delivered_event.LocalConnectionInfo))
        {
          // Original Call Received at Extension, alert pattern = OFF
          RenrodorGlobalData.form__.UpdateExtensionCallState(
            delivered_event.Connection.DeviceID
            , calledExt
            , delivered_event.Connection.CallID
            , RenrodorApplicationClientBase.CallState.ring
            , RenrodorApplicationClientBase.CallType.normal
            , use_reason
            , call_info
          );
        }
      }
      else if ((false == string.IsNullOrEmpty(callingExt)) && (GlobalDataButtonExist(callingExt)))
      {
        // Calling-party button. Here the local state must be call-initiated or remote-call-out,
        // and the button shows ringback with the consult-aware call type.
        if ((ConnectionState.aCallInitiated == delivered_event.LocalConnectionInfo) || (ConnectionState.aRemoteCallOut == delivered_event.LocalConnectionInfo))
        {
          // Transfer / Conference Call Received at Button, alert pattern = ON
          RenrodorGlobalData.form__.UpdateExtensionCallState(
            delivered_event.Connection.DeviceID
            , callingExt
            , delivered_event.Connection.CallID
            , RenrodorApplicationClientBase.CallState.ringback
            , callType
            , use_reason
            , call_info
          );
        }
      }
      else if (deviceID == CTIConfiguration.PhoneExtension)
      {
        // Reached only when the connection is on the configured own extension. The assignment
        // address's button is preferred over the device's own button.
        if((false == string.IsNullOrEmpty(assignmentAdr)) && (GlobalDataButtonExist(assignmentAdr)))
        {
          // Offered states give ring with normal type. Initiated or remote-call-out states give
          // ringback with the consult-aware type. Any other state updates nothing.
          if ((ConnectionState.aOfferedCall == delivered_event.LocalConnectionInfo) || (ConnectionState.aRemoteOffer == delivered_event.LocalConnectionInfo))
          {
            // Original Call Received at Agent State Button, alert pattern = ON
            RenrodorGlobalData.form__.UpdateExtensionCallState(
            delivered_event.Connection.DeviceID
            , assignmentAdr
            , delivered_event.Connection.CallID
            , RenrodorApplicationClientBase.CallState.ring
            , RenrodorApplicationClientBase.CallType.normal
            , use_reason
            , call_info
            );
          }
          else if ((ConnectionState.aCallInitiated == delivered_event.LocalConnectionInfo) || (ConnectionState.aRemoteCallOut == delivered_event.LocalConnectionInfo))
          {
            // Transfer / Conference Call Received at Agent State Button, alert pattern = ON
            RenrodorGlobalData.form__.UpdateExtensionCallState(
              delivered_event.Connection.DeviceID
             , assignmentAdr
             , delivered_event.Connection.CallID
             , RenrodorApplicationClientBase.CallState.ringback
             , callType
             , use_reason
             , call_info
            );
          }
        }
        else if (GlobalDataButtonExist(deviceID))
        {
          // Used only when there is no assignment address or it has no button. The same two state
          // tests are applied to the device's own button.
          if ((ConnectionState.aOfferedCall == delivered_event.LocalConnectionInfo) || (ConnectionState.aRemoteOffer == delivered_event.LocalConnectionInfo))
          {
            // Original Call Received at Agent State Button, alert pattern = ON
            RenrodorGlobalData.form__.UpdateExtensionCallState(
            delivered_event.Connection.DeviceID
            , deviceID
            , delivered_event.Connection.CallID
            , RenrodorApplicationClientBase.CallState.ring
            , RenrodorApplicationClientBase.CallType.normal
            , use_reason
            , call_info
            );
          }
          else if ((ConnectionState.aCallInitiated == delivered_event.LocalConnectionInfo) || (ConnectionState.aRemoteCallOut == delivered_event.LocalConnectionInfo))
          {
            // Transfer / Conference Call Received at Agent State Button, alert pattern = ON
            RenrodorGlobalData.form__.UpdateExtensionCallState(
              delivered_event.Connection.DeviceID
             , deviceID
             , delivered_event.Connection.CallID
             , RenrodorApplicationClientBase.CallState.ringback
             , callType
             , use_reason
             , call_info
            );
          }
        }
      }
    }

    /// <summary>
    /// Verify Connection.DeviceID is empty or DeviceID, then update UI for extension and button.
    /// </summary>
    /// <param name="established_event"></param>
    public override void HandleEstablishedEvent(EstablishedEvent established_event)
    {
      // Marks the call connected without checking the local connection state. The priority order
      // is: answering, called and calling buttons, then the own extension's assignment or device
      // button. Unlike the other handlers, a final fallback updates the bare call, so some update
      // always happens once the event is valid.
      if (null == established_event) { throw new ArgumentNullException("EstablishedEvent"); }
      if (null == established_event.EstablishedConnection) { throw new ArgumentException("invalid EstablishedEvent.EstablishedConnection"); }

      // create display string (to be displayed to user on the tooltip)
      string displayString = string.Empty;

      // endpoint IDs
      string callingExt = string.Empty;
      string calledExt = string.Empty;
      string answeringExt = string.Empty;
      string buttonAdr = string.Empty;
      string buttonId = string.Empty;
      List<CallInformation> call_info = new List<CallInformation>();
      string deviceID = string.Empty;
      string assignmentAdr = string.Empty;
      // The established connection's device ID supplies the own-extension test and the assignment
      // address used in the later branches.
      ParseDeviceId(established_event.EstablishedConnection.DeviceID, out deviceID, out assignmentAdr);

      // Caller
      if ((null != established_event.CallingDevice) && (false == string.IsNullOrEmpty(established_event.CallingDevice.Identifier)))
      {
        ParseCallInfoId(established_event.CallingDevice.Identifier, out callingExt, out buttonAdr, out buttonId);

        CallInformation tmp = new CallInformation("Caller", callingExt);
        call_info.Add(tmp);

        displayString = callingExt;
      }
      // Called
      if ((null != established_event.CalledDevice) && (false == string.IsNullOrEmpty(established_event.CalledDevice.Identifier)))
      {
        ParseCallInfoId(established_event.CalledDevice.Identifier, out calledExt, out buttonAdr, out buttonId);

        CallInformation tmp = new CallInformation("Called", calledExt);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += " to "; }
        displayString += calledExt;
      }
      // Answered
      if ((null != established_event.AnsweringDevice) && (false == string.IsNullOrEmpty(established_event.AnsweringDevice.Identifier)))
      {
        ParseCallInfoId(established_event.AnsweringDevice.Identifier, out answeringExt, out buttonAdr, out buttonId);

        // With no called party, the answering device is shown as "Called" and joins the tooltip.
        // Otherwise it is listed as "Answered" only.
        if (string.IsNullOrEmpty(calledExt))
        {
          CallInformation tmp = new CallInformation("Called", answeringExt);
          call_info.Add(tmp);

          if (false == string.IsNullOrEmpty(displayString)) { displayString += " to "; }
          displayString += answeringExt;
        }
        else
        {
          CallInformation tmp = new CallInformation("Answered", answeringExt);
          call_info.Add(tmp);
        }
      }
      // Redirecting
      if ((null != established_event.LastRedirectionDevice) && (RedirectionDeviceIDType.redirect == established_event.LastRedirectionDevice.RedirectionType) && (false == string.IsNullOrEmpty(established_event.LastRedirectionDevice.NumberDialed)))
      {
        string redirectingExt = string.Empty;
        ParseCallInfoId(established_event.LastRedirectionDevice.NumberDialed, out redirectingExt, out buttonAdr, out buttonId);

        CallInformation tmp = new CallInformation("Redirecting", redirectingExt);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += string.Format(" Redirection: {0}", redirectingExt); }
      }

      // ANI
      if (false == string.IsNullOrEmpty(established_event.ANI))
      {
        CallInformation tmp = new CallInformation("ANI", established_event.ANI);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += " "; }
        displayString += string.Format("ANI: {0}", established_event.ANI);
      }
      // DNIS
      if (false == string.IsNullOrEmpty(established_event.DNIS))
      {
        CallInformation tmp = new CallInformation("DNIS", established_event.DNIS);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += " "; }
        displayString += string.Format("DNIS: {0}", established_event.DNIS);
      }

      // determine reminder call - if DNIS is PDN
      string parkDN = string.Empty;
      RenrodorApplicationClientBase.CallReason reason = RenrodorApplicationClientBase.CallReason.normal;
      if (false == string.IsNullOrEmpty(established_event.DNIS))
      {
        parkDN = RenrodorGlobalData.form__.IsParkinglotRingbackExtension(established_event.DNIS);
      }
      if (false == string.IsNullOrEmpty(parkDN))
      {
        // PDN information
        call_info.Add(new CallInformation("Park DN", parkDN));

        // reason information
        call_info.Add(new CallInformation("Reason", "Reminder"));

        // tooltip string
        if (false == string.IsNullOrEmpty(displayString)) { displayString += " "; }
        displayString += string.Format("REASON: Reminder PARK DN: {0}", parkDN);

        // reason call
        reason = RenrodorApplicationClientBase.CallReason.reminder;
      }

      // tooltip string
      if (false == string.IsNullOrEmpty(displayString))
      {
        CallInformation tmp = new CallInformation("Display", displayString);
        call_info.Add(tmp);
      }

      // CallType
      RenrodorApplicationClientBase.CallType callType = RenrodorApplicationClientBase.CallType.normal;
      // Consult type applies only to the calling, own-extension and fallback updates. The
      // answering and called buttons always get normal.
      if ((null != established_event.Cause) && (EventCause.etConsultCall == established_event.Cause))
      {
        callType = RenrodorApplicationClientBase.CallType.consult;
      }

      // update UI procedure
      if ((false == string.IsNullOrEmpty(answeringExt)) && (GlobalDataButtonExist(answeringExt)))
      {
        // The answering party's button wins over every other candidate, even when the called party
        // also has a button.
        RenrodorGlobalData.form__.UpdateExtensionCallState(
          established_event.EstablishedConnection.DeviceID
          , answeringExt
          , established_event.EstablishedConnection.CallID
          , RenrodorApplicationClientBase.CallState.connected
          , RenrodorApplicationClientBase.CallType.normal
          , reason
          , call_info
          );
      }
      else if ((false == string.IsNullOrEmpty(calledExt)) && (GlobalDataButtonExist(calledExt)))
      {
        RenrodorGlobalData.form__.UpdateExtensionCallState(
          established_event.EstablishedConnection.DeviceID
          , calledExt
          , established_event.EstablishedConnection.CallID
          , RenrodorApplicationClientBase.CallState.connected
          , RenrodorApplicationClientBase.CallType.normal
          , reason
          , call_info
          );
      }
      else if ((false == string.IsNullOrEmpty(callingExt)) && (GlobalDataButtonExist(callingExt)))
      {
        RenrodorGlobalData.form__.UpdateExtensionCallState(
          established_event.EstablishedConnection.DeviceID
          , callingExt
          , established_event.EstablishedConnection.CallID
          , RenrodorApplicationClientBase.CallState.connected
          , callType
          , reason
          , call_info
          );
      }
      else if ((deviceID == CTIConfiguration.PhoneExtension) && (false == string.IsNullOrEmpty(assignmentAdr)) && (GlobalDataButtonExist(assignmentAdr)))
      {
        // Both own-extension branches test the device ID together with the button check in one
        // condition. A failed check moves on to the next branch instead of stopping here.
        RenrodorGlobalData.form__.UpdateExtensionCallState(
          established_event.EstablishedConnection.DeviceID
          , assignmentAdr
          , established_event.EstablishedConnection.CallID
          , RenrodorApplicationClientBase.CallState.connected
          , callType
          , reason
          , call_info
          );
      }
      else if ((deviceID == CTIConfiguration.PhoneExtension) && (GlobalDataButtonExist(deviceID)))
      {
        RenrodorGlobalData.form__.UpdateExtensionCallState(
          established_event.EstablishedConnection.DeviceID
          , deviceID
          , established_event.EstablishedConnection.CallID
          , RenrodorApplicationClientBase.CallState.connected
          , callType
          , reason
          , call_info
          );
      }
      else
      {
        // No button matched, so the form updates the call by device and call ID alone, still as
        // connected and with the collected details.
        RenrodorGlobalData.form__.UpdateCallState(
          established_event.EstablishedConnection.DeviceID
          , established_event.EstablishedConnection.CallID
          , RenrodorApplicationClientBase.CallState.connected
          , callType
          , reason
          , call_info
          );
      }
    }

    /// <summary>
    /// Verify Connection.DeviceID is empty or DeviceID, then update UI for extension and button.
    /// </summary>
    /// <param name="offered_event"></param>
    public override void HandleOfferedEvent(OfferedEvent offered_event)
    {
      // Follows the same routing and state tests as the delivered handler, but uses
      // OfferedConnection and OfferedDevice. Every update here passes normal call type, because no
      // consult check is made.
      if (null == offered_event) { throw new ArgumentNullException("OfferedEvent"); }
      if (null == offered_event.OfferedConnection) { throw new ArgumentException("invalid OfferedEvent.OfferedConnection"); }

      // create display string (to be displayed to user on the tooltip)
      string displayString = string.Empty;

      // endpoint IDs
      string callingExt = string.Empty;
      string calledExt = string.Empty;
      string alertingExt = string.Empty;
      string buttonAdr = string.Empty;
      string buttonId = string.Empty;
      List<CallInformation> call_info = new List<CallInformation>();
      string deviceID = string.Empty;
      string assignmentAdr = string.Empty;
      // Connection device ID split used only by the own-extension branch at the end.
      ParseDeviceId(offered_event.OfferedConnection.DeviceID, out deviceID, out assignmentAdr);
      
      // Caller
      if ((null != offered_event.CallingDevice) && (false == string.IsNullOrEmpty(offered_event.CallingDevice.Identifier)))
      {
        ParseCallInfoId(offered_event.CallingDevice.Identifier, out callingExt, out buttonAdr, out buttonId);

        CallInformation tmp = new CallInformation("Caller", callingExt);
        call_info.Add(tmp);

        displayString = callingExt;
      }
      // Called
      if ((null != offered_event.CalledDevice) && (false == string.IsNullOrEmpty(offered_event.CalledDevice.Identifier)))
      {
        ParseCallInfoId(offered_event.CalledDevice.Identifier, out calledExt, out buttonAdr, out buttonId);

        CallInformation tmp = new CallInformation("Called", calledExt);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += " to "; }
        displayString += calledExt;
      }
      // Alerting
      if ((null != offered_event.OfferedDevice) && (false == string.IsNullOrEmpty(offered_event.OfferedDevice.Identifier)))
      {
        // The offered device plays the alerting role: it becomes "Called" when no called party
        // exists, otherwise "Offered", and its button is checked first.
        ParseCallInfoId(offered_event.OfferedDevice.Identifier, out alertingExt, out buttonAdr, out buttonId);

        if (string.IsNullOrEmpty(calledExt))
        {
          CallInformation tmp = new CallInformation("Called", alertingExt);
          call_info.Add(tmp);

          if (false == string.IsNullOrEmpty(displayString)) { displayString += " to "; }
          displayString += alertingExt;
        }
        else
        {
          CallInformation tmp = new CallInformation("Offered", alertingExt);
          call_info.Add(tmp);
        }
      }
      // Redirecting
      if ((null != offered_event.LastRedirectionDevice) && (RedirectionDeviceIDType.redirect == offered_event.LastRedirectionDevice.RedirectionType) && (false == string.IsNullOrEmpty(offered_event.LastRedirectionDevice.NumberDialed)))
      {
        string redirectingExt = string.Empty;
        ParseCallInfoId(offered_event.LastRedirectionDevice.NumberDialed, out redirectingExt, out buttonAdr, out buttonId);

        CallInformation tmp = new CallInformation("Redirecting", redirectingExt);
        call_info.Add(tmp);

        // Redirect joins the tooltip only after existing text, as in the other handlers.
        if (false == string.IsNullOrEmpty(displayString)) { displayString += string.Format(" Redirection: {0}", redirectingExt); }
      }

      // ANI
      if (false == string.IsNullOrEmpty(offered_event.ANI))
      {
        CallInformation tmp = new CallInformation("ANI", offered_event.ANI);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += " "; }
        displayString += string.Format("ANI: {0}", offered_event.ANI);
      }
      // DNIS
      if (false == string.IsNullOrEmpty(offered_event.DNIS))
      {
        CallInformation tmp = new CallInformation("DNIS", offered_event.DNIS);
        call_info.Add(tmp);

        if (false == string.IsNullOrEmpty(displayString)) { displayString += " "; }
        displayString += string.Format("DNIS: {0}", offered_event.DNIS);
      }

      // determine reminder call - if DNIS is PDN
      string parkDN = string.Empty;
      RenrodorApplicationClientBase.CallReason reason = RenrodorApplicationClientBase.CallReason.normal;
      if (false == string.IsNullOrEmpty(offered_event.DNIS))
      {
        parkDN = RenrodorGlobalData.form__.IsParkinglotRingbackExtension(offered_event.DNIS);
      }
      // A reminder is flagged when the form maps the DNIS to a parking-lot ringback extension; the
      // DNIS itself is still listed above.
      if (false == string.IsNullOrEmpty(parkDN))
      {
        // PDN information
        call_info.Add(new CallInformation("Park DN", parkDN));

        // reason information
        call_info.Add(new CallInformation("Reason", "Reminder"));

        // tooltip string
        if (false == string.IsNullOrEmpty(displayString)) { displayString += " "; }
        displayString += string.Format("REASON: Reminder PARK DN: {0}", parkDN);

        // reason call
        reason = RenrodorApplicationClientBase.CallReason.reminder;
      }

      // tooltip string
      if (false == string.IsNullOrEmpty(displayString))
      {
        CallInformation tmp = new CallInformation("Display", displayString);
        call_info.Add(tmp);
      }

      // update UI procedure
      if ((false == string.IsNullOrEmpty(alertingExt)) && (GlobalDataButtonExist(alertingExt)))
      {
        // Original Call Received at Button, alert pattern = ON
        if ((ConnectionState.aOfferedCall == offered_event.LocalConnectionInfo) || (ConnectionState.aRemoteOffer == offered_event.LocalConnectionInfo))
        {
          RenrodorGlobalData.form__.UpdateExtensionCallState(
          offered_event.OfferedConnection.DeviceID
          , alertingExt
          , offered_event.OfferedConnection.CallID
          , RenrodorApplicationClientBase.CallState.ring
          , RenrodorApplicationClientBase.CallType.normal
          , reason
          , call_info
          );
        }
      }
      else if ((false == string.IsNullOrEmpty(calledExt)) && (GlobalDataButtonExist(calledExt)))
      {
        // Original Call Received at Extension, alert pattern = OFF
        if ((ConnectionState.aOfferedCall == offered_event.LocalConnectionInfo) || (ConnectionState.aRemoteOffer == offered_event.LocalConnectionInfo))
        {
          RenrodorGlobalData.form__.UpdateExtensionCallState(
          offered_event.OfferedConnection.DeviceID
          , calledExt
          , offered_event.OfferedConnection.CallID
          , RenrodorApplicationClientBase.CallState.ring
          , RenrodorApplicationClientBase.CallType.normal
          , reason
          , call_info
          );
        }
      }
      else if ((false == string.IsNullOrEmpty(callingExt)) && (GlobalDataButtonExist(callingExt)))
      {
        // Transfer / Conference Call Received at Button, alert pattern = ON
        if ((ConnectionState.aCallInitiated == offered_event.LocalConnectionInfo) || (ConnectionState.aRemoteCallOut == offered_event.LocalConnectionInfo))
        {
          // Ringback at the calling party's button uses normal type, unlike the delivered handler,
          // which can pass consult.
          RenrodorGlobalData.form__.UpdateExtensionCallState(
          offered_event.OfferedConnection.DeviceID
          , callingExt
          , offered_event.OfferedConnection.CallID
          , RenrodorApplicationClientBase.CallState.ringback
          , RenrodorApplicationClientBase.CallType.normal
          , reason
          , call_info
          );
        }
      }
      else if (deviceID == CTIConfiguration.PhoneExtension)
      {
        // Own-extension branch: the assignment address's button first, then the device's own
        // button. Each requires an offered or initiated kind of local state, or nothing is
        // updated.
        if ((false == string.IsNullOrEmpty(assignmentAdr)) && (GlobalDataButtonExist(assignmentAdr)))
        {
          // Original Call Received at Agent State Button, alert pattern = ON
          if ((ConnectionState.aOfferedCall == offered_event.LocalConnectionInfo) || (ConnectionState.aRemoteOffer == offered_event.LocalConnectionInfo))
          {
            RenrodorGlobalData.form__.UpdateExtensionCallState(
            offered_event.OfferedConnection.DeviceID
            , assignmentAdr
            , offered_event.OfferedConnection.CallID
            , RenrodorApplicationClientBase.CallState.ring
            , RenrodorApplicationClientBase.CallType.normal
            , reason
            , call_info
            );
          }
          else if ((ConnectionState.aCallInitiated == offered_event.LocalConnectionInfo) || (ConnectionState.aRemoteCallOut == offered_event.LocalConnectionInfo))
          {
            // Transfer / Conference Call Received at Agent State Button, alert pattern = ON
            RenrodorGlobalData.form__.UpdateExtensionCallState(
            offered_event.OfferedConnection.DeviceID
            , assignmentAdr
            , offered_event.OfferedConnection.CallID
            , RenrodorApplicationClientBase.CallState.ringback
            , RenrodorApplicationClientBase.CallType.normal
            , reason
            , call_info
            );
          }
        }
        else if (GlobalDataButtonExist(deviceID))
        {
          // Original Call Received at Agent State Button, alert pattern = ON
          if ((ConnectionState.aOfferedCall == offered_event.LocalConnectionInfo) || (ConnectionState.aRemoteOffer == offered_event.LocalConnectionInfo))
          {
            // Same state-to-result mapping as the assignment button, applied to the device ID's
            // own button.
            RenrodorGlobalData.form__.UpdateExtensionCallState(
            offered_event.OfferedConnection.DeviceID
            , deviceID
            , offered_event.OfferedConnection.CallID
            , RenrodorApplicationClientBase.CallState.ring
            , RenrodorApplicationClientBase.CallType.normal
            , reason
            , call_info
            );
          }
          else if ((ConnectionState.aCallInitiated == offered_event.LocalConnectionInfo) || (ConnectionState.aRemoteCallOut == offered_event.LocalConnectionInfo))
          {
            // Transfer / Conference Call Received at Agent State Button, alert pattern = ON
            RenrodorGlobalData.form__.UpdateExtensionCallState(
            offered_event.OfferedConnection.DeviceID
            , deviceID
            , offered_event.OfferedConnection.CallID
            , RenrodorApplicationClientBase.CallState.ringback
            , RenrodorApplicationClientBase.CallType.normal
            , reason
            , call_info
            );
          }
        }
      }
    }
    #endregion

    #region private members

    /// <summary>
    /// Thin wrapper so the routing code asks the main form whether a button with this name exists.
    /// </summary>
    private static bool GlobalDataButtonExist(string button)
    {
      return RenrodorGlobalData.form__.ButtonExist(button);
    }

    /// <summary>
    /// One static logger shared by all instances, named after this class through the declaring type
    /// of the running method.
    /// </summary>
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    #endregion
  }
}
