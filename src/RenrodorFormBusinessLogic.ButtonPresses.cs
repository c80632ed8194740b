using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using static TorneLio.RenrodorApplicationClientBase;
using Renrodor_CSTA2OAI;
using AgentState = TorneLio.RenrodorApplicationClientBase.AgentState;
using log4net;

namespace TorneLio
{
	/// <summary>
	/// Implements Renrodor Form business logic
	/// </summary>
	public partial class RenrodorFormBusinessLogic
	{
		/// <summary>
		/// check if the function is a pending function that required parameters to complete
		/// </summary>
		/// <param name="buttonId">button id</param>
		/// <param name="err_msg">error messages</param>
		/// <returns>true for successfully handled button press. false otherwise</returns>
		public bool HandleFixedButtonPress(IRenrodorButton[] dialpad, List<IConfiguredButtonInterface> configuredButtons,
			ICallListItemInterface callsListView, IRenrodorLabel parkedExtension, int buttonId, out string err_msg)
		{
			if (RenrodorGlobalData.form__ == null)
			{
				log.Error("HandleFixedButtonPress: invalid form interface");
				throw new NullReferenceException("invalid form interface");
			}

			err_msg = string.Empty;

			// Each prompting case follows the same two-press pattern. If its function is already
			// pending (and, for most, digits were typed), the press stops the timer, takes
			// dialString__, resets the dial pad, display and RequestedFunction, then issues the
			// request and returns its result; otherwise it opens the pending state and returns
			// true. Example: press 248, type 7, 0, 1, press 248 again, and
			// HandleCompleteParkJoinRequest runs with park extension "701".
			switch (buttonId)
			{
				case 248:
					// A second press with no digits typed falls through to the prompt branch
					// again, so this path never sends an empty park extension.
					if (!string.IsNullOrEmpty(dialString__) && RequestedFunction == RequestedButtonFunction.joinPark)
					{
						StopRequestTimer();
						park_extension__ = dialString__;
						dialString__ = string.Empty;
						setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
						RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
						RequestedFunction = RequestedButtonFunction.none;
						return HandleCompleteParkJoinRequest(configuredButtons, callsListView, park_extension__, out err_msg);
					}

					// Digits typed while a different function was pending are discarded before
					// this one takes over.
					dialString__ = string.Empty;

					RequestedFunction = RequestedButtonFunction.joinPark;
					RenrodorGlobalData.form__.SetDisplayText(3, "Use the dial pad to enter the park extension to join");
					setDialpadColor(dialpad, SystemColors.ControlText, Color.LemonChiffon);
					StartRequestTimer();
					return true;

				case 249:
					if (!string.IsNullOrEmpty(dialString__) && RequestedFunction == RequestedButtonFunction.clearPark)
					{
						StopRequestTimer();
						park_extension__ = dialString__;
						dialString__ = string.Empty;
						setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
						RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
						RequestedFunction = RequestedButtonFunction.none;
						return ClearParkinglotExtension(park_extension__, out err_msg);
					}

					dialString__ = string.Empty;

					RequestedFunction = RequestedButtonFunction.clearPark;
					RenrodorGlobalData.form__.SetDisplayText(3, "Use the dial pad to enter the park extension to clear");
					setDialpadColor(dialpad, SystemColors.ControlText, Color.LemonChiffon);
					StartRequestTimer();
					return true;

				case 250:
					// park_message__ is cleared on every press of this button, whether it opens or
					// completes the request.
					park_message__ = string.Empty;
					// Unlike joinPark, no digits are required. An empty dial string passes an
					// empty park extension, which matches the prompt's system-park option.
					// park_extension__ is passed by ref, so startParkRequest can write a different
					// extension back into it.
					if (RequestedFunction.Equals(RequestedButtonFunction.startPark) && RequestedFunction == RequestedButtonFunction.startPark)
					{
						StopRequestTimer();
						park_extension__ = dialString__;
						dialString__ = string.Empty;

						setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
						RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
						RequestedFunction = RequestedButtonFunction.none;
						return startParkRequest(configuredButtons, callsListView, parkedExtension, string.Empty, string.Empty,
							ref park_extension__, out err_msg);
					}

					dialString__ = string.Empty;

					RequestedFunction = RequestedButtonFunction.startPark;
					RenrodorGlobalData.form__.SetDisplayText(3, "Use the dial pad to enter the park extension or press execute for system park");
					setDialpadColor(dialpad, SystemColors.ControlText, Color.LemonChiffon);
					StartRequestTimer();
					return true;

				case 251:
					// Because the message is cleared at the top of the case, the completing branch
					// always passes an empty park_message__ to completeParkRequest.
					park_message__ = string.Empty;
					if (!string.IsNullOrEmpty(dialString__) && RequestedFunction == RequestedButtonFunction.completePark)
					{
						StopRequestTimer();
						park_extension__ = dialString__;
						dialString__ = string.Empty;
						setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
						RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
						RequestedFunction = RequestedButtonFunction.none;
						return completeParkRequest(configuredButtons, callsListView, string.Empty, string.Empty,
							park_extension__, park_message__, out err_msg);
					}

					dialString__ = string.Empty;

					RequestedFunction = RequestedButtonFunction.completePark;
					RenrodorGlobalData.form__.SetDisplayText(3, "Use the dial pad to enter the park extension or press execute for system park");
					setDialpadColor(dialpad, SystemColors.ControlText, Color.LemonChiffon);
					StartRequestTimer();
					return true;

				case 252:
					if (!string.IsNullOrEmpty(dialString__) && RequestedFunction == RequestedButtonFunction.blindtransfer)
					{
						StopRequestTimer();
						string destination = dialString__;
						dialString__ = string.Empty;
						setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
						RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
						RequestedFunction = RequestedButtonFunction.none;
						return singleStepTransferCallRequest(configuredButtons, callsListView, string.Empty, string.Empty,
							destination, out err_msg);
					}

					dialString__ = string.Empty;

					RequestedFunction = RequestedButtonFunction.blindtransfer;
					RenrodorGlobalData.form__.SetDisplayText(3, "Use the dial pad to enter the transfer destination");
					setDialpadColor(dialpad, SystemColors.ControlText, Color.LemonChiffon);
					StartRequestTimer();
					return true;

				case 253:
					// While any function is pending, this button cancels it locally: it drops the
					// digits and the prompt and returns true without sending anything. Only when
					// nothing is pending does it ask to cancel a consultation call.
					if (RequestedFunction != RequestedButtonFunction.none)
					{
						StopRequestTimer();
						dialString__ = string.Empty;
						RequestedFunction = RequestedButtonFunction.none;
						RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
						setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
						return true;
					}
					return cancelConsultationCallRequest(configuredButtons, callsListView, out err_msg);

				case 254:
					// No pending-function check is made, so any open prompt and typed digits stay
					// in place across this request.
					return alternateCallRequest(configuredButtons, callsListView, string.Empty, string.Empty, string.Empty, string.Empty, out err_msg);

				case 255:
					// Execute dispatches on whatever function is pending, or sends the typed
					// digits when none is.
					return HandleExecuteButtonPress(dialpad, configuredButtons, callsListView, parkedExtension, out err_msg);

				case 256:
					// Like startPark, this completes even with no digits typed. park_message__ is
					// cleared just before the call, so parkRequest always gets an empty message
					// from this path.
					if (RequestedFunction.Equals(RequestedButtonFunction.park) && RequestedFunction == RequestedButtonFunction.park)
					{
						StopRequestTimer();
						park_message__ = string.Empty;
						park_extension__ = dialString__;
						dialString__ = string.Empty;

						setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
						RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
						RequestedFunction = RequestedButtonFunction.none;
						return parkRequest(configuredButtons, callsListView, parkedExtension, string.Empty, string.Empty,
							ref park_extension__, park_message__, out err_msg);
					}

					dialString__ = string.Empty;

					RequestedFunction = RequestedButtonFunction.park;
					RenrodorGlobalData.form__.SetDisplayText(3, "Use the dial pad to enter the park extension");
					setDialpadColor(dialpad, SystemColors.ControlText, Color.LemonChiffon);
					StartRequestTimer();
					return true;

				case 257:
					if (!string.IsNullOrEmpty(dialString__) && RequestedFunction == RequestedButtonFunction.retrievePark)
					{
						StopRequestTimer();
						// The call address id starts empty and is passed by ref so
						// retrieveParkRequest can fill it in; the result is not used afterwards.
						string selectedCallAddressId = string.Empty;
						string parkExtension = dialString__;
						dialString__ = string.Empty;
						setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
						RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
						RequestedFunction = RequestedButtonFunction.none;
						return retrieveParkRequest(configuredButtons, callsListView, ref selectedCallAddressId,
							parkExtension, CTIConfiguration.ConsultRetrieveParkedCall, out err_msg);
					}

					dialString__ = string.Empty;

					RequestedFunction = RequestedButtonFunction.retrievePark;
					RenrodorGlobalData.form__.SetDisplayText(3, "Use the dial pad to enter the park extension");
					setDialpadColor(dialpad, SystemColors.ControlText, Color.LemonChiffon);
					StartRequestTimer();
					return true;

				case 258:
					// An unsupported button reports false with a message, the same way a failed
					// request does.
					err_msg = "drop button is not supported at this time";
					return false;

				case 259:
					// With OriginalConsultationCall empty, this button places a consultation call
					// to the typed party in two presses. Once OriginalConsultationCall is
					// non-empty, a single press completes the conference and clears any pending
					// function instead.
					if (string.IsNullOrEmpty(OriginalConsultationCall))
					{
						if (!string.IsNullOrEmpty(dialString__) && RequestedFunction == RequestedButtonFunction.conference)
						{
							StopRequestTimer();
							string dialAddress = dialString__;
							dialString__ = string.Empty;
							setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
							RequestedFunction = RequestedButtonFunction.none;
							// Only the consultation call is placed here; the conference itself is
							// completed by a later press of this button, after
							// OriginalConsultationCall has been set.
							return consultationCallRequest(configuredButtons, callsListView, string.Empty, string.Empty, dialAddress,
								ConsultOptionType.conferenceCall, out err_msg);
						}

						dialString__ = string.Empty;
						RenrodorGlobalData.form__.SetDisplayText(3, "Use the dial pad to enter the conference party");
						setDialpadColor(dialpad, SystemColors.ControlText, Color.LemonChiffon);
						RequestedFunction = RequestedButtonFunction.conference;
						StartRequestTimer();
						return true;
					}

					RequestedFunction = RequestedButtonFunction.none;
					return completeConferenceCallRequest(configuredButtons, callsListView, out err_msg);

				case 260:
					// Same shape as the conference button: a consultation call to the typed
					// destination first, then a later press with OriginalConsultationCall set
					// completes the transfer.
					if (string.IsNullOrEmpty(OriginalConsultationCall))
					{
						if (!string.IsNullOrEmpty(dialString__) && RequestedFunction == RequestedButtonFunction.transfer)
						{
							StopRequestTimer();
							string destination = dialString__;
							dialString__ = string.Empty;
							setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
							RequestedFunction = RequestedButtonFunction.none;
							return consultationCallRequest(configuredButtons, callsListView, string.Empty, string.Empty, destination,
								ConsultOptionType.transferCall, out err_msg);
						}

						dialString__ = string.Empty;
						RenrodorGlobalData.form__.SetDisplayText(3, "Use the dial pad to enter the transfer destination");
						setDialpadColor(dialpad, SystemColors.ControlText, Color.LemonChiffon);
						RequestedFunction = RequestedButtonFunction.transfer;
						StartRequestTimer();
						return true;
					}

					RequestedFunction = RequestedButtonFunction.none;
					return completeTransferCallRequest(configuredButtons, callsListView, out err_msg);

				case 261:
					// The results of hold and release are returned, and err_msg carries any
					// failure details.
					return holdRequest(configuredButtons, callsListView, string.Empty, string.Empty, out err_msg);

				case 262:
					return releaseRequest(configuredButtons, callsListView, string.Empty, string.Empty, out err_msg);

				default:
					// Unknown ids return false with a message and a warning rather than throwing,
					// unlike a missing form.
					err_msg = "invalid Fixed button id";
					log.Warn(string.Format("HandleFixedButton: invalid fixed button {0}", buttonId.ToString()));
					return false;

			}
			// Not reached, since every case returns its own result.
			return true;
		}


