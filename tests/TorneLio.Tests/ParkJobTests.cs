using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Renrodor.Park.Common;
using Xunit;
using static TorneLio.RenrodorApplicationClientBase;

namespace TorneLio.Tests
{
    /// <summary>
    /// The park jobs from the window's buttons and from the Form1 members the
    /// dialogs hand their result to, through RenrodorParkinglotClient, the park stubs and the stand-ins; each
    /// test reads the slot list, the reminders, the parked-extension label and the call list off the window.
    /// </summary>
    [Collection("TorneLio")]
    public class ParkJobTests : IDisposable
    {
        /// <summary>
        /// The two outside numbers the tests call from; Dispose hangs both up after every test
        /// whether or not a test used them.
        /// </summary>
        private const string Caller = "5557001";
        private const string Other = "5557002";

        private readonly ProgramFixture program;

        public ParkJobTests(ProgramFixture program)
        {
            this.program = program;
            program.ClearCalls();
        }

        /// <summary>
        /// xUnit calls this after every test because the class is IDisposable, so a failed test
        /// still frees its slots and calls.
        /// </summary>
        public void Dispose()
        {
            program.Server.Hangup(Caller);
            program.Server.Hangup(Other);
            program.ClearCalls();
            string err;
            foreach (string slot in new[] { "6001", "6002", "6003", "6011" })
                program.Form.HandleClearParkSlotRequest(slot, out err);
            // Only 6001 to 6003 are awaited, since SlotState returns null for the unlisted 6011
            // and so could never read "empty".
            Wait.Until(() => new[] { "6001", "6002", "6003" }.All(s => SlotState(s) == "empty"), 3000, false);
        }

        [Fact]
        public void SlotListFillsAtStartWithTheSlotsOfTheSite()
        {
            // Ordered before comparing because the list's row order is not what this test is
            // checking.
            Assert.Equal(new[] { "6001", "6002", "6003" }, Rows("parkExtensionsListView").Select(r => r[0]).OrderBy(s => s));
            // HandleQueryParkSlots returns its list through an out parameter, so the lambda
            // captures it and hands it back as the result of Ui.
            List<ParkSlot> slots = Ui(() => { List<ParkSlot> l; string e; program.Form.HandleQueryParkSlots(out l, out e); return l; });
            // A count of 3 matches the three rows listed, so the service's answer for the site
            // leaves out 6011 as well.
            Assert.Equal(3, slots.Count);
        }

        [Fact]
        public void ParkButtonParksTheCallInTheDialledSlot()
        {
            program.Answered(Caller, "1");

            // The same button is pressed before and after the slot digits, and the second press
            // runs the park.
            program.Press("256");
            Dial("6002");
            program.Press("256");

            Wait.Until(() => SlotState("6002") == "Parked");
            // Parking takes the call off the line, so both the line state and the whole call list
            // must clear.
            Wait.Until(() => program.LineState("1") == CallState.idle && Rows("callsListView").Count == 0);
            Assert.Equal("6002", Label());
        }

        [Fact]
        public void ParkDialogWithoutExtensionParksInAFreeSlotWithTheMessage()
        {
            program.Answered(Caller, "1");

            string slot = string.Empty, err;
            // An empty slot asks for any free slot; the slot taken comes back through the ref,
            // here the first free one, 6001.
            Assert.True(ParkDialog(ref slot, "blue coat", out err), err);

            Assert.Equal("6001", slot);
            Assert.Equal("6001", Label());
            Wait.Until(() => SlotState("6001") == "Parked");
            // The dialog's message is stored on the slot as its SessionInfo.
            Assert.Equal("blue coat", QuerySlot("6001").SessionInfo);
            Wait.Until(() => program.LineState("1") == CallState.idle);
        }

        [Fact]
        public void StartParkThenCompleteParkWithAMessageParksTheCall()
        {
            program.Answered(Caller, "1");

            program.Press("250");
            Dial("6003");
            program.Press("250");
            Assert.Equal("6003", Label());
            Wait.Until(() => SlotState("6003") == "EmptyReserved");
            Assert.Equal(CallState.connected, program.LineState("1"));

            string err = null;
            // The label's slot is passed as the extension, so the completion targets the slot
            // reserved by the start.
            Assert.True(Ui(() => program.Form.HandleCompleteParkCallRequest(string.Empty, string.Empty, Label(), "red hat", out err)), err);

            Wait.Until(() => SlotState("6003") == "Parked");
            Assert.Equal("red hat", QuerySlot("6003").SessionInfo);
            Wait.Until(() => program.LineState("1") == CallState.idle);
        }

