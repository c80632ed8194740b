/*
 * Declares a view that clears or replaces a list of call details.
 */
using System.Collections.Generic;

namespace TorneLio
{
    public interface IDetailListView
    {
        void ClearCallDetailInformation();
        void UpdateCallDetailInformation(List<CallInformation> infolist);
    }
}
