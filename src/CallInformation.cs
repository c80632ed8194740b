namespace TorneLio
{
    /// <summary>
    /// One named item of a call's information (Caller, Called, Display, ...), as the CSTA
    /// adapters collect it from the events and the detail view and the clients show it.
    /// </summary>
    public class CallInformation
    {
        public CallInformation(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }
}
