using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

// log4net Logging
using log4net;
using log4net.Config;

namespace TorneLio
{
    // Renrodor form business logic
    public partial class RenrodorFormBusinessLogic
    {
        /// <summary>
        /// Returns the first active line button that matches the specified device id and call id, returns null of not active line button matching the request is avaiable.
        /// </summary>
        /// <param name="configuredButtons">Configured buttons</param>
        /// <param name="callsListView">Calls list view</param>
        /// <param name="deviceid">Device id</param>
        /// <param name="callid">Call id</param>
        /// <returns>Returns the first active line button that matches the specified device id and call id, returns null of not active line button matching the request is avaiable.</returns>
        public IConfiguredButtonInterface FindConfiguredButton(List<IConfiguredButtonInterface> configuredButtons,
                                                                 ICallListItemInterface callsListView,
                                                                 string deviceid,
                                                                 string callid)
        {
            // validate parameters
            if (null == configuredButtons) { throw new ArgumentNullException("configured buttons list"); }
            if (null == callsListView)     { throw new ArgumentNullException("calls list view"); }
            if (string.IsNullOrEmpty(deviceid)) { throw new ArgumentNullException("device id"); }
            if (string.IsNullOrEmpty(callid))   { throw new ArgumentNullException("call id"); }

            // find the first active line button configure with the given device id and call id
            IConfiguredButtonInterface button = configuredButtons.Find(x => x.TypeOfButton == XMLButtonType.line_appearance && x.CallID == callid && x.DeviceID == deviceid);

            // if no button is found check the call list view if the call
            if (null == button)
            {
                // If the call is listed, its address picks the button; that button may currently
                // hold another call id or device, so callers cannot assume CallID equals callid.
                CallListItem item = callsListView.FindItemByCallId(callid);

                if (null != item)
                {
                    // Only the first line-appearance button with that address is used when several
                    // share it.
                    button = configuredButtons.Find(x => x.TypeOfButton == XMLButtonType.line_appearance && x.Address == item.AddressId);
                }
            }

            if (null != button)
            {
                log.Debug(String.Format("FindConfiguredButton: found button[id={0},extension='{1}'] button id={2} address={3} current button call id='{4}' current button call state={5}", button.ID, button.Extension, button.ButtonID, button.Address, button.CallID, button.CallState.ToString()));
            }

            // return the configured button
            return button;
        }

        /// <summary>
        /// Returns the first active line button that matches the specified device id and call id, returns null of not active line button matching the request is avaiable.
        /// </summary>
        /// <param name="configuredButtons">Configured buttons</param>
        /// <param name="callsListView">Calls list view</param>
        /// <param name="addressid">Address id</param>
        /// <param name="deviceid">Device id</param>
        /// <param name="callid">Call id</param>
        /// <returns>Returns the first active line button that matches the specified device id and call id, returns null of not active line button matching the request is avaiable.</returns>
        public IConfiguredButtonInterface FindConfiguredButtonAddress(List<IConfiguredButtonInterface> configuredButtons,
                                                                         ICallListItemInterface callsListView,
                                                                         string addressid,
                                                                         string deviceid,
                                                                         string callid)
        {
            // validate parameters
            if (null == configuredButtons) { throw new ArgumentNullException("configured buttons list"); }
            if (null == callsListView) { throw new ArgumentNullException("calls list view"); }
            if (string.IsNullOrEmpty(deviceid)) { throw new ArgumentNullException("device id"); }
            if (string.IsNullOrEmpty(callid)) { throw new ArgumentNullException("call id"); }
            if (string.IsNullOrEmpty(addressid)) { throw new ArgumentNullException("address id"); }

            IConfiguredButtonInterface button = null;
            
            // find the first active line button configure with the given device id and call id - there should be only one assigned with the given call id
            button = configuredButtons.Find(x => x.TypeOfButton == XMLButtonType.line_appearance && x.CallID == callid && x.DeviceID == deviceid);

            // if no button is found check the call list view if the call
            if(null == button)
            {
                CallListItem item = callsListView.FindItemByCallId(callid);

                if(null != item)
                {
                    button = configuredButtons.Find(x => x.TypeOfButton == XMLButtonType.line_appearance && x.Address == item.AddressId);
                }
            }

            // The last fallback matches on the caller's address alone, so it can return a line
            // button whose current call id and device differ from the ones requested.
            if(null == button)
            {
                button = configuredButtons.Find(x => x.TypeOfButton == XMLButtonType.line_appearance && x.Address == addressid);
            }

            if(null != button)
            {
                log.Debug(String.Format("FindConfiguredButtonAddress: found button[id={0},extension='{1}'] button id={2} address={3} current button call id='{4}' current button call state={5}", button.ID, button.Extension, button.ButtonID, button.Address, button.CallID, button.CallState.ToString()));
            }
            
            // return the configured button
            return button;
        }