		/// <summary>
		/// handle an ACD Login/Logout button press
		/// </summary>
		/// <param name="acdParams">agent id, password and reason code parameters</param>
		/// <returns>true for successfully handled button press. false otherwise</returns>
		public bool HandleACDLoginButtonPress(string acdParams, out string err_msg)
		{
			// Null or empty input is rejected before parsing. A string that starts with '#' still
			// gets through and yields an empty agent id.
			if (string.IsNullOrEmpty(acdParams))
			{
				log.Error("handleACDLoginButtonPress: invalid ACD parameters");
				err_msg = "invalid parameters";
				return false;
			}

			string agentId = string.Empty;
			string passwordOrReasonCode = string.Empty;
			string reasonCode = string.Empty;

			// The string is split on '#' into agent id, password or reason code, and reason code.
			// Parts that are missing stay empty, and parts after the third are ignored. Example:
			// "1234#99#5" gives "1234", "99" and "5"; "1234#" gives "1234" and an empty second
			// part; "1234" with no '#' becomes the whole agent id.
			if (acdParams.IndexOf('#') >= 0)
			{
				string[] splitValues = acdParams.Split('#');
				agentId = splitValues[0];
				if (splitValues.Length >= 2)
				{
					passwordOrReasonCode = splitValues[1];
				}
				if (splitValues.Length >= 3)
				{
					reasonCode = splitValues[2];
				}
			}
			else
			{
				agentId = acdParams;
			}
			// The login always targets the configured phone extension, not a line chosen on the
			// form.
			return agentLoginRequest(CTIConfiguration.PhoneExtension, agentId, passwordOrReasonCode, reasonCode, out err_msg);
		}


