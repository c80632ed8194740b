/*
 * Shows park slots as rows in a list view, one row per park address, and lets non-UI threads
 * update it. SetParkExtension adds a row, or overwrites an existing row found by its item Name,
 * which is the park address. ClearParkExtensions empties the list. Each method checks
 * InvokeRequired and runs the list change through Invoke on the control's thread, which waits
 * until the change is done. SetParkExtension formats the park time before that, on the calling
 * thread.
 */
using log4net;
using Renrodor.Park.Common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Forms;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public class ParkExtensionsListView : ListView, IParkExtensionsListInterface
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reads Items.Count directly, without going through Invoke.
        /// </summary>
        public int ParkExtenionsCount
        {
            get
            {
                return this.Items.Count;
            }
        }

        public void ClearParkExtensions()
        {
            // Invoke blocks until the UI thread has cleared the items, so the list is empty when
            // this returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    this.Items.Clear();
                }));
            }
            else
            {
                this.Items.Clear();
            }
        }

        /// <summary>
        /// Any exception is logged and swallowed, including one raised inside Invoke and passed
        /// back to this thread, so a failing call can leave a row unchanged or partly updated.
        /// </summary>
        public void SetParkExtension(ParkSlot parkSlot)
        {
            try
            {

                // Stays empty for empty slots, so their time column shows nothing.
                string parkDateTime = string.Empty;
                log.Debug(string.Format("SetParkExtension(parkAddress={0}, pickAddress={1}, state= {2}, ringbackAddress={3})", parkSlot.ParkAddress, parkSlot.PickAddress, parkSlot.State.ToString(), parkSlot.RingbackAddress));

                // Show time only for parked extensions
                if (parkSlot.State != Renrodor.Park.Common.ParkStates.ParkSlotState.empty)
                {
                    //  updated data is in UTC, convert to local time
                    DateTime? localparktime = parkSlot.ParkTime;
                    // Falls back to Updated when ParkTime is missing or equal to MinValue.
                    if (!parkSlot.ParkTime.HasValue || parkSlot.ParkTime.Equals(DateTime.MinValue))
                    {
                        localparktime = parkSlot.Updated;
                    }
                    if (!localparktime.Equals(DateTime.MinValue))
                    {
                        // ToLocalTime treats a value of Unspecified kind as UTC and returns a
                        // Local value unchanged. For example, 10:00 UTC in a UTC+2 zone with the
                        // format "HH:mm" becomes "12:00".
                        DateTime parkdatetimelocal = ((DateTime)localparktime).ToLocalTime();
                        log.Debug(string.Format("SetParkExtension: convert UTC date/time={0} to local date/time={1}", localparktime.ToString(), parkdatetimelocal.ToString()));

                        // With no format configured, the current culture's default date and time
                        // text is used.
                        if (string.IsNullOrEmpty(CTIConfiguration.ParkDateTimeFormat))
                        {
                            parkDateTime = parkdatetimelocal.ToString();
                        }
                        else
                        {
                            parkDateTime = parkdatetimelocal.ToString(CTIConfiguration.ParkDateTimeFormat);
                        }
                        log.Debug(string.Format("SetParkExtension: parkDateTime={0}", parkDateTime));
                    }
                }

                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        // The lookup by key matches the Name given to each new item, so a later
                        // update for the same park address rewrites that row instead of adding
                        // another.
                        if (this.Items.ContainsKey(parkSlot.ParkAddress))
                        {
                            int index = this.Items.IndexOfKey(parkSlot.ParkAddress);
                            ListViewItem viewItem = this.Items[index];
                            if (viewItem != null)
                            {
                                log.Debug(string.Format("SetParkExtension: update item[parkExtension='{0}',index={1}] pickExtension={2} state={3} date/time={4} ringbackExtension={5}", parkSlot.ParkAddress, index.ToString(), parkSlot.PickAddress, parkSlot.State.ToString(), parkDateTime, parkSlot.RingbackAddress));

                                // Sub-item 0 holds the park address key and is left as it is;
                                // indices 1 to 4 follow the same column order used when adding.
                                viewItem.SubItems[1].Text = parkSlot.PickAddress;
                                viewItem.SubItems[2].Text = parkSlot.State.ToString();
                                viewItem.SubItems[3].Text = parkDateTime;
                                viewItem.SubItems[4].Text = parkSlot.RingbackAddress;
                            }
                        }
                        else
                        {
                            // Order must match the columns. Free (empty) slots get an empty time,
                            // which also clears an earlier time when a row is updated.
                            string[] arr = new string[5] { parkSlot.ParkAddress, parkSlot.PickAddress, parkSlot.State.ToString(), parkDateTime, parkSlot.RingbackAddress };
                            log.Debug(string.Format("SetParkExtension: add item[parkExtension='{0}'] pickExtension={1} state={2} date/time={3} ringbackExtension={4}", parkSlot.ParkAddress, parkSlot.PickAddress, parkSlot.State.ToString(), parkDateTime, parkSlot.RingbackAddress));

                            ListViewItem itm = new ListViewItem(arr);
                            // Setting Name is what lets ContainsKey and IndexOfKey find this row
                            // on later calls.
                            itm.Name = parkSlot.ParkAddress;
                            this.Items.Add(itm);
                        }
                    }));
                }
                else
                {
                    //  update old extension
                    if (this.Items.ContainsKey(parkSlot.ParkAddress))
                    {
                        // Same update as the Invoke branch, run directly when already on the UI
                        // thread; a change to one branch needs the same change in the other.
                        int index = this.Items.IndexOfKey(parkSlot.ParkAddress);
                        ListViewItem viewItem = this.Items[index];
                        if (viewItem != null)
                        {
                            log.Debug(string.Format("SetParkExtension: update item[parkExtension='{0}',index={1}] pickExtension={2} state={3} date/time={4} ringbackExtension={5}", parkSlot.ParkAddress, index.ToString(), parkSlot.PickAddress, parkSlot.State.ToString(), parkDateTime, parkSlot.RingbackAddress));

                            viewItem.SubItems[1].Text = parkSlot.PickAddress;
                            viewItem.SubItems[2].Text = parkSlot.State.ToString();
                            viewItem.SubItems[3].Text = parkDateTime;
                            viewItem.SubItems[4].Text = parkSlot.RingbackAddress;
                        }
                    }
                    else
                    {
                        //  view new item
                        string[] arr = new string[5] { parkSlot.ParkAddress, parkSlot.PickAddress, parkSlot.State.ToString(), parkDateTime, parkSlot.RingbackAddress };
                        log.Debug(string.Format("SetParkExtension: add item[parkExtension='{0}'] pickExtension={1} state={2} date/time={3} ringbackExtension={4}", parkSlot.ParkAddress, parkSlot.PickAddress, parkSlot.State.ToString(), parkDateTime, parkSlot.RingbackAddress));

                        // The new row carries all five columns, which the update branch relies on
                        // when it writes sub-items 1 to 4.
                        ListViewItem itm = new ListViewItem(arr);
                        itm.Name = parkSlot.ParkAddress;
                        this.Items.Add(itm);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("SetParkExtension: {0} = {1}", ex.GetType().ToString(), ex.Message));
            }
        }

    }
}
