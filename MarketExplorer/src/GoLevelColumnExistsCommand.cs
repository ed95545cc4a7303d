/*
 * Reports whether any column key of the selected row contains GO_LEVEL as a substring, returning
 * true at the first match and false when the row has no such key.
 */
using System.Collections.Generic;
using CyleNia.MiscSupport;

namespace MarketExplorer {

    public class GoLevelColumnExistsCommand {

        private string goLevelMacroName = "GO_LEVEL";

        public bool Go(RowData marketExplorerSelectedRowData) {
            foreach(KeyValuePair<object, object> obj in (Dictionary<object, object>)marketExplorerSelectedRowData.Data) {
                if(obj.Key.ToString().Contains(goLevelMacroName)) {
                    return true;
                }
            }
            return false;
        }
    }
}