		/// <summary>
		/// handle the after call/busy/notready ACD button press
		/// </summary>
		/// <param name="dialpad">dial pad interface</param>
		/// <param name="requestedFunction"></param>
		/// <param name="requestedAgentState"></param>
		/// <returns>true for successfully handled button press. false otherwise</returns>
		private bool handleACDSetAgentStateButtonPress(IRenrodorButton[] dialpad, RequestedButtonFunction requestedFunction,
			AgentState requestedAgentState, out string err_msg)
		{
			err_msg = string.Empty;
			// The reason code is copied before dialString__ is cleared below. It reaches the
			// request only in the two-press path, when the adapter supports reason codes for this
			// state and digits were typed.
			string reasonCode = dialString__;

			// When the adapter accepts a reason code for this state, the press follows the
			// two-press pattern: the first press prompts for a code and tints the dial pad, and a
			// second press with digits sends the state with that code.
			if (RenrodorGlobalData.cti_interface__.SupportACDReasonCode(requestedAgentState))
			{
				if (!string.IsNullOrEmpty(dialString__) && RequestedFunction == requestedFunction)
				{
					dialString__ = string.Empty;
					RequestedFunction = RequestedButtonFunction.none;
					setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
					return setAgentStateRequest(CTIConfiguration.PhoneExtension, requestedAgentState, reasonCode, out err_msg);
				}

				dialString__ = string.Empty;
				setDialpadColor(dialpad, SystemColors.ControlText, Color.LemonChiffon);
				// This method does not check the form at entry, so the prompt is written only when
				// a form exists.
				if (RenrodorGlobalData.form__ != null)
				{
					RenrodorGlobalData.form__.SetDisplayText(3, "Use the dial pad to enter the reason code");
				}
				RequestedFunction = requestedFunction;
				return true;
			}

			// Without reason code support, the state is set at once with an empty code, and any
			// typed digits and pending function are discarded.
			dialString__ = string.Empty;
			RequestedFunction = RequestedButtonFunction.none;
			return setAgentStateRequest(CTIConfiguration.PhoneExtension, requestedAgentState, string.Empty, out err_msg);
		}


