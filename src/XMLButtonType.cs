namespace TorneLio
{
    /// <summary>
    /// Type of xml button
    /// </summary>
    public enum XMLButtonType
    {
        /// <summary>
        /// Only line_appearance buttons are typed; None covers everything else.
        /// </summary>
        None = 0,
        line_appearance = 1
    }
}
