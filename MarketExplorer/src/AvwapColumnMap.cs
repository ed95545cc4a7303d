/*
 * Pairs one AVWAP_DYNAMIC column key with its named time column and parsed date.
 */
using System;

namespace MarketExplorer {

    public class AvwapColumnMap {

        public string FullAvwapDynamicMacroCall { get; set; }

        public string AvwapDateParemterColumnName { get; set; }

        public DateTime? AvwapDate { get; set; }
    }
}
