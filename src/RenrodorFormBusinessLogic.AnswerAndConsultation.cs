/*
 * Turns answer, consultation, conference, transfer and park requests into calls on the shared CTI
 * adapter held in RenrodorGlobalData. Each public Handle method clears its error text and forwards
 * to a worker method. A worker checks its arguments, resolves the target call from a configured
 * button (matched by Address) and/or a call-list item (matched by call id or state), checks that
 * call's state, and then calls the adapter. An address or call id that is null, empty or "0"
 * counts as not given. Starting a consultation records OriginalLine and OriginalConsultationCall,
 * while cancel, conference and transfer need both OriginalConsultationCall and ConsultationCall
 * set and present in the call list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Renrodor_CSTA2OAI;
using log4net;
using TorneLio.Properties;
using System.Xml.Serialization;
using Renrodor.Park.WebApiClient;
using Renrodor.Park.Common;

namespace TorneLio
{
	/// <summary>
	/// This is the business logic required to deal with button and bridge logic.
	/// </summary>
	public partial class RenrodorFormBusinessLogic
	{
		/// <summary>
		/// Answers a call chosen by address id, call id or both. For example, with addressId "A1"
		/// and no call id, the button whose Address is "A1" is taken, along with the ringing list
		/// item on that line. If such an item exists, its call id must equal the button's CallID.
		/// If it does not, the button's own state and ids are used. The method returns true without
		/// calling the adapter when the call is already connected.
		/// </summary>
		private bool answerRequest(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView
			, string addressId
			, string callId
			, out string err_msg)
		{
			// An out parameter must be assigned on every path, including the early returns and the
			// catch below.
			err_msg = string.Empty;
			log.Debug(string.Format("answerRequest(addressId='{0}',callId='{1}')", addressId, callId));

			try
			{
				// validate input parameters
				if (configuredButtons == null)
				{
					log.Error(string.Format("answerRequest: invalid configured buttons list"));
					// The exceptions thrown during validation are caught by this method's own
					// catch, so the caller gets false and a message built from the exception
					// rather than an exception.
					throw new ArgumentNullException("configured buttons list");
				}
				if (callsListView == null)
				{
					log.Error(string.Format("answerRequest: invalid calls list view"));
					throw new ArgumentNullException("calls list view");
				}

				// The adapter is a shared global, so it is checked before any lookup; nothing is
				// read or sent without it.
				if (RenrodorGlobalData.cti_interface__ == null)
				{
					log.Error(string.Format("answerRequest: invalid CTI adapter object"));
					throw new NullReferenceException("invalid CTI adapter object");
				}

				// The call is rejected only when both identifiers are missing, with "0" treated
				// like empty. For example, addressId "0" with callId "17" goes on to the call-id
				// lookup.
				if (string.IsNullOrEmpty(addressId) || (addressId == "0"))
				{
					if (string.IsNullOrEmpty(callId) || (callId == "0"))
					{
						log.Debug(string.Format("answerRequest: invalid parameter both address id and call id is not defined"));
						err_msg = "invalid parameters";
						return false;
					}
				}

				RenrodorApplicationClientBase.CallState callState = RenrodorApplicationClientBase.CallState.unknown;
				IConfiguredButtonInterface button = null;
				CallListItem item = null;
				if (!string.IsNullOrEmpty(addressId) && addressId != "0")
				{
					log.Debug(string.Format("answerRequest: search for button with address id '{0}' in the configured button list...", addressId));
					// Find returns the first button with a matching Address, so if two buttons
					// share an address only the first is used.
					button = configuredButtons.Find(x => x.Address == addressId);
					if (button == null)
					{
						log.Error(string.Format("answerRequest: Unable to find the requested button address id '{0}' in the configured button list", addressId));
						err_msg = "invalid address id";
						return false;
					}

					// The ringing call on this button's line is taken, unless the call id is "0";
					// a named call id is looked up in the call list just below and replaces this
					// result.
					if (string.IsNullOrEmpty(callId) || (callId != "0"))
					{
						// This may return null when the line has nothing ringing; the button's own
						// fields are then used below.
						item = callsListView.FindItemByAddressIdAndCallState(button.Address, RenrodorApplicationClientBase.CallState.ring);
					}
				}

				// A named call id must exist in the list even when a button was found. Its item
				// replaces any ringing item found for the button.
				if (!string.IsNullOrEmpty(callId) && callId != "0")
				{
					log.Debug(string.Format("answerRequest: search for call id '{0}' in the calls list view...", callId));
					item = callsListView.FindItemByCallId(callId);
					if (item == null)
					{
						log.Error(string.Format("answerRequest: Unable to find the requested call id '{0}' in the calls list view", callId));
						err_msg = "invalid call id";
						return false;
					}
				}

				string c_id = string.Empty;
				string d_id = string.Empty;
				// When both sources are known they must describe the same call. For example,
				// button CallID "5" with item CallId "7" fails with a mismatch message.
				if (item != null && button != null)
				{
					if (button.CallID != item.CallId)
					{
						log.Error(string.Format("answerRequest: the requested button call id '{0}' does not match the requested item call id '{1}'", button.CallID, item.CallId));
						err_msg = "requested button call id does not match the requested call id";
						return false;
					}
					callState = item.CallState;
					c_id = item.CallId;
					d_id = item.DeviceId;
				}
				else if (button != null)
				{
					// This branch is reached when the button's line had no ringing item, or when
					// callId was "0".
					callState = button.CallState;
					c_id = button.CallID;
					d_id = button.DeviceID;
				}
				else if (item != null)
				{
					// This branch is reached only when no address was given, so the call id alone
					// identifies the call.
					callState = item.CallState;
					c_id = item.CallId;
					d_id = item.DeviceId;
				}

				// An already connected call counts as success, so a repeated answer request
				// becomes a no-op and sends nothing to the adapter.
				if (callState == RenrodorApplicationClientBase.CallState.connected)
				{
					log.Debug(string.Format("answerRequest: call id '{0}' is already in the connected state exit function with no error", c_id));
					return true;
				}

				// Only ringing, bridged and queued calls can be answered. A state left at unknown
				// also fails here.
				if (callState != RenrodorApplicationClientBase.CallState.ring && callState != RenrodorApplicationClientBase.CallState.bridged && callState != RenrodorApplicationClientBase.CallState.queued)
				{
					log.Error(string.Format("answerRequest: call id '{0}' call state = {1} is not a valid state for answer", c_id, callState.ToString()));
					err_msg = "invalid call state";
					return false;
				}

				log.Debug(string.Format("answerRequest: calling CTI interface answer call[call='{0}',device='{1}'] call state = {2}", c_id, d_id, callState.ToString()));
				// The adapter's outcome is not inspected, so true means the request was sent.
				RenrodorGlobalData.cti_interface__.AnswerCall(c_id, d_id);

				return true;
			}
			catch (Exception ex)
			{
				// Every exception, including the validation ones above, becomes false plus a
				// message that carries the exception type and text.
				err_msg = string.Format("Unable to answer {0} = {1}", ex.GetType().ToString(), ex.Message);
				log.Error(string.Format("answerRequest: {0} = {1}", ex.GetType().ToString(), ex.Message));
			}
			return false;
		}

		/// <summary>
		/// Public entry point for cancelling a consultation. The worker only null-checks the button
		/// list and does not otherwise use it.
		/// </summary>
		public bool HandleCancelConsultationCallRequest(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView
			, out string err_msg)
		{
			err_msg = string.Empty;

			return cancelConsultationCallRequest(configuredButtons, callsListView, out err_msg);
		}

		/// <summary>
		/// Cancels the consultation whose ids are stored in OriginalConsultationCall and
		/// ConsultationCall. Both must be non-empty and both calls must still be in the call list.
		/// Their ids, devices and current states are then passed to the adapter. Nothing in this
		/// method clears the stored ids.
		/// </summary>
		private bool cancelConsultationCallRequest(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView
			, out string err_msg)
		{
			err_msg = string.Empty;
			try
			{
				// validate input parameters
				if (configuredButtons == null)
				{
					log.Error(string.Format("cancelConsultationCallRequest: invalid configured buttons list"));
					throw new ArgumentNullException("configured buttons list");
				}
				if (callsListView == null)
				{
					log.Error(string.Format("cancelConsultationCallRequest: invalid calls list view"));
					throw new ArgumentNullException("calls list view");
				}

				if (RenrodorGlobalData.cti_interface__ == null)
				{
					log.Error(string.Format("cancelConsultationCallRequest: invalid CTI adapter object"));
					throw new NullReferenceException("invalid CTI adapter object");
				}

				// The stored ids are checked before the list lookups, so a consultation that was
				// never started is reported as "invalid function state" rather than as a lookup
				// failure.
				if (string.IsNullOrEmpty(OriginalConsultationCall))
				{
					log.Debug(string.Format("cancelConsultationCallRequest: invalid function state the original call used to start the consultation is not defined"));
					err_msg = "invalid function state";
					return false;
				}

				if (string.IsNullOrEmpty(ConsultationCall))
				{
					log.Debug(string.Format("cancelConsultationCallRequest: invalid function state the consultation call is not defined"));
					err_msg = "invalid function state";
					return false;
				}

				// The lookup uses the stored id. If the list no longer holds that call, the cancel
				// fails without reaching the adapter.
				CallListItem original_call = callsListView.FindItemByCallId(OriginalConsultationCall);
				if (original_call == null)
				{
					log.Error(string.Format("cancelConsultationCallRequest: Unable to find the original call '{0}' in the calls list view", OriginalConsultationCall));
					err_msg = "invalid original call id";
					return false;
				}

				CallListItem consult_call = callsListView.FindItemByCallId(ConsultationCall);
				if (consult_call == null)
				{
					log.Error(string.Format("cancelConsultationCallRequest: Unable to find the consultation call '{0}' in the calls list view", ConsultationCall));
					err_msg = "invalid consult call id";
					return false;
				}
				// The states come from the list items at this moment. True is returned once the
				// request is sent; the adapter's outcome is not inspected.
				RenrodorGlobalData.cti_interface__.CancelConsultCall(original_call.CallId, original_call.DeviceId, original_call.CallState
											, consult_call.CallId, consult_call.DeviceId, consult_call.CallState);

				return true;
			}
			catch (Exception ex)
			{
				err_msg = string.Format("Unable to cancel consultation call {0} = {1}", ex.GetType().ToString(), ex.Message);
				log.Error(string.Format("cancelConsultationCallRequest: {0} = {1}", ex.GetType().ToString(), ex.Message));
			}
			return false;
		}

		/// <summary>
		/// Public entry point; its worker completeConferenceCallRequest is public as well, so
		/// either can be called.
		/// </summary>
		public bool HandleCompleteConferenceCallRequest(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView
			, out string err_msg)
		{
			err_msg = string.Empty;

			return completeConferenceCallRequest(configuredButtons, callsListView, out err_msg);
		}

		/// <summary>
		/// Joins the original call and the consultation call into a conference. The preconditions
		/// are the same as for cancel. Unlike cancel, the result and err_msg come from the
		/// adapter's CompleteConferenceCall.
		/// </summary>
		public bool completeConferenceCallRequest(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView
			, out string err_msg)
		{
			err_msg = string.Empty;
			try
			{
				// validate input parameters
				if (configuredButtons == null)
				{
					log.Error(string.Format("completeConferenceCallRequest: invalid configured buttons list"));
					throw new ArgumentNullException("configured buttons list");
				}
				if (callsListView == null)
				{
					log.Error(string.Format("completeConferenceCallRequest: invalid calls list view"));
					throw new ArgumentNullException("calls list view");
				}

				if (RenrodorGlobalData.cti_interface__ == null)
				{
					log.Error(string.Format("completeConferenceCallRequest: invalid CTI adapter object"));
					throw new NullReferenceException("invalid CTI adapter object");
				}

				// These failures return messages naming the missing call, unlike cancel's "invalid
				// function state".
				if (string.IsNullOrEmpty(OriginalConsultationCall))
				{
					log.Debug(string.Format("completeConferenceCallRequest: invalid function state the original call used to start the consultation is not defined"));
					err_msg = "invalid original call";
					return false;
				}

				if (string.IsNullOrEmpty(ConsultationCall))
				{
					log.Debug(string.Format("completeConferenceCallRequest: invalid function state the consultation call is not defined"));
					err_msg = "invalid consultation call";
					return false;
				}

				CallListItem original_call = callsListView.FindItemByCallId(OriginalConsultationCall);
				if (original_call == null)
				{
					log.Error(string.Format("completeConferenceCallRequest: Unable to find the original call '{0}' in the calls list view", OriginalConsultationCall));
					err_msg = "invalid original call id";
					return false;
				}

				CallListItem consult_call = callsListView.FindItemByCallId(ConsultationCall);
				if (consult_call == null)
				{
					log.Error(string.Format("completeConferenceCallRequest: Unable to find the consultation call '{0}' in the calls list view", ConsultationCall));
					err_msg = "invalid consultation call";
					return false;
				}

				// The adapter writes err_msg through the out argument, replacing the empty value
				// set above.
				return RenrodorGlobalData.cti_interface__.CompleteConferenceCall(original_call.CallId, original_call.DeviceId, original_call.CallState
											, consult_call.CallId, consult_call.DeviceId, consult_call.CallState, out err_msg);
			}
			catch (Exception ex)
			{
				err_msg = string.Format("Unable to complete the conference {0} = {1}", ex.GetType().ToString(), ex.Message);
				log.Error(string.Format("completeConferenceCallRequest: {0} = {1}", ex.GetType().ToString(), ex.Message));
			}
			return false;
		}

		/// <summary>
		/// Public entry point for parking a call at parkExtension; parkMessage is optional.
		/// </summary>
		public bool HandleCompleteParkRequest(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView, string addressId
			, string callId, string parkExtension, string parkMessage, out string err_msg)
		{
			err_msg = string.Empty;

			return completeParkRequest(configuredButtons, callsListView, addressId, callId, parkExtension, parkMessage, out err_msg);
		}
		
		/// <summary>
		/// Parks a connected call at parkExtension. The call is chosen in this order. With neither
		/// id given, a connected item from the list and its button are used. With an address, that
		/// button is used, plus its connected item when no call id is named. With a call id, the
		/// item with that id is used. Item values win over button values. The park then goes either
		/// straight through the adapter or through a single-step transfer plus a parking-lot
		/// update, depending on CTIConfiguration.ParkinglotURI.
		/// </summary>
		private bool completeParkRequest(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView, string addressId
			, string callId, string parkExtension, string parkMessage, out string err_msg)
		{
			err_msg = string.Empty;

			try
			{
				// validate input parameters
				if (configuredButtons == null)
				{
					log.Error(string.Format("completeParkRequest: invalid configured buttons list"));
					throw new ArgumentNullException("configured buttons list");
				}
				if (callsListView == null)
				{
					log.Error(string.Format("completeParkRequest: invalid calls list view"));
					throw new ArgumentNullException("calls list view");
				}

				// The extension is required before the adapter is checked. An empty extension
				// throws, and the catch below turns that into false.
				if (string.IsNullOrEmpty(parkExtension))
				{
					log.Error(string.Format("completeParkRequest: invalid park extension"));
					throw new ArgumentNullException("park extension");
				}

				if (RenrodorGlobalData.cti_interface__ == null)
				{
					log.Error(string.Format("completeParkRequest: invalid CTI adapter object"));
					throw new NullReferenceException("invalid CTI adapter object");
				}

				IConfiguredButtonInterface button = null;
				CallListItem item = null;
				if (string.IsNullOrEmpty(addressId) || (addressId == "0"))
				{
					if (string.IsNullOrEmpty(callId) || (callId == "0"))
					{
						log.Debug(string.Format("completeParkRequest: search for a connected call state..."));
						// When neither id is given, any connected call in the list is taken. A
						// list with no connected call fails with a user-facing message.
						item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.connected);
						if (item == null)
						{
							log.Error(string.Format("completeParkRequest: Unable to find a connected call state in the calls list view"));
							err_msg = "Unable to find an active call to park";
							return false;
						}
						log.Debug(string.Format("completeParkRequest: found a connected call state item[call='{0}',device='{1}',address='{2}']", item.CallId, item.DeviceId, item.AddressId));
						// The button may remain null here; the list item alone is enough to
						// continue.
						button = configuredButtons.Find(x => x.Address == item.AddressId);
					}
				}

				// This block runs only when an address is given, which is exactly when the
				// auto-selection above was skipped.
				if (!string.IsNullOrEmpty(addressId) && addressId != "0" && button == null)
				{
					log.Debug(string.Format("completeParkRequest: search for button assigned to address id '{0}' in the configured buttons list", addressId));
					button = configuredButtons.Find(x => x.Address == addressId);

					if (button == null)
					{
						log.Error(string.Format("completeParkRequest: Unable to find a button with the requested address id '{0}' in the configured buttons list", addressId));
						err_msg = "invalid address id";
						return false;
					}

					if (string.IsNullOrEmpty(callId) || (callId == "0"))
					{
						// This may return null, and then the button's own fields are used below.
						item = callsListView.FindItemByAddressIdAndCallState(button.Address, RenrodorApplicationClientBase.CallState.connected);
					}
				}

				// The item == null guard lets a named call id run even when an address was given.
				// For example, with addressId "A1" and callId "9", button A1 is found and the item
				// with id 9 is then used. No check ties that item to the button here.
				if (!string.IsNullOrEmpty(callId) && callId != "0" && item == null)
				{
					log.Debug(string.Format("completeParkRequest: search for call id '{0}' in the calls list view", callId));
					item = callsListView.FindItemByCallId(callId);
					if (item == null)
					{
						log.Error(string.Format("completeParkRequest: Unable to find the requested call id '{0}' in the calls list view", callId));
						err_msg = "invalid call id";
						return false;
					}
				}

				string line = string.Empty;
				string c_id = string.Empty;
				string d_id = string.Empty;
				RenrodorApplicationClientBase.CallState callState = RenrodorApplicationClientBase.CallState.unknown;

				// The item is preferred over the button, so the line comes from the item's
				// AddressId whenever an item was found.
				if (item != null)
				{
					callState = item.CallState;
					c_id = item.CallId;
					d_id = item.DeviceId;
					line = item.AddressId;
				}
				else if(button != null)
				{
					callState = button.CallState;
					c_id = button.CallID;
					d_id = button.DeviceID;
					line = button.Address;
				}
				else
				{
					log.Error(string.Format("completeParkRequest: invalid parameters"));
					err_msg = "invalid parameters";
					return false;
				}

				// Only a connected call can be parked.
				if(callState != RenrodorApplicationClientBase.CallState.connected)
				{
					log.Error(string.Format("completeParkRequest: call id '{0}' line {1} call state = {2} is not a valid state for complete park", c_id, line, callState.ToString()));
					err_msg = "invalid call state";
					return false;
				}

				// An empty ParkinglotURI selects the direct park through the adapter. Otherwise
				// the call is single-step transferred, and the parking-lot service may be updated
				// first.
				if (string.IsNullOrEmpty(CTIConfiguration.ParkinglotURI))
				{ // no parking lot screen
					// The device id is required only on this direct path.
					if (string.IsNullOrEmpty(d_id))
					{
						log.Error(string.Format("completeParkRequest: invalid device id for call id '{0}' line {1}", c_id, line));
						err_msg = "invalid device id";
						return false;
					}

					log.Debug(string.Format("completeParkRequest: calling CTI interface complete park(call='{0}',device='{1}',parkExtension='{2}')", c_id, d_id, parkExtension));
					RenrodorGlobalData.cti_interface__.CompletePark(c_id, d_id, parkExtension);
				}
				else
				{ // build park screen
					// When a message is given, the slot returned by the service is merged into
					// park_slots__, keyed by ParkAddress and SiteName. An existing entry gets
					// State, ParkTime and SessionInfo copied; otherwise the slot is added.
					if (!string.IsNullOrEmpty(parkMessage))
					{ // update parking lot web service
						log.Debug(string.Format("completeParkRequest: calling parking lot client UpdateParkInfo(parkExtension='{0}',message='{1}')", parkExtension, parkMessage));
						// Any text the service writes into err_msg stays there even when the
						// method goes on to return true.
						ParkSlot slot = parkinglotClient__.UpdateParkInfo(parkExtension, parkMessage, out err_msg);
						ParkSlot local_slot = park_slots__.Find(x => (x.ParkAddress == slot.ParkAddress) && (x.SiteName == slot.SiteName));
						if (local_slot == null)
						{
							park_slots__.Add(slot);
						}
						else
						{
							local_slot.State = slot.State;
							local_slot.ParkTime = slot.ParkTime;
							local_slot.SessionInfo = slot.SessionInfo;
						}
					}

					log.Debug(string.Format("completeParkRequest: calling CTI interface single-step-transfer park call[call='{0}',address={1},device='{2}'] to parkExtension='{3}'", c_id, line, d_id, parkExtension));
					// The transfer passes the park_ function to the adapter. The device id is not
					// checked on this path.
					RenrodorGlobalData.cti_interface__.SingleStepTransferToParkExtension(c_id, d_id, parkExtension, ParkingLotFunctionEnum.park_);

					// The parked call is recorded as OriginalConsultationCall and OriginalLine
					// only when the adapter reports a transfer call id.
					// completeSingleStepTransferParkCall reads these values, and
					// consultationCallRequest refuses to start while they are set.
					if(!string.IsNullOrEmpty(RenrodorGlobalData.cti_interface__.SingleStepTransferParkCallId))
					{
						OriginalLine = line;
						OriginalConsultationCall = c_id;
						log.Debug(string.Format("completeParkRequest: Set OriginalConsultationCall = '{0}' OriginalLine='{1}'", c_id, OriginalLine));
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				err_msg = string.Format("Unable to perform complete park {0} = {1}", ex.GetType().ToString(), ex.Message);
				log.Error(string.Format("completeParkRequest: {0} = {1}", ex.GetType().ToString(), ex.Message));
			}
			return false;
		}

		/// <summary>
		/// Public entry point for completing a transfer between the stored original and
		/// consultation calls.
		/// </summary>
		public bool HandleCompleteTransferCallRequest(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView, out string err_msg)
		{
			err_msg = string.Empty;

			return completeTransferCallRequest(configuredButtons, callsListView, out err_msg);
		}

		/// <summary>
		/// Completes the transfer between the stored original call and the consultation call. The
		/// preconditions are the same as for cancel and conference, and the result and err_msg come
		/// from the adapter's CompleteTransferCall.
		/// </summary>
		private bool completeTransferCallRequest(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView, out string err_msg)
		{
			err_msg = string.Empty;

			try
			{
				// The stored ids are logged before validation, so the log shows them even when the
				// request is rejected.
				log.Debug(string.Format("completeTransferCallRequest: original call = '{0}' original line = {1} consultation call = '{2}'"
					, OriginalConsultationCall, OriginalLine, ConsultationCall));

				// validate input parameters
				if (configuredButtons == null)
				{
					log.Error(string.Format("completeTransferCallRequest: invalid configured buttons list"));
					throw new ArgumentNullException("configured buttons list");
				}
				if (callsListView == null)
				{
					log.Error(string.Format("completeTransferCallRequest: invalid calls list view"));
					throw new ArgumentNullException("calls list view");
				}

				if (RenrodorGlobalData.cti_interface__ == null)
				{
					log.Error(string.Format("completeTransferCallRequest: invalid CTI adapter object"));
					throw new NullReferenceException("invalid CTI adapter object");
				}

				if (string.IsNullOrEmpty(OriginalConsultationCall))
				{
					log.Error(string.Format("completeTransferCallRequest: invalid function state the original call used to start the consultation is not defined"));
					err_msg = "invalid function state";
					return false;
				}

				if (string.IsNullOrEmpty(ConsultationCall))
				{
					log.Error(string.Format("completeTransferCallRequest: invalid function state the consultation call is not defined"));
					err_msg = "invalid function state";
					return false;
				}

				CallListItem original_call = callsListView.FindItemByCallId(OriginalConsultationCall);
				if (original_call == null)
				{
					log.Error(string.Format("completeTransferCallRequest: Unable to find the original call '{0}' in the calls list view", OriginalConsultationCall));
					err_msg = "invalid original call id";
					return false;
				}

				CallListItem consult_call = callsListView.FindItemByCallId(ConsultationCall);
				if (consult_call == null)
				{
					log.Error(string.Format("completeTransferCallRequest: Unable to find the consultation call '{0}' in the calls list view", ConsultationCall));
					err_msg = "invalid consult call id";
					return false;
				}

				return RenrodorGlobalData.cti_interface__.CompleteTransferCall(original_call.CallId, original_call.DeviceId, original_call.CallState
											, consult_call.CallId, consult_call.DeviceId, consult_call.CallState, out err_msg);
			}
			catch (Exception ex)
			{
				err_msg = string.Format("Unable to complete the transfer {0} = {1}", ex.GetType().ToString(), ex.Message);
				log.Error(string.Format("completeTransferCallRequest: {0} = {1}", ex.GetType().ToString(), ex.Message));
			}
			return false;
		}

		/// <summary>
		/// Finishes a park done by single-step transfer, using the ids recorded by
		/// completeParkRequest and ConsultationCall. The consultation call is passed first and the
		/// original call second, matching the active and held roles in the log line. The button
		/// list and the adapter are not checked here, so a null list or adapter surfaces as a
		/// caught exception and a false result.
		/// </summary>
		private bool completeSingleStepTransferParkCall(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView, out string err_msg)
		{
			err_msg = string.Empty;

			try
			{
				log.Debug(string.Format("completeSingleStepTransferParkCall: original call = {0} consultation call = {1}", OriginalConsultationCall, ConsultationCall));

				// Both stored ids must be set. Each missing id gives its own message, and the
				// method returns before any list lookup.
				if (string.IsNullOrEmpty(OriginalConsultationCall))
				{
					log.Debug(string.Format("completeSingleStepTransferParkCall: invalid function state the original call used to start the consultation is not defined"));
					err_msg = "invalid original call id";
					return false;
				}

				if (string.IsNullOrEmpty(ConsultationCall))
				{
					log.Debug(string.Format("completeSingleStepTransferParkCall: invalid function state the consultation call is not defined"));
					err_msg = "invalid consultation call id";
					return false;
				}

				CallListItem original_call = callsListView.FindItemByCallId(OriginalConsultationCall);
				if (original_call == null)
				{
					log.Error(string.Format("completeSingleStepTransferParkCall: Unable to find the original call '{0}' in the calls list view", OriginalConsultationCall));
					err_msg = "invalid original call";
					return false;
				}

				CallListItem consult_call = callsListView.FindItemByCallId(ConsultationCall);
				if (consult_call == null)
				{
					log.Error(string.Format("completeSingleStepTransferParkCall: Unable to find the consultation call '{0}' in the calls list view", ConsultationCall));
					err_msg = "invalid consultation call";
					return false;
				}

				log.Debug(string.Format("completeSingleStepTransferParkCall: calling CTI interface complete single step transfer of the park call using heldCall[call='{0}',device='{1}'] and activeCall[call='{2}',device='{3}']", original_call.CallId, original_call.DeviceId, consult_call.CallId, consult_call.DeviceId));
				// True is returned once the request is sent; the adapter's outcome is not
				// inspected.
				RenrodorGlobalData.cti_interface__.CompleteSingleStepTransferToParkExtension(consult_call.CallId, consult_call.DeviceId
																		, original_call.CallId, original_call.DeviceId);

				return true;
			}
			catch (Exception ex)
			{
				err_msg = string.Format("Unable to complete the transfer {0} = {1}", ex.GetType().ToString(), ex.Message);
				log.Error(string.Format("completeSingleStepTransferParkCall: {0} = {1}", ex.GetType().ToString(), ex.Message));
			}
			return false;
		}

		/// <summary>
		/// Public entry point for starting a consultation call to destination with the given
		/// consult type.
		/// </summary>
		public bool HandleConsultationCallRequest(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView
			, string addressId, string callId, string destination, ConsultOptionType consultType, out string err_msg)
		{
			err_msg = string.Empty;

			return consultationCallRequest(configuredButtons, callsListView, addressId, callId
						, destination, consultType, out err_msg);
		}

		/// <summary>
		/// Starts a consultation from a connected call to destination. It refuses while either
		/// stored id is set. It resolves the call much like completeParkRequest, then fills in the
		/// missing half: an item from the button's CallID, or a button from the item's AddressId.
		/// Any item found is marked as the origin leg in the call list. OriginalLine and
		/// OriginalConsultationCall are stored before the adapter call.
		/// </summary>
		private bool consultationCallRequest(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView
			, string addressId, string callId, string destination, ConsultOptionType consultType, out string err_msg)
		{
			err_msg = string.Empty;
			log.Debug(string.Format("consultationCallRequest(address='{0}',call='{1}',destination='{2}')", addressId, callId, destination));
			try
			{
				// validate input parameters
				if (configuredButtons == null)
				{
					log.Error(string.Format("consultationCallRequest: invalid configured buttons list"));
					throw new ArgumentNullException("configured buttons list");
				}
				if (callsListView == null)
				{
					log.Error(string.Format("consultationCallRequest: invalid calls list view"));
					throw new ArgumentNullException("calls list view");
				}

				if (string.IsNullOrEmpty(destination))
				{
					log.Error(string.Format("consultationCallRequest: invalid destination"));
					throw new ArgumentNullException("destination");
				}

				if (RenrodorGlobalData.cti_interface__ == null)
				{
					log.Error(string.Format("consultationCallRequest: invalid CTI adapter object"));
					throw new NullReferenceException("invalid CTI adapter object");
				}

				// Only one consultation may be in progress at a time; new requests fail until both
				// stored ids are empty again.
				if (!string.IsNullOrEmpty(OriginalConsultationCall) || !string.IsNullOrEmpty(ConsultationCall))
				{
					log.Debug(
						string.Format("consultationCallRequest: there is already a consultation call in progress."));
					err_msg = "there is already a consultation call in progress";
					return false;
				}

				IConfiguredButtonInterface button = null;
				CallListItem item = null;
				if (string.IsNullOrEmpty(addressId) || (addressId == "0"))
				{
					if (string.IsNullOrEmpty(callId) || (callId == "0"))
					{
						log.Debug(string.Format("consultationCallRequest: search for a connected call state..."));
						item = callsListView.FindItemByCallState(RenrodorApplicationClientBase.CallState.connected);
						if (item == null)
						{
							log.Error(string.Format("consultationCallRequest: Unable to find a connected call state in the calls list view"));
							err_msg = "Unable to find a connected call state";
							return false;
						}

						log.Debug(string.Format("consultationCallRequest: found a connected call state item[call='{0}',device='{1}']", item.CallId, item.DeviceId));

						button = configuredButtons.Find(x => x.Address == item.AddressId);
						if (button != null)
						{
							log.Debug(string.Format("consultationCallRequest: found the button[address='{0}',extension='{1}'] call state = {2}", button.Address, button.Extension, button.CallState.ToString()));
						}
					}
				}

				if (!string.IsNullOrEmpty(addressId) && addressId != "0" && button == null)
				{
					log.Debug(string.Format("consultationCallRequest: search for button assigned to address id '{0}' in the configured buttons list", addressId));
					button = configuredButtons.Find(x => x.Address == addressId);

					if (button == null)
					{
						log.Error(string.Format("consultationCallRequest: Unable to find a button with the requested address id '{0}' in the configured buttons list", addressId));
						err_msg = "invalid address id";
						return false;
					}

					if (string.IsNullOrEmpty(callId) || (callId == "0"))
					{
						item = callsListView.FindItemByAddressIdAndCallState(button.Address, RenrodorApplicationClientBase.CallState.connected);
					}
				}

				if (!string.IsNullOrEmpty(callId) && callId != "0" && item == null)
				{
					log.Debug(string.Format("consultationCallRequest: search for call id '{0}' in the calls list view...", callId));
					item = callsListView.FindItemByCallId(callId);
					if (item == null)
					{
						log.Error(string.Format("consultationCallRequest: Unable to find the requested call id '{0}' in the calls list view", callId));
						err_msg = "invalid call id";
						return false;
					}
				}

				// This fills in whichever half is missing. For example, with addressId "A1", no
				// call id and no connected item on A1, the item is looked up by the button's
				// CallID, which may still be null.
				if (item == null && button != null)
				{
					item = callsListView.FindItemByCallId(button.CallID);
				}
				else if (button == null && item != null)
				{
					button = configuredButtons.Find(x => x.Address == item.AddressId);
				}

				string c_id = string.Empty;
				string d_id = string.Empty;
				RenrodorApplicationClientBase.CallState callState = RenrodorApplicationClientBase.CallState.unknown;
				// Item values are preferred. The item's CallType is set to origin, and
				// UpdateCallItem is called only when the type actually changes, so the list is not
				// refreshed needlessly.
				if (item != null && button != null)
				{
					callState = item.CallState;
					c_id = item.CallId;
					d_id = item.DeviceId;
					OriginalLine = item.AddressId;
					if (item.CallType != RenrodorApplicationClientBase.CallType.origin)
					{
						item.CallType = RenrodorApplicationClientBase.CallType.origin;
						callsListView.UpdateCallItem(item);
					}
				}
				else if (button != null)
				{
					// With no list item found, there is nothing to mark as origin, so only the
					// button's fields are used.
					callState = button.CallState;
					c_id = button.CallID;
					d_id = button.DeviceID;
					OriginalLine = button.Address;
				}
				else if (item != null)
				{
					callState = item.CallState;
					c_id = item.CallId;
					d_id = item.DeviceId;
					OriginalLine = item.AddressId;
					if (item.CallType != RenrodorApplicationClientBase.CallType.origin)
					{
						item.CallType = RenrodorApplicationClientBase.CallType.origin;
						callsListView.UpdateCallItem(item);
					}
				}
				else
				{
					log.Error(string.Format("consultationCallRequest: Unable to find either the button or the call item"));
					err_msg = "invalid parameters";
					return false;
				}

				// OriginalLine is already set when this check runs, even if the check fails. The
				// in-progress check above looks only at the two call ids, so a leftover
				// OriginalLine does not block later requests.
				if (callState != RenrodorApplicationClientBase.CallState.connected)
				{
					log.Error(string.Format("consultationCallRequest: call[call='{0}',device='{1}'] call state = {2} is not a valid state to start a consultation call", c_id, d_id, callState.ToString()));
					err_msg = "invalid call state";
					return false;
				}

				// The id is stored before the adapter call. If ConsultCall throws, the id stays
				// set and later consultation requests are refused until it is cleared.
				OriginalConsultationCall = c_id;
				log.Debug(string.Format("consultationCallRequest: set original line = {0} call = '{1}'", OriginalLine, OriginalConsultationCall));
				log.Debug(string.Format("consultationCallRequest: calling CTI interface start a consultation call[call='{0}',device='{1}'] to destination '{2}' consultType is {3}", c_id, d_id, destination, consultType.ToString()));
				RenrodorGlobalData.cti_interface__.ConsultCall(c_id, d_id, destination, consultType);

				return true;
			}
			catch (Exception ex)
			{
				err_msg = string.Format("Unable to start a consultation call {0} = {1}", ex.GetType().ToString(), ex.Message);
				log.Error(string.Format("consultationCallRequest: {0} = {1}", ex.GetType().ToString(), ex.Message));
			}
			return false;
		}

		/// <summary>
		/// Public entry point for sending digits on a call chosen by address id or call id; err_msg
		/// is cleared before forwarding.
		/// </summary>
		public bool HandleGenerateDigitsRequest(List<IConfiguredButtonInterface> configuredButtons
			, ICallListItemInterface callsListView
			, string addressId, string callId, string digits, out string err_msg)
		{
			err_msg = string.Empty;

			return generateDigitsRequest(configuredButtons, callsListView, addressId, callId, digits, out err_msg);
		}
	}
}
