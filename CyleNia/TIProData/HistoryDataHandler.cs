using System.Collections.Generic;
using CyleNia.MiscSupport;

namespace CyleNia.TIProData
{
    /// <summary>
    /// A batch of past alerts of a History.
    /// </summary>
    public delegate void HistoryDataHandler(List<RowData> alerts, History sender);
}
