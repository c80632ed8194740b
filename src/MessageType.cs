namespace TorneLio
{
    // types of system messages that can be printed in the status bar
    public enum MessageType
    {
        /// <summary>
        /// Trailing underscores are part of the names; the value picks how a status-bar message is
        /// shown.
        /// </summary>
        normal_,
        error_,
        notification_,
        warning_,
        unsupported_
    };
}
