/*
 * Adapts the generic CSTA client to Unify phones. It reports which agent states, reason codes and
 * named functions are offered. Before handing device IDs to msgBuilder__ to build request strings,
 * it rewrites them into the N<extension/phone> form. Incoming delivered, cleared, failed, held and
 * service events become call-state updates on RenrodorGlobalData.form__. Event handlers split
 * identifiers with the three parsers below, and request builders reach DeviceIdToExtension through
 * GetDeviceIDToSend. single_step_transfer_destination__ is set when a single step transfer request
 * is built, and cleared by ResetSingleStepStransfer or by the FailedEvent that reports the
 * transfer done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using log4net;
using System.Reflection;

namespace TorneLio
{
  /// <summary>
  /// Overrides the base adapter's hooks and keeps no field of its own besides the logger, working
  /// instead through the inherited single_step_transfer_destination__ and msgBuilder__ and the
  /// shared form.
  /// </summary>
  public class RenrodorUnifyCSTA : RenrodorGenericCSTA
  {
    /// <summary>
    /// One logger for the class; the builders and handlers write their inputs and rewritten
    /// identifiers at debug level, so a trace shows how each device ID was turned into what was
    /// sent.
    /// </summary>
    static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public override string AdapterName
    {
      get { return "Renrodor CSTA CTI Client (Unify)"; }
    }

    /// <summary>
    /// A constant true; no state changes the answer for this adapter.
    /// </summary>
    public override bool SupportSingleStepTransferForParkinglot
    {
      get { return true; }
    }

    /// <summary>
    /// Decides from the consultation leg's state alone; the original call's state is not read. A
    /// consult leg that is connected, ringing back, at dial tone, busy, held, soft-held or in error
    /// gives true, and any other state, for example idle or ring, gives false.
    /// </summary>
    public override bool UseReconnectCallToCancelConsultation(RenrodorApplicationClientBase.CallState orignal, RenrodorApplicationClientBase.CallState consult)
    {
      if (   consult == RenrodorApplicationClientBase.CallState.connected 
          || consult == RenrodorApplicationClientBase.CallState.ringback
          || consult == RenrodorApplicationClientBase.CallState.dialtone
          || consult == RenrodorApplicationClientBase.CallState.busy 
          || consult == RenrodorApplicationClientBase.CallState.hold
          || consult == RenrodorApplicationClientBase.CallState.soft_hold
          || consult == RenrodorApplicationClientBase.CallState.error )
      {
        return true;
      }
      return false;
    }

    public override void ResetSingleStepStransfer()
    {
      // The shared form is required; without it a NullReferenceException is thrown before anything
      // is cleared.
      if (RenrodorGlobalData.form__ == null)
      {
        throw new NullReferenceException("invalid form interface");
      }
      ServerScopeForm.Trace(ServerScopeForm.TraceType.info_, "Reset consultation call parameters");
      // The form's consultation data is cleared first, then the pending transfer target, so a
      // later FailedEvent with cause transferred no longer reports a completed single step
      // transfer.
      RenrodorGlobalData.form__.ResetConsultationCall(); 
      single_step_transfer_destination__ = string.Empty; 
    }
 
    public override bool SupportACDFunction(RenrodorApplicationClientBase.AgentState agentState)
    {
      log.Debug(string.Format("SupportACDFunction(agentState={0})", agentState.ToString()));
      // Login, logout, ready, not ready and aux work are accepted; every other agent state falls
      // through to false.
      switch (agentState)
      {
        case RenrodorApplicationClientBase.AgentState.login:
        case RenrodorApplicationClientBase.AgentState.logout:
        case RenrodorApplicationClientBase.AgentState.ready:
        case RenrodorApplicationClientBase.AgentState.notready:
        case RenrodorApplicationClientBase.AgentState.auxwork:
          {
            return true;
          }
      }
      return false;
    }

    public override bool SupportACDReasonCode(RenrodorApplicationClientBase.AgentState agentState)
    {
      log.Debug(string.Format("SupportACDReasonCode(agentState={0})", agentState.ToString()));
      // Only notready and auxwork accept a reason code; all other states return false.
      switch (agentState)
      {
        case RenrodorApplicationClientBase.AgentState.notready:
        case RenrodorApplicationClientBase.AgentState.auxwork:
          {
            return true;
          }
      }
      return false;
    }

    public override bool SupportFunction(string fname)
    {
      log.Debug(string.Format("SupportFunction(name='{0}')", fname));
      // A string switch matches exactly and case-sensitively, which is why some names appear in
      // two spellings (AGENT NOT READY and AGENT NOTREADY, BLIND TRANSFER and BLINDTRANSFER, SWAP
      // HOLD and SWAPHOLD); a lower-case or any unlisted name returns false.
      switch (fname)
      {
        case "AGENT LOGIN":
        case "AGENT LOGOUT":
        case "AGENT NOT READY":
        case "AGENT NOTREADY":
        case "AGENT READY":
        case "AGENT WORK":
        case "ALTERNATE HOLD":
        case "BLIND TRANSFER":
        case "BLINDTRANSFER":
        case "DTMF":
        case "GENERATE DIGITS":
        case "SINGLE STEP TRANSFER":
        case "SWAP HOLD":
        case "SWAPHOLD":
          {
            return true;
          }
      }
      return false;
    }

    /// <summary>
    /// Takes the extension out of a device ID. It starts after '&lt;', or at the start when there
    /// is no '&lt;', and ends at the first '/', or at '&gt;' when there is no '/'. N&lt;123/456&gt;
    /// gives 123, N&lt;123&gt; gives 123, 123/456 gives 123, and plain 123 comes back whole.
    /// </summary>
    public override String DeviceIdToExtension(String deviceID)
    {
      string extension = string.Empty;

      // Null or empty input gives an empty string, which ParseCallInfoId takes as a sign to keep
      // its own id.
      if (string.IsNullOrEmpty(deviceID))
      {
        log.Warn("DeviceIdToExtension: invalid device id return empty string");
        return string.Empty;
      }

      int start = deviceID.IndexOf('<');
      int end = deviceID.IndexOf('/');

      // With no '/', the extension ends at '>' if there is one; otherwise it runs to the end of
      // the string.
      if (end < 0)
      {
        int end2 = deviceID.IndexOf('>');
        if (start < 0)
        {
          extension = deviceID;
        }
        else
        {
          if (end2 < 0)
          {
            extension = deviceID.Substring(start + 1);
          }
          else
          {
            // For N<123>, start is 1 and end2 is 5, so Substring(2, 3) gives 123.
            extension = deviceID.Substring(start+ 1, end2-start-1 ); 
          }
        }
      }
      else
      {
        // With a '/', the part before it is the extension: for N<123/456>, start 1 and end 5 give
        // Substring(2, 3), that is 123; for 123/456, Substring(0, 3) gives 123.
        if (start < 0)
        {
          extension = deviceID.Substring(0, end);
        }
        else
        {
          extension = deviceID.Substring(start + 1, end - start - 1);
        }
      }
      return extension;
    }

    
    /// <summary>
    /// Rewrites the device ID placed in an outgoing request. With no configured phone extension,
    /// the ID passes through unchanged. Otherwise the result names both the extension and the phone
    /// as N&lt;extension/phone&gt;, the form that ParseDeviceId splits back into deviceExtension
    /// and deviceId.
    /// </summary>
    public override String GetDeviceIDToSend(String callID, String deviceID)
    {
      log.Debug(string.Format("GetDeviceIDToSend(call='{0}',device='{1}')", callID, deviceID));
      if (string.IsNullOrEmpty(CTIConfiguration.PhoneExtension))
      {
        return deviceID;
      }
      string extension = string.Empty;

      // we don't have a call id so we don't know started from which extension 
      if (string.IsNullOrEmpty(callID) || RenrodorGlobalData.form__ == null)
      {
        // Without a call ID or a form, the extension can only come from the device ID itself.
        extension = DeviceIdToExtension(deviceID);
        if (deviceID.IndexOf('/') < 0)
        {
          // no '/' is mean this is just Asynch login which is does not have any active call
          return CTIConfiguration.PhoneExtension;
        }
        else
        {
          // With PhoneExtension 456: N<123/456> gives N<123/456>, and N<456/789> gives N<456/456>.
          // A device such as /456, whose extension part parses empty, also falls back to
          // N<456/456>.
          if (extension.Equals(CTIConfiguration.PhoneExtension))
          {
            return string.Format("N<{0}/{1}>", CTIConfiguration.PhoneExtension, CTIConfiguration.PhoneExtension); 
          }
          else if (!string.IsNullOrEmpty(extension))
          {
            return string.Format("N<{0}/{1}>", extension, CTIConfiguration.PhoneExtension); 
          }
          else
          {
            return string.Format("N<{0}/{1}>",CTIConfiguration.PhoneExtension, CTIConfiguration.PhoneExtension);
          }
        }
      }
      // With a call ID, the extension that the form links to that call wins; parsing the device ID
      // is only the fallback when the form returns none.
      extension = RenrodorGlobalData.form__.GetExtensionFromCallId(callID); 
      if (string.IsNullOrEmpty(extension))
      {
        extension = DeviceIdToExtension(deviceID); 
      }
      // Example: a call the form knows on extension 123, with phone 456, gives N<123/456> whatever
      // device ID was passed.
      return string.Format("N<{0}/{1}>", extension, CTIConfiguration.PhoneExtension);
    }


        
    /// <summary>
    /// Splits a party identifier into id, name and displayNumber. Only the first two ';' tokens
    /// matter: the first holds the DN with an optional name after '&gt;', and the second may hold
    /// displayNumber=. Example: N&lt;123/456&gt;Smith;displayNumber=+4989 gives id 123, name Smith
    /// and displayNumber +4989. Callers pass their *_extension variables as the third output, so
    /// those receive the display number.
    /// </summary>
    public override void ParseCallInfoId(string info, out string id, out string name, out string displayNumber)
    {
      log.Debug(string.Format("ParseCallInfoId(info='{0})'", info));
      // Every output starts empty, so null or empty input returns three empty strings.
      id = string.Empty;
      displayNumber = string.Empty;
      name = string.Empty;
      if (string.IsNullOrEmpty(info))
      {
        return;
      }
      int length = 0;
      int index = 0;
      string token = string.Empty;
      // Splitting a non-empty string gives at least one token, so tokens[0] always exists.
      string[] tokens = info.Split(new char[] { ';' });
      // 1st token is DN information
      token = tokens[0];
      int slash_idx = token.IndexOf('/'); 
      int start_idx = token.IndexOf("N<");
      int end_idx = token.IndexOf('>');
 
      // With a '/', the id keeps the whole bracket including N< and '>'. For N<123/456>Smith,
      // start 0 and end 9 give length 10 and id N<123/456>. The final DeviceIdToExtension call
      // then cuts this down to 123.
      if (slash_idx >= 0)
      {
        if (start_idx >= 0 && end_idx >= 0)
        {
          length = end_idx - start_idx + 1;
          id = token.Substring(start_idx, length).Trim();
          // The name is whatever follows the first '>' in the first token, trimmed.
          name = token.Substring(end_idx + 1).Trim();
        }
        else
        {
          // Without both markers, the whole first token, including any name text, becomes the id.
          id = token;
        }
      }
      else
      {
        // The same searches are repeated, and this time only the bracket's inside is kept: for
        // N<123>Smith, start 0 and end 5 give Substring(2, 3), that is 123.
        start_idx = token.IndexOf("N<");
        end_idx = token.IndexOf('>');
        if (start_idx >= 0 && end_idx >= 0)
        {
          length = end_idx - (start_idx + 2);
          id = token.Substring(start_idx + 2, length).Trim();
          name = token.Substring(end_idx + 1).Trim();
        }
        else
        {
          id = token;
        }
      }
      // additional data
      if (tokens.Length > 1)
      {
        // 14 is the length of displayNumber=, so the value starts right after the '='; tokens
        // after the second are never read.
        token = tokens[1];
        index = token.IndexOf("displayNumber=");
        if (index >= 0)
        {
          displayNumber = token.Substring(index + 14).Trim();
        }
      }
      // A name equal to the display number adds nothing, so it is dropped, and callers that print
      // the number followed by the name do not show it twice.
      if (name == displayNumber)
      {
        name = string.Empty;
      }
      // double check id if it valid extension
      token = DeviceIdToExtension(id);
      // An empty result, for example from an id that starts with '/', leaves the id as parsed
      // above.
      if (!string.IsNullOrEmpty(token))
      {
        id = token;
      }
      log.Debug(string.Format("ParseCallInfoId: return id='{0}' name='{1}' displayNumber='{2}'", id, name, displayNumber));
      return;
    }

    /// <summary>
    /// Splits a device ID into the phone, deviceId (the part after '/'), and the extension,
    /// deviceExtension (the part before '/'). This reverses the N&lt;extension/phone&gt; form built
    /// by GetDeviceIDToSend. N&lt;123/456&gt; gives deviceId 456 and deviceExtension 123;
    /// N&lt;456&gt; or 456 gives deviceId 456 and no extension.
    /// </summary>
    public override void ParseDeviceId(string device, out string deviceId, out string deviceExtension)
    {
      deviceId = string.Empty;
      deviceExtension = string.Empty;
      log.Debug(string.Format("ParseDeviceId(device='{0})'", device));
      if (string.IsNullOrEmpty(device))
      {
        return;
      }
      int length = 0;
      int index = 0;
      int slash_idx = device.IndexOf('/');
      int start_idx = device.IndexOf("N<");
      int end_idx = device.IndexOf('>');
      if (slash_idx >= 0)
      {
        // For N<123/456>, slash is 5 and start 0, so the extension is Substring(2, 3), that is
        // 123; with no N<, the extension starts at 0.
        if (start_idx >= 0)
        {
          index = start_idx + 2;
          length = slash_idx - index;
        }
        else
        {
          index = 0;
          length = slash_idx;
        }
        deviceExtension = device.Substring(index, length).Trim();

        // The device ID runs from after the '/' to '>' or to the end: for N<123/456>, index 6 and
        // end 9 give 456.
        index = slash_idx + 1;
        if (end_idx >= 0)
        {
          length = end_idx - index;
        }
        else
        {
          length = device.Length - index;
        }
        deviceId = device.Substring(index, length).Trim();
      }
      else
      {
        // With no '/', the bracket's inside, or the whole string, is the device ID and no
        // extension is set.
        if (start_idx >= 0)
        {
          index = start_idx + 2;
          if (end_idx >= 0)
          {
            length = end_idx - index;
          }
          else
          {
            length = device.Length - index;
          }
        }
        else
        {
          index = 0;
          if (end_idx >= 0)
          {
            length = end_idx;
          }
          else
          {
            length = device.Length;
          }
        }
        deviceId = device.Substring(index, length).Trim();
      }
      // An extension equal to the device ID, as in N<456/456>, is cleared, so a non-empty
      // deviceExtension always differs from deviceId.
      if (deviceId == deviceExtension)
      {
        deviceExtension = string.Empty;
      }
      log.Debug(string.Format("ParseDeviceId: return deviceId='{0}' deviceExtension='{1}'", deviceId, deviceExtension));
      return;
    }

    /// <summary>
    /// Each leg is rewritten with its own call ID, so the active and held legs may name different
    /// extensions.
    /// </summary>
    public override String BuildAlternateCallString(String activeCallID, String activeDeviceID, String heldCallID, String heldDeviceID)
    {
      log.Debug(string.Format("BuildAlternateCallString(activeCallId='{0}',activeDeviceId='{1}',heldCallId='{2}',heldDeviceId='{3}')", activeCallID, activeDeviceID, heldCallID, heldDeviceID));
      string sendActiveDevice     = GetDeviceIDToSend(activeCallID, activeDeviceID);
      string sendHeldDevice = GetDeviceIDToSend(heldCallID, heldDeviceID);
      log.Debug(string.Format("BuildAlternateCallString: sendActiveDeviceId='{0}' sendHeldDeviceId='{1}'", sendActiveDevice, sendHeldDevice)); 
      return msgBuilder__.BuildAlternateCallRequest(activeCallID, sendActiveDevice, heldCallID, sendHeldDevice);
    }


    /// <summary>
    /// Like the other single-call builders below, it only rewrites the device through
    /// GetDeviceIDToSend before passing the pair to msgBuilder__.
    /// </summary>
    public override String BuildAnswerCallString(String callID, String deviceID)
    {
      log.Debug(string.Format("BuildAnswerCallString(callId='{0}',deviceId='{1}')", callID, deviceID));
      string sendDevice = GetDeviceIDToSend(callID, deviceID);
      log.Debug(string.Format("BuildAnswerCallString: sendDeviceId='{0}'",sendDevice)); 
      return msgBuilder__.BuildAnswerCallRequest(callID, sendDevice);
    }

    /// <summary>
    /// Both legs are rewritten the same way as in BuildAlternateCallString, and the active leg goes
    /// first in the request.
    /// </summary>
    public override String BuildConferenceCallString(String activeCallID, String activeDeviceID, String heldCallID, String heldDeviceID)
    {
      log.Debug(string.Format("BuildConferenceCallString(activeCallId='{0}',activeDeviceId='{1}',heldCallId='{2}',heldDeviceId='{3}')", activeCallID, activeDeviceID, heldCallID, heldDeviceID));
      string sendActiveDevice = GetDeviceIDToSend(activeCallID, activeDeviceID);
      string sendHeldDevice = GetDeviceIDToSend(heldCallID, heldDeviceID);
      log.Debug(string.Format("BuildConferenceCallString: sendActiveDeviceId='{0}' sendHeldDeviceId='{1}'", sendActiveDevice, sendHeldDevice)); 
      return msgBuilder__.BuildConferenceCallRequest(activeCallID, sendActiveDevice , heldCallID, sendHeldDevice);
    }


    /// <summary>
    /// Only the originating device is rewritten; destination and consultType go to msgBuilder__
    /// unchanged.
    /// </summary>
    public override String BuildConsultCallString(String callID, String deviceID, String destination, Renrodor_CSTA2OAI.ConsultOptionType consultType)
    {
      log.Debug(string.Format("BuildConsultCallString(callId='{0}',deviceId='{1}',destination='{2}',consultType={3})", callID, deviceID, destination, consultType.ToString()));
      string sendDevice = GetDeviceIDToSend(callID, deviceID);
      log.Debug(string.Format("BuildConsultCallString: sendDeviceId='{0}'",sendDevice)); 
      return msgBuilder__.BuildConsultationCallRequest(callID, sendDevice, destination, consultType);
    }

    /// <summary>
    /// The digits are passed through as given; only the device is rewritten.
    /// </summary>
    public override String BuildGenerateDigitsString(String callID, String deviceID, String digits)
    {
      log.Debug(string.Format("BuildGenerateDigitsString(callId='{0}',deviceId='{1}',digits='{2}')", callID, deviceID , digits));
      string sendDevice = GetDeviceIDToSend(callID, deviceID);
      log.Debug(string.Format("BuildGenerateDigitsString: sendDeviceId='{0}'",sendDevice)); 
      return msgBuilder__.BuildGenerateDigitsRequest(callID, sendDevice, digits);
    }

    public override String BuildHoldCallString(String callID, String deviceID)
    {
      log.Debug(string.Format("BuildHoldCallString(callId={0},deviceId={1})", callID, deviceID));
      string sendDevice = GetDeviceIDToSend(callID, deviceID);
      log.Debug(string.Format("BuildHoldCallString: sendDeviceId='{0}'",sendDevice)); 
      return msgBuilder__.BuildHoldCallRequest(callID, sendDevice);
    }


    /// <summary>
    /// Builds a make-call request from an extension. The configured phone extension must be set, or
    /// a NullReferenceException is thrown before anything is logged. The phone's own extension is
    /// sent bare, and any other extension is wrapped, so 123 with phone 456 gives N&lt;123/456&gt;.
    /// No call ID exists yet, so GetDeviceIDToSend is not used.
    /// </summary>
    public override String BuildMakeCallString(String extension, String destination)
    {
      if (string.IsNullOrEmpty(CTIConfiguration.PhoneExtension))
      {
        throw new NullReferenceException("invalid configuration main device extension");
      }
      log.Debug(string.Format("BuildMakeCallString(extension='{0}',destination='{1}')", extension, destination));
      string device = string.Empty;
      if (extension == CTIConfiguration.PhoneExtension)
      {
        device = extension;
      }
      else
      {
        device = string.Format("N<{0}/{1}>", extension, CTIConfiguration.PhoneExtension);
      }
      return msgBuilder__.BuildMakeCallRequest(device , destination);
    }


    /// <summary>
    /// The park extension is sent unchanged; only the parking device is rewritten.
    /// </summary>
    public override String BuildParkCallString(String callID, String deviceID, String parkExtension)
    {
      log.Debug(string.Format("BuildParkCallString(callId='{0}',deviceId='{1}',parkExtension='{2}')", callID, deviceID, parkExtension));
      string sendDevice = GetDeviceIDToSend(callID, deviceID);
      log.Debug(string.Format("BuildParkCallString: sendDeviceId='{0}'", sendDevice)); 
      return msgBuilder__.BuildParkCallRequest(callID, sendDevice, parkExtension);
    }


    /// <summary>
    /// Uses the same two-leg rewriting as the other two-call builders.
    /// </summary>
    public override String BuildReconnectCallString(String activeCallID, String activeDeviceID, String heldCallID, String heldDeviceID)
    {
      log.Debug(string.Format("BuildReconnectCallString(activeCallId='{0}',activeDeviceId='{1}',heldCallId='{2}',heldDeviceId='{3}')", activeCallID, activeDeviceID, heldCallID, heldDeviceID));
      string sendActiveDevice = GetDeviceIDToSend(activeCallID, activeDeviceID);
      string sendHeldDevice = GetDeviceIDToSend(heldCallID, heldDeviceID);
      log.Debug(string.Format("BuildReconnectCallString: sendActiveDeviceId='{0}' sendHeldDeviceId='{1}'", sendActiveDevice, sendHeldDevice)); 
      return msgBuilder__.BuildReconnectCallRequest(activeCallID, sendActiveDevice, heldCallID, sendHeldDevice);
    }


    public override String BuildReleaseCallString(String callID, String deviceID)
    {
      log.Debug(string.Format("BuildReleaseCallString(callId='{0}',deviceId='{1}')", callID, deviceID));
      string sendDevice = GetDeviceIDToSend(callID, deviceID);
      log.Debug(string.Format("BuildReleaseCallString: sendDeviceId='{0}'",sendDevice)); 
      return msgBuilder__.BuildReleaseCallRequest(callID, sendDevice);
    }

    public override String BuildRetrieveCallString(String callID, String deviceID)
    {
      log.Debug(string.Format("BuildRetrieveCallString(callID={0},deviceID={1})", callID, deviceID)); 
      string sendDevice = GetDeviceIDToSend(callID, deviceID);
      log.Debug(string.Format("BuildRetrieveCallString: sendDeviceId='{0}'",sendDevice)); 
      return msgBuilder__.BuildRetrieveCallRequest(callID, sendDevice);
    }


    /// <summary>
    /// Besides building the request, it stores the destination in
    /// single_step_transfer_destination__. HandleFailedEvent later reads it to recognise
    /// completion, and ResetSingleStepStransfer clears it. A second transfer built before either of
    /// those replaces the earlier destination.
    /// </summary>
    public override String BuildSingleStepTransferCallString(String callID, String deviceID , String destination)
    {
      log.Debug(string.Format("BuildSingleStepTransferCallString(callId={0},deviceId={1},destination='{2}')", callID, deviceID, destination)); 
      string sendDevice = GetDeviceIDToSend(callID, deviceID);
      log.Debug(string.Format("BuildSingleStepTransferCallString: sendDeviceId='{0}'",sendDevice));
      single_step_transfer_destination__ = destination; 
      log.Debug(string.Format("BuildSingleStepTransferCallString: set single_step_transfer_destination__='{0}'", single_step_transfer_destination__ )); 

      return msgBuilder__.BuildSingleStepTransferCallRequest(callID, sendDevice, destination);
    }


    public override String BuildTransferCallString(String activeCallID, String activeDeviceID, String heldCallID, String heldDeviceID)
    {
      log.Debug(string.Format("BuildTransferCallString(activeCallId={0},activeDeviceId={1},heldCallId={2},heldDeviceId={3}): request",activeCallID, activeDeviceID, heldCallID, heldDeviceID)); 
      string sendActiveDevice = GetDeviceIDToSend(activeCallID, activeDeviceID);
      string sendHeldDevice = GetDeviceIDToSend(heldCallID, heldDeviceID);
      log.Debug(string.Format("BuildTransferCallString: sendActiveDeviceId='{0}' sendHeldDeviceId='{1}'", sendActiveDevice, sendHeldDevice)); 
      return msgBuilder__.BuildTransferCallRequest(activeCallID, sendActiveDevice, heldCallID, sendHeldDevice);
    }

    /// <summary>
    /// The out argument is assigned again by doApplicationDefinedButtonPress, and its result is
    /// returned unchanged.
    /// </summary>
    public override bool HandleButtonPressRequest(int buttonId, out string error_message)
    {
      error_message = string.Empty;
      return doApplicationDefinedButtonPress(buttonId, out error_message); 
    }

    /// <summary>
    /// Only an event whose parsed deviceId equals CTIConfiguration.PhoneExtension is shown. With
    /// phone 456, both N&lt;456&gt; and N&lt;123/456&gt; match; events for other devices are only
    /// logged.
    /// </summary>
    public override void HandleBackInServiceEvent(Renrodor_CSTA2OAI.BackInServiceEvent backInServiceEvent)
    {
      // A null event or a null Device throws before any parsing.
      if (backInServiceEvent == null)
      {
        throw new ArgumentNullException("BackInServiceEvent");
      }
      if (backInServiceEvent.Device == null)
      {
        throw new ArgumentException("invalid BackInServiceEvent.Device");
      }
      string device = backInServiceEvent.Device.Identifier;
      log.Debug(string.Format("HandleBackInServiceEvent: device = {0}", device));

      string deviceId = string.Empty;
      string deviceExtension = string.Empty;
      ParseDeviceId(backInServiceEvent.Device.Identifier, out deviceId, out deviceExtension);
      if (CTIConfiguration.PhoneExtension.Equals(deviceId))
      { 
        RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.notification_, "Phone is back in service");
      }
    }
    
    /// <summary>
    /// Sets a call to idle when a connection drops. A releasing device with a button is handled
    /// first and ends the method. Otherwise the dropped connection is used, but only when the local
    /// connection state is null_.
    /// </summary>
    public override void HandleConnectionClearedEvent(Renrodor_CSTA2OAI.ConnectionClearedEvent connection_cleared_event)
    {
      if (connection_cleared_event == null)
      {
        throw new ArgumentNullException("ConnectionClearedEvent");
      }
      if (connection_cleared_event.DroppedConnection == null)
      {
        throw new ArgumentException("invalid ConnectionClearedEvent.DroppedConnection");
      }

      string releasing_device_id = string.Empty;
      string releasing_extension = string.Empty;
      string releasing_display_number = string.Empty;
      List<CallInformation> infos = new List<CallInformation>();

      // The releasing device is optional; without it releasing_device_id stays empty and the
      // branch below is skipped. The second output, the name, lands in releasing_extension.
      if ( ( connection_cleared_event.ReleasingDevice != null ) && ( !string.IsNullOrEmpty(connection_cleared_event.ReleasingDevice.Identifier) ) )
      {
        ParseCallInfoId(connection_cleared_event.ReleasingDevice.Identifier, out releasing_device_id, out releasing_extension, out releasing_display_number);
      }
      //get the dropped connection details
      string dropped_device_id = string.Empty;
      string dropped_extension = string.Empty;
      ParseDeviceId(connection_cleared_event.DroppedConnection.DeviceID, out dropped_device_id, out dropped_extension);
  
      log.Debug(string.Format("HandleConnectionClearedEvent: ReleasingDevice='{0}' DroppedConnection[device='{1}',extension='{2}'] LocalConnectionInfo={3}",
                  releasing_device_id, dropped_device_id , dropped_extension , connection_cleared_event.LocalConnectionInfo.ToString())); 

      // A releasing device with a button settles the event alone, and the method returns whether
      // or not it updated anything. The phone's own extension goes idle in any local state; any
      // other button goes idle only when the local connection is null_.
      if (!string.IsNullOrEmpty(releasing_device_id) && RenrodorGlobalData.form__.ButtonExist(releasing_device_id))
      {
        if (releasing_device_id == CTIConfiguration.PhoneExtension)
        {
          RenrodorGlobalData.form__.UpdateExtensionCallState(connection_cleared_event.DroppedConnection.DeviceID, releasing_device_id, connection_cleared_event.DroppedConnection.CallID, RenrodorApplicationClientBase.CallState.idle,
                                                         RenrodorApplicationClientBase.CallType.normal, RenrodorApplicationClientBase.CallReason.normal, infos);
        }
        else if (connection_cleared_event.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.null_)
        {
          RenrodorGlobalData.form__.UpdateExtensionCallState(connection_cleared_event.DroppedConnection.DeviceID, releasing_device_id, connection_cleared_event.DroppedConnection.CallID, RenrodorApplicationClientBase.CallState.idle,
                                                         RenrodorApplicationClientBase.CallType.normal, RenrodorApplicationClientBase.CallReason.normal, infos);
        }
        else
        {
          log.Debug(string.Format("HandleConnectionClearedEvent: LocalConnectionInfo = {0} ignore this message", connection_cleared_event.LocalConnectionInfo.ToString()));
        }
        return;
      }

      switch (connection_cleared_event.LocalConnectionInfo)
      {
        // The dropped connection's extension button is preferred, then the device button; for
        // N<123/456> that is 123, then 456. If neither exists, the call is updated by device and
        // call ID without naming a button.
        case Renrodor_CSTA2OAI.ConnectionState.null_:
          // expecte message
          if (!string.IsNullOrWhiteSpace(dropped_extension) && RenrodorGlobalData.form__.ButtonExist(dropped_extension) )
          {
            RenrodorGlobalData.form__.UpdateExtensionCallState(connection_cleared_event.DroppedConnection.DeviceID, dropped_extension, connection_cleared_event.DroppedConnection.CallID, RenrodorApplicationClientBase.CallState.idle,
                                                         RenrodorApplicationClientBase.CallType.normal, RenrodorApplicationClientBase.CallReason.normal, infos);
          }
          else if (RenrodorGlobalData.form__.ButtonExist(dropped_device_id))
          {
            RenrodorGlobalData.form__.UpdateExtensionCallState(connection_cleared_event.DroppedConnection.DeviceID, dropped_device_id, connection_cleared_event.DroppedConnection.CallID, RenrodorApplicationClientBase.CallState.idle,
                                                           RenrodorApplicationClientBase.CallType.normal, RenrodorApplicationClientBase.CallReason.normal, infos);
          }
          else
          {
            RenrodorGlobalData.form__.UpdateCallState(connection_cleared_event.DroppedConnection.DeviceID, connection_cleared_event.DroppedConnection.CallID, RenrodorApplicationClientBase.CallState.idle, RenrodorApplicationClientBase.CallType.normal,
                                                   RenrodorApplicationClientBase.CallReason.normal, infos);
          }
          break;
        // A local connection that is still held or connected is left unchanged; only a debug line
        // is written.
        case Renrodor_CSTA2OAI.ConnectionState.held:
        case Renrodor_CSTA2OAI.ConnectionState.connected:
          log.Debug(string.Format("HandleConnectionClearedEvent: LocalConnectionInfo state({0}) for ConnectionClearedEvent ignore the message",connection_cleared_event.LocalConnectionInfo.ToString())); 
          // expect message
          break;
        // Other local states are not acted on and are logged as warnings.
        default:
          log.Warn(string.Format("HandleConnectionClearedEvent: Unexpected LocalConnectionInfo state({0}) for ConnectionClearedEvent", connection_cleared_event.LocalConnectionInfo.ToString())); 
          break;
      }

    }

    /// <summary>
    /// Turns a delivered event into ring or ringback on a button. It first gathers caller, called,
    /// alerting, redirection, ANI, DNIS and park details into infos, plus one combined Display
    /// text. It then picks the first of alerting, called, calling, connection extension and
    /// connection device that has a button.
    /// </summary>
    public override void HandleDeliveredEvent(Renrodor_CSTA2OAI.DeliveredEvent deliveredEvent)
    {
      if (deliveredEvent == null)
      {
        throw new ArgumentNullException("DeliveredEvent");
      }

      if (deliveredEvent.Connection == null)
      {
        throw new ArgumentException("invalid DeliveredEvent.Connection");
      }
      String party_info = string.Empty;
      String display_info = string.Empty;
      string calling_device_id = string.Empty;  // queue id
      string called_device_id = string.Empty; 
      string alerting_device_id = string.Empty; // answer id
      string calling_extension = string.Empty;  // queue
      string called_extension = string.Empty;   // destination
      string alerting_extension = string.Empty;  // answer 
      string tmp = string.Empty;
      // Entries are added in the order Caller, Called, Alerting (or a second Called), Redirecting,
      // ANI, DNIS, Park DN, Reason, and Display last.
      List<CallInformation> infos = new List<CallInformation>();
      // Stays normal unless the park check finds a parking lot extension for the called party.
      RenrodorApplicationClientBase.CallReason call_reason = RenrodorApplicationClientBase.CallReason.normal; 
      string park_extension = string.Empty; 

      //get the connection
      string connected_device_id = string.Empty;
      string connected_extension = string.Empty;
      // The connection is this side's leg; its extension and device ID are the last fallbacks when
      // choosing a button.
      ParseDeviceId(deliveredEvent.Connection.DeviceID, out connected_device_id, out connected_extension);
 
      if ((deliveredEvent.CallingDevice != null) && (!string.IsNullOrEmpty(deliveredEvent.CallingDevice.Identifier)))
      {
        // tmp receives the name and calling_extension the display number. party_info shows the
        // display number when present, otherwise the id, followed by the name, so caller 123 named
        // Smith without a display number gives '123 Smith'.
        ParseCallInfoId(deliveredEvent.CallingDevice.Identifier, out calling_device_id, out tmp, out calling_extension);
        if (!string.IsNullOrEmpty(tmp))
        {
          party_info = string.Format("{0} {1}", string.IsNullOrEmpty(calling_extension) ? calling_device_id : calling_extension, tmp);
        }
        else
        {
          party_info = string.IsNullOrEmpty(calling_extension) ? calling_device_id : calling_extension;
        }
        CallInformation caller = new CallInformation("Caller", party_info);
        infos.Add(caller);
        display_info = party_info; 
      }
      
      if ((deliveredEvent.CalledDevice != null) && (!string.IsNullOrEmpty(deliveredEvent.CalledDevice.Identifier)))
      {
        ParseCallInfoId(deliveredEvent.CalledDevice.Identifier , out called_device_id, out tmp, out called_extension);
        if (!string.IsNullOrEmpty(tmp))
        {
          party_info = string.Format("{0} {1}", string.IsNullOrEmpty(called_extension) ? called_device_id : called_extension, tmp);
        }
        else
        {
          party_info = string.IsNullOrEmpty(called_extension) ? called_device_id : called_extension;
        }
        CallInformation called = new CallInformation("Called", party_info);
        infos.Add(called);
        // The called party is joined with ' to ', so the display text so far reads, for example,
        // '123 Smith to 456'.
        if (!string.IsNullOrEmpty(display_info))
        {
        display_info += " to "; 
        }
        display_info += party_info; 
        // check park
        if (RenrodorGlobalData.form__ != null)
        {
          if (!string.IsNullOrWhiteSpace(called_device_id))
          {
            park_extension = RenrodorGlobalData.form__.IsParkinglotRingbackExtension(called_device_id); 
          }
          if (!string.IsNullOrWhiteSpace(called_extension) && string.IsNullOrWhiteSpace(park_extension))
          {
            park_extension = RenrodorGlobalData.form__.IsParkinglotRingbackExtension(called_extension);
          } 
        }
      }

      // The alerting party stands in for Called when no called device ID was found; otherwise it
      // is stored as Alerting and left out of the Display text.
      if ((deliveredEvent.AlertingDevice != null) && (!string.IsNullOrEmpty(deliveredEvent.AlertingDevice.Identifier)))
      {
        ParseCallInfoId(deliveredEvent.AlertingDevice.Identifier , out alerting_device_id, out tmp, out alerting_extension);
        if (!string.IsNullOrEmpty(tmp))
        {
          party_info = string.Format("{0} {1}", string.IsNullOrEmpty(alerting_extension) ? alerting_device_id : alerting_extension, tmp);
        }
        else
        {
          party_info = string.IsNullOrEmpty(alerting_extension) ? alerting_device_id : alerting_extension;
        }
        // check callee 
        if (string.IsNullOrEmpty(called_device_id))
        {
          CallInformation called = new CallInformation("Called", party_info);
          infos.Add(called);
          if (!string.IsNullOrEmpty(display_info))
          {
            display_info += " to ";
          }
          display_info += party_info;
        }
        else
        {
          CallInformation alerting = new CallInformation("Alerting", party_info);
          infos.Add(alerting);
        }
      }
      log.Debug(string.Format("HandleDeliveredEvent: Alerting='{0}' Calling='{1}' Called='{2}' Connection[device='{3}',extension='{4}'] LocalConnectionInfo={5}",
                                alerting_device_id, calling_device_id, called_device_id, connected_device_id, connected_extension, deliveredEvent.LocalConnectionInfo.ToString()));
  
      // Redirection is added only for a last redirection device of unknown type that has a dialed
      // number. This step reuses called_extension for the redirection's display number, after the
      // park check has already read it.
      if ((deliveredEvent.LastRedirectionDevice != null) &&
          (deliveredEvent.LastRedirectionDevice.RedirectionType == Renrodor_CSTA2OAI.RedirectionDeviceIDType.unknown) &&
          (!string.IsNullOrEmpty(deliveredEvent.LastRedirectionDevice.NumberDialed)))
      {
        string redirecting_extension = string.Empty ;
        ParseCallInfoId(deliveredEvent.LastRedirectionDevice.NumberDialed, out redirecting_extension, out tmp, out called_extension);
        if (!string.IsNullOrEmpty(tmp))
        {
          party_info = string.Format("{0} {1}", string.IsNullOrEmpty(called_extension) ? redirecting_extension : called_extension, tmp);
        }
        else
        {
          party_info = string.IsNullOrEmpty(called_extension) ? redirecting_extension : called_extension;
        }
        CallInformation redirecting = new CallInformation("Redirecting", party_info);
        infos.Add(redirecting);
        // The redirection is appended to the Display text only when caller or called text is
        // already there.
        if (!string.IsNullOrEmpty(display_info))
        {
          display_info += string.Format(" Redirection: {0}", party_info);
        }
      }

      // ANI and DNIS are appended with a space, giving for example '123 Smith to 456 ANI: 5551
      // DNIS: 7000'.
      if (!string.IsNullOrEmpty(deliveredEvent.ANI))
      {
        CallInformation ani = new CallInformation("ANI", deliveredEvent.ANI);
        infos.Add(ani);
        if (!string.IsNullOrEmpty(display_info))
        {
          display_info += " "; 
        }
        display_info += string.Format("ANI: {0}", deliveredEvent.ANI);
      }

      if (!string.IsNullOrEmpty(deliveredEvent.DNIS))
      {
        CallInformation dnis = new CallInformation("DNIS", deliveredEvent.DNIS);
        infos.Add(dnis);
        if (!string.IsNullOrEmpty(display_info))
        {
          display_info += " ";
        }
        display_info += string.Format("DNIS: {0}", deliveredEvent.DNIS);
      }

      // A park reminder adds Park DN and Reason entries and extends the Display text. It also
      // switches the call reason passed to every update below to reminder.
      if (!string.IsNullOrEmpty(park_extension))
      {
        log.Debug(string.Format("HandleDeliveredEvent: park extension = '{0}' set call reason to REMINDER", park_extension)); 
        infos.Add(new CallInformation("Park DN", park_extension));
        infos.Add(new CallInformation("Reason", "Reminder"));
        if (!string.IsNullOrEmpty(display_info))
        {
          display_info += " ";
        }
        display_info += string.Format("REASON: Reminder PARK DN: {0}", park_extension);
        call_reason = RenrodorApplicationClientBase.CallReason.reminder;
      }

      // Display is added last, after all the entries whose text it combines.
      if (!string.IsNullOrEmpty(display_info))
      {
        CallInformation display = new CallInformation("Display", display_info);
        infos.Add(display);
      }

      // Only a consult cause makes the call a consult, and a null cause leaves it normal. The
      // alerting and called branches below pass CallType.normal regardless.
      RenrodorApplicationClientBase.CallType call_type = RenrodorApplicationClientBase.CallType.normal;
      if (deliveredEvent.Cause != null )
      {
        if (deliveredEvent.Cause == Renrodor_CSTA2OAI.EventCause.consult)
        {
          call_type = RenrodorApplicationClientBase.CallType.consult; 
        }
      }

      // Buttons are tried in a fixed order, and the first that exists wins even when the local
      // state fails its condition, in which case nothing is updated. Example: alerting device 123
      // has a button and the local state is connected, so no update happens and the called device
      // is never tried.
      if (!string.IsNullOrEmpty(alerting_device_id) && RenrodorGlobalData.form__.ButtonExist(alerting_device_id))
      {
        if (deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.alerting 
            || deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.queued)
        {
          RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, alerting_device_id, deliveredEvent.Connection.CallID, RenrodorApplicationClientBase.CallState.ring,
                                                        RenrodorApplicationClientBase.CallType.normal, call_reason, infos);
        }
      }
      else if (!string.IsNullOrEmpty(called_device_id) && RenrodorGlobalData.form__.ButtonExist(called_device_id) )
      {
        if (deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.alerting
            || deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.queued)
        {
          RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, called_device_id , deliveredEvent.Connection.CallID, RenrodorApplicationClientBase.CallState.ring,
                                                        RenrodorApplicationClientBase.CallType.normal, call_reason, infos);
        }
      }
      else if (!string.IsNullOrEmpty(calling_device_id) && RenrodorGlobalData.form__.ButtonExist(calling_device_id))
      {
        // For the calling party, the accepted local states are initiated or connected, and the
        // button shows ringback.
        if (deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.initiated
            || deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.connected)
        {
          RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, calling_device_id, deliveredEvent.Connection.CallID, RenrodorApplicationClientBase.CallState.ringback,
                                                          call_type, call_reason, infos); 
        }
      }
      else if (!string.IsNullOrEmpty(connected_extension) && RenrodorGlobalData.form__.ButtonExist(connected_extension))
      {
        if (deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.alerting
            || deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.queued)
        {
          RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, connected_extension, deliveredEvent.Connection.CallID, RenrodorApplicationClientBase.CallState.ring, 
                                                        call_type, call_reason, infos);
        }
        else if (deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.initiated
                 || deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.connected)
        {
          RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, connected_extension, deliveredEvent.Connection.CallID, RenrodorApplicationClientBase.CallState.ringback, 
                                                        call_type, call_reason, infos);
        }
      }
      else if (RenrodorGlobalData.form__.ButtonExist(connected_device_id) )
      {
        if (deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.alerting
            || deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.queued)
        {
          RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, connected_device_id, deliveredEvent.Connection.CallID, RenrodorApplicationClientBase.CallState.ring,
                                                          call_type, call_reason, infos);
        }
        else
        {
          if ((deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.initiated) || (deliveredEvent.LocalConnectionInfo == Renrodor_CSTA2OAI.ConnectionState.connected))
          {
            RenrodorGlobalData.form__.UpdateExtensionCallState(deliveredEvent.Connection.DeviceID, connected_device_id, deliveredEvent.Connection.CallID, RenrodorApplicationClientBase.CallState.ringback,
                                                           call_type, call_reason, infos);
          }
        }
      }
    }

    /// <summary>
    /// Handles a failed call attempt. A transferred cause is first checked as the completion of a
    /// pending single step transfer. Otherwise the parties are gathered as in HandleDeliveredEvent,
    /// and a button is set to busy or error.
    /// </summary>
    public override void HandleFailedEvent(Renrodor_CSTA2OAI.FailedEvent failed_event)
    {
      if (failed_event == null)
      {
        throw new ArgumentNullException("FailedEvent");
      }

      if (failed_event.FailedConnection == null)
      {
        throw new ArgumentException("invalid FailedEvent.FailedConnection");
      }
      // Completion needs all of these: a non-null cause equal to transferred, a local state other
      // than null_, and a destination stored by BuildSingleStepTransferCallString. The destination
      // is cleared, so the message appears only once per transfer.
      if ((failed_event.Cause != null) && (failed_event.LocalConnectionInfo != Renrodor_CSTA2OAI.ConnectionState.null_) &&
          (failed_event.Cause == Renrodor_CSTA2OAI.EventCause.transferred) && (!string.IsNullOrEmpty(single_step_transfer_destination__)))
      {
        RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.normal_, string.Format("single step transfer to '{0}' completed successfully", single_step_transfer_destination__ ));
        single_step_transfer_destination__ = string.Empty; 
        return;
      }

      String party_info = string.Empty;
      String display_info = string.Empty;
      String calling_device_id = string.Empty;  // queue
      String called_device_id = string.Empty;   // destination 
      String failed_device_id = string.Empty;
      String calling_extension = string.Empty;  // queue
      String called_extension = string.Empty;   // destination 
      String failed_extension = string.Empty;   // answer
      String tmp = string.Empty;
      List<CallInformation> infos = new List<CallInformation>();

      //get the failedConnection
      String failed_connection_device_id = string.Empty;
      String failed_connection_extension = string.Empty; 
      ParseDeviceId(failed_event.FailedConnection.DeviceID, out failed_connection_device_id, out failed_connection_extension);
      // As in HandleDeliveredEvent, tmp receives the name and the *_extension variables receive
      // the display number.
      if ((failed_event.CallingDevice != null) && (!string.IsNullOrEmpty(failed_event.CallingDevice.Identifier)))
      {
        ParseCallInfoId(failed_event.CallingDevice.Identifier, out calling_device_id, out tmp, out calling_extension);
        if (!string.IsNullOrEmpty(tmp))
        {
          party_info = string.Format("{0} {1}", string.IsNullOrEmpty(calling_extension) ? calling_device_id : calling_extension, tmp);
        }
        else
        {
          party_info = string.IsNullOrEmpty(calling_extension) ? calling_device_id : calling_extension;
        }
        CallInformation caller = new CallInformation("Caller", party_info);
        infos.Add(caller);
        display_info = party_info; 
      }
      if ((failed_event.CalledDevice != null) && (!string.IsNullOrEmpty(failed_event.CalledDevice.Identifier)))
      {
        ParseCallInfoId(failed_event.CalledDevice.Identifier, out called_device_id, out tmp, out called_extension);
        if (!string.IsNullOrEmpty(tmp))
        {
          party_info = string.Format("{0} {1}", string.IsNullOrEmpty(called_extension) ? called_device_id : called_extension, tmp);
        }
        else
        {
          party_info = string.IsNullOrEmpty(called_extension) ? called_device_id : called_extension;
        }
        CallInformation called = new CallInformation("Called", party_info);
        infos.Add(called);
        if (!string.IsNullOrEmpty(display_info))
        {
          display_info += " to ";
        }
        display_info += party_info;
      }

      // The failing party stands in for Called when no called device ID was found; otherwise it is
      // stored only as Failed and stays out of the Display text.
      if ((failed_event.FailingDevice != null) && (!string.IsNullOrEmpty(failed_event.FailingDevice.Identifier)))
      {
        ParseCallInfoId(failed_event.FailingDevice.Identifier, out failed_device_id, out tmp, out failed_extension);
        if (!string.IsNullOrEmpty(tmp))
        {
          party_info = string.Format("{0} {1}", string.IsNullOrEmpty(failed_extension) ? failed_device_id : failed_extension, tmp);
        }
        else
        {
          party_info = string.IsNullOrEmpty(failed_extension) ? failed_device_id : failed_extension;
        }

        // check callee (double check)
        if (string.IsNullOrEmpty(called_device_id))
        {
          CallInformation called = new CallInformation("Called", party_info);
          infos.Add(called);
          if (!string.IsNullOrEmpty(display_info))
          {
            display_info += " to ";
          }
          display_info += party_info;
        }
        else
        {
          CallInformation failed = new CallInformation("Failed", party_info);
          infos.Add(failed);
        }
      }
      log.Debug(string.Format("HandleFailedEvent: FailingDevice='{0}' Calling='{1}' Called='{2}' FailedConnection[device='{3}',extension='{4}'] LocalConnectionInfo={5}",
                               failed_device_id, calling_device_id, called_device_id, failed_connection_device_id, failed_connection_extension, failed_event.LocalConnectionInfo.ToString())); 

      // Redirection follows the same rule as in HandleDeliveredEvent and reuses called_extension
      // in the same way.
      if ((failed_event.LastRedirectionDevice != null) &&
          (failed_event.LastRedirectionDevice.RedirectionType == Renrodor_CSTA2OAI.RedirectionDeviceIDType.unknown) &&
          (!string.IsNullOrEmpty(failed_event.LastRedirectionDevice.NumberDialed)))
      {
        string redirecting_extension = string.Empty;
        ParseCallInfoId(failed_event.LastRedirectionDevice.NumberDialed, out redirecting_extension, out tmp, out called_extension);
        if (!string.IsNullOrEmpty(tmp))
        {
          party_info = string.Format("{0} {1}", string.IsNullOrEmpty(called_extension) ? redirecting_extension : called_extension, tmp);
        }
        else
        {
          party_info = string.IsNullOrEmpty(called_extension) ? redirecting_extension : called_extension;
        }
        CallInformation redirecting = new CallInformation("Redirecting", party_info);
        infos.Add(redirecting);
        if (!string.IsNullOrEmpty(display_info))
        {
          display_info += string.Format(" Redirection: {0}", party_info);
        }
      }

      if (!string.IsNullOrEmpty(display_info))
      {
        CallInformation display = new CallInformation("Display", display_info);
        infos.Add(display);
      }

      // The state is error unless the cause is destBusy, which gives busy; type and reason stay
      // normal. Any non-null cause also posts an error status message naming the cause.
      RenrodorApplicationClientBase.CallReason call_reason = RenrodorApplicationClientBase.CallReason.normal;
      RenrodorApplicationClientBase.CallType call_type = RenrodorApplicationClientBase.CallType.normal;
      RenrodorApplicationClientBase.CallState call_state = RenrodorApplicationClientBase.CallState.error;
      if (failed_event.Cause != null)
      {
        if (failed_event.Cause == Renrodor_CSTA2OAI.EventCause.destBusy)
        {
          call_state = RenrodorApplicationClientBase.CallState.busy;
        }
        RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, string.Format("The requested operation has failed (cause={0})",failed_event.Cause.ToString())); 
      }     
      // Button order is failing device, called, calling, then the connection's extension and
      // finally the phone itself. The last two are tried only when the failed connection's device
      // ID is the configured phone, so N<123/456> with phone 456 picks button 123. When nothing
      // matches, the call is updated by device and call ID alone.
      if (!string.IsNullOrEmpty(failed_device_id) && RenrodorGlobalData.form__.ButtonExist(failed_device_id))
      {
        RenrodorGlobalData.form__.UpdateExtensionCallState(failed_event.FailedConnection.DeviceID, failed_device_id , failed_event.FailedConnection.CallID,  call_state, 
                                                       RenrodorApplicationClientBase.CallType.normal, call_reason, infos);
      }
      else if (!string.IsNullOrEmpty(called_device_id) && RenrodorGlobalData.form__.ButtonExist(called_device_id))
      {
        RenrodorGlobalData.form__.UpdateExtensionCallState(failed_event.FailedConnection.DeviceID, called_device_id , failed_event.FailedConnection.CallID,  call_state, 
                                                       RenrodorApplicationClientBase.CallType.normal, call_reason, infos); 
      }
      else if (!string.IsNullOrEmpty(calling_device_id) && RenrodorGlobalData.form__.ButtonExist(calling_device_id))
      {
        RenrodorGlobalData.form__.UpdateExtensionCallState(failed_event.FailedConnection.DeviceID, calling_device_id , failed_event.FailedConnection.CallID,  call_state, 
                                                       call_type, call_reason, infos); 
      }
      else if (failed_connection_device_id == CTIConfiguration.PhoneExtension && !string.IsNullOrWhiteSpace(failed_connection_extension) && RenrodorGlobalData.form__.ButtonExist(failed_connection_extension))
      {
        RenrodorGlobalData.form__.UpdateExtensionCallState(failed_event.FailedConnection.DeviceID, failed_connection_extension, failed_event.FailedConnection.CallID, call_state,
                                                       call_type, call_reason, infos);
      }
      else if (failed_connection_device_id == CTIConfiguration.PhoneExtension && RenrodorGlobalData.form__.ButtonExist(failed_connection_device_id))
      {
        RenrodorGlobalData.form__.UpdateExtensionCallState(failed_event.FailedConnection.DeviceID, failed_connection_device_id, failed_event.FailedConnection.CallID, call_state,
                                                       call_type, call_reason, infos);
      }
      else
      {
        RenrodorGlobalData.form__.UpdateCallState(failed_event.FailedConnection.DeviceID, failed_event.FailedConnection.CallID, call_state, call_type, call_reason, infos); 
      }
            
    }

    /// <summary>
    /// Marks a call held or soft-held. A consult cause makes the call the origin of a consultation
    /// and soft-held; temporarilyHeld makes it soft-held; any other or a null cause gives plain
    /// hold.
    /// </summary>
    public override void HandleHeldEvent(Renrodor_CSTA2OAI.HeldEvent held_event)
    {
      if (held_event == null)
      {
        throw new ArgumentNullException("HeldEvent");
      }

      if (held_event.HeldConnection == null)
      {
        throw new ArgumentException("invalid HeldEvent.HeldConnection");
      }
      RenrodorApplicationClientBase.CallType call_type = RenrodorApplicationClientBase.CallType.normal;
      RenrodorApplicationClientBase.CallState on_hold_type = RenrodorApplicationClientBase.CallState.hold; 
      List<CallInformation> infos = new List<CallInformation>();
      
      if (held_event.Cause != null )
      {
        if (held_event.Cause == Renrodor_CSTA2OAI.EventCause.consult)
        {
          call_type = RenrodorApplicationClientBase.CallType.origin;
          on_hold_type = RenrodorApplicationClientBase.CallState.soft_hold;
        }
        else if (held_event.Cause == Renrodor_CSTA2OAI.EventCause.temporarilyHeld)
        {
          on_hold_type = RenrodorApplicationClientBase.CallState.soft_hold;
        }
      }

      string holding_device_id = string.Empty;
      string holding_extension = string.Empty;
      string tmp = string.Empty;
      string connected_device_id = string.Empty;
      string connected_extension = string.Empty;
      ParseDeviceId(held_event.HeldConnection.DeviceID, out connected_device_id, out connected_extension);
      if ((held_event.HoldingDevice != null) && (!string.IsNullOrEmpty(held_event.HoldingDevice.Identifier)))
      {
        ParseCallInfoId(held_event.HoldingDevice.Identifier, out holding_device_id, out tmp, out holding_extension);
      }

      log.Debug(string.Format("HandleHeldEvent: HoldingDevice='{0}' HeldConnection[device='{1}',extension='{2}'] LocalConnectionInfo={3}",
                               holding_device_id, connected_device_id, connected_extension, held_event.LocalConnectionInfo)); 

      // A holding device with a button is updated at once, and the local connection state is not
      // looked at.
      if (!string.IsNullOrEmpty(holding_device_id) && RenrodorGlobalData.form__.ButtonExist(holding_device_id))
      {
        RenrodorGlobalData.form__.UpdateExtensionCallState(held_event.HeldConnection.DeviceID, holding_device_id, held_event.HeldConnection.CallID, on_hold_type, call_type, RenrodorApplicationClientBase.CallReason.normal, infos);
        return;
      }

      // Without such a button, the local state decides, and updates go by device and call ID
      // without naming a button.
      switch (held_event.LocalConnectionInfo)
      {
        // Connected with a consult or temporarilyHeld cause still updates the call to its hold
        // type; connected with any other cause only writes a debug line.
        case Renrodor_CSTA2OAI.ConnectionState.connected:
          if (held_event.Cause == Renrodor_CSTA2OAI.EventCause.consult || held_event.Cause == Renrodor_CSTA2OAI.EventCause.temporarilyHeld)
          {
            log.Debug(string.Format("HandleHeldEvent: LocalConnectionInfo is connected but the cause is {0} change state to {1}", held_event.Cause.ToString(), on_hold_type.ToString()));
            RenrodorGlobalData.form__.UpdateCallState(held_event.HeldConnection.DeviceID, held_event.HeldConnection.CallID, on_hold_type, call_type, RenrodorApplicationClientBase.CallReason.normal, infos);
            break;
          }
          log.Debug(string.Format("HandleHeldEvent: LocalConnectionInfo is connected which means the other party has placed the call on hold (ignore the message)"));
          break;
        default:
          log.Warn(string.Format("HandleHeldEvent: Unexpected LocalConnectionInfo state({0}) for HeldEvent", held_event.LocalConnectionInfo.ToString())); 
          break;
        // Held and queued both update the call; case order in the switch does not matter because
        // each case ends in break.
        case Renrodor_CSTA2OAI.ConnectionState.held:
        case Renrodor_CSTA2OAI.ConnectionState.queued:
          RenrodorGlobalData.form__.UpdateCallState(held_event.HeldConnection.DeviceID, held_event.HeldConnection.CallID, on_hold_type, call_type, RenrodorApplicationClientBase.CallReason.normal, infos);
          break;
      }
    }
    
    /// <summary>
    /// Shows an out-of-service error only when the parsed device ID is the configured phone, for
    /// example N&lt;456&gt; or N&lt;123/456&gt; with phone 456; other devices are ignored.
    /// </summary>
    public override void HandleOutOfServiceEvent(Renrodor_CSTA2OAI.OutOfServiceEvent outOfServiceEvent)
    {
      string deviceId = string.Empty;
      string deviceExtension = string.Empty;
      ParseDeviceId(outOfServiceEvent.Device.Identifier, out deviceId, out deviceExtension);
      if (CTIConfiguration.PhoneExtension.Equals(deviceId))
      {
        RenrodorGlobalData.form__.SetSystemMessageStatusBar(MessageType.error_, "Phone is out of service"); 
      }
    }
  }
}
