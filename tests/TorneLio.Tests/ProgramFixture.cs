using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using StandIn;
using Xunit;
using static TorneLio.RenrodorApplicationClientBase;

namespace TorneLio.Tests
{
    [CollectionDefinition("TorneLio")]
    public class TorneLioCollection : ICollectionFixture<ProgramFixture>
    {
    }

    /// <summary>
    /// Starts the stand-ins for the CTI server and the parking lot service in this process, then
    /// TorneLio itself through Program.Main on its own UI thread, once for all tests, with the
    /// settings of the test App.config (which are the program's own).
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        private readonly Thread ui;

        public ProgramFixture()
        {
            Environment.CurrentDirectory = Path.GetDirectoryName(typeof(ProgramFixture).Assembly.Location);
            Server = new CstaServer(7001, null) { Log = null };
            Park = new ParkService(Server, "ParkSlots.Test.config");
            Park.Start();
            Server.Park = Park;
            Server.Start();

            MethodInfo main = typeof(Form1).Assembly.GetType("TorneLio.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            ui = new Thread(() => main.Invoke(null, null)) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Wait.Until(() => Form != null && Form.IsHandleCreated, 30000);
            Wait.Until(() => RenrodorGlobalData.cti_interface__.LinkState == RenrodorApplicationClientBase.LinkState.up && Server.IsRegistered("2003"), 30000);
        }

        public CstaServer Server { get; private set; }

        public ParkService Park { get; private set; }

        public Form1 Form { get { return RenrodorGlobalData.form__ as Form1; } }

        /// <summary>Clicks the window's button whose id (Tag) is given, on the UI thread, as a user would.</summary>
        public void Press(string id)
        {
            Button button = find(Form, id);
            Assert.NotNull(button);
            Form.Invoke(new MethodInvoker(button.PerformClick));
        }

        /// <summary>The state and call id of a line (by its address), as the window shows it.</summary>
        public CallState LineState(string line, out string callId)
        {
            CallState state;
            string err;
            callId = string.Empty;
            Form.HandleQueryCallState(ref line, ref callId, out state, out err);
            return state;
        }

        public CallState LineState(string line)
        {
            string callId;
            return LineState(line, out callId);
        }

        public string Display(int id)
        {
            string text, err;
            Form.HandleQueryDisplay(id, out text, out err);
            return text;
        }

        /// <summary>Releases what a test left on the lines, so the next one starts idle.</summary>
        public void ClearCalls()
        {
            string err;
            Form.HandleButtonPressRequest(253, out err);
            foreach (string line in new[] { "1", "2", "3" })
            {
                string callId;
                for (int i = 0; i < 4 && LineState(line, out callId) != CallState.idle; i++)
                {
                    Form.HandleReleaseRequest(line, callId, out err);
                    Wait.Until(() => LineState(line) == CallState.idle, 3000, false);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                Form.Invoke(new MethodInvoker(Form.Close));
                ui.Join(10000);
            }
            finally
            {
                Park.Stop();
                Server.Stop();
            }
        }

        private static Button find(Control parent, string id)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is Button && id.Equals(c.Tag as string))
                    return (Button)c;
                Button inner = find(c, id);
                if (inner != null)
                    return inner;
            }
            return null;
        }
    }

    public static class Wait
    {
        /// <summary>Polls until the condition holds; fails the test after the timeout unless told not to.</summary>
        public static bool Until(Func<bool> condition, int milliseconds = 8000, bool required = true)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end)
            {
                try
                {
                    if (condition())
                        return true;
                }
                catch (Exception)
                {
                    // not there yet
                }
                Thread.Sleep(100);
            }
            if (required)
                Assert.True(condition(), "condition not met in time");
            return false;
        }
    }
}
