/*
 * Shows one list row per queue, keyed by queue id, with that queue's call count in the second
 * column. Each public method does its list work on the control's UI thread, going through a
 * synchronous Invoke when called from another thread, and logs any exception instead of rethrowing
 * it. UpdateCallsInQueue creates or updates the rows that TotalCallsInQueue later adds up and
 * ClearAllItems removes.
 */
using log4net;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Forms;

namespace TorneLio
{
  [ExcludeFromCodeCoverage]
  public class CallsInQueueListView : ListView, ICallsInQueueListView
  {
    public CallsInQueueListView()
      : base()
    {
    }

    public void ClearAllItems()
    {
      try
      {
        if (InvokeRequired)
        {
          Invoke((MethodInvoker)(() =>
          {
            Items.Clear();
          }));
        }
        else
        {
          Items.Clear();
        }
      }
      catch (Exception x)
      {
        log.Error(string.Format("ClearAllItems: {0} = {1}", x.GetType().ToString(), x.Message));
      }
    }

    public int TotalCallsInQueue()
    {
      int cnt = 0;

      try
      {
        // Invoke blocks until the delegate has run, so cnt holds the full sum when it is returned
        // below. If a count text fails to parse, the exception is logged and the sum of the rows
        // before it is returned; for rows "3", "5", "x" the result is 8.
        if (InvokeRequired)
        {
          Invoke((MethodInvoker)(() =>
          {
            foreach(ListViewItem item in Items)
            {
              cnt += int.Parse(item.SubItems[1].Text);
            }
          }));
        }
        else
        {
          foreach(ListViewItem item in Items)
          {
            cnt += int.Parse(item.SubItems[1].Text);
          }
        }
      }
      catch (Exception x)
      {
        log.Error(string.Format("TotalCallsInQueue: {0} = {1}", x.GetType().ToString(), x.Message));
      }

      return cnt;
    }

    public void UpdateCallsInQueue(string queueId, int calls)
    {
      try
      {
        if (InvokeRequired)
        {
          Invoke((MethodInvoker)(() =>
          {
            // Rows are found by their Name, which is set to the queue id when a row is added, so a
            // repeated queue id updates the existing row's count instead of adding a second row.
            if (Items.ContainsKey(queueId))
            {
              System.Windows.Forms.ListViewItem item = null;
              var idx = Items.IndexOfKey(queueId);
              item = Items[idx];
              if (item != null)
              {
                log.Debug(string.Format("UpdateCallsInQueue: update item[queueId '{0}',index={1}] calls={2}", queueId, idx, calls.ToString()));
                item.SubItems[1].Text = calls.ToString();
              }
            }
            else
            {
              // The first string becomes the row text and the second becomes sub-item 1, the
              // column TotalCallsInQueue parses.
              var itemStr = new string[] { queueId, calls.ToString() };
              log.Debug(string.Format("UpdateCallsInQueue: add item[queueId '{0}'] calls={1}", queueId, calls.ToString()));
              var item = new ListViewItem(itemStr);
              item.Name = queueId;
              Items.Add(item);
            }
          }));
        }
        else
        {
          if (Items.ContainsKey(queueId))
          {
            System.Windows.Forms.ListViewItem item = null;
            var idx = Items.IndexOfKey(queueId);
            item = Items[idx];
            if (item != null)
            {
              log.Debug(string.Format("UpdateCallsInQueue: update item[queueId '{0}',index={1}] calls={2}", queueId, idx, calls.ToString()));
              item.SubItems[1].Text = calls.ToString();
            }
          }
          else
          {
            var itemStr = new string[] { queueId, calls.ToString() };
            log.Debug(string.Format("UpdateCallsInQueue: add item[queueId '{0}'] calls={1}", queueId, calls.ToString()));
            var item = new ListViewItem(itemStr);
            item.Name = queueId;
            Items.Add(item);
          }
        }
      }
      catch (Exception x)
      {
        log.Error(string.Format("UpdateCallsInQueue: {0} = {1}", x.GetType().ToString(), x.Message));
      }
    }

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }
}
