/*
 * Supplies a new RenrodorNECCSTA as the default CSTA interface each time it is read.
 */
namespace TorneLio
{
    public class RenrodorNECCTIAdapter : RenrodorCSTACTIAdapter
    {
        protected override IRenrodorCSTACTIInterface defaultAdapter
        {
            get { return new RenrodorNECCSTA(); }
        }
    }
}
