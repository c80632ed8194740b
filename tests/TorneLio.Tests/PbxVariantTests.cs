using System;
using System.Collections.Generic;
using Xunit;
using Xunit.Abstractions;
using static TorneLio.RenrodorApplicationClientBase;

namespace TorneLio.Tests
{
    [Collection("TorneLio")]
    public class PbxVariantTests
    {
        private readonly ProgramFixture program;
        private readonly ITestOutputHelper output;
        private readonly List<string> failures = new List<string>();

        public PbxVariantTests(ProgramFixture program, ITestOutputHelper output)
        {
            this.program = program;
            this.output = output;
            program.ClearCalls();
        }

        [Theory]
        [InlineData(CTIInterfaceTypes.CSTA, "CSTA")]
        [InlineData(CTIInterfaceTypes.Unify, "Unify")]
        [InlineData(CTIInterfaceTypes.UnifyOSV, "UnifyOSV")]
        [InlineData(CTIInterfaceTypes.Unify4K, "Unify4K")]
        [InlineData(CTIInterfaceTypes.NEC, "NEC")]
        [InlineData(CTIInterfaceTypes.CSTA, "Unify")]
        [InlineData(CTIInterfaceTypes.CSTA, "NEC")]
        public void Explore(CTIInterfaceTypes type, string dialect)
        {
            if (Environment.GetEnvironmentVariable("PBX_EXPLORE") != "1") return;
            try
            {
                Use(type, dialect);
                output.WriteLine("adapter " + RenrodorGlobalData.cti_interface__.AdapterName);
                System.IO.File.AppendAllText("/tmp/pbx-explore.log", "== " + type + " " + dialect + ": " + RenrodorGlobalData.cti_interface__.AdapterName + "\n");
                program.Server.Settings.BusyNumbers.Add("5550000");
                Step("ringback line 2", () =>
                {
                    Dial("5551234"); program.Press("264");
                    return Until(() => program.LineState("2") == CallState.ringback) && Until(() => program.LineState("2") == CallState.connected);
                });
                Step("hold", () => { program.Press("261"); return Until(() => program.LineState("2") == CallState.hold); });
                Step("retrieve", () => { program.Press("264"); return Until(() => program.LineState("2") == CallState.connected); });
                Step("release 2", () => { program.Press("262"); return Until(() => program.LineState("2") == CallState.idle && program.Server.DeviceState("2002") == ""); });
                Step("busy call", () => { Dial("5550000"); program.Press("263"); return Until(() => program.LineState("1") == CallState.busy); });
                Step("release busy", () => { program.Press("262"); return Until(() => program.LineState("1") == CallState.idle && program.Server.DeviceState("2001") == ""); });
                Step("answer", () => Answer("5551234"));
                Step("consult", () => { program.Press("260"); Dial("5557777"); program.Press("260"); return Until(() => program.LineState("1") == CallState.soft_hold && program.Server.DeviceState("5557777").Contains("connected")); });
                Step("alternate", () => { program.Press("254"); return Until(() => program.Server.DeviceState("5551234").Contains("connected") && Count(program.Server.DeviceState("2001")) == 2 && program.LineState("1") == CallState.connected); });
                Step("transfer after alternate", () => { program.Press("260"); return Until(() => program.Server.DeviceState("2001") == "" && program.LineState("1") == CallState.idle); });
                program.Server.Hangup("5551234");
                Step("answer", () => Answer("5551234"));
                Step("consult", () => { program.Press("259"); Dial("5557777"); program.Press("259"); return Until(() => program.LineState("1") == CallState.soft_hold && program.Server.DeviceState("5557777").Contains("connected")); });
                Step("alternate", () => { program.Press("254"); return Until(() => Count(program.Server.DeviceState("2001")) == 2 && program.LineState("1") == CallState.connected); });
                Step("conference after alternate", () => { program.Press("259"); return Until(() => Count(program.Server.DeviceState("2001")) == 1 && program.Server.DeviceState("5557777").Contains("connected") && program.LineState("1") == CallState.connected); });
                Step("release", () => { program.Press("262"); return Until(() => program.LineState("1") == CallState.idle && program.Server.DeviceState("2001") == ""); });
                program.Server.Hangup("5551234"); program.Server.Hangup("5557777");
                Step("answer", () => Answer("5551234"));
                Step("consult own line", () =>
                {
                    program.Press("260"); Dial("2003"); program.Press("260");
                    return Until(() => program.LineState("3") == CallState.ring);
                });
                Step("cancel ringing consult", () => { program.Press("253"); return Until(() => program.LineState("3") == CallState.idle && program.LineState("1") == CallState.connected && Count(program.Server.DeviceState("2001")) == 1); });
                Step("consult busy", () => { program.Press("260"); Dial("5550000"); program.Press("260"); return Until(() => program.LineState("1") == CallState.soft_hold && program.Server.DeviceState("2001").Contains("busy")) && Wait.Until(() => false, 500, false) == false; });
                Step("cancel busy consult", () => { program.Press("253"); return Until(() => Count(program.Server.DeviceState("2001")) == 1 && program.LineState("1") == CallState.connected); });
                Step("single-step transfer", () => { program.Press("252"); Dial("2002"); program.Press("252"); return Until(() => program.LineState("1") == CallState.idle && program.LineState("2") == CallState.ring); });
                System.IO.File.AppendAllText("/tmp/pbx-explore.log", "  status: " + StatusText() + "\n");
                Step("answer transferred", () => { program.Press("264"); return Until(() => program.LineState("2") == CallState.connected); });
                Step("system park", () => { program.Press("256"); program.Press("256"); return Until(() => program.LineState("2") == CallState.idle && program.Server.DeviceState("2002") == "" && program.Server.DeviceState("5551234").Contains("connected")); });
                System.IO.File.AppendAllText("/tmp/pbx-explore.log", "  state: " + program.Server.Describe() + "\n");
                program.Server.Hangup("5551234");
                Step("button press from an application", () =>
                {
                    program.Server.IncomingCall("5551234", "2001");
                    if (!Until(() => program.LineState("1") == CallState.ring)) return false;
                    string err;
                    bool pressed = RenrodorGlobalData.cti_interface__.HandleButtonPressRequest(263, out err);
                    System.IO.File.AppendAllText("/tmp/pbx-explore.log", "  press: " + pressed + " " + err + "\n");
                    return Until(() => program.LineState("1") == CallState.connected);
                });
                output.WriteLine("adapter at end " + RenrodorGlobalData.cti_interface__.AdapterName);
            }
            finally
            {
                program.Server.Hangup("5551234"); program.Server.Hangup("5557777"); program.Server.Hangup("5553333"); program.Server.Hangup("7000"); program.Server.Hangup("6001");
                program.Server.Settings.BusyNumbers.Remove("5550000");
                Use(CTIInterfaceTypes.CSTA, string.Empty);
            }
            Assert.Empty(failures);
        }

