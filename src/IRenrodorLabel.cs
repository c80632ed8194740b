/*
 * Lets code read and set a label's text without a concrete control.
 */
namespace TorneLio
{
    public interface IRenrodorLabel
    {
        string GetText();
        void SetText(string text);
    }
}