        /// <summary>
        /// Returns the first button that matches the specified extension, returns null if no match is found.
        /// </summary>
        /// <param name="configuredButtons">Configured buttons</param>
        /// <param name="extension">Extension</param>
        /// <returns>Returns the first line button configured with the specified extension, returns null if no match is found.</returns>
        public IConfiguredButtonInterface FindConfiguredButtonExtension(List<IConfiguredButtonInterface> configuredButtons, string extension)
        {
            // validate parameters
            if (null == configuredButtons) { throw new ArgumentNullException("configured buttons list"); }
            if (string.IsNullOrEmpty(extension)) { throw new ArgumentNullException("extension"); }

            // Only the first match is returned; more buttons on the same extension are ignored,
            // whatever their call state.
            List<IConfiguredButtonInterface> buttons = configuredButtons.FindAll(x => x.Extension == extension && x.TypeOfButton == XMLButtonType.line_appearance);

            if (null == buttons || buttons.Count == 0)
            {
                return null;
            }

            return buttons[0];
        }

        /// <summary>
        /// Returns the optimal line button configured with the specified extension, returns the first line to match the request if not call is active for a configured button with the specified extension , else null .
        /// </summary>
        /// <param name="configuredButtons">Configured buttons</param>
        /// <param name="callsListView">Calls list view</param>
        /// <param name="extension">Extension</param>
        /// <param name="callid">Call id</param>
        /// <returns>Returns the optimal line button configured with the specified extension, returns the first line to match the request if not call is active for a configured button with the specified extension , else null .</returns>
        public IConfiguredButtonInterface FindConfiguredButtonExtension(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string extension, string callid)
        {
            // validate parameters
            if (null == configuredButtons) { throw new ArgumentNullException("configured buttons list"); }
            if (null == callsListView) { throw new ArgumentNullException("calls list view"); }
            if (string.IsNullOrEmpty(extension)) { throw new ArgumentNullException("extension"); }
            if (string.IsNullOrEmpty(callid))    { throw new ArgumentNullException("call id"); }

            IConfiguredButtonInterface button = null;

            // check if the call id is already assigned as the current call id under a line button configured with the specified extension
            log.Debug(String.Format("FindConfiguredButtonExtension: search for item assigned with call id '{0}'...", callid));
            CallListItem item = callsListView.FindItemByCallId(callid);
            if (null != item)
            {
                log.Debug(String.Format("FindConfiguredButtonExtension: found item {0} assigned to extension='{1}' with call id '{2}'", item.AddressId, extension, callid));
                button = configuredButtons.Find(x => x.TypeOfButton == XMLButtonType.line_appearance && x.Address == item.AddressId);
            }

            IConfiguredButtonInterface buttonDefault = null;

            // The result of this lookup decides the path: an empty list falls back to the
            // call-list button found above, a single entry takes the single-button path, and
            // several entries are narrowed by call id and then by the listed address.
            List<IConfiguredButtonInterface> buttons = configuredButtons.FindAll(x => x.TypeOfButton == XMLButtonType.line_appearance && x.Extension == extension);

            // FindAll returns an empty list, not null, when nothing matches, so the Count test is
            // the check that matters.
            if (null == buttons || buttons.Count == 0)
            {
                // With no button configured for the extension, a button reached through the call
                // list is still returned, even though its Extension differs from the one
                // requested.
                if (null != button)
                {
                    log.Debug(String.Format("FindConfiguredButtonExtension: unable to find any button assigned to extension '{0}' found button[id={1},extension='{2}'] button id={3} address={4} current button call id='{5}' current button call state={6}", extension, button.ID, button.Extension, button.ButtonID, button.Address, button.CallID, button.CallState.ToString()));
                    return button;
                }

                log.Error(String.Format("FindConfiguredButtonExtension: Unable to find any configured button in the configured buttons list that is assigned to extension='{0}'", extension));
                return null;   
            }

            log.Debug(String.Format("FindConfiguredButtonExtension: found {0} buttons configured for extension='{1}'", buttons.Count.ToString(), extension));

            // if there is only a single configure button to return return that one
            if (buttons.Count == 1)
            {
                // With exactly one button on the extension, it is the answer unless the call-list
                // lookup found a different button and this one is not carrying the call id; in
                // that case the call-list button wins.
                buttonDefault = buttons[0];
                // Worked case: extension '200' has only button A, call id 'c1' is listed against
                // the address of button B; if A's call id is not 'c1' the method returns B,
                // otherwise A.
                if (null != button && button.ID != buttonDefault.ID && buttonDefault.CallID != callid)
                {
                    log.Debug(String.Format("FindConfiguredButtonExtension: button[id={0},extension='{1}'] does not have the call id '{2}' assigned to it return instead button[id={3},extension='{4}'] button id={5} address={6} current button call id='{7}' current button call state={8}", buttonDefault.ID, buttonDefault.Extension, callid, button.ID, button.Extension, button.ButtonID, button.Address, button.CallID, button.CallState.ToString()));
                    return button;
                }

                log.Debug(String.Format("FindConfiguredButtonExtension: found button[id={0},extension='{1}'] button id={2} address={3} current button call id='{4}' current button call state={5}", buttonDefault.ID, buttonDefault.Extension, buttonDefault.ButtonID, buttonDefault.Address, buttonDefault.CallID, buttonDefault.CallState.ToString()));
                return buttonDefault;
            }

            log.Debug(String.Format("FindConfiguredButtonExtension: search for button configured for extension='{0}' assigned with call id '{1}'...", extension, callid));
            // Always true here, because buttonDefault is only assigned in the single-button
            // branch, which returns before reaching this point.
            if(null == buttonDefault)
            {
                // find the first configured line button with the call id specified as the current call id 
                buttonDefault = buttons.Find(x => x.CallID == callid);
            }

            if (null == buttonDefault)
            {
                log.Debug(String.Format("FindConfiguredButtonExtension: search for item assigned with call id '{0}'...", callid));
                // This repeats the call-list lookup done at the top of the method, but now only
                // buttons on the requested extension are searched, so a listed address on another
                // extension yields null here.
                item = callsListView.FindItemByCallId(callid);
                if (null != item)
                {
                    log.Debug(String.Format("FindConfiguredButtonExtension: found item {0} assigned to extension='{1}' with call id '{2}'", item.AddressId, extension, callid));
                    buttonDefault = buttons.Find(x => x.TypeOfButton == XMLButtonType.line_appearance && x.Address == item.AddressId);
                }
            }

            if(null != buttonDefault)
            {
                log.Debug(String.Format("FindConfiguredButtonExtension: found button[id={0},extension='{1}'] button id={2} address={3} current button call id='{4}' current button call state={5}", buttonDefault.ID, buttonDefault.Extension, buttonDefault.ButtonID, buttonDefault.Address, buttonDefault.CallID, buttonDefault.CallState.ToString()));
            }
            
            // return the optimal configured button
            return buttonDefault;
        }

