/*
 * Drives the program's client listener end to end over TCP: each test opens a socket through App
 * (STX/ETX framing) or GenApp (length-prefixed framing), sends request frames and waits for the
 * replies and events the program writes after acting on the CstaServer. Most tests talk to the
 * program ProgramFixture runs in this process, and the constructor clears its lines first because
 * that fixture is shared. Ask sets the point the reply search starts from before it sends, and
 * App.Await scans forward from there, so frames from earlier requests are never matched. The GEN
 * test instead launches a second copy of the program in its own process and directory, with its
 * own CstaServer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Renrodor.Connection;
using Renrodor_CSTA2OAI;
using StandIn;
using Xunit;
using static TorneLio.RenrodorApplicationClientBase;

namespace TorneLio.Tests
{
    /// <summary>
    /// Local applications over TCP as a new user would write one: a socket to the listener, frames in, frames out,
    /// through the real listener, protocol and Form1 to the stand-ins. One application at a time (the listener
    /// keeps the latest client of a local endpoint). Frames read with FS as '|' and RS as '^'.
    /// </summary>
    [Collection("TorneLio")]
    public class ListenerTests
    {
        /// <summary>
        /// The App sockets of every test but the GEN one connect here, to the listener of the
        /// program ProgramFixture starts.
        /// </summary>
        private const int ListenerPort = 9730;
        private readonly ProgramFixture program;

        public ListenerTests(ProgramFixture program)
        {
            this.program = program;
            // Runs before every test, since xUnit builds a new instance per test while the fixture
            // and its lines are shared by the whole collection.
            program.ClearCalls();
        }

        [Fact]
        public void CtiServiceApplicationFollowsAndAnswersACall()
        {
            // Disposing App closes the socket, ending this session before the next test connects
            // its own.
            using (App app = new App(ListenerPort))
            {
                app.Ask("ACK", "LOGIN", "Desk", "OWNER", "bob", "host1");
                // Without MONITOR EVENT the awaits below would see no events, as
                // EventsGoOnlyToMonitoredNamesWhileRepliesAlwaysDo shows for named events.
                app.Ask("ACK", "MONITOR EVENT", "ALL");

                string callId = CallId(program.Server.IncomingCall("5551234", "2001"));
                // These four events come in no fixed order; each Await searches from the same
                // cursor, so the order of the awaits does not matter.
                app.Await("EVENT|CALL STATE|1|" + callId + "|RING|NORMAL");
                app.Await("EVENT|LAMP STATE|263|FLASH");
                Assert.Contains("|CALLER:5551234", app.Await("EVENT|CALL INFORMATION|1|" + callId + "|"));
                // The display frame minus its EVENT| prefix is exactly what the DISPLAY query must
                // echo after QUERY RESPONSE|SUCCESS|.
                string display = app.Await("EVENT|DISPLAY|1|5551234").Substring("EVENT|".Length);

                app.Ask("QUERY RESPONSE|SUCCESS|" + display, "QUERY", "DISPLAY", "1");
                app.Ask("QUERY RESPONSE|SUCCESS|CALL STATE|1|" + callId + "|RING", "QUERY", "CALL STATE", "1");
                // The CALL INFORMATION query needs the call id as well as the line, and its reply
                // carries the same CALLER field as the event.
                Assert.Contains("|CALLER:5551234", app.Ask("QUERY RESPONSE|SUCCESS|CALL INFORMATION|1|" + callId + "|", "QUERY", "CALL INFORMATION", "1", callId));
                app.Ask("QUERY RESPONSE|SUCCESS|LAMP|263|FLASH", "QUERY", "LAMP", "263");

                // ANSWER takes the line, then the call id; the result is checked both in the
                // program's events and in the CstaServer's own device state.
                app.Ask("REQUEST RESPONSE|SUCCESS|ANSWER", "REQUEST", "CTI FUNCTION", "ANSWER", "1", callId);
                app.Await("EVENT|CALL STATE|1|" + callId + "|CONNECTED");
                Assert.EndsWith(" connected", program.Server.DeviceState("2001"));

                app.Ask("REQUEST RESPONSE|SUCCESS|RELEASE", "REQUEST", "CTI FUNCTION", "RELEASE", "1", callId);
                app.Await("EVENT|CALL STATE|1|" + callId + "|IDLE");
                app.Await("EVENT|LAMP STATE|263|OFF");
                // Once the call is released, the CstaServer reports an empty state for the device.
                Assert.Equal(string.Empty, program.Server.DeviceState("2001"));
            }
        }

        [Fact]
        public void GenApplicationGetsLampDisplayAndQueueFrames()
        {
            // ClientMessageProtocol is read from the config at each accept, so the GEN listener is the real program
            // started on its own, with its own CTI server stand-in.
            CstaServer server = new CstaServer(0, null) { Log = null };
            // Started before the program copy, so that copy's link can come up.
            server.Start();
            // A fresh directory per run keeps the copied program and its edited config apart from
            // the test output and from other runs.
            string dir = Path.Combine(Path.GetTempPath(), "tornelio-gen-" + Guid.NewGuid().ToString("N"));
            Process tornelio = null;
            try
            {
                int port = FreePort();
                tornelio = StartProgram(dir, server.Port, port, "GEN");
                // Waits up to 40 s for the separate program to start and monitor device 2003, the
                // same device the in-process tests use as the sign that the link is up.
                Wait.Until(() => server.IsMonitored("2003"), 40000);
                using (GenApp app = new GenApp(port))
                {
                    server.IncomingCall("5551234", "2001");
                    // Unlike App.Await, GenApp.Await moves its cursor past each match, so these
                    // awaits must come in the order the program sends the bodies.
                    app.Await("i263005");
                    app.Await("k5551234");

                    // One queue update yields two bodies: one for the queue and one for the total.
                    server.CallsInQueue("Q1", 2);
                    app.Await("jQ1:2");
                    app.Await("jTotalCallsInQueue:2");

                    server.Hangup("5551234");
                    app.Await("i263000");
                    // As a prefix, "k" would match any k body, so exact is needed to check that
                    // the body is now empty.
                    app.Await("k", exact: true);
                }
            }
            finally
            {
                // The copy is killed only if it is still running, then waited for, so its files
                // are released before the directory is removed; a failed delete is ignored.
                if (tornelio != null)
                {
                    if (!tornelio.HasExited)
                        tornelio.Kill();
                    tornelio.WaitForExit(5000);
                }
                server.Stop();
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        [Fact]
        public void AgentLoginHandsThePasswordOnAsThePassword()
        {
            StringWriter trace = new StringWriter();
            // Trace mode and Log are swapped in here and restored in the finally block, because
            // the CstaServer is shared by every test.
            string traceMode = program.Server.Settings.Trace;
            program.Server.Settings.Trace = "xml";
            // The synchronized writer locks on itself for each call, so locking log below waits
            // out any write in progress before ToString reads the text.
            TextWriter log = TextWriter.Synchronized(trace);
            program.Server.Log = log;
            using (App app = new App(ListenerPort))
            {
                try
                {
                    app.Ask("ACK", "MONITOR EVENT", "AGENT STATE");
                    // AGENT LOGIN fields: agent id, device, then the password that must reach the
                    // SetAgentState request.
                    app.Ask("REQUEST RESPONSE|SUCCESS|AGENT LOGIN A100", "REQUEST", "ACD FUNCTION", "AGENT LOGIN", "A100", "2001", "secret");
                    app.Await("EVENT|AGENT STATE|LOGIN");
                    string sent;
                    lock (log)
                        sent = trace.ToString();
                    // The lazy match takes the first SetAgentState element in the log; without
                    // Singleline, the element must lie on one line.
                    Match login = Regex.Match(sent, "<SetAgentState>.*?</SetAgentState>");
                    Assert.Contains("<Password>secret</Password>", login.Value);

                    app.Ask("REQUEST RESPONSE|SUCCESS|AGENT NOT READY", "REQUEST", "ACD FUNCTION", "AGENT NOT READY", "11");
                    app.Await("EVENT|AGENT STATE|NOT-READY");
                    // The query spells the state NOTREADY, while the event spelled it NOT-READY.
                    app.Ask("QUERY RESPONSE|SUCCESS|AGENT STATE|NOTREADY", "QUERY", "AGENT STATE");
                }
                finally
                {
                    program.Server.Log = null;
                    program.Server.Settings.Trace = traceMode;
                    // Logout runs in finally, so a failed assertion still leaves the agent logged
                    // out for later tests.
                    app.Ask("REQUEST RESPONSE|SUCCESS|AGENT LOGOUT", "REQUEST", "ACD FUNCTION", "AGENT LOGOUT");
                    app.Await("EVENT|AGENT STATE|LOGOUT");
                }
            }
        }

        [Fact]
        public void ServerEventsReachTheApplicationAndQueryLinkFollowsTheLink()
        {
            using (App app = new App(ListenerPort))
            {
                // Several event names go in one comma-separated MONITOR EVENT field.
                app.Ask("ACK", "MONITOR EVENT", "ACD INFORMATION,SERVER STATUS,NOTIFICATION,ERROR,LINK STATE");

                program.Server.CallsInQueue("Q9", 3);
                app.Await("EVENT|ACD INFORMATION|Q9|3");
                program.Server.CallsInQueue("Q9", 0);
                app.Await("EVENT|ACD INFORMATION|Q9|0");

                // the stand-in sends no server status or notification; they come in as the connection hands them on
                IHandleMessage fromServer = (IHandleMessage)RenrodorGlobalData.cti_interface__;
                Serializer codec = new Serializer();
                // Each event is serialized and fed straight to the connection's message handler,
                // so it reaches the program as if it had come from the server; active_ shows up as
                // ACTIVE in the frame.
                fromServer.HandleMessage(codec.Serialize(new ServerStatusEvent { ServerName = "CTI-B", LocalServerStatus = ServerStatusEnum.active_ }, "", ""));
                app.Await("EVENT|SERVER STATUS|CTI-B|ACTIVE");
                fromServer.HandleMessage(codec.Serialize(new NotificationMessageEvent { Message = "maintenance at five", MessageType = NotificationMessageTypeEnum.notify }, "", ""));
                app.Await("EVENT|NOTIFICATION|maintenance at five");
                // A notification of the error type is reported under ERROR, not NOTIFICATION.
                fromServer.HandleMessage(codec.Serialize(new NotificationMessageEvent { Message = "trunk 4 down", MessageType = NotificationMessageTypeEnum.error }, "", ""));
                app.Await("EVENT|ERROR|trunk 4 down");

                try
                {
                    // DropLinks cuts the program's link; the finally then waits up to 30 s for the
                    // link to be up and device 2003 monitored again, so later tests start with a
                    // working link even if this part fails.
                    program.Server.DropLinks();
                    app.Await("EVENT|LINK STATE|DOWN");
                    app.Ask("QUERY RESPONSE|SUCCESS|LINK|DOWN", "QUERY", "LINK");
                }
                finally
                {
                    Wait.Until(() => RenrodorGlobalData.cti_interface__.LinkState == LinkState.up && program.Server.IsMonitored("2003"), 30000);
                }
                // UP is awaited from the cursor of the last Ask, so it is found even if it arrived
                // during the wait above.
                app.Await("EVENT|LINK STATE|UP");
                app.Ask("QUERY RESPONSE|SUCCESS|LINK|UP", "QUERY", "LINK");
            }
        }

        [Fact]
        public void EventsGoOnlyToMonitoredNamesWhileRepliesAlwaysDo()
        {
            using (App app = new App(ListenerPort))
            {
                // Lowercase, space-padded "lamp state" still brings LAMP STATE events, so names
                // are matched regardless of case and surrounding spaces.
                app.Ask("ACK", "MONITOR EVENT", " lamp state ");
                string callId = CallId(program.Server.IncomingCall("5551234", "2001"));
                app.Await("EVENT|LAMP STATE|263|FLASH");

                app.Ask("ACK", "MONITOR EVENT", "CALL STATE");
                app.Ask("ACK", "DISABLE MONITOR EVENT", "LAMP STATE");
                // Count is taken after both monitor changes are acknowledged, splitting the frames
                // into those received before the changes and those after.
                int from = app.Count;
                app.Ask("REQUEST RESPONSE|SUCCESS|ANSWER", "REQUEST", "CTI FUNCTION", "ANSWER", "1", callId);
                app.Await("EVENT|CALL STATE|1|" + callId + "|CONNECTED");
                // The final assertion checks that this SYNC brought no DISPLAY frame, since
                // DISPLAY was never monitored.
                app.Ask("REQUEST RESPONSE|SUCCESS|SYNC DISPLAY", "REQUEST", "SYNC", "DISPLAY");
                app.Ask("REQUEST RESPONSE|SUCCESS|RELEASE", "REQUEST", "CTI FUNCTION", "RELEASE", "1", callId);
                app.Await("EVENT|CALL STATE|1|" + callId + "|IDLE");

                List<string> frames = app.Frames;
                Assert.DoesNotContain(frames.Take(from), f => f.StartsWith("EVENT|CALL STATE"));
                Assert.DoesNotContain(frames.Skip(from), f => f.StartsWith("EVENT|LAMP STATE"));
                Assert.DoesNotContain(frames, f => f.StartsWith("EVENT|DISPLAY") || f.StartsWith("EVENT|CALL INFORMATION"));
            }
        }

        [Fact]
        public void RequestsMissingAFieldAreRefused()
        {
            using (App app = new App(ListenerPort))
            {
                // Every malformed request still gets a reply: NAK for a bare MONITOR EVENT, FAILED
                // for the rest, some with a reason, some with an empty one.
                app.Ask("NAK", "MONITOR EVENT");
                app.Ask("QUERY RESPONSE|FAILED|QUERY|", "QUERY");
                app.Ask("QUERY RESPONSE|FAILED|CALL STATE|invalid message format", "QUERY", "CALL STATE");
                app.Ask("QUERY RESPONSE|FAILED|CALL INFORMATION|invalid message format", "QUERY", "CALL INFORMATION", "1");
                app.Ask("REQUEST RESPONSE|FAILED|REQUEST|", "REQUEST");
                app.Ask("REQUEST RESPONSE|FAILED|CTI FUNCTION|", "REQUEST", "CTI FUNCTION");
                app.Ask("REQUEST RESPONSE|FAILED|MAKE CALL|invalid request message format", "REQUEST", "CTI FUNCTION", "MAKE CALL", "1");
                app.Ask("REQUEST RESPONSE|FAILED|SINGLE STEP TRANSFER|invalid request message format", "REQUEST", "CTI FUNCTION", "SINGLE STEP TRANSFER", "1", "0");
                app.Ask("REQUEST RESPONSE|FAILED|RETRIEVE PARK|invalid request message format", "REQUEST", "CTI FUNCTION", "RETRIEVE PARK", "1");
                app.Ask("REQUEST RESPONSE|FAILED|AGENT LOGIN|", "REQUEST", "ACD FUNCTION", "AGENT LOGIN");
                app.Ask("REQUEST RESPONSE|FAILED|BUTTON PRESS|", "REQUEST", "BUTTON PRESS");
                app.Ask("REQUEST RESPONSE|FAILED|SYNC|", "REQUEST", "SYNC");
                // a login without a name is dropped; the requests after it are still read
                app.Send("LOGIN");
                // The dropped login gets no reply, so a fixed pause lets the program read it
                // before the next request is sent.
                Thread.Sleep(300);
                app.Ask("QUERY RESPONSE|SUCCESS|VERSION|", "QUERY", "VERSION");
                Assert.Equal(string.Empty, program.Server.DeviceState("2001"));
            }
        }

        [Fact]
        public void ParkOverTheProtocolReportsTheSlotAndItsReminder()
        {
            using (App app = new App(ListenerPort))
            {
                try
                {
                    app.Ask("ACK", "MONITOR EVENT", "CALL STATE,PARKSLOT,PARK REMINDER");
                    string callId = CallId(program.Server.IncomingCall("5551234", "2001"));
                    app.Await("EVENT|CALL STATE|1|" + callId + "|RING");
                    app.Ask("REQUEST RESPONSE|SUCCESS|ANSWER", "REQUEST", "CTI FUNCTION", "ANSWER", "1", callId);
                    app.Await("EVENT|CALL STATE|1|" + callId + "|CONNECTED");

                    // PARK takes the line, the call id, an empty field and a reminder text; the
                    // slot is field 3 of a reply such as REQUEST RESPONSE|SUCCESS|PARK|<slot>.
                    string slot = app.Ask("REQUEST RESPONSE|SUCCESS|PARK|", "REQUEST", "CTI FUNCTION", "PARK", "1", callId, "", "blue van").Split('|')[3];
                    // PARKSLOT events hold key=value pairs separated by RS, shown as ^, so the
                    // address is matched together with its trailing ^ and cannot match a longer
                    // slot number.
                    app.Await("EVENT|PARKSLOT|ParkAddress=" + slot + "^", "State=Parked");
                    app.Await("EVENT|CALL STATE|1|" + callId + "|IDLE");
                    // The reminder carries the text given with the PARK request.
                    Assert.Contains("blue van", app.Await("EVENT|PARK REMINDER|"));
                    app.Ask("QUERY RESPONSE|SUCCESS|PARK SLOT|ParkAddress=" + slot + "^", "QUERY", "PARK SLOT", slot);

                    app.Ask("REQUEST RESPONSE|SUCCESS|CLEAR PARKSLOT", "REQUEST", "CTI FUNCTION", "CLEAR PARKSLOT", slot);
                    app.Await("EVENT|PARKSLOT|ParkAddress=" + slot + "^", "State=empty");
                }
                finally
                {
                    // Hanging up by the caller's number ends the call in the CstaServer however
                    // far the test got.
                    program.Server.Hangup("5551234");
                }
            }
        }

        /// <summary>
        /// Index 1 is the id; a string without a space throws IndexOutOfRangeException.
        /// </summary>
        private static string CallId(string incoming)
        {
            // "call <id> at <device>"
            return incoming.Split(' ')[1];
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port; stopping the probe releases it for the
            // program to bind, but the port is free only at the moment of probing.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>TorneLio.exe from the test output, copied to dir with a config of the tests' settings changed.</summary>
        private static Process StartProgram(string dir, int serverPort, int listenerPort, string protocol)
        {
            // The test assembly's folder holds the built program and the libraries it needs.
            string here = Path.GetDirectoryName(typeof(ListenerTests).Assembly.Location);
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(here).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith("PhoneButtonConfig.config")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));

            // The test host's own config file is the source, so the copy runs with the tests'
            // settings except for the three values set below and ParkingLotURI, which is removed.
            XDocument config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            XElement settings = config.Root.Element("appSettings");
            // First throws InvalidOperationException if a key is missing from the config.
            Func<string, XElement> key = name => settings.Elements("add").First(e => (string)e.Attribute("key") == name);
            key("ServerPort").SetAttributeValue("value", serverPort);
            key("ListenerPort").SetAttributeValue("value", listenerPort);
            key("ClientMessageProtocol").SetAttributeValue("value", protocol);
            key("ParkingLotURI").Remove();
            // The config is named after the executable, as .NET Framework looks for <exe>.config
            // beside it.
            config.Save(Path.Combine(dir, "TorneLio.exe.config"));

            // The copy is started through the current process's own executable, with TorneLio.exe
            // as its argument and dir as its working directory.
            ProcessStartInfo start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "TorneLio.exe")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            Process process = Process.Start(start);
            // Output and error are redirected and drained by empty handlers, so the child never
            // blocks on a full pipe.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// An application of the CTI service protocol: STX fields separated by FS ETX, both ways. Every frame
        /// received is kept; Await looks from the last request sent on, since the events a request causes come in
        /// no fixed order with its reply and with each other.
        /// </summary>
        private sealed class App : IDisposable
        {
            private readonly TcpClient tcp;
            private readonly List<string> frames = new List<string>();
            /// <summary>
            /// Where Await starts looking; only Ask moves it, so several awaits after one request
            /// all search the same frames.
            /// </summary>
            private int cursor;

            public App(int port)
            {
                tcp = new TcpClient("127.0.0.1", port);
                // A background thread reads, so frames arrive while the test thread waits, and it
                // does not keep the test host alive.
                Thread reader = new Thread(read) { IsBackground = true };
                reader.Start();
            }

            public List<string> Frames
            {
                // The copy is made under the lock so callers can enumerate it while the reader
                // keeps adding.
                get { lock (frames) return new List<string>(frames); }
            }

            public int Count
            {
                get { lock (frames) return frames.Count; }
            }

            public void Send(params string[] fields)
            {
                // For example, Send("QUERY", "LINK") writes \x02QUERY\x1CLINK\x03.
                byte[] bytes = Encoding.ASCII.GetBytes("\x02" + string.Join("\x1C", fields) + "\x03");
                tcp.GetStream().Write(bytes, 0, bytes.Length);
            }

            /// <summary>Sends a frame and returns the first frame after it that starts with reply.</summary>
            public string Ask(string reply, params string[] fields)
            {
                // The cursor is set before sending, so even a reply that comes back at once lies
                // after it.
                lock (frames)
                    cursor = frames.Count;
                Send(fields);
                return Await(reply);
            }

            /// <summary>The first frame since the last request that starts with prefix and holds every part; fails after 8 s.</summary>
            public string Await(string prefix, params string[] parts)
            {
                string found = null;
                Wait.Until(() =>
                {
                    lock (frames)
                    {
                        // Every part must appear somewhere in the frame; with no parts, the prefix
                        // alone decides.
                        int i = frames.FindIndex(cursor, f => f.StartsWith(prefix) && parts.All(f.Contains));
                        if (i < 0)
                            return false;
                        found = frames[i];
                        return true;
                    }
                }, 8000, false);
                Assert.True(found != null, "no frame '" + prefix + "' after: " + string.Join("  ", Frames));
                return found;
            }

            public void Dispose()
            {
                // Closing the socket makes the reader's Read end by exception or with 0, and read
                // stops either way.
                tcp.Close();
            }

            private void read()
            {
                StringBuilder text = new StringBuilder();
                byte[] buffer = new byte[4096];
                try
                {
                    NetworkStream stream = tcp.GetStream();
                    int n;
                    // Read returns 0 when the program closes the connection, which ends the loop.
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        text.Append(Encoding.ASCII.GetString(buffer, 0, n));
                        int start, end;
                        // A frame is taken only once an STX and a later ETX are both buffered, and
                        // text before the STX is dropped with it; for example, \x02A\x1CB\x03\x02C
                        // yields A|B and keeps \x02C for the next read.
                        while ((start = text.ToString().IndexOf('\x02')) >= 0 && (end = text.ToString().IndexOf('\x03', start)) >= 0)
                        {
                            string frame = text.ToString(start + 1, end - start - 1).Replace('\x1C', '|').Replace('\x1E', '^');
                            text.Remove(0, end + 1);
                            lock (frames)
                                frames.Add(frame);
                        }
                    }
                }
                catch (Exception)
                {
                    // closed
                }
            }
        }

        /// <summary>An application of the GEN protocol: each frame is its body length in three digits, then the body.</summary>
        private sealed class GenApp : IDisposable
        {
            private readonly TcpClient tcp;
            private readonly StringBuilder text = new StringBuilder();
            private readonly List<string> bodies = new List<string>();
            private int cursor;

            public GenApp(int port)
            {
                tcp = new TcpClient("127.0.0.1", port);
                // The 200 ms timeout makes each receive return within that time, so Await can
                // check its 8 s deadline.
                tcp.ReceiveTimeout = 200;
            }

            public string Await(string prefix, bool exact = false)
            {
                DateTime end = DateTime.UtcNow.AddSeconds(8);
                while (DateTime.UtcNow < end)
                {
                    // bodies needs no lock, since only the test thread fills and reads it.
                    int i = bodies.FindIndex(cursor, b => exact ? b == prefix : b.StartsWith(prefix));
                    if (i >= 0)
                    {
                        cursor = i + 1;
                        return bodies[i];
                    }
                    receive();
                }
                Assert.Fail("no GEN frame '" + prefix + "' after: " + string.Join("  ", bodies));
                return null;
            }

            public void Dispose()
            {
                tcp.Close();
            }

            private void receive()
            {
                byte[] buffer = new byte[4096];
                try
                {
                    // A timeout surfaces as IOException and leaves the buffer unchanged; after a
                    // close, Read returns 0 and nothing is added.
                    int n = tcp.GetStream().Read(buffer, 0, buffer.Length);
                    text.Append(Encoding.ASCII.GetString(buffer, 0, n));
                }
                catch (IOException)
                {
                    // nothing yet
                }
                int length;
                // Takes each complete frame from the front, for example 007i263005 gives body
                // i263005; it stops when the first three characters are not a number or the body
                // is not fully in yet.
                while (text.Length >= 3 && int.TryParse(text.ToString(0, 3), out length) && text.Length >= 3 + length)
                {
                    bodies.Add(text.ToString(3, length));
                    text.Remove(0, 3 + length);
                }
            }
        }
    }
}
