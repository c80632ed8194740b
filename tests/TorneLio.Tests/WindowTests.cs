using System.Linq;
using Xunit;
using static TorneLio.RenrodorApplicationClientBase;

namespace TorneLio.Tests
{
    /// <summary>The main window as Program starts it: its controls and a first call job.</summary>
    [Collection("TorneLio")]
    public class WindowTests
    {
        private readonly ProgramFixture program;

        public WindowTests(ProgramFixture program)
        {
            this.program = program;
            // Calls left over from other tests in the collection are cleared before each test.
            program.ClearCalls();
        }

        [Fact]
        public void DialPadDigitsShowOnDisplayThree()
        {
            program.Press("253");
            program.Press("5");
            program.Press("10");
            program.Press("11");

            // Codes 10 and 11 show as * and #, so 5, 10, 11 read "5*#".
            Assert.Equal("5*#", program.Display(3));
            program.Press("253");
        }

        [Fact]
        public void IncomingCallRingsItsLineAndPressingTheLineAnswersIt()
        {
            program.Server.IncomingCall("5551234", "2001");
            Wait.Until(() => program.LineState("1") == CallState.ring && program.CallStates("1").Contains("ring"));

            program.Press("263");

            Wait.Until(() => program.LineState("1") == CallState.connected);
            // The server side must also show 2001 connected, not just the window.
            Assert.EndsWith(" connected", program.Server.DeviceState("2001"));
        }
    }
}