        /// <summary>
        /// Sets the display text in the renrodor form display text box at the specified index.
        /// </summary>
        /// <param name="displays">Text box displays</param>
        /// <param name="index">Text box display information index by number</param>
        /// <param name="str">Text string to set in the text box display</param>
        public void SetDisplayText(IRenrodorLabel[] displays, uint index, string str)
        {
            // validate parameters and check if controls are available
            if(null == displays)
            {
                log.Error("SetDisplayText: invalid displays");
                throw new ArgumentNullException("displays");
            }

            // The index is 1-based and covers 1 to 3, so displays must hold at least 3 labels;
            // index 1 writes displays[0].
            if (1 > index || 3 < index)
            {
                log.Error(String.Format("SetDisplayText: index {0} is out of range throw IndexOutOfRangeException", index.ToString()));
                throw new System.IndexOutOfRangeException(String.Format("invalid display index (index={0})", index.ToString()));
            }

            log.Debug(String.Format("SetDisplayText(index={0},display='{1}')", index.ToString(), str));

            // update the display text on the form
            displays[index - 1].SetText(str);

            // send display text to connected clients
            RenrodorAsyncListenerSocket.SendDisplay(index, str);
        }

        /// <summary>
        /// Sets the parked extension in the specified park extension text box.
        /// </summary>
        /// <param name="parkTextBox">Park extension text box</param>
        /// <param name="parkExtension">Parked extension</param>
        public void SetParkedExtension(IRenrodorLabel parkTextBox, string parkExtension)
        {
            // validate parameters and check if form controls are available
            if(null == parkTextBox)
            {
                log.Error("SetParkExtension: invalid park extension textbox");
                throw new ArgumentNullException("park extension textbox");
            }

            log.Debug(String.Format("SetParkExtension(parkExtension='{0}')", parkExtension));

                // update the park extension textbox in the form
                parkTextBox.SetText(parkExtension);

                // send if valid park extension to signal request to park call or retrieve call
                if(!string.IsNullOrEmpty(parkExtension))
                {
                    RenrodorAsyncListenerSocket.SendParkInformation(parkExtension, RenrodorApplicationClientBase.ParkState.hold);
                }
        }

