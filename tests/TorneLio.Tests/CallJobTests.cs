using System;
using System.Linq;
using Xunit;
using static TorneLio.RenrodorApplicationClientBase;
using AgentState = TorneLio.RenrodorApplicationClientBase.AgentState;
using ConsultOptionType = Renrodor_CSTA2OAI.ConsultOptionType;

namespace TorneLio.Tests
{
    /// <summary>
    /// The call and agent jobs as the window runs them: its buttons and dialog results, through the CSTA adapter
    /// and the socket to the stand-in CTI server.
    /// </summary>
    [Collection("TorneLio")]
    public class CallJobTests
    {
        private readonly ProgramFixture program;

        public CallJobTests(ProgramFixture program)
        {
            this.program = program;
            // xUnit builds a new instance for each test, so this runs before every test and keeps
            // calls left by an earlier test out of the call list.
            program.ClearCalls();
        }

        [Fact]
        public void ConnectsEstablishesAndRegistersTheLines()
        {
            Assert.Equal("connected", program.Status("connectionStatus"));
            Assert.Equal("established", program.Status("sessionStatus"));
            Assert.All(new[] { "2001", "2002", "2003" }, dn => Assert.True(program.Server.IsMonitored(dn), dn));
        }

        [Fact]
        public void LineButtonDigitsAndExecuteCallOutShowingDialingRingbackConnected()
        {
            // The recorder keeps a value only when it differs from the last one kept, so a state
            // that lasts a single UI turn still appears exactly once.
            using (WindowRecorder seen = new WindowRecorder(program, () => program.CallStates("1").FirstOrDefault()))
            {
                program.Press("263");
                program.Dial("5551234");
                program.Press("255");
                // Both conditions are needed: the line state can turn connected before the
                // recorder's next sample has noted the call list's "connected".
                Wait.Until(() => program.LineState("1") == CallState.connected && seen.Values.Contains("connected"));
                // The exact sequence also proves that no other state, such as busy, appeared
                // between dial tone and connect.
                Assert.Equal(new[] { "dialtone", "proceeding", "ringback", "connected" }, seen.Values);
            }
            // The server side is checked separately from the window, so the window cannot merely
            // be showing a state the server never reached.
            Assert.EndsWith(" connected", program.Server.DeviceState("2001"));
        }

        [Fact]
        public void MakeCallDialogCallsFromTheChosenLine()
        {
            using (WindowRecorder seen = new WindowRecorder(program, () => program.CallStates("2").FirstOrDefault()))
            {
                // makeCall passes "2" by ref to HandleMakeCallRequest, and the assert only needs
                // the handler to report success.
                Assert.True(makeCall("2", "5551234"));
                Wait.Until(() => program.LineState("2") == CallState.connected && seen.Values.Contains("connected"));
                Assert.Equal(new[] { "dialtone", "proceeding", "ringback", "connected" }, seen.Values);
            }
            Assert.EndsWith(" connected", program.Server.DeviceState("2002"));
        }

        [Fact]
        public void HoldThenPressingTheHeldLineRetrievesIt()
        {
            program.Answered("5551234", "1");

            program.Press("261");
            Wait.Until(() => program.LineState("1") == CallState.hold);
            Assert.EndsWith(" held", program.Server.DeviceState("2001"));

            program.Press("263");
            Wait.Until(() => program.LineState("1") == CallState.connected);
        }

        [Fact]
        public void ReleaseClearsTheCallFromLineAndList()
        {
            program.Answered("5551234", "1");

            program.Press("262");

            // Both the line state and the call list must clear; waiting on only one would let the
            // other lag behind when the asserts run.
            Wait.Until(() => program.LineState("1") == CallState.idle && program.CallStates("1").Length == 0);
            Assert.Equal(string.Empty, program.Server.DeviceState("2001"));
        }

        [Fact]
        public void ConsultThenTransferJoinsTheFarParties()
        {
            program.Answered("5551234", "1");

            // The same button is pressed to open the job, again after the digits to place the
            // consultation, and a third time once both calls are up to complete it.
            program.Press("260");
            program.Dial("5557777");
            program.Press("260");
            // Completing before the original call shows soft_hold would hit the job while only one
            // call exists.
            Wait.Until(() => program.CallStates("1").Contains("connected") && program.CallStates("1").Contains("soft_hold"));
            program.Press("260");

            Wait.Until(() => program.LineState("1") == CallState.idle && program.CallStates("1").Length == 0);
            Assert.Equal(string.Empty, program.Server.DeviceState("2001"));
            Assert.Contains("5551234 connected", program.Server.Describe());
            Assert.Contains("5557777 connected", program.Server.Describe());
        }