        private void Step(string name, Func<bool> step)
        {
            bool ok;
            try { ok = step(); }
            catch (Exception e) { output.WriteLine("  " + e); ok = false; }
            System.IO.File.AppendAllText("/tmp/pbx-explore.log", string.Format("{0,-30} {1}   [1={2} 2={3} 3={4}] 2001:{5} 2002:{6} 2003:{7}\n", name, ok ? "ok" : "FAILED",
                program.LineState("1"), program.LineState("2"), program.LineState("3"),
                program.Server.DeviceState("2001"), program.Server.DeviceState("2002"), program.Server.DeviceState("2003")));
            output.WriteLine(string.Format("{0,-30} {1}   [1={2} 2={3} 3={4}] 2001:{5} 2002:{6} 2003:{7}", name, ok ? "ok" : "FAILED",
                program.LineState("1"), program.LineState("2"), program.LineState("3"),
                program.Server.DeviceState("2001"), program.Server.DeviceState("2002"), program.Server.DeviceState("2003")));
            if (!ok)
            {
                failures.Add(name);
                program.ClearCalls();
                program.Server.Hangup("5551234"); program.Server.Hangup("5557777");
                program.Server.Hangup("2001"); program.Server.Hangup("2002"); program.Server.Hangup("2003");
                program.ClearCalls();
            }
        }

        private bool Answer(string from)
        {
            program.Server.IncomingCall(from, "2001");
            if (!Until(() => program.LineState("1") == CallState.ring)) return false;
            program.Press("263");
            return Until(() => program.LineState("1") == CallState.connected);
        }

        private static int Count(string state) { return state.Length == 0 ? 0 : state.Split(',').Length; }

        private string StatusText()
        {
            string text = null;
            program.Form.Invoke(new System.Windows.Forms.MethodInvoker(() => text = Status(program.Form)));
            return text;
        }

        private static string Status(System.Windows.Forms.Control parent)
        {
            foreach (System.Windows.Forms.Control c in parent.Controls)
            {
                System.Windows.Forms.StatusStrip strip = c as System.Windows.Forms.StatusStrip;
                if (strip != null) return strip.Items["systemMessage"].Text;
                string inner = Status(c);
                if (inner != null) return inner;
            }
            return null;
        }

        private static bool Until(Func<bool> condition) { return Wait.Until(condition, 8000, false); }

        private void Dial(string digits)
        {
            foreach (char c in digits) program.Press(c.ToString());
        }

        private void Use(CTIInterfaceTypes type, string dialect)
        {
            RenrodorGlobalData.cti_interface__.Stop();
            program.Server.Settings.Dialect = dialect;
            program.Server.Settings.Trace = "xml";
            program.Server.Log = dialect.Length == 0 ? null : new System.IO.StreamWriter("/tmp/pbx-trace-" + type + "-" + dialect + ".log") { AutoFlush = true };
            CTIConfiguration.CTIInterface = type;
            IRenrodorCTIInterface cti = RenrodorCTIInterfaceFactory<IRenrodorCTIInterface>.Create(type);
            RenrodorGlobalData.cti_interface__ = cti;
            cti.Start();
            Wait.Until(() => cti.LinkState == LinkState.up, 15000);
            Wait.Until(() => program.Server.IsMonitored("2003"), 15000);
        }
    }
}