		/// <summary>
		/// set the colors of all dial pad buttons
		/// </summary>
		/// <param name="dialpad">dial pad buttons</param>
		/// <param name="fgColor">foreground color</param>
		/// <param name="bgColor">background color</param>
		private void setDialpadColor(IRenrodorButton[] dialpad, Color fgColor, Color bgColor)
		{
			// Every button in the array gets the same colors. The callers use LemonChiffon to mark
			// the dial pad as waiting for input and SystemColors.Control to restore the idle look.
			foreach (IRenrodorButton button in dialpad)
			{
				button.SetButtonColor(fgColor, bgColor);
			}
		}

		/// <summary>
		/// handle the ACD button press
		/// </summary>
		/// <param name="buttonId">button id</param>
		/// <returns>true for successfully handled button press. false otherwise</returns>
		public bool HandleACDButtonPress(IRenrodorButton[] dialpad, int buttonId, out string err_msg)
		{
			if (RenrodorGlobalData.form__ == null)
			{
				log.Error("handleACDButtonPress: invalid form interface");
				throw new NullReferenceException("invalid form interface");
			}

			err_msg = string.Empty;

			switch (buttonId)
			{
				case 150:
					// The second login press with digits hands the whole typed string, for example
					// "1234#99", to HandleACDLoginButtonPress, which splits it on '#'.
					if (!string.IsNullOrEmpty(dialString__) && RequestedFunction == RequestedButtonFunction.acdlogin)
					{
						string dialAddress = dialString__;
						dialString__ = string.Empty;
						RequestedFunction = RequestedButtonFunction.none;
						setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
						return HandleACDLoginButtonPress(dialAddress, out err_msg);
					}

					dialString__ = string.Empty;
					RenrodorGlobalData.form__.SetDisplayText(3, "Use the dial pad to enter the agent id and password");
					setDialpadColor(dialpad, SystemColors.ControlText, Color.LemonChiffon);
					RequestedFunction = RequestedButtonFunction.acdlogin;
					// The first press leaves the switch and reaches the shared return true after
					// it.
					break;

				case 151:
					// Logout, busy, not-ready, after-call and aux-work all go through one helper,
					// which decides whether a reason code must be typed first.
					return handleACDSetAgentStateButtonPress(dialpad, RequestedButtonFunction.acdlogout, AgentState.logout, out err_msg);

				case 152:
					return handleACDSetAgentStateButtonPress(dialpad, RequestedButtonFunction.acdbusy, AgentState.busy, out err_msg);

				case 153:
					return handleACDSetAgentStateButtonPress(dialpad, RequestedButtonFunction.acdnotready, 
						AgentState.notready, out err_msg);

				case 154:
					return handleACDSetAgentStateButtonPress(dialpad, RequestedButtonFunction.acdaftercall, 
						AgentState.aftercall, out err_msg);

				case 155:
					return handleACDSetAgentStateButtonPress(dialpad, RequestedButtonFunction.acdwork, 
						AgentState.auxwork, out err_msg);

				case 156:
					// Ready takes no reason code and is sent at once with an empty one, whatever
					// is pending.
					return setAgentStateRequest(CTIConfiguration.PhoneExtension, AgentState.ready, string.Empty, out err_msg);

				default:
					log.Error(string.Format("handleACDButtonPress: invalid ACD button id (button id = {0})", buttonId.ToString()));
					err_msg = "invalid ACD button id";
					return false;
			}

			return true;
		}


