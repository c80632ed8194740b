/*
 * Shows one trace window listing messages exchanged with the CTI server and the console
 * application, plus information and error lines, each colored by its kind. DisplayTraceDialog
 * creates the window on first use and keeps it in a static field until it closes; the static Trace
 * method forwards each message to that window or drops it when none is open. UpdateMessageList
 * filters by the four check boxes, stamps the time, runs the insert on the UI thread and caps the
 * list at MaxBufferSize_ entries. The owner-drawn list paints each entry in two columns, and the
 * Clear and Save buttons empty the list or write it to a text file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.IO;
using System.Diagnostics.CodeAnalysis;


namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public partial class ServerScopeForm : Form
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Foreground and background pair for each trace kind, shared by all windows;
        /// UpdateMessageList stores the matching pair in each entry and messageList_DrawItem paints
        /// with it.
        /// </summary>
        private static Dictionary<TraceType, RenrodorStateColor> traceColors__ = new Dictionary<TraceType, RenrodorStateColor> {
            { TraceType.fromServer_, new RenrodorStateColor(Color.Black, Color.LightBlue) },
			{ TraceType.toServer_, new RenrodorStateColor(Color.Blue, Color.White) },
			{ TraceType.fromClient_, new RenrodorStateColor(Color.Black, Color.LightGreen) },
			{ TraceType.toClient_, new RenrodorStateColor(Color.Green, Color.White) },
            { TraceType.error_, new RenrodorStateColor(Color.White, Color.Red) },
            { TraceType.info_, new RenrodorStateColor(Color.Black, Color.White) } };


        #region Enum

        public enum TraceType
        {
            toServer_ = 0,
            fromServer_,
            toClient_,
            fromClient_,
            info_,
            error_
        };

        #endregion 

        /// <summary>
        /// The open window, or null when none is open; set by DisplayTraceDialog and cleared by
        /// OnClosed.
        /// </summary>
        private static ServerScopeForm dlg__;

        //
        // Limit the number of lines in the listbox
        //
        private const int MaxBufferSize_ = 3000;

        /// <summary>
        /// Widest text measured so far in pixels, so the horizontal scroll extent grows only when a
        /// wider line appears.
        /// </summary>
        private int maxLength__;
        private int origHorizontalExtent__;

        /// <summary>
        /// Filter flags mirrored from the four check boxes; messages to and from the same party
        /// share one flag.
        /// </summary>
        private bool displayServerMessages__;
        private bool displayInformationMessages__;
        private bool displayClientMessages__;
        private bool displayErrorMessages__;

        public ServerScopeForm()
        {
            // Set to true before InitializeComponent because the designer checks all four boxes
            // before attaching their CheckedChanged handlers, so the handlers do not run during
            // setup and the flags must already match the boxes.
            displayClientMessages__ = true; 
            displayServerMessages__ = true; 
            displayErrorMessages__ = true; 
            displayInformationMessages__ = true;
            
            InitializeComponent();

            
            //
            // Event handlers
            //
            messageList.DrawItem += new DrawItemEventHandler(messageList_DrawItem);


            // Remembered so clearButton_Click can shrink the scroll extent back after wide lines
            // are removed.
            origHorizontalExtent__ = messageList.HorizontalExtent;
            //
            // Initialize the max displayed length to original size of the list.
            //
            maxLength__ = origHorizontalExtent__;

        }

        /// <summary>
        /// A generic method that adds a CTI message to the List Box.
        /// </summary>
        /// <param name="msgType">Message Type</param>
        public static void Trace(TraceType msgType, string msg)
        {
            try
            {
                // Messages traced while no window is open are dropped, not buffered.
                if (dlg__ != null)
                {
                    dlg__.UpdateMessageList(msgType, msg);
                }
            }
            catch (Exception exc)
            {
                log.Error(string.Format("Trace: {0} = {1}", exc.GetType().ToString(), exc.Message));
                // Handle this gracefully inside
            }
        }

        public static void DisplayTraceDialog()
        {
            try
            {
                if (dlg__ != null)
                {
                    // Reuses the existing window instead of opening a second one.
                    dlg__.Show();
                }
                else
                {
                    dlg__ = new ServerScopeForm();
                    dlg__.Show();
                }
            }
            catch (Exception exc)
            {
                log.Error(string.Format("DisplayTraceDialog: {0} = {1}", exc.GetType().ToString(), exc.Message));
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Clearing the field after closing makes Trace drop messages and makes the next
            // DisplayTraceDialog build a fresh, empty window.
            dlg__ = null;
        }

        private void UpdateMessageList(TraceType msgType, string msg)
        {
            try
            {
                if (string.IsNullOrEmpty(msg))
                {
                    return;
                }
                bool add = true;

                // Each kind is kept only if its check box is ticked; an enum value outside the six
                // named ones falls to default and is dropped.
                switch (msgType)
                {
                    case TraceType.toServer_:
                        {
                            if (!displayServerMessages__)
                            {
                                add = false;
                            }
                        } break;
                    case TraceType.fromServer_:
                        {
                            if (!displayServerMessages__)
                            {
                                add = false;
                            }
                        } break;
                    case TraceType.error_:
                        {
                            if (!displayErrorMessages__)
                            {
                                add = false;
                            }
                        } break;
                    case TraceType.info_:
                        {
                            if (!displayInformationMessages__)
                            {
                                add = false;
                            }
                        } break;
                    case TraceType.toClient_:
                        {
                            if (!displayClientMessages__)
                            {
                                add = false;
                            }
                        } break;
                    case TraceType.fromClient_:
                        {
                            if (!displayClientMessages__)
                            {
                                add = false;
                            }
                        } break;
                    default:
                        {
                            add = false;
                        } break;
                }

                if (!add)
                    return; // do not add the entry.

                // The timestamp is taken on the calling thread when the message arrives, not when
                // the entry is drawn.
                DateTime date = System.DateTime.Now;
                RenrodorStateColor color;

                if (traceColors__.ContainsKey(msgType))
                {
                    color = traceColors__[msgType];
                }
                else
                {
                    // Gray on white is used for a kind with no entry in the color table.
                    color = new RenrodorStateColor(Color.Gray, Color.White);
                }
                TraceListBoxItem item = new TraceListBoxItem( date, msgType, color, msg);
                // Trace can be called from threads other than the one owning the list; Invoke runs
                // the update on the owning thread and blocks the caller until it finishes.
                if (messageList.InvokeRequired)
                {
                    messageList.Invoke(new MethodInvoker(delegate
                    {
                        // At 3000 entries the oldest is removed before the add, so the count stays
                        // at 3000.
                        if (messageList.Items.Count >= MaxBufferSize_ )
                            messageList.Items.RemoveAt(0);
                        // Add returns the new item's index, and making it TopIndex scrolls the
                        // newest entry into view.
                        messageList.TopIndex = messageList.Items.Add(item);

                        // Forces the list to repaint now instead of waiting for the next paint
                        // message.
                        messageList.Update();
                    }));
                }
                else
                {
                    if (messageList.Items.Count >= MaxBufferSize_ )
                        messageList.Items.RemoveAt(0);
                    messageList.TopIndex = messageList.Items.Add(item);

                    messageList.Update();
                }
            }
            catch (Exception exc)
            {
                log.Error(string.Format("UpdateMessageList: {0} = {1}", exc.GetType().ToString(), exc.Message));
            }
        }

        #region Delegates

        private void ServerMessages_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (box == null)
                return;
            // Only later messages are affected; entries already in the list stay visible.
            displayServerMessages__ = box.Checked;
        }

        private void ClientMessages_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (box == null)
                return;
            displayClientMessages__ = box.Checked;
        }

        private void ErrorMessages_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (box == null)
                return;
            displayErrorMessages__ = box.Checked;
        }

        private void InformationMessages_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (box == null)
                return;
            displayInformationMessages__ = box.Checked;
        }


        private void messageList_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                // The background is drawn before the guards, so a call with index -1, which the
                // list can raise when it has no items, still clears the area.
                e.DrawBackground();

                Graphics g = e.Graphics;
                ListBox box = sender as ListBox;
                if (box == null)
                    return;
                if (e.Index < 0)
                    return;
                if (box.Items.Count == 0)
                    return;
                TraceListBoxItem item = box.Items[e.Index] as TraceListBoxItem;
                if (item == null)
                    return;

                // The entry's own background color covers the whole row, painting over the
                // selection background drawn above.
                SolidBrush brush = new SolidBrush(item.MessageColor.Background);
                g.FillRectangle(brush, e.Bounds);

                // hh is the 12-hour clock with no AM/PM marker, so 14:05:03.250 on 3 March prints
                // as 03-03 02:05:03.250.
                string datetime = item.MessageDateTime.ToString("MM-dd hh:mm:ss.fff");
                string msg = item.MessageText;
                string text = string.Empty;

                // Messages from a party get a '--> ' prefix and messages to a party '<-- ';
                // information and error text is drawn as is.
                switch (item.MessageType)
                {
                    case TraceType.fromServer_:
                    case TraceType.fromClient_:
                        {
                            text = string.Format("--> {0}", msg);
                        }
                        break;
                    case TraceType.toServer_:
                    case TraceType.toClient_:
                        {
                            text = string.Format("<-- {0}", msg);
                        }
                        break;
                    default:
                        {
                            text = msg;
                        } break;
                }
                SizeF size = g.MeasureString(text, e.Font);
                // Grows the scroll extent only for a line wider than any seen so far: a 500-pixel
                // line with maxLength__ at 0 sets maxLength__ to 500 and the extent to 610,
                // leaving room for the 105-pixel time column.
                if (size.Width > maxLength__)
                {
                    maxLength__ = (int)(size.Width);
                    box.HorizontalExtent = maxLength__ + 110;
                }

                SolidBrush textBrush = new SolidBrush(item.MessageColor.Foreground);
                Rectangle rect = e.Bounds;
                // The time is clipped to a 105-pixel column at the left of the row, and the
                // message text starts right after it.
                rect.Width = 105;
                g.SetClip(rect);
                g.DrawString(datetime, e.Font, textBrush, rect, System.Drawing.StringFormat.GenericDefault);
                //
                // Second part of the string
                //
                rect = e.Bounds;
                rect.X += 105;  // ajust the X to avoid overlap with the first panel.
                g.SetClip(rect);
                g.DrawString(text, e.Font, textBrush, rect, StringFormat.GenericDefault);

                // The focus outline is drawn last, over both columns.
                e.DrawFocusRectangle();
            }
            catch (Exception exc)
            {
                log.Error(string.Format("messageList_DrawItem: {0} = {1}", exc.GetType().ToString(), exc.Message));
            }
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            try
            {
                messageList.Items.Clear();
                // Resetting to 0 lets the first line drawn after clearing set the scroll extent
                // again.
                maxLength__ = 0;
                messageList.HorizontalExtent = origHorizontalExtent__;
            }
            catch (Exception exc)
            {
                log.Error(string.Format("clearButton_Click: {0} = {1}", exc.GetType().ToString(), exc.Message));
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty list returns before the file dialog is shown, so no file is created.
                if (messageList.Items.Count == 0)
                    return;
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // current date mm-dd hh:mm:ss <--  or -->  message
                    string line = string.Empty;
                    string datetime = string.Empty;
                    string type = string.Empty;
                    TraceListBoxItem current = null;
                    // A StreamWriter opened with only a path overwrites an existing file; the
                    // using block closes it even when a write throws, and the exception is then
                    // logged below.
                    using (StreamWriter outfile = new StreamWriter(saveFileDialog1.FileName))
                    {
                        // Only entries still in the list are written, so filtered-out and trimmed
                        // messages are absent from the file.
                        foreach (object trace in messageList.Items)
                        {
                            current = trace as TraceListBoxItem;
                            if (current != null)
                            {
                                datetime = current.MessageDateTime.ToString("MM-dd hh:mm:ss.fff");
                                // The file labels name both party and direction, unlike the
                                // arrow-only prefixes drawn on screen.
                                switch (current.MessageType)
                                {
                                    case TraceType.fromClient_:
                                        {
                                            type = " Client --->";
                                        } break;
                                    case TraceType.fromServer_:
                                        {
                                            type = " Server --->";
                                        } break;
                                    case TraceType.toClient_:
                                        {
                                            type = " <--- Client";
                                        } break;
                                    case TraceType.toServer_:
                                        {
                                            type = " <--- Server";
                                        } break;
                                    case TraceType.info_:
                                        {
                                            type = " Information";
                                        } break;
                                    case TraceType.error_:
                                        {
                                            type = " ** Error **";
                                        } break;
                                }
                                // Gives lines such as '03-03 02:05:03.250 Client ---> hello'; each
                                // label starts with a space, and another space separates it from
                                // the text.
                                line = string.Format("{0}{1} {2}", datetime, type, current.MessageText);
                                outfile.WriteLine(line);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                log.Error(string.Format("saveButton_Click: {0} = {1}", exc.GetType().ToString(), exc.Message));
            }
        }

        #endregion
    }

}
