/*
 * Holds one trace entry for a list box: timestamp, trace type, state colour and text. All four are
 * set once in the constructor and cannot change afterwards because their setters are private.
 */
#region using directives
using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

#endregion

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    public class TraceListBoxItem
    {
        /// <summary>
        /// Arguments are stored as given, with no null or range checks.
        /// </summary>
        public TraceListBoxItem(System.DateTime msgDateTime, ServerScopeForm.TraceType msgType, RenrodorStateColor msgColor, string msg)
        {
            this.MessageText = msg;
            this.MessageDateTime = msgDateTime;
            this.MessageColor = msgColor;
            this.MessageType = msgType;
        }
        public System.DateTime MessageDateTime { get; private set; }
        public ServerScopeForm.TraceType MessageType { get; private set; }
        public RenrodorStateColor MessageColor { get; private set; }
        public string MessageText { get; private set; }
    }
}