        [Fact]
        public void RetrieveButtonWithNoActiveCallRingsTheRetrieveLineAndAnswersIt()
        {
            Parked(Caller, "6001");

            program.Press("257");
            Dial("6001");
            program.Press("257");

            Wait.Until(() => program.LineState("1") == CallState.connected);
            // A retrieved call leaves its slot, so the row goes back to "empty".
            Wait.Until(() => SlotState("6001") == "empty");
            Assert.Contains("connected", program.Server.DeviceState(Caller));
        }

        [Fact]
        public void RetrieveWithAnActiveCallNotConsultingTransfersItToThePick()
        {
            Parked(Caller, "6001");
            program.Answered(Other, "1");

            string err;
            Assert.True(RetrieveDialog("6001", false, out err), err);

            Wait.Until(() => SlotState("6001") == "empty");
            Wait.Until(() => program.LineState("1") == CallState.idle);
            Assert.Contains("connected", program.Server.DeviceState(Caller));
            Assert.Contains("connected", program.Server.DeviceState(Other));
        }

        [Fact]
        public void RetrieveByConsultingThenJoinConferencesTheParkedCall()
        {
            Parked(Caller, "6001");
            program.Answered(Other, "1");

            string err;
            Assert.True(RetrieveDialog("6001", true, out err), err);
            Wait.Until(() => CallStates("1").OrderBy(c => c).SequenceEqual(new[] { "connected", "soft_hold" }));
            // While consulting, the slot still reads Parked; the parked call only leaves it when
            // the join below completes.
            Assert.Equal("Parked", SlotState("6001"));

            program.Press("248");
            Dial("6001");
            program.Press("248");

            Wait.Until(() => CallStates("1").SequenceEqual(new[] { "connected" }));
            Wait.Until(() => SlotState("6001") == "empty");
            Assert.Contains("connected", program.Server.DeviceState(Caller));
            Assert.Contains("connected", program.Server.DeviceState(Other));
        }

        [Fact]
        public void CancelRetrieveReturnsTheCallToParkAndTheLineToItsCall()
        {
            Parked(Caller, "6001");
            program.Answered(Other, "1");
            string err;
            Assert.True(RetrieveDialog("6001", true, out err), err);
            Wait.Until(() => CallStates("1").OrderBy(c => c).SequenceEqual(new[] { "connected", "soft_hold" }));

            // Cancelling the consultation for slot 6001 should return the parked call to its slot.
            Assert.True(Ui(() => program.Form.HandleCancelRetrieveParkRequest("6001", out err)), err);

            Wait.Until(() => CallStates("1").SequenceEqual(new[] { "connected" }));
            // The parked call stays in its slot; only the consultation leg was dropped.
            Assert.Equal("Parked", SlotState("6001"));
            Assert.Contains("connected", program.Server.DeviceState(Caller));
            Assert.EndsWith(" connected", program.Server.DeviceState(Other));
        }

        [Fact]
        public void ClearButtonFreesTheDialledSlot()
        {
            Parked(Caller, "6002");

            // Column 3 is the park time (see Slot), set while a call is parked and blanked when
            // the slot is cleared.
            Assert.NotEqual(string.Empty, Slot("6002")[3]);

            program.Press("249");
            Dial("6002");
            program.Press("249");

            Wait.Until(() => SlotState("6002") == "empty");
            Assert.Equal(string.Empty, Slot("6002")[3]);
        }

        [Fact]
        public void UpdatingASlotMessageChangesItInTheService()
        {
            Parked(Caller, "6001");

            string err = null;
            // Changes only the slot's message: SessionInfo is updated while the slot stays Parked.
            Assert.True(Ui(() => program.Form.HandleParkSlotUpdateRequest("6001", "call back at 5", out err)), err);

            Assert.Equal("call back at 5", QuerySlot("6001").SessionInfo);
            Assert.Equal("Parked", SlotState("6001"));
        }

        [Fact]
        public void ACallParkedTooLongShowsAReminder()
        {
            Parked(Caller, "6001");

            // Column 2 of a reminder row holds its text; no time is passed, so the reminder must
            // appear within Wait.Until's default wait.
            Wait.Until(() => Rows("parkRemindersListView").Any(r => r[2].StartsWith("Call parked at 6001")));
        }

