namespace TorneLio
{
    /// <summary>
    /// StatusBar pannel enums
    /// </summary>
    public enum RenrodorStatusBarPannel
    {
        /// <summary>
        /// Explicit values tie each enum member to a panel position in the status strip.
        /// </summary>
        systemMessage_ = 0,
        connectionStatus_ = 1,
        sessionStatus_ = 2,
        activeServerInformation_ = 3
    };
}