        /// <summary>
        /// Sets the connection status bar with the connection state
        /// </summary>
        /// <param name="statusBar">Status bar to update</param>
        /// <param name="status">Connection sttus</param>
        public void SetConnectionStatusBar(IRenrodorStatusStrip statusBar, RenrodorApplicationClientBase.ConnestionStatus status)
        {
            // validate paramters
            if (null == statusBar)
            {
                log.Error("SetConnectionStatusBar: invalid status bar");
                throw new ArgumentNullException("status bar");
            }

            // get the status color
            RenrodorStateColor color = RenrodorGlobalData.ConnectionStatusColor(status);

            // update the connection status control
            statusBar.SetStatusBarText(RenrodorStatusBarPannel.connectionStatus_, status.ToString(), color.Foreground, color.Background);
        }

        /// <summary>
        /// Sets the server status bar.
        /// </summary>
        /// <param name="statusBar">Status bar to update</param>
        /// <param name="server">Server information</param>
        public void SetServerStatusBar(IRenrodorStatusStrip statusBar, string server)
        {
            if (null == statusBar)
            {
                log.Error("SetServerStatusBar: invalid status bar");
                throw new ArgumentNullException("status bar");
            }

            // update the server status control
            statusBar.SetStatusBarText(RenrodorStatusBarPannel.activeServerInformation_, server);
        }

        /// <summary>
        /// Sets the session status bar.
        /// </summary>
        /// <param name="statusBar">Status bar to update</param>
        /// <param name="status">Session state</param>
        public void SetSessionStatusBar(IRenrodorStatusStrip statusBar, RenrodorApplicationClientBase.ApplicationSessionState status)
        {
            if (null == statusBar)
            {
                log.Error("SetSessionStatusBar: invalid status bar");
                throw new ArgumentNullException("status bar");
            }

            // get the status color
            RenrodorStateColor color = RenrodorGlobalData.SessionStatusColor(status);

            // update the session status control
            statusBar.SetStatusBarText(RenrodorStatusBarPannel.sessionStatus_, status.ToString(), color.Foreground, color.Background);
        }