        [Fact]
        public void ParkIsRefusedForATakenSlotAndTheCallStaysOnTheLine()
        {
            Parked(Caller, "6002");
            program.Answered(Other, "1");

            string slot = "6002", err;
            // The slot is taken by Caller, so the park must fail with a "not free" error.
            Assert.False(ParkDialog(ref slot, string.Empty, out err));

            Assert.Contains("not free", err);
            // A refused park blanks the ref slot and leaves the label empty, so no slot is
            // reported as taken.
            Assert.Equal(string.Empty, slot);
            Assert.Equal(string.Empty, Label());
            Assert.Equal(CallState.connected, program.LineState("1"));
            Assert.Equal("Parked", SlotState("6002"));
        }

        [Fact]
        public void ParkOfANamedHeldCallIsRefusedAndKeepsTheConnectedCall()
        {
            string held = program.HeldThenAnsweredAnother(Caller, Other);
            string slot = "6003", err = null;

            // Naming the held call rather than the connected one makes the handler refuse with
            // "invalid call state" before any slot is touched.
            Assert.False(Ui(() => program.Form.HandleParkRequest("1", held, ref slot, string.Empty, out err)));
            Assert.Equal("invalid call state", err);
            Assert.Equal("empty", SlotState("6003"));
            // OrderByDescending puts "hold" before "connected" ("h" sorts after "c"), so the line
            // keeps exactly one of each.
            Assert.Equal(new[] { "hold", "connected" }, program.CallStates("1").OrderByDescending(s => s));
        }

        [Fact]
        public void AParkButtonLeftWithoutDigitsIsCancelledWhenTheRequestTimesOut()
        {
            program.Answered(Caller, "1");

            program.Press("256");
            // After the first press, display 3 shows that a park request is pending and waiting
            // for digits.
            Assert.NotEqual(string.Empty, program.Display(3));

            // No digits follow, so the request has to time out; 8000 bounds the wait for the
            // display to clear.
            Wait.Until(() => program.Display(3) == string.Empty, 8000);
            // Allows a second for any late park to show before the line and slots are checked.
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(CallState.connected, program.LineState("1"));
            // Every listed slot must still read "empty", so the timed-out request parked nothing.
            Assert.DoesNotContain(Rows("parkExtensionsListView"), r => r[2] != "empty");
        }

        [Fact]
        public void RetrieveIsRefusedForASlotWithoutAParkedCall()
        {
            string err;
            Assert.False(RetrieveDialog("6003", false, out err));

            Assert.Equal("Invalid park state", err);
            Assert.Equal(CallState.idle, program.LineState("1"));
            Assert.Equal("empty", SlotState("6003"));
        }

        [Fact]
        public void ASlotOfAnotherSiteAndItsRemindersStayOutOfTheWindow()
        {
            program.Answered(Caller, "1");
            string slot = "6011", err;
            Assert.True(ParkDialog(ref slot, string.Empty, out err), err);
            // The state is read from the service because 6011 never appears in the window's slot
            // list.
            Wait.Until(() => QuerySlot("6011").State == ParkStates.ParkSlotState.Parked);

            // Wait.Until is given 3000 and false and its result asserted false, so the test passes
            // only if no reminder row mentioning 6011 is reported.
            Assert.False(Wait.Until(() => Rows("parkRemindersListView").Any(r => r[2].Contains("6011")), 3000, false));
            Assert.DoesNotContain(Rows("parkExtensionsListView"), r => r[0] == "6011");
        }

        [Fact]
        public void WithoutParkingLotURIParkAndRetrieveGoThroughTheCTIServer()
        {
            WithoutParkingLot(() =>
            {
                program.Answered(Caller, "1");
                string slot = "6001", err;
                Assert.True(ParkDialog(ref slot, string.Empty, out err), err);
                Wait.Until(() => Label() == "6001");
                Wait.Until(() => program.LineState("1") == CallState.idle);
                Assert.Contains("parked", program.Server.DeviceState("6001"));

                Assert.True(RetrieveDialog("6001", false, out err), err);
                Wait.Until(() => program.LineState("1") == CallState.connected);
                Assert.Contains("connected", program.Server.DeviceState(Caller));
                Assert.Equal(string.Empty, program.Server.DeviceState("6001"));
            });
        }

        [Fact]
        public void WithoutParkingLotURIStartParkThenConsultingRetrieveAndJoinGoThroughTheCTIServer()
        {
            WithoutParkingLot(() =>
            {
                program.Answered(Caller, "1");
                program.Press("250");
                // 7006 is not one of the site's listed slots; on this path the server takes it all
                // the same.
                Dial("7006");
                program.Press("250");
                Assert.Equal("7006", Label());
                Wait.Until(() => program.LineState("1") == CallState.idle);

                program.Answered(Other, "1");
                string err;
                Assert.True(RetrieveDialog("7006", true, out err), err);
                Wait.Until(() => CallStates("1").OrderBy(c => c).SequenceEqual(new[] { "connected", "soft_hold" }));

                program.Press("248");
                Dial("7006");
                program.Press("248");
                Wait.Until(() => program.LineState("1") == CallState.idle);
                Assert.EndsWith(" connected", program.Server.DeviceState(Caller));
                Assert.EndsWith(" connected", program.Server.DeviceState(Other));
                // After the join the two outside numbers are connected and 7006 holds nothing at
                // the server.
                Assert.Equal(string.Empty, program.Server.DeviceState("7006"));
            });
        }

