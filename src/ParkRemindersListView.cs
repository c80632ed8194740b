/*
 * Shows park slot reminders in a list, newest first, with a 12-hour timestamp, the message type
 * and the message in column indexes 0, 1 and 2. Each public method does its list and column
 * changes on the control's UI thread through Invoke when called from another thread, and logs any
 * exception without rethrowing it. SetParkReminder records the message column's first-seen width
 * in defaultMessageColumnWidth__ and widens the column for long text; ClearParkReminders uses that
 * record to shrink it back, so no reset happens until one reminder has been set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Reflection;
using Renrodor.Park.Common;
using System.Drawing;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public class ParkRemindersListView : ListView, IParkRemindersInterface
    {
        private readonly static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Width of column 2 as first read by SetParkReminder; 0 means not yet captured, so
        /// SetParkReminder reads it again on its next call and ClearParkReminders leaves the column
        /// width alone.
        /// </summary>
        private int defaultMessageColumnWidth__;

        public ParkRemindersListView() : base()
        { }

        /// <summary>
        /// Get the count of current park slot reminders
        /// </summary>
        public int ParkRemindersCount
        {
            get
            {
                return Items.Count;
            }
        }

        /// <summary>
        /// Clear all the current park slot reminders
        /// </summary>
        public void ClearParkReminders()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    // Invoke blocks until the UI thread has run the delegate, so the list is
                    // already empty when this method returns; an exception inside the delegate
                    // comes back through Invoke and is logged below.
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        // Reset the width of the message column to its default before clear
                        if (defaultMessageColumnWidth__ > 0)
                        {
                            if (Columns[2].Width != defaultMessageColumnWidth__)
                            {
                                Columns[2].Width = defaultMessageColumnWidth__;
                            }
                        }

                        Items.Clear();
                    });
                }
                else
                {
                    Items.Clear();

                    // Reset the width of the message column to its default
                    if (defaultMessageColumnWidth__ > 0)
                    {
                        // Example: a captured default of 120 that a long message widened to 260 is
                        // back at 120 after this line.
                        Columns[2].Width = defaultMessageColumnWidth__;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("ClearParkReminders: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
        }

        /// <summary>
        /// Remove the oldest park slot reminder
        /// </summary>
        public void RemoveLastParkReminder()
        {
            try
            {
                // The count is read before marshalling, so an empty list returns at once without
                // going to the UI thread.
                int cnt = Items.Count;
                if (cnt == 0)
                {
                    return;
                }

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        // New reminders go in at index 0, so index cnt - 1 holds the oldest one;
                        // with 3 items this removes index 2.
                        Items.RemoveAt(cnt - 1);
                    });
                }
                else
                {
                    Items.RemoveAt(cnt - 1);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("RemoveLastParkReminder: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
        }

        /// <summary>
        /// Set a park slot notification reminder
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="message"></param>
        public void SetParkReminder(string messageType, string message)
        {
            try
            {
                log.Debug(string.Format("SetParkReminder(messageType={0}, message='{1}')", messageType, message));

                DateTime now = DateTime.Now;
                // hh with tt gives a 12-hour clock with an AM/PM designator, such as 03:07:09 PM.
                string time = now.ToString("hh:mm:ss tt");

                string[] items = new string[] { time, messageType, message };

                ListViewItem item = new ListViewItem(items);
                // The message type becomes the item's key; several items can carry the same key.
                item.Name = messageType;

                // Initialize a width of the message column if not yet initialized
                if (defaultMessageColumnWidth__ == 0)
                {
                    // Read before this method has widened the column; with fewer than three
                    // columns this throws, and the reminder is only logged.
                    defaultMessageColumnWidth__ = Columns[2].Width;
                }

                // Adjust message column width to fit the text if it's size exceeds the column width
                int textwidth = TextRenderer.MeasureText(message, Font).Width + 10;

                // textwidth is the measured text width plus 10 pixels: text measuring 250 gives
                // 260, which replaces a 200-wide column but leaves a 300-wide one as it is, so the
                // column only grows here.
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        if (textwidth > Columns[2].Width)
                        {
                            Columns[2].Width = textwidth;
                        }

                        Items.Insert(0, item);

                        EnsureVisible(0);
                    });
                }
                else
                {
                    if (textwidth > Columns[2].Width)
                    {
                        Columns[2].Width = textwidth;
                    }

                    Items.Insert(0, item);

                    EnsureVisible(0);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("SetParkReminder: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
        }
    }
}
