using System.Collections.Generic;
using CyleNia.MiscSupport;

namespace CyleNia.TIProData
{
    /// <summary>
    /// New alerts of a StreamingAlerts, one row each.
    /// </summary>
    public delegate void StreamingAlertsDataHandler(List<RowData> data, StreamingAlerts source);
}