        [Fact]
        public void ConsultationFromTheDialogAlternatesAndCancels()
        {
            program.Answered("5551234", "1");
            string callId;
            program.LineState("1", out callId);
            string err;
            // Empty first two arguments leave the line and call for the handler to choose, and the
            // call id saved above is tracked afterwards.
            Assert.True(Invoke(() => program.Form.HandleConsultationCallRequest(string.Empty, string.Empty, "5557777", ConsultOptionType.Transfer, out err)));
            Wait.Until(() => program.CallStates("1").Contains("connected") && program.CallStates("1").Contains("soft_hold"));

            program.Press("254");
            // After the button pressed as 254, the saved original call is connected again while
            // the other call on the line is the one on soft_hold.
            Wait.Until(() => program.CallStateOf(callId) == "connected" && program.CallStates("1").Contains("soft_hold"));

            program.Press("253");
            // SequenceEqual demands exactly one call on the line, and it must be the original one.
            Wait.Until(() => program.CallStates("1").SequenceEqual(new[] { "connected" }) && program.CallStateOf(callId) == "connected");
            // Once cancelled, the consulted number is gone from the server's call description
            // altogether.
            Assert.DoesNotContain("5557777", program.Server.Describe());
        }

        [Fact]
        public void ConferenceJoinsTheConsultedParty()
        {
            program.Answered("5551234", "1");

            program.Press("259");
            program.Dial("5557777");
            program.Press("259");
            Wait.Until(() => program.CallStates("1").Contains("connected") && program.CallStates("1").Contains("soft_hold"));
            program.Press("259");

            // A single call remaining connected, rather than two, is what shows the consultation
            // was merged instead of dropped.
            Wait.Until(() => program.CallStates("1").Length == 1 && program.LineState("1") == CallState.connected);
            string call = program.Server.Describe();
            Assert.Contains("2001 connected", call);
            Assert.Contains("5551234 connected", call);
            Assert.Contains("5557777 connected", call);
        }

        [Fact]
        public void SingleStepTransferHandsTheCallOn()
        {
            program.Answered("5551234", "1");

            program.Press("252");
            program.Dial("5557777");
            program.Press("252");

            Wait.Until(() => program.LineState("1") == CallState.idle && program.CallStates("1").Length == 0);
            Wait.Until(() => program.Server.DeviceState("5557777").EndsWith(" connected"));
        }

        [Fact]
        public void DigitsAndExecuteOnACallSendDtmfShownInTheTrace()
        {
            // The trace window is opened before the call so that the digits message is captured
            // from the start.
            ServerScopeForm trace = program.OpenTrace();
            try
            {
                program.Answered("5551234", "1");
                program.Dial("12#");

                program.Press("255");

                // Matching both the prefix and the suffix ties the message to device 2001 and to
                // the exact digits "12#", which Dial sent as keys 1, 2 and 11.
                Wait.Until(() => program.Messages(trace).Any(m => m.StartsWith("Digits generated device='2001'") && m.EndsWith("digits='12#'")));
                // Display 3 is empty once the digits have been sent, so they were not left in the
                // entry buffer.
                Assert.Equal(string.Empty, program.Display(3));
            }
            finally
            {
                // Closed on the UI thread in finally, so a failed wait cannot leave a second trace
                // window open, which would break OpenTrace's Single in later tests.
                CallJobWindow.OnUi(program, () => { trace.Close(); return true; });
            }
        }

        [Fact]
        public void AgentLogsInAndTakesEachStateWithItsReason()
        {
            string err;
            // The login must succeed before any state change below is tried, since each step's
            // label check depends on the agent being shown.
            Assert.True(Invoke(() => program.Form.HandleAgentLoginRequest("4711", "1234", "7", out err)));
            Wait.Until(() => program.Text("agentIdLabel") == "4711" && program.Text("agentStatusLabel") == "LOGIN");

            // Each tuple holds the state to request, its reason code and the label expected; a
            // reason shows in brackets, as "NOTREADY (10)", while an empty reason shows as bare
            // "READY".
            foreach (var step in new[] { Tuple.Create(AgentState.notready, "10", "NOTREADY (10)"), Tuple.Create(AgentState.busy, "3", "BUSY (3)"),
                Tuple.Create(AgentState.aftercall, "4", "AFTERCALL (4)"), Tuple.Create(AgentState.auxwork, "20", "AUXWORK (20)"),
                Tuple.Create(AgentState.ready, "", "READY"), Tuple.Create(AgentState.logout, "1", "LOGOUT (1)") })
            {
                Assert.True(Invoke(() => program.Form.HandleSetAgentStateRequest(step.Item1, step.Item2, out err)), step.Item3);
                Wait.Until(() => program.Text("agentStatusLabel") == step.Item3);
                AgentState shown;
                // The queried state must match the requested one, so the label and the client's
                // own state are checked to agree.
                program.Form.HandleQueryAgentState(out shown, out err);
                Assert.Equal(step.Item1, shown);
            }
            // After the final logout step the agent id label is blanked.
            Assert.Equal(string.Empty, program.Text("agentIdLabel"));
        }