        // ---- helpers ----

        /// <summary>A call from an outside number answered on line 1 and parked at slot.</summary>
        private void Parked(string from, string slot)
        {
            program.Answered(from, "1");
            string err;
            Assert.True(ParkDialog(ref slot, string.Empty, out err), err);
            Wait.Until(() => SlotState(slot) == "Parked");
            Wait.Until(() => program.LineState("1") == CallState.idle);
        }

        /// <summary>What the Park dialog hands on: its extension (empty: system park; the slot taken comes back) and message.</summary>
        private bool ParkDialog(ref string slot, string message, out string err)
        {
            // C# lambdas cannot capture ref or out parameters, so the handler works on local
            // copies that are copied back afterwards.
            string pe = slot, e = null;
            bool ok = Ui(() => program.Form.HandleParkRequest(string.Empty, string.Empty, ref pe, message, out e));
            slot = pe;
            err = e;
            return ok;
        }

        /// <summary>What the Retrieve Park dialog hands on, with its line left at the configured one.</summary>
        private bool RetrieveDialog(string slot, bool consult, out string err)
        {
            // An empty line, passed by ref, leaves the handler to use the configured retrieve
            // line.
            string line = string.Empty, e = null;
            bool ok = Ui(() => program.Form.HandleRetrieveParkRequest(ref line, slot, consult, out e));
            err = e;
            return ok;
        }

        /// <summary>Runs a job with CTIConfiguration.ParkinglotURI unset, as without ParkingLotURI in the settings.</summary>
        private static void WithoutParkingLot(Action job)
        {
            // ParkinglotURI is static and shared by every test in the collection, so its value is
            // saved and restored in finally even if the job fails.
            string uri = CTIConfiguration.ParkinglotURI;
            try
            {
                CTIConfiguration.ParkinglotURI = null;
                job();
            }
            finally
            {
                CTIConfiguration.ParkinglotURI = uri;
            }
        }

        private void Dial(string digits)
        {
            // Presses each character's own button, so only plain digits fit; CallJobWindow.Dial is
            // the variant that maps '*' and '#' to keys 10 and 11.
            foreach (char c in digits)
                program.Press(c.ToString());
        }

        private string Label()
        {
            // The parked-extension label shows the slot last taken or reserved and is empty after
            // a refused park.
            return Ui(() => program.Form.Controls.Find("parkedExtensionLabel", true)[0].Text);
        }

        /// <summary>The slot's row in the slot list: park, pick, state, park time, ringback (null when not listed).</summary>
        private string[] Slot(string slot)
        {
            // Returns null when the slot has no row, as for 6011.
            return Rows("parkExtensionsListView").FirstOrDefault(r => r[0] == slot);
        }

        private string SlotState(string slot)
        {
            string[] row = Slot(slot);
            // Column 2 holds the state text, such as "empty", "EmptyReserved" or "Parked".
            return row == null ? null : row[2];
        }

        private ParkSlot QuerySlot(string slot)
        {
            ParkSlot found;
            string err;
            // Asserts the query succeeded, so a missing slot fails the test here instead of
            // returning null to the caller.
            Assert.True(program.Form.HandleQueryParkSlot(slot, out found, out err), err);
            return found;
        }

        private string[] CallStates(string line)
        {
            // Column 4 holds the line and column 3 the call's state, as in
            // CallJobWindow.CallStates.
            return Rows("callsListView").Where(r => r[4] == line).Select(r => r[3]).ToArray();
        }

        private List<string[]> Rows(string listView)
        {
            // Flattens each row into its sub-item texts on the UI thread, so column indexes match
            // the list view's columns.
            return Ui(() => ((ListView)program.Form.Controls.Find(listView, true)[0]).Items.Cast<ListViewItem>()
                .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToList());
        }

        private T Ui<T>(Func<T> run)
        {
            // Form.Invoke runs the delegate synchronously on the UI thread and returns its result
            // as object, which is cast back to T.
            return (T)program.Form.Invoke(run);
        }
    }
}
