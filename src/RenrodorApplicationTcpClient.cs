/*
 * Handles one TCP connection to a client application with asynchronous socket calls.
 * WaitForMessage starts the first receive. MessageHandler then runs for each completed read: it
 * traces the text with control characters shown as bracketed hex, passes it to
 * ClientProtocol.ParseRequest and starts the next receive. The loop keeps itself going until a
 * read returns no data or fails. sendMessage sends a reply through BeginSend, which SendCallBack
 * completes. buffer__ and stringBuilder__ are shared by every turn of the receive loop.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using log4net;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public class RenrodorApplicationTcpClient : RenrodorApplicationClientBase
    {
        /// <summary>
        /// Set to null by MessageHandler once the connection ends; after that, sendMessage throws
        /// and the receive loop stops.
        /// </summary>
        public Socket ClientSocket { get; set; }

        private byte[] buffer__;
        private int bufferSize__;
        private StringBuilder stringBuilder__;

        static private readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Id is the text of the socket's local endpoint, and buffer__ is sized to bufferSize,
        /// which caps how many bytes a single read can return.
        /// </summary>
        public RenrodorApplicationTcpClient(Socket client, IRenrodorApplicationMessageProtocol protocol, int bufferSize)
        {
            this.ClientSocket = client;
            this.ClientProtocol = protocol;
            this.Id = client.LocalEndPoint.ToString();
            this.buffer__ = new byte[bufferSize];
            this.stringBuilder__ = new StringBuilder();
            this.bufferSize__ = bufferSize;
            this.Deleted = false;
            this.Owner = false;
        }

        // used when we are communicating with a Client Application (not Parking Lot Application / Ortel Application) [i.e. Configuration Utility]
        internal override void sendMessage(string str)
        {
            // Both checks throw before the try block, so these exceptions reach the caller, while
            // failures inside the try are only logged.
            if (null == this.ClientSocket)
            {
                log.Error("sendMessage: invalid socket");
                throw new NullReferenceException("invalid client socket");
            }

            if (string.IsNullOrEmpty(str))
            {
                log.Error("sendMessage: invalid message");
                throw new ArgumentNullException("message");
            }

            try
            {
                // Recorded before the send starts, so it holds the text even if BeginSend then
                // fails.
                this.LastMessageSent = str;

                string output = string.Empty;
                // Builds a log copy with STX, ETX and FS shown as bracketed hex so frame markers
                // are visible in the log and trace; the bytes actually sent come from str
                // unchanged.
                foreach (char c in str)
                {
                    switch(c)
                    {
                        case RenrodorParkingMessageProtocol.STX:
                            output += "[0x02]";
                            break;
                        case RenrodorParkingMessageProtocol.ETX:
                            output += "[0x03]";
                            break;
                        case RenrodorParkingMessageProtocol.FS:
                            output += "[0x1c]";
                            break;
                        default:
                            output += c.ToString();
                            break;
                    }
                }

                log.Debug(string.Format("sendMessage: send message '{0}'", output));
                ServerScopeForm.Trace(ServerScopeForm.TraceType.toClient_, output);

                // ASCII encoding writes '?' for any character above 127, so only 7-bit text goes
                // out as written.
                byte[] sendBytes = Encoding.ASCII.GetBytes(str);

                // Retrieves the text message in bytes
                // Sends the message across the socket
                this.ClientSocket.BeginSend(sendBytes,
                                            0,
                                            sendBytes.Length,
                                            SocketFlags.None,
                                            new AsyncCallback(SendCallBack),
                                            output);
            }
            catch (Exception e)
            {
                log.Error(string.Format("sendMessage: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// EndSend finishes the send begun in sendMessage; any error is logged and not thrown back
        /// into the socket callback.
        /// </summary>
        public void SendCallBack(IAsyncResult ar)
        {
            try
            {
                this.ClientSocket.EndSend(ar);
            }
            catch (Exception e)
            {
                log.Error(string.Format("SendCallBack: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// Receive callback and the core of the loop; each call handles one completed read. It
        /// decodes bytes 0 up to the count read, hands them to the protocol, then clears
        /// stringBuilder__ and starts the next receive, so ParseRequest only ever sees the text of
        /// one read. For example, a 10 byte read into a 1024 byte buffer yields a 10 character
        /// string. Any exception reaching the outer handler ends the loop, since no new receive is
        /// started.
        /// </summary>
        public void MessageHandler(IAsyncResult ar)
        {
            try
            {
                if (null == this.ClientSocket)
                {
                    log.Error("MessageHandler: invalid client socket");
                    throw new NullReferenceException("invalid client socket");
                }

                if (null == this.ClientProtocol)
                {
                    log.Error("MessageHandler: invalid application message protocol");
                    throw new NullReferenceException("invalid application message protocol");
                }

                SocketError socketError;
                // This call gives us the amount of bytes that the handler reads
                int iReadBytesAmount = this.ClientSocket.EndReceive(ar, out socketError);
                if (socketError != SocketError.Success)
                {
                    log.Warn(string.Format("MessageHandler: received socket error {0}", socketError.ToString()));
                    // A socket error is treated as an empty read, which sends control to the close
                    // branch below.
                    iReadBytesAmount = 0;

                    switch (socketError)
                    {
                        // These connection-loss errors also set Deleted; any other error still
                        // closes the socket but leaves Deleted as it was.
                        case SocketError.NetworkDown:
                        case SocketError.ConnectionAborted:
                        case SocketError.NotConnected:
                        case SocketError.TimedOut:
                        case SocketError.ConnectionRefused:
                        case SocketError.HostDown:
                        case SocketError.Disconnecting:
                            this.Deleted = true;
                            break;
                        default:
                            break;
                    }
                }

                if (iReadBytesAmount > 0)
                {
                    log.Debug(string.Format("MessageHandler: number of bytes read = {0}", iReadBytesAmount.ToString()));
                    string received_message = string.Empty;
                    this.stringBuilder__.Append(Encoding.ASCII.GetString(this.buffer__, 0, iReadBytesAmount));
                    received_message = this.stringBuilder__.ToString();

                    if (!string.IsNullOrEmpty(received_message))
                    {
                        string output = string.Empty;
                        // This log copy also marks GS, RS and US, which the copy in sendMessage
                        // does not.
                        foreach (char c in received_message)
                        {
                            switch (c)
                            {
                                case RenrodorParkingMessageProtocol.STX:
                                    output += "[0x02]";
                                    break;
                                case RenrodorParkingMessageProtocol.ETX:
                                    output += "[0x03]";
                                    break;
                                case RenrodorParkingMessageProtocol.FS:
                                    output += "[0x1c]";
                                    break;
                                case '\u001D':
                                    output += "[0x1d]";
                                    break;
                                case RenrodorParkingMessageProtocol.RS:
                                    output += "[0x1e]";
                                    break;
                                case '\u001F':
                                    output += "[0x1f]";
                                    break;
                                default:
                                    output += c.ToString();
                                    break;
                            }
                        }

                        log.Debug(string.Format("MessageHandler: received message '{0}'", output));
                        ServerScopeForm.Trace(ServerScopeForm.TraceType.fromClient_, output);
                        // Parse errors are caught here so that a bad message is logged and the
                        // next receive still starts.
                        try
                        {
                            this.ClientProtocol.ParseRequest(this, received_message);
                        }
                        catch (Exception pe)
                        {
                            log.Error(string.Format("MessageHandler: {0} = {1}", pe.GetType().ToString(), pe.Message));
                        }
                    }
                    log.Debug("MessageHandler: wait for messages from client...");
                    this.stringBuilder__.Clear();
                    this.ClientSocket.BeginReceive(buffer__, 0, this.bufferSize__, SocketFlags.None, new AsyncCallback(this.MessageHandler), this);
                }
                else
                {
                    // A zero count means the peer closed the connection or the read failed; the
                    // socket is closed and nulled, and no further receive is posted, which ends
                    // the loop.
                    log.Warn("MessageHandler: read 0 bytes from the socket close the socket");
                    this.ClientSocket.Close();
                    this.ClientSocket = null;
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("MessageHandler: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// Starts the receive loop; call it once after construction, and MessageHandler starts each
        /// receive after that.
        /// </summary>
        public void WaitForMessage()
        {
            try
            {
                if (null == this.ClientSocket)
                {
                    log.Error("WaitForMessage: invalid client socket");
                    throw new NullReferenceException("invalid client socket");
                }
                log.Debug("WaitForMessage: wait for messages from client...");
                this.stringBuilder__.Clear();
                this.ClientSocket.BeginReceive(this.buffer__, 0, this.bufferSize__, SocketFlags.None, new AsyncCallback(this.MessageHandler), this);
            }
            catch (Exception e)
            {
                log.Error(string.Format("WaitForMessage: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }
    }
}
