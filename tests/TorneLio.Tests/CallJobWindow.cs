using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TorneLio.RenrodorApplicationClientBase;

namespace TorneLio.Tests
{
    /// <summary>What the call job tests read off the window and do on it, beyond ProgramFixture.</summary>
    internal static class CallJobWindow
    {
        /// <summary>Presses the dial pad keys of digits (0-9, * and #).</summary>
        public static void Dial(this ProgramFixture program, string digits)
        {
            foreach (char c in digits)
                program.Press(c == '*' ? "10" : c == '#' ? "11" : c.ToString());
        }

        /// <summary>An incoming call from an outside number answered on its line button.</summary>
        public static void Answered(this ProgramFixture program, string from, string line)
        {
            program.Server.IncomingCall(from, "200" + line);
            Wait.Until(() => program.LineState(line) == CallState.ring && program.CallStates(line).Contains("ring"));
            program.Press((262 + int.Parse(line)).ToString());
            Wait.Until(() => program.LineState(line) == CallState.connected && program.CallStates(line).Contains("connected"));
        }

        /// <summary>A call from first answered and held on line 1, then one from second answered there; returns the held call's id.</summary>
        public static string HeldThenAnsweredAnother(this ProgramFixture program, string first, string second)
        {
            program.Answered(first, "1");
            string held, err = null;
            program.LineState("1", out held);
            program.Press("261");
            Wait.Until(() => program.CallStateOf(held) == "hold");
            string other = program.Server.IncomingCall(second, "2001").Split(' ')[1];
            Wait.Until(() => program.CallStateOf(other) == "ring");
            Assert.True(OnUi(program, () => program.Form.HandleAnswerRequest(string.Empty, other, out err)), err);
            Wait.Until(() => program.CallStateOf(other) == "connected");
            return held;
        }

        /// <summary>The call list's state (column 3) of a call.</summary>
        public static string CallStateOf(this ProgramFixture program, string callId)
        {
            return program.Rows("callsListView").Where(r => r[0] == callId).Select(r => r[3]).FirstOrDefault();
        }

        /// <summary>The text of a status strip item (systemMessage, connectionStatus, sessionStatus).</summary>
        public static string Status(this ProgramFixture program, string item)
        {
            return OnUi(program, () => ((StatusStrip)program.Form.Controls.Find("statusStrip", true)[0]).Items[item].Text);
        }

        public static string Text(this ProgramFixture program, string control)
        {
            return OnUi(program, () => program.Form.Controls.Find(control, true)[0].Text);
        }

        /// <summary>The rows of a list view, each as its sub-item texts.</summary>
        public static List<string[]> Rows(this ProgramFixture program, string listView)
        {
            return OnUi(program, () => ((ListView)program.Form.Controls.Find(listView, true)[0]).Items.Cast<ListViewItem>()
                .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToList());
        }

        /// <summary>The call list's states (column 3) of the calls on a line (column 4).</summary>
        public static string[] CallStates(this ProgramFixture program, string line)
        {
            return program.Rows("callsListView").Where(r => r[4] == line).Select(r => r[3]).ToArray();
        }

        /// <summary>Opens the trace window from the View menu; its messages, and closing it.</summary>
        public static ServerScopeForm OpenTrace(this ProgramFixture program)
        {
            return OnUi(program, () =>
            {
                MenuStrip menu = (MenuStrip)program.Form.Controls.Find("menuStrip", true)[0];
                ((ToolStripMenuItem)menu.Items["menuItemView"]).DropDownItems["menuItemTrace"].PerformClick();
                return Application.OpenForms.OfType<ServerScopeForm>().Single();
            });
        }

        public static string[] Messages(this ProgramFixture program, ServerScopeForm trace)
        {
            return OnUi(program, () => ((ListBox)trace.Controls.Find("messageList", true)[0]).Items.Cast<TraceListBoxItem>().Select(i => i.MessageText).ToArray());
        }

        public static T OnUi<T>(ProgramFixture program, Func<T> read)
        {
            return (T)program.Form.Invoke(read);
        }
    }

    /// <summary>
    /// Notes every value a reading of the window takes while it runs: it reads on the UI thread between the
    /// updates the program marshals there, so short states (dialtone, a dropped link) are seen too.
    /// </summary>
    internal sealed class WindowRecorder : IDisposable
    {
        private readonly Control form;
        private readonly Func<string> read;
        private readonly List<string> values = new List<string>();
        private volatile bool running = true;

        public WindowRecorder(ProgramFixture program, Func<string> read)
        {
            form = program.Form;
            this.read = read;
            form.BeginInvoke(new MethodInvoker(sample));
        }

        /// <summary>The values seen (null: none), each change once, in order.</summary>
        public string[] Values
        {
            get { lock (values) return values.ToArray(); }
        }

        public void Dispose()
        {
            running = false;
        }

        private void sample()
        {
            if (!running) return;
            string value = read();
            lock (values)
            {
                if (value != null && (values.Count == 0 || values[values.Count - 1] != value))
                    values.Add(value);
            }
            form.BeginInvoke(new MethodInvoker(sample));
        }
    }
}