		/// <summary>
		/// handle the line appearance button press
		/// </summary>
		/// <param name="buttonId">button id</param>
		/// <returns>true for successfully handled button press. false otherwise</returns>
		private bool handleLineAppearanceButtonPress(IRenrodorButton[] dialpad,
			List<IConfiguredButtonInterface> configuredButtons, ICallListItemInterface callsListView, string buttonId,
			out string err_msg)
		{
			err_msg = string.Empty;

			// The button id is matched as a string against each configured button's ButtonID, and
			// the first match wins. Its Address is what tells lineAppearanceRequest which line to
			// act on.
			IConfiguredButtonInterface res = configuredButtons.Find(
				delegate(IConfiguredButtonInterface x) { return x.ButtonID == buttonId; });

			if (res == null)
			{
				log.Error(string.Format("handleLineAppearanceButtonPress: button '{0}' does not exist", buttonId));
				err_msg = "button does not exist";
				return false;
			}

			return lineAppearanceRequest(dialpad, configuredButtons, callsListView, res.Address, out err_msg);
		}


		/// <summary>
		/// dialpad button press - append the dialstring accumulates
		/// </summary>
		/// <param name="buttonId">button id</param>
		/// <param name="err_msg">error message</param>
		/// <returns>true for successfully handled button press. false otherwise</returns>
		public bool HandleDialpadPress(int buttonId, out string err_msg)
		{
			if (RenrodorGlobalData.form__ == null)
			{
				log.Error("HandleDialpadPress: invalid form interface");
				throw new NullReferenceException("invalid form interface");
			}

			err_msg = string.Empty;

			// Ids 0 to 9 append their own digit, 10 appends '*' and 11 appends '#'. For example,
			// pressing 4, 10 and 11 builds "4*#".
			switch (buttonId)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
					dialString__ += buttonId.ToString();
					break;
				case 10:
					dialString__ += "*";
					break;
				case 11:
					dialString__ += "#";
					break;
				default:
					// An invalid key leaves the dial string, the display and the timer unchanged.
					err_msg = string.Format("invalid dial pad key = {0}", buttonId.ToString());
					log.Warn(string.Format("HandleDialPadPress: {0}", err_msg));
					return false;
			}

