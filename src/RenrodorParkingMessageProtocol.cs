namespace TorneLio
{
    /// <summary>
    /// Control characters that frame the application protocols: STX starts a message, ETX ends
    /// it, FS separates its fields and RS the items within a field.
    /// </summary>
    public static class RenrodorParkingMessageProtocol
    {
        public const char STX = '\x02';
        public const char ETX = '\x03';
        public const char FS = '\x1C';
        public const char RS = '\x1E';
    }
}
