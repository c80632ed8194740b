/*
 * Keeps a WinForms list of calls, one row per call with six text columns in a fixed order (call
 * id, device id, call type, call state, address id, call reason), and stores each row's key
 * "addressId:callId" in its Name, using "0:callId" when the address id is blank. Callers add,
 * update and remove rows by that key or by scanning the columns. Rows are read back as
 * CallListItem objects, with the type, state and reason text parsed by Enum.TryParse and a default
 * used when parsing fails. Most row work sits behind an InvokeRequired check; from a worker thread
 * the same body runs through Invoke, which blocks until the UI thread has run it, so locals set
 * inside are ready afterwards. The rows are the only state kept, and most methods catch and log
 * exceptions, then return an empty, null, false or -1 result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace TorneLio
{
    /// <summary>
    /// Kept out of code-coverage measurement. The control is its own store: each call exists only
    /// as a ListViewItem in Items, with its SubItems in the column order that AddCallItem writes.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CallListItemListView : ListView, ICallListItemInterface
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type found through
        /// reflection. Debug lines trace each add, update and remove with the row key, and Error
        /// lines record the exceptions swallowed by the catch blocks.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reads Items.Count on the calling thread without going through Invoke, unlike the methods
        /// below. It counts rows, so a call id stored under two address ids counts twice.
        /// </summary>
        public int CallListItemCount { get { return this.Items.Count; } }

        /// <summary>
        /// Removes every row. There is no try block, so an exception thrown while clearing,
        /// including one raised on the UI thread inside Invoke, reaches the caller.
        /// </summary>
        public void ClearCallItems()
        {
            // InvokeRequired is true when the caller is not on the thread that created the
            // control's handle. Invoke then runs the delegate on that thread and waits for it to
            // finish, so the list is empty when this method returns on either path.
            if (this.InvokeRequired)
            {
                // The anonymous method is cast to MethodInvoker because Invoke takes a Delegate
                // parameter, and an anonymous method has no delegate type of its own.
                this.Invoke((MethodInvoker)delegate
                {
                    this.Items.Clear();
                });
            }
            else
            {
                this.Items.Clear();
            }
        }

        /// <summary>
        /// Unpacks a CallListItem into the field overload. item is dereferenced outside any try
        /// block, so a null item throws to the caller and is not logged.
        /// </summary>
        public void AddCallItem(CallListItem item)
        {
            AddCallItem(item.DeviceId, item.AddressId, item.CallId, item.CallType, item.CallState, item.CallReason);
            return;
        }

        /// <summary>
        /// Inserts a row for a call, or refreshes the row already stored under the same key. For an
        /// existing row, the call id, device id, state and address id are overwritten. The type
        /// column keeps its text, and the reason column is written only while it is blank. Any
        /// exception, including one thrown on the UI thread inside Invoke, is caught and logged, so
        /// the caller never learns that the add failed.
        /// </summary>
        public void AddCallItem(string deviceId, string addressId, string callId, RenrodorApplicationClientBase.CallType callType, RenrodorApplicationClientBase.CallState callState, RenrodorApplicationClientBase.CallReason callReason)
        {
            try
            {
                // Receives the parse result for the stored type column in the update path; its
                // initial value is never read before TryParse overwrites it.
                RenrodorApplicationClientBase.CallType tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                // A normal reason is shown as an empty column, not as its name. Blank and normal
                // therefore look the same in column 5, and the later blank checks treat the reason
                // as not yet set.
                string callReasonStr = string.Empty;
                string key = string.Empty;

                if (callReason != RenrodorApplicationClientBase.CallReason.normal) { callReasonStr = callReason.ToString(); }

                // A blank call id adds nothing. The check comes before any key is built or
                // anything is logged, so these calls leave no trace.
                if (string.IsNullOrWhiteSpace(callId)) { return; }

                // Composite Key
                if (string.IsNullOrWhiteSpace(addressId)) 
                {
                    // A blank address id is keyed as "0": address "" with call "17" gives "0:17".
                    // Column 4 still stores the address id as passed, so for these rows the key
                    // and the displayed address differ.
                    key = string.Format("0:{0}", callId).Trim();
                }
                else
                {
                    // Trim applies to the whole joined key, not to each part. Address " 4" with
                    // call "9 " gives "4:9", but address "4 " with call "9" gives "4 :9".
                    // RemoveCallItem and UpdateCallReason build the same key without Trim, so only
                    // ids without outer whitespace give matching keys there.
                    key = string.Format("{0}:{1}", addressId, callId).Trim();
                }

                // From a worker thread, the key test and the add or edit run together as one
                // delegate on the UI thread, so no other UI-thread work can come between the
                // ContainsKey test and the change.
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        // ContainsKey and IndexOfKey match Name ignoring case, so call ids "AB1"
                        // and "ab1" under the same address reach the same row. IndexOfKey returns
                        // -1 for a missing key, which the >= 0 test and null check guard against.
                        if (this.Items.ContainsKey(key))
                        {
                            int dict_index = this.Items.IndexOfKey(key);
                            ListViewItem tmpItem = null;

                            if (dict_index >= 0) { tmpItem = this.Items[dict_index]; }

                            if (tmpItem != null)
                            {
                                log.Debug(string.Format("AddCallItem: update item[key='{0}',index={1}] deviceid='{2}' addressid='{3}' callid='{4}' type={5} state={6} reason='{7}'",
                                                                key, dict_index.ToString(), deviceId, addressId, callId, callType.ToString(), callState.ToString(), callReasonStr));
                                // Columns are addressed by position: 0 call id, 1 device id, 2
                                // type, 3 state, 4 address id, 5 reason, the same order as the
                                // array used when a row is created. Changing that order means
                                // changing every SubItems index in this class.
                                tmpItem.SubItems[0].Text = callId;				// CallId
                                tmpItem.SubItems[1].Text = deviceId;			// DeviceId
                                // The incoming callType is not written here. A non-blank type
                                // column is parsed, and if it parses to a non-normal type it is
                                // written back as that value's ToString text. A failed parse, or a
                                // normal type, leaves the text as it was.
                                if (!string.IsNullOrWhiteSpace(tmpItem.SubItems[2].Text))
                                {
                                    if ((Enum.TryParse<RenrodorApplicationClientBase.CallType>(tmpItem.SubItems[2].Text, out tmpCallType)) && 
                                        (tmpCallType != RenrodorApplicationClientBase.CallType.normal))
                                    {
                                        tmpItem.SubItems[2].Text = tmpCallType.ToString();
                                    }
                                }
                                // State and address id always take the latest values. The Name key
                                // is not rebuilt, so it keeps the form it had when the row was
                                // added.
                                tmpItem.SubItems[3].Text = callState.ToString();	// CallState
                                tmpItem.SubItems[4].Text = addressId;			// AddressId
                                // The reason column is filled only while blank, so the first
                                // non-normal reason stays. A later call with a different reason
                                // leaves it unchanged, and a later normal reason writes empty text
                                // only into a column that is already empty.
                                if (string.IsNullOrWhiteSpace(tmpItem.SubItems[5].Text)) { tmpItem.SubItems[5].Text = callReasonStr; } // CallReason
                            }
                        }
                        else
                        {
                            // New row: the array order defines the column layout used throughout
                            // the class. The key goes into Name so that ContainsKey, IndexOfKey
                            // and RemoveByKey can find the row later.
                            string[] tmpListSubItem = { callId, deviceId, callType.ToString(), callState.ToString(), addressId, callReasonStr };
                            log.Debug(string.Format("AddCallItem: add item[key='{0}'] deviceid='{1}' addressid='{2}' callid='{3}' type={4} state={5} reason='{6}'",
                                                            key, deviceId, addressId, callId, callType.ToString(), callState.ToString(), callReasonStr));
                            // A ListViewItem built from a string array takes the first string as
                            // its Text, which is also SubItems[0], so the call id is both the row
                            // label and column 0.
                            ListViewItem lvi = new ListViewItem(tmpListSubItem);
                            lvi.Name = key;
                            this.Items.Add(lvi);
                        }
                    });
                }
                else
                {
                    // Same steps as the delegate above, run directly when the caller is already on
                    // the UI thread; edits to either branch must be made to both.
                    if (this.Items.ContainsKey(key))
                    {
                        int dict_index = this.Items.IndexOfKey(key);
                        ListViewItem tmpItem = null;

                        if (dict_index >= 0) { tmpItem = this.Items[dict_index]; }

                        if (tmpItem != null)
                        {
                            log.Debug(string.Format("AddCallItem: update item[key='{0}',index={1}] deviceid='{2}' addressid='{3}' callid='{4}' type={5} state={6} reason='{7}'",
                                                            key, dict_index.ToString(), deviceId, addressId, callId, callType.ToString(), callState.ToString(), callReasonStr));
                            tmpItem.SubItems[0].Text = callId;				// CallId
                            tmpItem.SubItems[1].Text = deviceId;			// DeviceId
                            if (!string.IsNullOrWhiteSpace(tmpItem.SubItems[2].Text))
                            {
                                if ((Enum.TryParse<RenrodorApplicationClientBase.CallType>(tmpItem.SubItems[2].Text, out tmpCallType)) && 
                                    (tmpCallType != RenrodorApplicationClientBase.CallType.normal))
                                {
                                    tmpItem.SubItems[2].Text = tmpCallType.ToString();
                                }
                            }
                            tmpItem.SubItems[3].Text = callState.ToString();	// CallState
                            tmpItem.SubItems[4].Text = addressId;			// AddressId
                            if (string.IsNullOrWhiteSpace(tmpItem.SubItems[5].Text)) { tmpItem.SubItems[5].Text = callReasonStr; } // CallReason
                        }
                    }
                    else
                    {
                        string[] tmpListSubItem = { callId, deviceId, callType.ToString(), callState.ToString(), addressId, callReasonStr };
                        log.Debug(string.Format("AddCallItem: add item[key='{0}'] deviceid='{1}' addressid='{2}' callid='{3}' type={4} state={5} reason='{6}'",
                                                        key, deviceId, addressId, callId, callType.ToString(), callState.ToString(), callReasonStr));
                        ListViewItem lvi = new ListViewItem(tmpListSubItem);
                        lvi.Name = key;
                        this.Items.Add(lvi);
                    }
                }
            }
            catch (Exception error)
            {
                // Logs only the exception type and message; no stack trace or argument values are
                // recorded, and the method returns as if it had succeeded.
                log.Error(string.Format("AddCallItem: {0} = {1}", error.GetType().ToString(), error.Message));
            }
        }

        /// <summary>
        /// Null items are ignored. Otherwise the item's fields go to the overload below, which
        /// changes only rows that already exist.
        /// </summary>
        public void UpdateCallItem(CallListItem item)
        {
            if (item == null) { return; }
            UpdateCallItem(item.DeviceId, item.AddressId, item.CallId, item.CallType, item.CallState, item.CallReason);
            return;
        }

        /// <summary>
        /// Refreshes an existing row and never adds one; a key with no row is a silent no-op.
        /// Unlike AddCallItem, it overwrites the type column with callType, but it still fills the
        /// reason column only when blank. Keys are built as in AddCallItem, so a row added with a
        /// blank address id is found again with a blank or "0" address id, since both give
        /// "0:callId".
        /// </summary>
        public void UpdateCallItem(string deviceId, string addressId, string callId, RenrodorApplicationClientBase.CallType callType, RenrodorApplicationClientBase.CallState callState, RenrodorApplicationClientBase.CallReason callReason)
        {
            try
            {
                string key = string.Empty;
                string callReasonStr = string.Empty;

                // Same mapping as in AddCallItem: normal becomes empty text, and any other reason
                // becomes its name.
                if (callReason != RenrodorApplicationClientBase.CallReason.normal) { callReasonStr = callReason.ToString(); }

                if (string.IsNullOrWhiteSpace(callId)) { return; }

                // Composite Key
                if (string.IsNullOrWhiteSpace(addressId)) 
                {
                    key = string.Format("0:{0}", callId).Trim();
                }
                else
                {
                    key = string.Format("{0}:{1}", addressId, callId).Trim();
                }

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        if (this.Items.ContainsKey(key))
                        {
                            int dict_index = this.Items.IndexOfKey(key);
                            // ContainsKey has just confirmed the key within this single UI-thread
                            // step, so IndexOfKey returns a valid index here and no -1 check is
                            // made.
                            ListViewItem tmpItem = this.Items[dict_index];

                            log.Debug(string.Format("UpdateCallItem: update item[key='{0}',index={1}] deviceid='{2}' addressid='{3}' callid='{4}' type={5} state={6} reason='{7}'",
                                                            key, dict_index.ToString(), deviceId, addressId, callId, callType.ToString(), callState.ToString(), callReasonStr));
                            tmpItem.SubItems[0].Text = callId;				// CallId
                            tmpItem.SubItems[1].Text = deviceId;			// DeviceId
                            // Unlike AddCallItem's update path, the type column takes the incoming
                            // value, so a call can be switched back to normal here.
                            tmpItem.SubItems[2].Text = callType.ToString();	// CallType
                            tmpItem.SubItems[3].Text = callState.ToString();// CallState
                            tmpItem.SubItems[4].Text = addressId;			// AddressId
                            if (string.IsNullOrWhiteSpace(tmpItem.SubItems[5].Text)) { tmpItem.SubItems[5].Text = callReasonStr; } // CallReason
                        }
                    });
                }
                else
                {
                    if (this.Items.ContainsKey(key))
                    {
                        int dict_index = this.Items.IndexOfKey(key);
                        ListViewItem tmpItem = this.Items[dict_index];

                        log.Debug(string.Format("UpdateCallItem: update item[key='{0}',index={1}] deviceid='{2}' addressid='{3}' callid='{4}' type={5} state={6} reason='{7}'",
                                                        key, dict_index.ToString(), deviceId, addressId, callId, callType.ToString(), callState.ToString(), callReasonStr));
                        tmpItem.SubItems[0].Text = callId;				// CallId
                        tmpItem.SubItems[1].Text = deviceId;			// DeviceId
                        tmpItem.SubItems[2].Text = callType.ToString();	// CallType
                        tmpItem.SubItems[3].Text = callState.ToString();// CallState
                        tmpItem.SubItems[4].Text = addressId;			// AddressId
                        if (string.IsNullOrWhiteSpace(tmpItem.SubItems[5].Text)) { tmpItem.SubItems[5].Text = callReasonStr; } // CallReason
                    }
                }
            }
            catch (Exception error)
            {
                log.Error(string.Format("UpdateCallItem: {0} = {1}", error.GetType().ToString(), error.Message));
            }
        }

        /// <summary>
        /// Counts rows whose address id column equals address, using the case-sensitive ordinal
        /// comparison of string.Equals, not the case-insensitive key lookup. address is
        /// dereferenced for each row outside any try block, so a null address throws once the list
        /// has rows; with no rows the result is 0. cnt is captured by the Invoke delegate and read
        /// after Invoke returns.
        /// </summary>
        public int AddressCallsCount(string address)
        {
            int cnt = 0;
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    foreach (ListViewItem item in Items)
                    {
                        // Rows added with an empty address id hold empty text in column 4.
                        // AddressCallsCount("") counts them and AddressCallsCount("0") does not,
                        // even though their keys begin with "0:".
                        if (address.Equals(item.SubItems[4].Text)) { cnt++; }
                    }
                });
            }
            else
            {
                foreach (ListViewItem item in Items)
                {
                    if (address.Equals(item.SubItems[4].Text)) { cnt++; }
                }
            }

            return cnt;
        }

        /// <summary>
        /// Returns a new CallListItem for each row whose address id column equals addressId
        /// exactly, in row order; the list is empty when none match. A null addressId matches
        /// nothing, because Equals(null) is false. If an exception occurs partway through, the
        /// items converted so far remain in the returned list, since it was created before the try.
        /// </summary>
        public List<CallListItem> FindItemsByAddressId(string addressId)
        {
            List<CallListItem> callItems = new List<CallListItem>();

            try
            {
                // These locals are shared by the loop and, from a worker thread, captured by the
                // Invoke delegate. They are reset for each matching row below so no value carries
                // over from the previous row.
                CallListItem callItem = null;
                string tmpAddressId = string.Empty;
                RenrodorApplicationClientBase.CallState tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                RenrodorApplicationClientBase.CallType tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                RenrodorApplicationClientBase.CallReason tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        foreach (ListViewItem item in Items)
                        {
                            tmpAddressId = item.SubItems[4].Text;
                            if (tmpAddressId.Equals(addressId))
                            {
                                // The reset is needed because an empty column skips TryParse
                                // through the short-circuit &&, which would otherwise keep the
                                // previous row's value. With the reset, empty type, state and
                                // reason text give normal, unknown and normal.
                                tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                                tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                                tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                                // Enum.TryParse sets its out value to the enum default when it
                                // fails, so each failed parse is reset to an explicit fallback.
                                // TryParse also accepts numeric text.
                                if ((!string.IsNullOrEmpty(item.SubItems[2].Text) && 
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                                {
                                    tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                                }
                                if ((!string.IsNullOrEmpty(item.SubItems[3].Text)) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState)))
                                {
                                    tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                                }
                                if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                                {
                                    tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                                }

                                // The texts are taken as stored and the enums are the parsed or
                                // fallback values. The returned objects are new, so changing them
                                // does not alter the rows.
                                callItem = new CallListItem()
                                {
                                    AddressId = tmpAddressId,
                                    CallId = item.SubItems[0].Text,
                                    DeviceId = item.SubItems[1].Text,
                                    CallState = tmpCallState,
                                    CallType = tmpCallType,
                                    CallReason = tmpCallReason
                                };
                                callItems.Add(callItem);
                            }
                        }
                    });
                }
                else
                {
                    // Same scan as the delegate above, run directly on the UI thread; the two
                    // branches must stay identical.
                    foreach (ListViewItem item in Items)
                    {
                        tmpAddressId = item.SubItems[4].Text;
                        if (tmpAddressId.Equals(addressId))
                        {
                            tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                            tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                            tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                            if ((!string.IsNullOrEmpty(item.SubItems[2].Text) && 
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                            {
                                tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                            }
                            if ((!string.IsNullOrEmpty(item.SubItems[3].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState)))
                            {
                                tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                            }
                            if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                            {
                                tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                            }

                            callItem = new CallListItem()
                            {
                                AddressId = tmpAddressId,
                                CallId = item.SubItems[0].Text,
                                DeviceId = item.SubItems[1].Text,
                                CallState = tmpCallState,
                                CallType = tmpCallType,
                                CallReason = tmpCallReason
                            };
                            callItems.Add(callItem);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                log.Error(string.Format("FindItemsByAddressId: {0} = {1}", error.GetType().ToString(), error.Message));
            }

            return callItems;
        }

        /// <summary>
        /// Returns the first row, in list order, whose address id equals addressId and whose call
        /// id differs from callId, or null if there is none or an exception was logged. Both are
        /// exact ordinal comparisons on column text, so a call id that differs only in case counts
        /// as different. A null callId makes every call id count as different, while a null
        /// addressId matches nothing.
        /// </summary>
        public CallListItem FindItemByAddressIdButNotCallId(string addressId, string callId)
        {
            CallListItem callItem = null;

            try
            {
                string tmpAddressId = string.Empty;
                string tmpCallId = string.Empty;
                RenrodorApplicationClientBase.CallState tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                RenrodorApplicationClientBase.CallType tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                RenrodorApplicationClientBase.CallReason tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        foreach (ListViewItem item in Items)
                        {
                            tmpCallId = item.SubItems[0].Text;
                            tmpAddressId = item.SubItems[4].Text;
                            // The loop stops at the first match, so the parse locals, which are
                            // not reset here, are only ever filled for that one row. An empty
                            // type, state or reason column keeps the initial normal, unknown or
                            // normal.
                            if ((tmpAddressId.Equals(addressId)) && (!tmpCallId.Equals(callId)))
                            {
                                if ((!string.IsNullOrEmpty(item.SubItems[2].Text) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                                {
                                    tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                                }
                                if ((!string.IsNullOrEmpty(item.SubItems[3].Text)) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState)))
                                {
                                    tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                                }
                                if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                                {
                                    tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                                }

                                callItem = new CallListItem()
                                {
                                    CallId = item.SubItems[0].Text,
                                    DeviceId = item.SubItems[1].Text,
                                    CallState = tmpCallState,
                                    CallType = tmpCallType,
                                    AddressId = item.SubItems[4].Text,
                                    CallReason = tmpCallReason
                                };
                                // break leaves only the foreach; the delegate then returns, and
                                // Invoke hands control back with callItem already set.
                                break;
                            }
                        }
                    });
                }
                else
                {
                    foreach (ListViewItem item in Items)
                    {
                        tmpCallId = item.SubItems[0].Text;
                        tmpAddressId = item.SubItems[4].Text;
                        if ((tmpAddressId.Equals(addressId)) && (!tmpCallId.Equals(callId)))
                        {
                            if ((!string.IsNullOrEmpty(item.SubItems[2].Text) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                            {
                                tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                            }
                            if ((!string.IsNullOrEmpty(item.SubItems[3].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState)))
                            {
                                tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                            }
                            if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                            {
                                tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                            }

                            callItem = new CallListItem()
                            {
                                CallId = item.SubItems[0].Text,
                                DeviceId = item.SubItems[1].Text,
                                CallState = tmpCallState,
                                CallType = tmpCallType,
                                AddressId = item.SubItems[4].Text,
                                CallReason = tmpCallReason
                            };
                            break;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                log.Error(string.Format("FindItemByAddressIdButNotCallId: {0} = {1}", error.GetType().ToString(), error.Message));
            }

            return callItem;
        }

        /// <summary>
        /// Returns the first row whose address id and call id columns both equal the arguments
        /// exactly, or null. Unlike the key lookups, this compares the displayed columns. A row
        /// added with an empty address id has empty text in column 4, so it is found with addressId
        /// "" but not with "0", and ids that differ only in case do not match.
        /// </summary>
        public CallListItem FindItemByAddressIdAndCallId(string addressId, string callId)
        {
            CallListItem callItem = null;

            try
            {
                string tmpAddressId = string.Empty;
                string tmpCallId = string.Empty;
                RenrodorApplicationClientBase.CallState tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                RenrodorApplicationClientBase.CallType tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                RenrodorApplicationClientBase.CallReason tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        foreach (ListViewItem item in Items)
                        {
                            tmpCallId = item.SubItems[0].Text;
                            tmpAddressId = item.SubItems[4].Text;
                            // Null arguments do not throw here: Equals(null) is false, so nothing
                            // matches and null is returned.
                            if ((tmpAddressId.Equals(addressId)) && (tmpCallId.Equals(callId)))
                            {
                                if ((!string.IsNullOrEmpty(item.SubItems[2].Text) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                                {
                                    tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                                }
                                if ((!string.IsNullOrEmpty(item.SubItems[3].Text)) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState)))
                                {
                                    tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                                }
                                if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                                {
                                    tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                                }

                                callItem = new CallListItem()
                                {
                                    CallId = item.SubItems[0].Text,
                                    DeviceId = item.SubItems[1].Text,
                                    CallState = tmpCallState,
                                    CallType = tmpCallType,
                                    AddressId = item.SubItems[4].Text,
                                    CallReason = tmpCallReason
                                };
                                break;
                            }
                        }
                    });
                }
                else
                {
                    foreach (ListViewItem item in Items)
                    {
                        tmpCallId = item.SubItems[0].Text;
                        tmpAddressId = item.SubItems[4].Text;

                        if ((tmpAddressId.Equals(addressId)) && (tmpCallId.Equals(callId)))
                        {
                            if ((!string.IsNullOrEmpty(item.SubItems[2].Text) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                            {
                                tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                            }
                            if ((!string.IsNullOrEmpty(item.SubItems[3].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState)))
                            {
                                tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                            }
                            if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                            {
                                tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                            }

                            callItem = new CallListItem()
                            {
                                CallId = item.SubItems[0].Text,
                                DeviceId = item.SubItems[1].Text,
                                CallState = tmpCallState,
                                CallType = tmpCallType,
                                AddressId = item.SubItems[4].Text,
                                CallReason = tmpCallReason
                            };
                            break;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                log.Error(string.Format("FindItemByAddressIdAndCallId: {0} = {1}", error.GetType().ToString(), error.Message));
            }

            return callItem;
        }

        /// <summary>
        /// Returns the first row under addressId whose state column parses to callState, or null.
        /// The state is parsed for each row before the test, because it is part of the match. Empty
        /// or unparsable state text counts as unknown, so a search for unknown also finds rows
        /// whose state text is blank or not a valid name.
        /// </summary>
        public CallListItem FindItemByAddressIdAndCallState(string addressId, RenrodorApplicationClientBase.CallState callState)
        {
            CallListItem callItem = null;

            try
            {
                RenrodorApplicationClientBase.CallState tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                RenrodorApplicationClientBase.CallType tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                string tmpAddressId = string.Empty;
                RenrodorApplicationClientBase.CallReason tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        foreach (ListViewItem item in Items)
                        {
                            tmpAddressId = item.SubItems[4].Text;

                            // Both branches assign tmpCallState, so each row is judged on its own
                            // text and a previous row's state never carries over.
                            if (!string.IsNullOrEmpty(item.SubItems[3].Text))
                            {
                                if (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState))
                                {
                                    tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                                }
                            }
                            else
                            {
                                tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                            }

                            // Equals on the enum compares underlying values, so a state stored as
                            // numeric text that parses to the same value as callState also
                            // matches.
                            if ((tmpAddressId.Equals(addressId)) && (tmpCallState.Equals(callState)))
                            {
                                // Type and reason are parsed only for the matched row, just before
                                // the object is built and the loop ends.
                                if ((!string.IsNullOrEmpty(item.SubItems[2].Text) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                                {
                                    tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                                }
                                if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                                {
                                    tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                                }

                                callItem = new CallListItem()
                                {
                                    CallId = item.SubItems[0].Text,
                                    DeviceId = item.SubItems[1].Text,
                                    CallState = tmpCallState,
                                    CallType = tmpCallType,
                                    AddressId = item.SubItems[4].Text,
                                    CallReason = tmpCallReason
                                };
                                break;
                            }
                        }
                    });
                }
                else
                {
                    // Same scan as the delegate above, for callers already on the UI thread; both
                    // branches must stay identical.
                    foreach (ListViewItem item in Items)
                    {
                        tmpAddressId = item.SubItems[4].Text;

                        if (!string.IsNullOrEmpty(item.SubItems[3].Text))
                        {
                            if (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState))
                            {
                                tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                            }
                        }
                        else
                        {
                            tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                        }

                        if ((tmpAddressId.Equals(addressId)) && (tmpCallState.Equals(callState)))
                        {
                            if ((!string.IsNullOrEmpty(item.SubItems[2].Text) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                            {
                                tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                            }
                            if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                            {
                                tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                            }

                            callItem = new CallListItem()
                            {
                                CallId = item.SubItems[0].Text,
                                DeviceId = item.SubItems[1].Text,
                                CallState = tmpCallState,
                                CallType = tmpCallType,
                                AddressId = item.SubItems[4].Text,
                                CallReason = tmpCallReason
                            };
                            break;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                log.Error(string.Format("FindItemByAddressIdAndCallState: {0} = {1}", error.GetType().ToString(), error.Message));
            }

            return callItem;
        }

        /// <summary>
        /// Returns the first row, in list order and across all address ids, whose state column
        /// parses to callState, or null when no row matches or an exception was logged. Empty or
        /// unparsable state text counts as unknown, so FindItemByCallState(unknown) can return a
        /// row whose state text is blank.
        /// </summary>
        public CallListItem FindItemByCallState(RenrodorApplicationClientBase.CallState callState)
        {
            CallListItem callItem = null;

            try
            {
                RenrodorApplicationClientBase.CallState tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                RenrodorApplicationClientBase.CallType tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                RenrodorApplicationClientBase.CallReason tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        foreach (ListViewItem item in Items)
                        {
                            if (!string.IsNullOrEmpty(item.SubItems[3].Text))
                            {
                                if (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState))
                                {
                                    tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                                }
                            }
                            else
                            {
                                tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                            }
                            // Rows are tested in Items order, so when two rows share the requested
                            // state the one nearer the top wins; changing the row order changes
                            // which call is returned.
                            if (tmpCallState.Equals(callState))
                            {
                                if ((!string.IsNullOrEmpty(item.SubItems[2].Text) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                                {
                                    tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                                }
                                if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                                {
                                    tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                                }

                                callItem = new CallListItem()
                                {
                                    CallId = item.SubItems[0].Text,
                                    DeviceId = item.SubItems[1].Text,
                                    CallState = tmpCallState,
                                    CallType = tmpCallType,
                                    AddressId = item.SubItems[4].Text,
                                    CallReason = tmpCallReason
                                };
                                break;
                            }
                        }
                    });
                }
                else
                {
                    foreach (ListViewItem item in Items)
                    {
                        if (!string.IsNullOrEmpty(item.SubItems[3].Text))
                        {
                            if (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState))
                            {
                                tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                            }
                        }
                        else
                        {
                            tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                        }
                        if (tmpCallState.Equals(callState))
                        {
                            if ((!string.IsNullOrEmpty(item.SubItems[2].Text) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                            {
                                tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                            }
                            if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                            {
                                tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                            }

                            callItem = new CallListItem()
                            {
                                CallId = item.SubItems[0].Text,
                                DeviceId = item.SubItems[1].Text,
                                CallState = tmpCallState,
                                CallType = tmpCallType,
                                AddressId = item.SubItems[4].Text,
                                CallReason = tmpCallReason
                            };
                            break;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                log.Error(string.Format("FindItemByCallState: {0} = {1}", error.GetType().ToString(), error.Message));
            }

            return callItem;
        }

        /// <summary>
        /// Same match as FindItemByAddressIdAndCallId, but blank arguments return null at once, and
        /// a state that is empty or fails to parse becomes idle instead of unknown. The two methods
        /// can therefore report different states for the same row.
        /// </summary>
        public CallListItem FindItemByCallIdAndAddressId(string addressId, string callId)
        {
            CallListItem callItem = null;

            // These guards also keep callId.Equals and addressId.Equals below from running on
            // null. A whitespace-only id returns null even if a row stores that exact text.
            if (string.IsNullOrWhiteSpace(callId)) { return callItem; }
            if (string.IsNullOrWhiteSpace(addressId)) { return callItem; }

            try
            {
                RenrodorApplicationClientBase.CallState tmpCallState = RenrodorApplicationClientBase.CallState.idle;
                RenrodorApplicationClientBase.CallType tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                RenrodorApplicationClientBase.CallReason tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        foreach (ListViewItem item in Items)
                        {
                            if ((callId.Equals(item.SubItems[0].Text)) && (addressId.Equals(item.SubItems[4].Text)))
                            {
                                if ((!string.IsNullOrEmpty(item.SubItems[2].Text) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                                {
                                    tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                                }
                                if ((!string.IsNullOrEmpty(item.SubItems[3].Text)) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState)))
                                {
                                    tmpCallState = RenrodorApplicationClientBase.CallState.idle;
                                }
                                if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                                {
                                    tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                                }

                                callItem = new CallListItem()
                                {
                                    CallId = item.SubItems[0].Text,
                                    DeviceId = item.SubItems[1].Text,
                                    CallState = tmpCallState,
                                    CallType = tmpCallType,
                                    AddressId = item.SubItems[4].Text,
                                    CallReason = tmpCallReason
                                };
                                break;
                            }
                        }
                    });
                }
                else
                {
                    foreach (ListViewItem item in Items)
                    {
                        if ((callId.Equals(item.SubItems[0].Text)) && (addressId.Equals(item.SubItems[4].Text)))
                        {
                            if ((!string.IsNullOrEmpty(item.SubItems[2].Text) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                            {
                                tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                            }
                            if ((!string.IsNullOrEmpty(item.SubItems[3].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState)))
                            {
                                tmpCallState = RenrodorApplicationClientBase.CallState.idle;
                            }
                            if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                            {
                                tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                            }

                            callItem = new CallListItem()
                            {
                                CallId = item.SubItems[0].Text,
                                DeviceId = item.SubItems[1].Text,
                                CallState = tmpCallState,
                                CallType = tmpCallType,
                                AddressId = item.SubItems[4].Text,
                                CallReason = tmpCallReason
                            };
                            break;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                log.Error(string.Format("FindItemByCallIdAndAddressId: {0} = {1}", error.GetType().ToString(), error.Message));
            }

            return callItem;
        }

        /// <summary>
        /// Returns the first row whose call id column equals callId exactly, whatever its address
        /// id. When the same call id appears under several addresses, only the topmost row is
        /// returned. A blank callId returns null before any scan, and a state that is empty or
        /// fails to parse gives idle.
        /// </summary>
        public CallListItem FindItemByCallId(string callId)
        {
            CallListItem callItem = null;

            if (string.IsNullOrWhiteSpace(callId)) { return callItem; }

            try
            {
                RenrodorApplicationClientBase.CallState tmpCallState = RenrodorApplicationClientBase.CallState.idle;
                RenrodorApplicationClientBase.CallType tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                RenrodorApplicationClientBase.CallReason tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        foreach (ListViewItem item in Items)
                        {
                            if (callId.Equals(item.SubItems[0].Text))
                            {
                                if ((!string.IsNullOrEmpty(item.SubItems[2].Text) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                                {
                                    tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                                }
                                if ((!string.IsNullOrEmpty(item.SubItems[3].Text)) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState)))
                                {
                                    tmpCallState = RenrodorApplicationClientBase.CallState.idle;
                                }
                                if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                    (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                                {
                                    tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                                }

                                callItem = new CallListItem()
                                {
                                    CallId = item.SubItems[0].Text,
                                    DeviceId = item.SubItems[1].Text,
                                    CallState = tmpCallState,
                                    CallType = tmpCallType,
                                    AddressId = item.SubItems[4].Text,
                                    CallReason = tmpCallReason
                                };
                                break;
                            }
                        }
                    });
                }
                else
                {
                    foreach (ListViewItem item in Items)
                    {
                        if (callId.Equals(item.SubItems[0].Text))
                        {
                            if ((!string.IsNullOrEmpty(item.SubItems[2].Text) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))))
                            {
                                tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                            }
                            if ((!string.IsNullOrEmpty(item.SubItems[3].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState)))
                            {
                                tmpCallState = RenrodorApplicationClientBase.CallState.idle;
                            }
                            if ((!string.IsNullOrEmpty(item.SubItems[5].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason)))
                            {
                                tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                            }

                            callItem = new CallListItem()
                            {
                                CallId = item.SubItems[0].Text,
                                DeviceId = item.SubItems[1].Text,
                                CallState = tmpCallState,
                                CallType = tmpCallType,
                                AddressId = item.SubItems[4].Text,
                                CallReason = tmpCallReason
                            };
                            break;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                log.Error(string.Format("FindItemByCallId: {0} = {1}", error.GetType().ToString(), error.Message));
            }

            return callItem;
        }

        /// <summary>
        /// Builds a CallListItem from the top row, or returns null when the list is empty. The
        /// empty check reads Items.Count before any marshalling, and there is no try block, so
        /// exceptions thrown inside Invoke reach the caller. A blank type, state or reason column
        /// is skipped, leaving that property as a new CallListItem sets it.
        /// </summary>
        public CallListItem GetFirstItem()
        {
            if (this.Items.Count > 0)
            {
                CallListItem callitem = new CallListItem();
                ListViewItem item = null;

                RenrodorApplicationClientBase.CallState tmpCallState = RenrodorApplicationClientBase.CallState.idle;
                RenrodorApplicationClientBase.CallType tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                RenrodorApplicationClientBase.CallReason tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        // item and callitem are captured by the delegate. callitem is created
                        // before Invoke, so the fields filled on the UI thread are visible to the
                        // return below once Invoke completes.
                        item = Items[0];
                        callitem.CallId = item.SubItems[0].Text;
                        callitem.DeviceId = item.SubItems[1].Text;
                        // Only non-blank text is parsed. Text that is not a valid name, such as
                        // "x", sets normal, while empty text leaves the property untouched.
                        if (!string.IsNullOrEmpty(item.SubItems[2].Text))
                        {
                            if (Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))
                            {
                                callitem.CallType = tmpCallType;
                            }
                            else
                            {
                                callitem.CallType = RenrodorApplicationClientBase.CallType.normal;
                            }
                        }
                        if (!string.IsNullOrEmpty(item.SubItems[3].Text))
                        {
                            if (Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState))
                            {
                                callitem.CallState = tmpCallState;
                            }
                            else
                            {
                                callitem.CallState = RenrodorApplicationClientBase.CallState.idle;
                            }
                        }
                        callitem.AddressId = item.SubItems[4].Text;
                        if (!string.IsNullOrEmpty(item.SubItems[5].Text))
                        {
                            if (Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason))
                            {
                                callitem.CallReason = tmpCallReason;
                            }
                            else
                            {
                                callitem.CallReason = RenrodorApplicationClientBase.CallReason.normal;
                            }
                        }
                    });
                }
                else
                {
                    item = this.Items[0];
                    callitem.CallId = item.SubItems[0].Text;
                    callitem.DeviceId = item.SubItems[1].Text;
                    if (!string.IsNullOrEmpty(item.SubItems[2].Text))
                    {
                        if (Enum.TryParse<RenrodorApplicationClientBase.CallType>(item.SubItems[2].Text, out tmpCallType))
                        {
                            callitem.CallType = tmpCallType;
                        }
                        else
                        {
                            callitem.CallType = RenrodorApplicationClientBase.CallType.normal;
                        }
                    }
                    if (!string.IsNullOrEmpty(item.SubItems[3].Text))
                    {
                        if (Enum.TryParse<RenrodorApplicationClientBase.CallState>(item.SubItems[3].Text, out tmpCallState))
                        {
                            callitem.CallState = tmpCallState;
                        }
                        else
                        {
                            callitem.CallState = RenrodorApplicationClientBase.CallState.idle;
                        }
                    }
                    callitem.AddressId = item.SubItems[4].Text;
                    if (!string.IsNullOrEmpty(item.SubItems[5].Text))
                    {
                        if (Enum.TryParse<RenrodorApplicationClientBase.CallReason>(item.SubItems[5].Text, out tmpCallReason))
                        {
                            callitem.CallReason = tmpCallReason;
                        }
                        else
                        {
                            callitem.CallReason = RenrodorApplicationClientBase.CallReason.normal;
                        }
                    }
                }
                // A CallListItem is returned even if all of the top row's columns were empty; null
                // means only that the list had no rows.
                return callitem;
            }
            return null;
        }

        /// <summary>
        /// Returns the first entry of SelectedIndices, or -1 when nothing is selected or an
        /// exception was logged. index is captured by the Invoke delegate and read after Invoke
        /// returns.
        /// </summary>
        public int GetSelectedIndex()
        {
            int index = -1;

            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        if (this.SelectedIndices.Count > 0)
                        {
                            index = this.SelectedIndices[0];
                        }
                    });
                }
                else
                {
                    if (this.SelectedIndices.Count > 0)
                    {
                        index = this.SelectedIndices[0];
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("GetSelectedIndex: {0} = {1}", e.GetType().ToString(), e.Message));
            }

            return index;
        }

        /// <summary>
        /// Converts the first selected row to a CallListItem, or returns null when the list is
        /// empty, nothing is selected, or an exception was logged. Empty type, state or reason
        /// columns keep the initial normal, unknown and normal, and unparsable text is reset to
        /// those same values.
        /// </summary>
        public CallListItem GetSelectedItem()
        {
            RenrodorApplicationClientBase.CallType tmpCallType = RenrodorApplicationClientBase.CallType.normal;
            RenrodorApplicationClientBase.CallState tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
            RenrodorApplicationClientBase.CallReason tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
            CallListItem item = null;

            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        // Only SelectedItems[0] is converted; with several rows selected, the
                        // others are ignored.
                        if (this.Items.Count > 0 && this.SelectedItems.Count > 0)
                        {
                            if ((!string.IsNullOrEmpty(this.SelectedItems[0].SubItems[2].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(this.SelectedItems[0].SubItems[2].Text, out tmpCallType)))
                            {
                                tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                            }
                            if ((!string.IsNullOrEmpty(this.SelectedItems[0].SubItems[3].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(this.SelectedItems[0].SubItems[3].Text, out tmpCallState)))
                            {
                                tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                            }
                            if ((!string.IsNullOrEmpty(this.SelectedItems[0].SubItems[5].Text)) &&
                                (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(this.SelectedItems[0].SubItems[5].Text, out tmpCallReason)))
                            {
                                tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                            }
                            item = new CallListItem()
                            {
                                CallId = this.SelectedItems[0].SubItems[0].Text,
                                DeviceId = this.SelectedItems[0].SubItems[1].Text,
                                AddressId = this.SelectedItems[0].SubItems[4].Text,
                                CallType = tmpCallType,
                                CallState = tmpCallState,
                                CallReason = tmpCallReason
                            };
                        }
                    });
                }
                else
                {
                    // Same conversion as the delegate above, for callers already on the UI thread;
                    // both branches must stay identical.
                    if (this.Items.Count > 0 && this.SelectedItems.Count > 0)
                    {
                        if ((!string.IsNullOrEmpty(this.SelectedItems[0].SubItems[2].Text)) && 
                            (!Enum.TryParse<RenrodorApplicationClientBase.CallType>(this.SelectedItems[0].SubItems[2].Text, out tmpCallType)))
                        {
                            tmpCallType = RenrodorApplicationClientBase.CallType.normal;
                        }
                        if ((!string.IsNullOrEmpty(this.SelectedItems[0].SubItems[3].Text)) &&
                            (!Enum.TryParse<RenrodorApplicationClientBase.CallState>(this.SelectedItems[0].SubItems[3].Text, out tmpCallState)))
                        {
                            tmpCallState = RenrodorApplicationClientBase.CallState.unknown;
                        }
                        if ((!string.IsNullOrEmpty(this.SelectedItems[0].SubItems[5].Text)) &&
                            (!Enum.TryParse<RenrodorApplicationClientBase.CallReason>(this.SelectedItems[0].SubItems[5].Text, out tmpCallReason)))
                        {
                            tmpCallReason = RenrodorApplicationClientBase.CallReason.normal;
                        }
                        item = new CallListItem()
                        {
                            CallId = this.SelectedItems[0].SubItems[0].Text,
                            DeviceId = this.SelectedItems[0].SubItems[1].Text,
                            AddressId = this.SelectedItems[0].SubItems[4].Text,
                            CallType = tmpCallType,
                            CallState = tmpCallState,
                            CallReason = tmpCallReason
                        };
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("GetSelectedItem: {0} = {1}", e.GetType().ToString(), e.Message));
            }

            return item;
        }

        /// <summary>
        /// Returns the call id text of the first selected row, or an empty string, never null, when
        /// nothing is selected or an exception was logged.
        /// </summary>
        public string GetSelectedCallId()
        {
            string callid = string.Empty;

            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        if (this.Items.Count > 0 && this.SelectedItems.Count > 0)
                        {
                            callid = this.SelectedItems[0].SubItems[0].Text;
                        }
                    });
                }
                else
                {
                    if (this.Items.Count > 0 && this.SelectedItems.Count > 0)
                    {
                        callid = this.SelectedItems[0].SubItems[0].Text;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("GetSelectedCallId: {0} = {1}", e.GetType().ToString(), e.Message));
            }

            return callid;
        }

        /// <summary>
        /// Chooses the removal path from the item's address id. A real address id removes only the
        /// row keyed "addressId:callId". A blank address id, or "0", the value AddCallItem puts in
        /// the key for blank addresses, removes every row whose call id column matches, under any
        /// address. Null items are ignored.
        /// </summary>
        public void RemoveCallItem(CallListItem item)
        {
            if(item == null) { return; }
            if((!string.IsNullOrWhiteSpace(item.AddressId)) && 
                (!item.AddressId.Equals("0"))) {
                RemoveCallItem(item.AddressId, item.CallId);
            }
            else
            {
                RemoveCallItem(item.CallId);
            }
            return;
        }

        /// <summary>
        /// Removes the row keyed "addressId:callId" and returns true. It returns false for blank
        /// ids, a missing row or a logged exception. Blank address ids are rejected, so rows keyed
        /// with "0:" are reachable here only by passing "0" as the address id.
        /// </summary>
        public bool RemoveCallItem(string addressId, string callId)
        {
            try
            {
                // ret is captured by the Invoke delegate, which sets it on the UI thread. It is
                // read after Invoke returns to decide on the warning and the result.
                bool ret = false;

                if (string.IsNullOrWhiteSpace(callId)) { return false; }
                if (string.IsNullOrWhiteSpace(addressId)) { return false; }

                log.Debug(string.Format("RemoveCallItem(addressId='{0}',callId='{1}')", addressId, callId));

                // Built without Trim, so the ids must match the stored key apart from letter case.
                string key = string.Format("{0}:{1}", addressId, callId);
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        if (this.Items.ContainsKey(key))
                        {
                            log.Debug(string.Format("RemoveCallItem: remove item['{0}']", key));
                            // RemoveByKey matches Name ignoring case, like ContainsKey, so a call
                            // id that differs only in case from the stored one still removes the
                            // row.
                            Items.RemoveByKey(key);
                            ret = true;
                        }
                    });
                }
                else
                {
                    if (this.Items.ContainsKey(key))
                    {
                        log.Debug(string.Format("RemoveCallItem: remove item['{0}']", key));
                        Items.RemoveByKey(key);
                        ret = true;
                    }
                }

                // A missing row is logged as a warning, not an error, and the method returns false
                // instead of throwing.
                if (!ret)
                {
                    log.Warn(string.Format("RemoveCallItem: unable to remove item '{0}' (item does not exist)", key));
                }

                return ret;
            }
            catch (Exception error)
            {
                log.Error(string.Format("RemoveCallItem: {0} = {1}", error.GetType().ToString(), error.Message));
            }

            // Reached only after an exception was caught; every normal path returns from inside
            // the try.
            return false;
        }

        /// <summary>
        /// Removes every row whose call id column equals callId exactly, under any address id: for
        /// callId "17", rows keyed "3:17" and "0:17" both go. A blank callId removes nothing.
        /// </summary>
        public void RemoveCallItem(string callId)
        {
            try
            {
                List<string> keys = new List<string>();

                // A blank callId returns before any logging or scanning.
                if (string.IsNullOrWhiteSpace(callId)) { return; }

                log.Debug(string.Format("RemoveCallItem(callid='{0}')", callId));

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        // Matching row names are collected first and removed in a second loop, so
                        // Items is not modified while foreach is walking it.
                        foreach (ListViewItem item in Items)
                        {
                            if (callId.Equals(item.SubItems[0].Text))
                            {
                                keys.Add(item.Name);
                            }
                        }

                        // Now delete each item in the collection by its key
                        foreach (string key in keys)
                        {
                            // Each key is rechecked before removal, and RemoveByKey removes the
                            // row whose Name matches it, ignoring case.
                            if (this.Items.ContainsKey(key))
                            {
                                log.Debug(string.Format("RemoveCallItem: removeItem['{0}']", key));
                                Items.RemoveByKey(key);
                            }
                        }
                    });
                }
                else
                {
                    // Same two-pass removal as the delegate above, for callers already on the UI
                    // thread.
                    foreach (ListViewItem item in Items)
                    {
                        if (callId.Equals(item.SubItems[0].Text))
                        {
                            keys.Add(item.Name);
                        }
                    }

                    // Now delete each item in the collection by its key
                    foreach (string key in keys)
                    {
                        if (this.Items.ContainsKey(key))
                        {
                            log.Debug(string.Format("RemoveCallItem: removeItem['{0}']", key));
                            Items.RemoveByKey(key);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                log.Error(string.Format("RemoveCallItem: {0} = {1}", error.GetType().ToString(), error.Message));
            }
        }

        /// <summary>
        /// Selects the row at index and gives the list focus. The test rejects only indexes at or
        /// beyond Items.Count. A negative index reaches Items[index], which throws
        /// ArgumentOutOfRangeException, and that exception is caught and logged.
        /// </summary>
        public void SetCallItemIndex(int index)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        if (index < this.Items.Count && this.Items.Count > 0)
                        {
                            this.Items[index].Selected = true;
                            // Focus is given only after a row was selected; an out-of-range index
                            // leaves both selection and focus unchanged.
                            this.Focus();
                        }
                    });
                }
                else
                {
                    if (index < this.Items.Count && this.Items.Count > 0)
                    {
                        this.Items[index].Selected = true;
                        this.Focus();
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("SetCallItemIndex: {0} = {1}", e.GetType().ToString(), e.Message));
            }
        }

        /// <summary>
        /// Fills the reason column of the row keyed "addressid:callid" only when that column is
        /// empty. Other columns are untouched, and a row that already shows a reason keeps it.
        /// Blank ids return at once, so rows added with a blank address id are reached only by
        /// passing "0".
        /// </summary>
        public void UpdateCallReason(string addressid, string callid, RenrodorApplicationClientBase.CallReason callReason)
        {
            if (string.IsNullOrWhiteSpace(callid)) { return; }
            if (string.IsNullOrWhiteSpace(addressid)) { return; }

            try
            {
                string callReasonStr = string.Empty;
                // A normal reason becomes empty text, so writing it leaves the column open for a
                // later non-normal reason.
                if (callReason != RenrodorApplicationClientBase.CallReason.normal) { callReasonStr = callReason.ToString(); }

                // Built without Trim, unlike AddCallItem, so the ids must match the stored key
                // apart from letter case.
                string key = string.Format("{0}:{1}", addressid, callid);

                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        if (this.Items.ContainsKey(key))
                        {
                            int dict_index = this.Items.IndexOfKey(key);
                            ListViewItem tmpItem = null;

                            if (dict_index >= 0) { tmpItem = this.Items[dict_index]; }

                            if (tmpItem != null)
                            {
                                if (string.IsNullOrEmpty(tmpItem.SubItems[5].Text))
                                {
                                    log.Debug(string.Format("UpdateCallReason: update item[key='{0}',index={1}] reason='{2}'", 
                                                                        key, dict_index.ToString(), callReasonStr));
                                    tmpItem.SubItems[5].Text = callReasonStr; // CallReason
                                }
                            }
                        }
                    });
                }
                else
                {
                    // This branch skips ContainsKey and relies on IndexOfKey returning -1 for a
                    // missing key; the >= 0 test then leaves tmpItem null and nothing changes.
                    int index = this.Items.IndexOfKey(key);
                    ListViewItem tmpItem = null;
                    if (index >= 0) { tmpItem = this.Items[index]; }
                    if (tmpItem != null)
                    {
                        if (string.IsNullOrEmpty(tmpItem.SubItems[5].Text))
                        {
                            log.Debug(string.Format("UpdateCallReason: update item[key='{0}', index={1}] reason='{2}'", 
                                                                            key, index.ToString(), callReasonStr));
                            tmpItem.SubItems[5].Text = callReasonStr; // CallReason
                        }
                    }
                }
            }
            catch (Exception error)
            {
                log.Error(string.Format("UpdateCallReason: {0} = {1}", error.GetType().ToString(), error.Message));
            }
        }
    }
}