			ResetRequestTimer();
			RenrodorGlobalData.form__.SetDisplayText(3, dialString__);

			return true;
		}


		/// <summary>
		/// handle the execute button press
		/// </summary>
		/// <param name="dialpad">dial pad interface</param>
		/// <param name="configuredButtons">list of call appearance buttons</param>
		/// <param name="callsListView">calls list view interface</param>
		/// <param name="parkedExtension">park extension textbox</param>
		/// <returns>true for successfully handled button press. false otherwise</returns>
		public bool HandleExecuteButtonPress(IRenrodorButton[] dialpad, List<IConfiguredButtonInterface> configuredButtons,
			ICallListItemInterface callsListView, IRenrodorLabel parkedExtension,
			out string err_msg)
		{
			// All inputs and both globals are checked up front, with exceptions, before the state
			// reset below, which needs the dial pad.
			if (dialpad == null)
			{
				log.Error("HandleExecuteButtonPress: invalid dial pad");
				throw new ArgumentNullException("dial pad");
			}

			if (configuredButtons == null)
			{
				log.Error("HandleExecuteButtonPress: invalid configured buttons list");
				throw new ArgumentNullException("configured buttons list");
			}

			if (callsListView == null)
			{
				log.Error("HandleExecuteButtonPress: invalid calls list view");
				throw new ArgumentNullException("calls list view");
			}

			if (parkedExtension == null)
			{
				log.Error("HandleExecuteButtonPress: invalid park extension textbox");
				throw new ArgumentNullException("park extension textbox");
			}

			if (RenrodorGlobalData.cti_interface__ == null)
			{
				log.Error("HandleExecuteButtonPress: invalid CTI adapter object");
				throw new NullReferenceException("invalid CTI adapter object");
			}

			if (RenrodorGlobalData.form__ == null)
			{
				log.Error("HandleExecuteButtonPress: invalid form interface");
				throw new NullReferenceException("invalid form interface");
			}

			err_msg = string.Empty;

			// local copy
			string dialAddress = DialString;
			// The same dial string is copied under three names so each case reads the one that
			// fits its role. The copies must be taken before the fields are cleared below.
			string reasonCode = DialString;
			string acdParams = DialString;

			// The outbound line id is read here and then cleared in outDialAddressId__, so it is
			// used for this press only.
			string lineId = OutDialAddressId;
			RequestedButtonFunction requestedFunction = RequestedFunction;

			// clear dialpad
			outDialAddressId__ = string.Empty;
			// Digits, pending function, dial pad color and timer are all reset before dispatch.
			// The form is therefore back to idle even when the input is rejected or the request
			// fails.
			dialString__ = string.Empty;
			RequestedFunction = RequestedButtonFunction.none;
			setDialpadColor(dialpad, SystemColors.ControlText, SystemColors.Control);
			StopRequestTimer();

			// Dispatch uses the saved copy, because RequestedFunction is already none at this
			// point.
			switch (requestedFunction)
			{
				case RequestedButtonFunction.makecall:
					// Making a call needs both a destination and an outbound line id. lineId is
					// passed by ref so makeCallRequest can write back into the local copy.
					if (string.IsNullOrEmpty(dialAddress))
					{
						log.Error("HandleExecuteButtonPress: Unable to make an outbound call invalid destination");
						err_msg = "invalid destination";
						return false;
					}

					if (string.IsNullOrEmpty(lineId))
					{
						log.Error("HandleExecuteButtonPress: Unable to make an outbound call invalid outbound address id");
						err_msg = "invalid address id";
						return false;
					}

					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					return makeCallRequest(configuredButtons, ref lineId, dialAddress, out err_msg);

				// Like startPark, park accepts an empty extension here, and it always passes an
				// empty park message.
				case RequestedButtonFunction.park:
					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					park_extension__ = dialAddress;
					return parkRequest(configuredButtons, callsListView, parkedExtension, string.Empty, string.Empty,
						ref park_extension__, string.Empty, out err_msg);

				case RequestedButtonFunction.retrievePark:
					if (string.IsNullOrEmpty(dialAddress))
					{
						log.Error("HandleExecuteButtonPress: Unable to retrieve parked call invalid park extension");
						err_msg = "invalid park extension";
						return false;
					}

					park_extension__ = dialAddress;
					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					// This path passes the saved outbound line id by ref, whereas the fixed
					// retrieve button passes an empty one.
					return retrieveParkRequest(configuredButtons, callsListView, ref lineId, park_extension__,
						CTIConfiguration.ConsultRetrieveParkedCall, out err_msg);

				case RequestedButtonFunction.clearPark:
					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					if (string.IsNullOrEmpty(dialAddress))
					{
						log.Error("HandleExecuteButtonPress: Unable to clear the parked call invalid park extension");
						err_msg = "invalid park extension";
						return false;
					}

					park_extension__ = dialAddress;
					return ClearParkinglotExtension(park_extension__, out err_msg);

				case RequestedButtonFunction.joinPark:
					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					if (string.IsNullOrEmpty(dialAddress))
					{
						log.Error("HandleExecuteButtonPress: Unable to join the parked call invalid park extension");
						err_msg = "invalid park extension";
						return false;
					}

					park_extension__ = dialAddress;
					return HandleCompleteParkJoinRequest(configuredButtons, callsListView, park_extension__, out err_msg);

				case RequestedButtonFunction.startPark:
					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					park_extension__ = dialAddress;
					return startParkRequest(configuredButtons, callsListView, parkedExtension, string.Empty, string.Empty,
						ref park_extension__, out err_msg);

				case RequestedButtonFunction.completePark:
					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					if (string.IsNullOrEmpty(dialAddress))
					{
						log.Error("HandleExecuteButtonPress: Unable to complete parking call invalid park extension");
						err_msg = "invalid park extension";
						return false;
					}

					// park_message__ is passed as it stands. This method does not clear it, unlike
					// the completePark fixed button.
					park_extension__ = dialAddress;
					return completeParkRequest(configuredButtons, callsListView, string.Empty, string.Empty,
						park_extension__, park_message__, out err_msg);

				case RequestedButtonFunction.transfer:
					if (string.IsNullOrEmpty(dialAddress))
					{
						log.Error("HandleExecuteButtonPress: Unable to start a transfer call invalid destination");
						err_msg = "invalid destination";
						return false;
					}

					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					return consultationCallRequest(configuredButtons, callsListView, string.Empty, string.Empty, 
						dialAddress, ConsultOptionType.transferCall, out err_msg);

				case RequestedButtonFunction.conference:
					if (string.IsNullOrEmpty(dialAddress))
					{
						log.Error("HandleExecuteButtonPress: Unable to start a conference call invalid destination");
						err_msg = "invalid destination";
						return false;
					}

					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					return consultationCallRequest(configuredButtons, callsListView, string.Empty, string.Empty,
						dialAddress, ConsultOptionType.conferenceCall, out err_msg);

				case RequestedButtonFunction.blindtransfer:
					if (string.IsNullOrEmpty(dialAddress))
					{
						log.Error("HandleExecuteButtonPress: Unable to perform single step transfer invalid destination");
						err_msg = "invalid destination";
						return false;
					}

					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					return singleStepTransferCallRequest(configuredButtons, callsListView, string.Empty, string.Empty,
						dialAddress, out err_msg);

				case RequestedButtonFunction.acdlogin:
					if (string.IsNullOrEmpty(acdParams))
					{
						log.Error("HandleExecuteButtonPress: Unable to perform agent login invalid parameters");
						err_msg = "invalid parameters";
						return false;
					}

					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					return HandleACDLoginButtonPress(acdParams, out err_msg);

				// After-call, busy, logout, not-ready and aux-work send the typed reason code,
				// which is empty if execute was pressed before any digits.
				case RequestedButtonFunction.acdaftercall:
					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					return setAgentStateRequest(CTIConfiguration.PhoneExtension, AgentState.aftercall, reasonCode, out err_msg);

				case RequestedButtonFunction.acdbusy:
					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					return setAgentStateRequest(CTIConfiguration.PhoneExtension, AgentState.busy, reasonCode, out err_msg);

				case RequestedButtonFunction.acdlogout:
					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					return setAgentStateRequest(CTIConfiguration.PhoneExtension, AgentState.logout, reasonCode, out err_msg);

				case RequestedButtonFunction.acdnotready:
					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					return setAgentStateRequest(CTIConfiguration.PhoneExtension, AgentState.notready, reasonCode, out err_msg);

				case RequestedButtonFunction.acdwork:
					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					return setAgentStateRequest(CTIConfiguration.PhoneExtension, AgentState.auxwork, reasonCode, out err_msg);

				// With nothing pending, execute sends the typed digits through
				// generateDigitsRequest with empty call and address ids, and fails when no digits
				// were typed.
				case RequestedButtonFunction.none:
					if (string.IsNullOrEmpty(dialAddress))
					{
						log.Error("HandleExecuteButtonPress: Unable to send digits invalid digits stream");
						err_msg = "invalid digits stream";
						return false;
					}

					RenrodorGlobalData.form__.SetDisplayText(3, string.Empty);
					return generateDigitsRequest(configuredButtons, callsListView, string.Empty, string.Empty, dialAddress, out err_msg);

				default:
					// Any other pending function is rejected with a message that names it; the
					// pending state has already been cleared by then.
					err_msg = string.Format("Function {0} is not a supported function for Execute Button",
						requestedFunction.ToString());
					log.Warn(string.Format("HandleExecuteButtonPress: {0}", err_msg));
					return false;
			}
		}


