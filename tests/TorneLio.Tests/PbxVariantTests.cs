/*
 * Drives each PBX integration type through the shared program window against the fixture's server
 * set to the matching dialect, checking line states in the window and device states on the server.
 * Each test wraps its steps in With, which builds the adapter for that type through the factory
 * and waits until the link is up and 2003 is monitored. Afterwards, in a finally block, With hangs
 * up every number the tests use and restores the CSTA adapter with an empty dialect. Buttons are
 * pressed by code, and progress is awaited with Wait.Until instead of fixed delays, apart from two
 * 300 pauses.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TorneLio.RenrodorApplicationClientBase;

namespace TorneLio.Tests
{
    /// <summary>
    /// Each PBX adapter (Integration setting) against the stand-in speaking its dialect, and the generic adapter
    /// swapping its CSTA interface on the PBXType. Calls go through the window; each test puts the generic
    /// adapter and dialect back.
    /// </summary>
    [Collection("TorneLio")]
    public class PbxVariantTests
    {
        /// <summary>
        /// Fixture shared through the "TorneLio" collection, so the window and server outlive each
        /// test and each test has to leave them usable for the next.
        /// </summary>
        private readonly ProgramFixture program;

        public PbxVariantTests(ProgramFixture program)
        {
            this.program = program;
            // xUnit builds a new instance for every test, but the fixture persists, so leftover
            // calls are cleared here before each test.
            program.ClearCalls();
        }

        [Fact]
        public void UnifyCallsFromItsSecondLineCancelsAConsultationAndTransfersInOneStep()
        {
            With(CTIInterfaceTypes.Unify, "Unify", () =>
            {
                Dial("5551234");
                program.Press("264");
                Wait.Until(() => program.LineState("2") == CallState.ringback);
                // Both the line state and the call state list must report connected before
                // consulting, so the window and the call record agree.
                Wait.Until(() => program.LineState("2") == CallState.connected && program.CallStates("2").Contains("connected"));

                Consult("260", "5557777", "2");
                program.Press("253");
                Wait.Until(() => program.LineState("2") == CallState.connected && program.Server.DeviceState("5557777") == "");

                program.Press("252");
                Dial("2003");
                program.Press("252");
                Wait.Until(() => program.LineState("2") == CallState.idle && program.LineState("3") == CallState.ring && program.CallStates("3").Contains("ring"));
                Assert.Equal("single step transfer to '2003' completed successfully", StatusText());
                program.Press("265");
                Wait.Until(() => program.LineState("3") == CallState.connected && program.Server.DeviceState("5551234").EndsWith(" connected"));
            });
        }

        [Fact]
        public void UnifyOsvSwapsBetweenTheCallsAndConferencesThem()
        {
            With(CTIInterfaceTypes.UnifyOSV, "UnifyOSV", () =>
            {
                Answer();
                Consult("259", "5557777", "1");
                program.Press("254");
                Wait.Until(() => program.LineState("1") == CallState.connected && program.Server.DeviceState("5551234").EndsWith(" connected"));

                program.Press("259");
                // Besides the "Conferenced" display, the state of 2001 must contain no comma while
                // both outside numbers report connected.
                Wait.Until(() => program.Display(1) == "Conferenced" && program.LineState("1") == CallState.connected && !program.Server.DeviceState("2001").Contains(",") &&
                                 program.Server.DeviceState("5557777").EndsWith(" connected") && program.Server.DeviceState("5551234").EndsWith(" connected"));
                program.Press("262");
                Wait.Until(() => program.LineState("1") == CallState.idle && program.Server.DeviceState("2001") == "");
            });
        }

        [Fact]
        public void Unify4KHoldsSeesTheFarEndHangUpAndParksThroughAConsultation()
        {
            With(CTIInterfaceTypes.Unify4K, "Unify4K", () =>
            {
                Answer();
                program.Press("261");
                Wait.Until(() => program.LineState("1") == CallState.hold);
                program.Press("263");
                Wait.Until(() => program.LineState("1") == CallState.connected);
                program.Server.Hangup("5551234");
                Wait.Until(() => program.LineState("1") == CallState.idle);

                Answer();
                program.Press("256");
                program.Press("256");
                // After 256 is pressed twice, 2001 is free while the server's description still
                // shows 5551234 connected and a parked entry.
                Wait.Until(() => program.LineState("1") == CallState.idle && program.Server.DeviceState("2001") == "" &&
                                 program.Server.Describe().Contains("5551234 connected") && program.Server.Describe().Contains("parked"));
            });
        }

        [Fact]
        public void NecHandsAnApplicationsButtonPressToTheWindowAndTransfersAConsultedCall()
        {
            With(CTIInterfaceTypes.NEC, "NEC", () =>
            {
                program.Server.IncomingCall("5551234", "2001");
                Wait.Until(() => program.LineState("1") == CallState.ring && program.CallStates("1").Contains("ring"));
                string err;
                // Sends code 263 through the adapter instead of the window; like pressing 263, it
                // answers the ringing line. err carries the failure message into the assertion.
                Assert.True(RenrodorGlobalData.cti_interface__.HandleButtonPressRequest(263, out err), err);
                Wait.Until(() => program.LineState("1") == CallState.connected && program.CallStates("1").Contains("connected"));

                Consult("260", "5557777", "1");
                // The second 260 completes the transfer: 2001 drops out and the two outside
                // numbers stay connected to each other.
                program.Press("260");
                Wait.Until(() => program.LineState("1") == CallState.idle && program.Server.DeviceState("2001") == "" &&
                                 program.Server.DeviceState("5551234").EndsWith(" connected") && program.Server.DeviceState("5557777").EndsWith(" connected"));
            });
        }

        [Fact]
        public void GenericAdapterTakesTheUnifyInterfaceThePbxTypeNames()
        {
            With(CTIInterfaceTypes.CSTA, "Unify", () =>
            {
                // Waiting for the adapter name to report Unify confirms that the generic adapter
                // took the interface named by the dialect before dialling starts.
                Wait.Until(() => RenrodorGlobalData.cti_interface__.AdapterName == "Renrodor CSTA CTI Client (Unify)");
                Dial("5551234");
                program.Press("264");
                Wait.Until(() => program.LineState("2") == CallState.connected && program.Server.DeviceState("2002").EndsWith(" connected"));
                program.Press("262");
                Wait.Until(() => program.LineState("2") == CallState.idle && program.Server.DeviceState("2002") == "");
            });
        }

        /// <summary>Runs calls with the adapter of that Integration type and the stand-in in that dialect, then restores the generic ones.</summary>
        private void With(CTIInterfaceTypes type, string dialect, Action calls)
        {
            try
            {
                Use(type, dialect);
                calls();
            }
            finally
            {
                // Runs even when a step throws, hanging up every number any test uses so no call
                // lingers on the server.
                foreach (string number in new[] { "5551234", "5557777", "2001", "2002", "2003" })
                    program.Server.Hangup(number);
                // Puts back the generic adapter and empty dialect that the other tests in the
                // collection start from.
                Use(CTIInterfaceTypes.CSTA, string.Empty);
                program.ClearCalls();
            }
        }

        private void Use(CTIInterfaceTypes type, string dialect)
        {
            // The cast throws if the current global interface is not a RenrodorCSTACTIAdapter.
            RenrodorCSTACTIAdapter old = (RenrodorCSTACTIAdapter)RenrodorGlobalData.cti_interface__;
            old.Stop();
            // Stop closes the link before the answer to StopApplicationSession can come, so its timers would
            // go on resending into the window.
            Wait.Until(() => false, 300, false);
            // Both are stopped on the old adapter only after the pause, so nothing from it keeps
            // sending once the new adapter takes the global slot.
            old.StopWaitForResponseThread();
            old.StopResetApplicationSessionTimer();

            // Dialect and configuration are set before Create and Start, so the new adapter's
            // session meets a server already speaking that dialect.
            program.Server.Settings.Dialect = dialect;
            CTIConfiguration.CTIInterface = type;
            IRenrodorCTIInterface cti = RenrodorCTIInterfaceFactory<IRenrodorCTIInterface>.Create(type);
            // The adapter is assigned globally before Start, so the window and
            // HandleButtonPressRequest reach it.
            RenrodorGlobalData.cti_interface__ = cti;
            cti.Start();
            // Waiting for 2003 to be monitored, not just for the link, keeps calls from starting
            // before the server tracks that device.
            Wait.Until(() => cti.LinkState == RenrodorApplicationClientBase.LinkState.up && program.Server.IsMonitored("2003"), 15000);
        }

        private void Answer()
        {
            program.Answered("5551234", "1");
        }

        /// <summary>Consults destination with the transfer (260) or conference (259) button until it answers.</summary>
        private void Consult(string button, string destination, string line)
        {
            program.Press(button);
            Dial(destination);
            program.Press(button);
            // The consultation is settled once the original line is on soft_hold and the
            // destination reports connected.
            Wait.Until(() => program.LineState(line) == CallState.soft_hold && program.Server.DeviceState(destination).EndsWith(" connected"));
            // the window learns of the answer after the switch
            Wait.Until(() => false, 300, false);
        }

        private void Dial(string digits)
        {
            // Each character becomes its own button code, so "5551234" is seven presses.
            foreach (char digit in digits)
                program.Press(digit.ToString());
        }

        private string StatusText()
        {
            string text = null;
            // Invoke runs the search on the form's UI thread, which owns the controls; the lambda
            // writes the result into text before Invoke returns.
            program.Form.Invoke(new MethodInvoker(() => text = statusText(program.Form)));
            return text;
        }

        private static string statusText(Control parent)
        {
            // Depth-first search: the first StatusStrip found yields its systemMessage text, and
            // null moves on to the next sibling; no strip anywhere returns null.
            foreach (Control c in parent.Controls)
            {
                StatusStrip strip = c as StatusStrip;
                string text = strip != null ? strip.Items["systemMessage"].Text : statusText(c);
                if (text != null)
                    return text;
            }
            return null;
        }
    }
}