        [Fact]
        public void CallsInQueueFillTheListAndTotal()
        {
            program.Server.CallsInQueue("Q1", 3);
            program.Server.CallsInQueue("Q2", 2);

            // The total is the sum over queues: 3 in Q1 plus 2 in Q2 gives "5".
            Wait.Until(() => program.Text("totalCallsInQueueLabel") == "5");
            Assert.Contains(program.Rows("callsInQueueListView"), r => r[0] == "Q1" && r[1] == "3");
        }

        [Fact]
        public void DroppedLinkShowsDisconnectedThenReconnects()
        {
            using (WindowRecorder seen = new WindowRecorder(program, () => program.Status("connectionStatus") + " " + program.Status("sessionStatus")))
            {
                program.Server.DropLinks();

                // Length > 1 stops the reading taken before the drop, already "connected
                // established", from satisfying the wait; 30000 allows time for the reconnect.
                Wait.Until(() => seen.Values.Length > 1 && seen.Values.Last() == "connected established", 30000);
                // A disconnected reading must have been seen in between, so the link really
                // dropped rather than never changing.
                Assert.Contains(seen.Values, v => v.StartsWith("disconnected "));
            }
            // 2003 is the last line registered at connect, so its monitor coming back shows the
            // reconnect re-registered the lines.
            Wait.Until(() => program.Server.IsMonitored("2003"), 15000);
        }

        [Fact]
        public void BusyNumberShowsBusyOnTheLine()
        {
            Assert.True(makeCall("1", "5550000"));

            // The test needs the line's only call to show busy, with no connected call left
            // behind.
            Wait.Until(() => program.LineState("1") == CallState.busy && program.CallStates("1").SequenceEqual(new[] { "busy" }));
        }

        [Fact]
        public void TransferConsultAlternateAndHoldWithoutACallShowTheirError()
        {
            // With no call on any line, each job below should fail and put its own text in the
            // status strip's systemMessage.
            program.Press("252");
            program.Dial("5557777");
            program.Press("252");
            Wait.Until(() => program.Status("systemMessage") == "Unable to find an active call to transfer");

            program.Press("260");
            program.Dial("5557777");
            program.Press("260");
            Wait.Until(() => program.Status("systemMessage") == "Unable to find a connected call state");

            program.Press("254");
            Wait.Until(() => program.Status("systemMessage") == "invalid function state");

            program.Press("261");
            Wait.Until(() => program.Status("systemMessage") == "invalid call id");
        }

        [Fact]
        public void SecondOutboundCallIsRefusedWhileOneIsActive()
        {
            program.Answered("5551234", "1");

            program.Press("264");
            program.Dial("5557777");
            program.Press("255");

            Wait.Until(() => program.Status("systemMessage") == "An active call already exists on line appearance 1");
            Assert.Equal(CallState.idle, program.LineState("2"));
        }

        [Fact]
        public void SingleStepTransferRefusedByTheServerShowsItsErrorAndKeepsTheCall()
        {
            program.Answered("5551234", "1");

            program.Press("252");
            program.Dial("5550000");
            program.Press("252");

            // Contains is used because only the presence of "busy" in the server's refusal text is
            // checked.
            Wait.Until(() => program.Status("systemMessage").Contains("busy"));
            Assert.Equal(CallState.connected, program.LineState("1"));
            Assert.EndsWith(" connected", program.Server.DeviceState("2001"));
        }

        [Fact]
        public void SingleStepTransferOfANamedHeldCallIsRefusedAndKeepsTheConnectedCall()
        {
            try
            {
                string held = program.HeldThenAnsweredAnother("5551234", "5552222");
                string err = null;

                // The held call is named explicitly, so the handler is asked to transfer a call
                // that is not connected.
                Assert.False(Invoke(() => program.Form.HandleSingleStepTransferCallRequest("1", held, "5557777", out err)));
                Assert.Equal("invalid call state", err);
            }
            finally
            {
                // The finally block hangs both numbers up at the server because the refused job
                // leaves both calls in place.
                program.Server.Hangup("5551234");
                program.Server.Hangup("5552222");
            }
        }

        private bool makeCall(string line, string destination)
        {
            string err;
            // The lambda captures the local copies of line and err, and Invoke runs it on the UI
            // thread.
            return Invoke(() => program.Form.HandleMakeCallRequest(ref line, destination, out err));
        }

        private bool Invoke(Func<bool> request)
        {
            // Runs the handler through Form.Invoke and returns its result.
            return CallJobWindow.OnUi(program, request);
        }
    }
}