		/// <summary>
		/// handle QueryAgentState Request
		/// </summary>
		/// <param name="agentState">agent state</param>
		/// <returns>true for successfully handled button press. false otherwise</returns>
		public bool HandleQueryAgentState(out AgentState agentState, out string err_msg)
		{
			// The agentState__ already held by the class is returned as is, and the call never
			// fails.
			err_msg = string.Empty;
			agentState = agentState__;
			return true;
		}


		/// <summary>
		/// handle QueryCallInformation message
		/// </summary>
		/// <param name="callsListView">calls list interface</param>
		/// <param name="callId">call id</param>
		/// <param name="lineId">line id (optional)</param>
		/// <param name="callInfo">call information list</param>
		/// <param name="err_msg">contains the error message</param>
		/// <returns>true for success, false otherwise</returns>
		public bool HandleQueryCallInformation(ICallListItemInterface callsListView, string lineId, string callId, out List<CallInformation> callInfo, out string err_msg)
		{
			err_msg = string.Empty;
			callInfo = null;

			log.Debug(string.Format("HandleQueryCallInformation(addressId='{0}',callId='{1}')", lineId, callId));

			// A missing list view or call id throws. On every false return callInfo stays null.
			if (callsListView == null)
			{
				log.Error("HandleQueryCallInformation: invalid calls list view");
				throw new ArgumentNullException("calls list view");
			}

			if (string.IsNullOrEmpty(callId))
			{
				log.Error("HandleQueryCallInformation: invalid call id");
				throw new ArgumentNullException("call id");
			}

			//
			// lineId is an optional parameters, for back wards compatible
			//
			if (!string.IsNullOrEmpty(lineId) && lineId != "0")
			{
				log.Debug(string.Format("HandleQueryCallInformation: search for call[address='{0}',call='{1}'] in the calls list view...", lineId, callId));
				if (callsListView.FindItemByAddressIdAndCallId(lineId, callId) == null)
				{
					err_msg = string.Format("Unable to find a call with address id '{0}' and call id '{1}'", lineId, callId);
					log.Error(string.Format("HandleQueryCallInformation: {0} in the calls list view", err_msg));
					return false;
				}
			}

			//
			// extract call information if available and returns immediately
			//
			if ((callInformation__ != null) && callInformation__.ContainsKey(callId))
			{
				callInfo = callInformation__[callId];
				return true;
			}

			// A call found in the list view but missing from callInformation__ still fails here.
			err_msg = string.Format("Unable to find call information for call id '{0}'", callId);
			log.Error(string.Format("HandleQueryCallInformation: {0}", err_msg));
			return false;
		}
	}
}
