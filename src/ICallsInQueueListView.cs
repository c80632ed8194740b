/*
 * Declares a view for per-queue call counts: clear every count, update one queue's count, or read
 * the total.
 */
#region using directives
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using log4net;
#endregion

namespace TorneLio
{
    public interface ICallsInQueueListView
    {
        void ClearAllItems();
        int TotalCallsInQueue();
        void UpdateCallsInQueue(string queueId, int calls);
    }
}