        /// <summary>
        /// Sets the system message status bar.
        /// </summary>
        /// <param name="statusBar">Status bar to update</param>
        /// <param name="messageType">Message type</param>
        /// <param name="message">System message</param>
        public void SetSystemMessageStatusBar(IRenrodorStatusStrip statusBar, MessageType messageType, string message)
        {
            if (null == statusBar)
            {
                log.Error("SetSystemMessageStatusBar: invalid status bar");
                throw new ArgumentNullException("status bar");
            }

            // no not update if the input text is invalid or empty
            if (string.IsNullOrEmpty(message)) { return; }

            // get the status color
            RenrodorStateColor color = RenrodorGlobalData.SystemMessageColor(messageType);

            // update the session status control
            statusBar.SetStatusBarText(RenrodorStatusBarPannel.systemMessage_, message, color.Foreground, color.Background);

            // if the message type is an error or information signal these types of messages
            switch (messageType)
            {
                case MessageType.notification_:
                    RenrodorAsyncListenerSocket.SendNotification(message);
                    break;

                case MessageType.error_:
                    RenrodorAsyncListenerSocket.SendError(message);
                    break;
            }
        }

        /// <summary>
        /// Clears the system message status bar.
        /// </summary>
        /// <param name="statusBar">Status bar to update</param>
        public void ClearSystemMessageStatusBar(IRenrodorStatusStrip statusBar)
        {
            if (null == statusBar)
            {
                log.Error("SetSystemMessageStatusBar: invalid status bar");
                throw new ArgumentNullException("status bar");
            }

            // update status control
            statusBar.SetStatusBarText(RenrodorStatusBarPannel.systemMessage_, string.Empty, Color.Black, Color.Empty);
        }

        /// <summary>
        /// Updates the total calls in queue in the total calls in queue textbox.
        /// </summary>
        /// <param name="totalCallsInQueue">Total calls in queue textbox</param>
        /// <param name="listview">Calls in queue list view</param>
        /// <param name="queueId">To name to update</param>
        /// <param name="calls">Calls waiting information for the specified queue</param>
        public void UpdateCallsInQueue(IRenrodorLabel totalCallsInQueue, ICallsInQueueListView listview, string queueId, int calls)
        {
            // validate parameters and check if form controls are available
            if(null == listview)
            {
                log.Error("UpdateCallsInQueue: invalid calls in queue list");
                throw new ArgumentNullException("calls in queue list");
            }

            if(null == totalCallsInQueue)
            {
                log.Error("UpdateCallsInQueue: invalid total calls in queue textbox");
                throw new ArgumentNullException("total calls in queue textbox");
            }

            // update the list view with the given values
            listview.UpdateCallsInQueue(queueId, calls);

            // pass updated queue and call count to connected clients
            RenrodorAsyncListenerSocket.SendCallsInQueue(queueId, calls);
            
                // get the total calls in queue
                int nTotalCallsInQueue = listview.TotalCallsInQueue();

                // update the total calls in queue in the total calls in queue textbox
                totalCallsInQueue.SetText(nTotalCallsInQueue.ToString());

                // pass updated total call in queues to connected clients
                RenrodorAsyncListenerSocket.SendCallsInQueue("TotalCallsInQueue", nTotalCallsInQueue);
        }

        /// <summary>
        /// Finds the first active line button in the configured buttons list .
        /// </summary>
        /// <param name="configuredButtons">Configured buttons</param>
        /// <returns>Returns the first active line button in the configured buttons list</returns>
        public IConfiguredButtonInterface FindActiveLineButton(List<IConfiguredButtonInterface> configuredButtons)
        {
            // validate parameters
            if(null == configuredButtons) 
            {
                log.Error("FindActiveLineButton: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list"); 
            }

            // first try to find a button in an error or busy state ; after that try to find a button dialing or connecting and finaly check for established call
            IConfiguredButtonInterface button = configuredButtons.Find(x => x.TypeOfButton == XMLButtonType.line_appearance && (x.CallState == RenrodorApplicationClientBase.CallState.busy || x.CallState == RenrodorApplicationClientBase.CallState.error) && !string.IsNullOrEmpty(x.CallID));

            if (null == button)
            {
                button = configuredButtons.Find(x => x.TypeOfButton == XMLButtonType.line_appearance && (x.CallState == RenrodorApplicationClientBase.CallState.dialing || x.CallState == RenrodorApplicationClientBase.CallState.dialtone || x.CallState == RenrodorApplicationClientBase.CallState.proceeding || x.CallState == RenrodorApplicationClientBase.CallState.ringback) && !string.IsNullOrEmpty(x.CallID));
            }

            if (null == button)
            {
                button = configuredButtons.Find(x => x.TypeOfButton == XMLButtonType.line_appearance && (x.CallState == RenrodorApplicationClientBase.CallState.connected || x.CallState == RenrodorApplicationClientBase.CallState.conferenced) && !string.IsNullOrEmpty(x.CallID));
            }

            return button;
        }

        /// <summary>
        /// Finds the first active line that matches the specified call state.
        /// </summary>
        /// <param name="configuredButtons">Configured buttons</param>
        /// <param name="state">Call state</param>
        /// <returns>Returns the first active line that matches the specified call state</returns>
        public IConfiguredButtonInterface FindLineButtonCallState(List<IConfiguredButtonInterface> configuredButtons, RenrodorApplicationClientBase.CallState state)
        {
            // validate parameters
            if (null == configuredButtons)
            {
                log.Error("FindLineButtonCallState: invalid configured buttons list");
                throw new ArgumentNullException("configured buttons list"); 
            }

            // Idle and unknown are refused, presumably because idle buttons carry no call id and
            // the search below requires one.
            if(RenrodorApplicationClientBase.CallState.idle == state || RenrodorApplicationClientBase.CallState.unknown == state)
            {
                log.Error(String.Format("FindLineButtonCallState: {0} is not a supported call state to search throw ArgumentException", state.ToString()));
                throw new ArgumentException(String.Format("{0} is not a supported call state to search", state.ToString()));
            }
            
            log.Debug(String.Format("FindLineButtonCallState(state={0})", state.ToString()));
            
            // find the first from the list that has an active call for the specified state
            return configuredButtons.Find(x => x.TypeOfButton == XMLButtonType.line_appearance && x.CallState == state && !string.IsNullOrEmpty(x.CallID));
        }

        /// <summary>
        /// Finds an active item from the call list view, returns null if no item match is found .
        /// </summary>
        /// <param name="callsListView">Calls list view</param>
        /// <returns>Returns an active call list item, retunrs null if no item match is found</returns>
        public CallListItem FindActiveCall(ICallListItemInterface callsListView)
        {
            // validate parameters
            if(null == callsListView)
            {
                log.Error("FindActiveCall: invalid calls list view");
                throw new ArgumentNullException("calls list view"); 
            }

            CallListItem item = null;

            // try to find a call in the list view with a call state of error or busy, dialing or dialtone, ringback or connected
            if(callsListView.CallListItemCount > 0)
            {
                // Priority runs error, busy, dialing, dialtone, proceeding, ringback, connected,
                // conferenced; each state is searched across the whole list before the next, so an
                // item in error beats an earlier connected item.
                item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.error);

                if (null == item)
                {
                    item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.busy);
                }

                if (null == item)
                {
                    item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.dialing);
                }
                
                if(null == item)
                {
                    item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.dialtone);
                }

                if(null == item)
                {
                    item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.proceeding);
                }

                if(null == item)
                {
                    item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.ringback);
                }

                if(null == item)
                {
                    item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.connected);
                }

                if (null == item)
                {
                    item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.conferenced);
                }

                if(null != item)
                {
                    log.Debug(String.Format("FindActiveCall: found item[call='{0}',device='{1}'] call state = {2}", item.CallId, item.DeviceId, item.CallState.ToString())); 
                }
            }

            return item;
        }

        /// <summary>
        /// Finds the item in the call list view that matched the specified call state
        /// </summary>
        /// <param name="callsListView">Calls list view</param>
        /// <param name="state">Call state</param>
        /// <returns>Returns the item in the call list view that matched the specified call state, null is no item is found</returns>
        public CallListItem FindListViewCallState(ICallListItemInterface callsListView, RenrodorApplicationClientBase.CallState state)
        {
            // validate parameters
            if(null == callsListView)
            {
                log.Error("FindListViewCallState: invalid calls list view");
                throw new ArgumentNullException("calls list view"); 
            }
            
            log.Debug(String.Format("FindListViewCallState(state={0})", state.ToString()));
            
            CallListItem item = callsListView.FindItemByCallState(state);
            if(null != item)
            {
                log.Debug(String.Format("FindListViewCallState: found item[call='{0}',device='{1}'] call state = {2}", item.CallId, item.DeviceId, item.CallState.ToString()));
            }
            
            return item;
        }

        /// <summary>
        /// Resets the consultation call information thus preparting a new consultation call sequence.
        /// </summary>
        public void ResetConsultationCall()
        {
            // All three values are cleared together so that no part of a previous consultation
            // carries into the next one.
            OriginalConsultationCall = string.Empty;
            ConsultationCall = string.Empty;
            OriginalLine = string.Empty;
        }

        /// <summary>
        /// Gets the address id associated with the specified call id.
        /// </summary>
        /// <param name="configuredButtons">Configured buttons</param>
        /// <param name="callsListView">Calls list view</param>
        /// <param name="callId">Call id</param>
        /// <returns>Returns the address id associated with the specified call id, returns an empty string if no match is found</returns>
        public string GetAddressIdFromCallId(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string callId)
        {
            // validate parameters
            if (null == configuredButtons) { throw new ArgumentNullException("configured buttons list"); }
            if (null == callsListView) { throw new ArgumentNullException("calls list view"); }
            if (string.IsNullOrEmpty(callId)) { throw new ArgumentNullException("call id"); }

            // first try the call info list view
            CallListItem item = callsListView.FindItemByCallId(callId);
            if (null != item)
            {
                return item.AddressId;
            }

            // if call is not found in the call information list view check the configured buttons
            IConfiguredButtonInterface button = configuredButtons.Find(x => x.CallID == callId);
            if (null != button)
            {
                return button.Address;
            }

            // An empty string, not null, means not found.
            return string.Empty;
        }

        /// <summary>
        /// Gets the extension associated with the specified call id.
        /// </summary>
        /// <param name="configuredButtons">Configured buttons</param>
        /// <param name="callsListView">Calls list view</param>
        /// <param name="callId">Call id</param>
        /// <returns>Returns the extension associated with the specified call id, returns an empty string if no extension match is found</returns>
        public string GetExtensionFromCallId(List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string callId)
        {
            // validate parameters
            if (null == configuredButtons) { throw new ArgumentNullException("configured buttons list"); }
            if (null == callsListView) { throw new ArgumentNullException("calls list view"); }
            if (string.IsNullOrEmpty(callId)) { throw new ArgumentNullException("call id"); }

            IConfiguredButtonInterface button = null;

            // first try the call info list view
            CallListItem item = callsListView.FindItemByCallId(callId);

            if (null == item)
            {
                button = configuredButtons.Find(x => x.CallID == callId);
            }
            else
            {
                // A listed call's extension comes from the first button of any type on its
                // address, regardless of that button's current call id.
                button = configuredButtons.Find(x => x.Address == item.AddressId);
            }

            if (null != button)
            {
                return button.Extension;
            }

            // An empty string is returned both when nothing matches and when the matched button
            // has an empty extension.
            return string.Empty;
        }
    }
}
