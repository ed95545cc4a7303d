/*
 * Scans a selected row's column dictionary for keys that contain AVWAP_DYNAMIC, reads the time
 * column named as the key's second word, and turns that column's value into a date with
 * MarketExplorer.ConvertUnixTimeColumnToNullableDateTime. Go builds one AvwapColumnMap per such
 * key that has an argument, even when no date is found. GetValidAvwapDateTimes then keeps only the
 * dates that are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace MarketExplorer {

    public class FindAvwapDynamicDateTimesForRowCommand {

        private string AvwapDynamicMacroName = "AVWAP_DYNAMIC";

        public List<AvwapColumnMap> Go(RowData marketExplorerSelectedRowData) {
            List<AvwapColumnMap> avwapColumnMaps = new List<AvwapColumnMap>();
            foreach(KeyValuePair<object, object> obj in (Dictionary<object, object>)marketExplorerSelectedRowData.Data) {
                // This is a substring match, so any key containing the macro name counts, wherever
                // the name appears in it.
                if(obj.Key.ToString().Contains(AvwapDynamicMacroName)) {
                    string avwapDynamicMacroName = obj.Key.ToString();
                    string avwapDateParemterColumnName = GetTimeParameterColumnName(avwapDynamicMacroName);
                    if(!avwapDateParemterColumnName.DoesNotHaveValue()) {
                        DateTime? avwapDate = FindTimeParameterColumnAndGetValue(marketExplorerSelectedRowData, avwapDateParemterColumnName);
                        AvwapColumnMap avwapColumnMap1 = new AvwapColumnMap() {
                            FullAvwapDynamicMacroCall = avwapDynamicMacroName,
                            AvwapDateParemterColumnName = avwapDateParemterColumnName,
                            AvwapDate = avwapDate
                        };
                        avwapColumnMaps.Add(avwapColumnMap1);
                    }
                }
            }
            return avwapColumnMaps;
        }

        private string GetTimeParameterColumnName(string fullAvwapDynamicMacroCall) {
            string[] strArray = fullAvwapDynamicMacroCall.Split(' ');
            // Only a key of exactly two space-separated words yields an argument: "AVWAP_DYNAMIC
            // START" gives "START", while a double space splits into three parts and gives null.
            return !strArray.Any() || strArray.Length != 2 ? null : strArray[1];
        }

        private DateTime? FindTimeParameterColumnAndGetValue(RowData currentRowData, string avwapDynamicTimeColumnName) {
            // START is the one alias, and it is redirected to the start_time column before the
            // lookup.
            if(avwapDynamicTimeColumnName.Trim().ToUpper() == "START") {
                avwapDynamicTimeColumnName = "start_time";
            }
            foreach(KeyValuePair<object, object> obj in (Dictionary<object, object>)currentRowData.Data) {
                // The match ignores case and surrounding spaces on both sides, so a key such as
                // "Start_Time " still matches.
                if(obj.Key.ToString().ToUpper().Trim() == avwapDynamicTimeColumnName.ToUpper().Trim()) {
                    string s = obj.Value.ToString();
                    if(s.DoesNotHaveValue()) {
                        return new DateTime?();
                    }
                    return MarketExplorer.ConvertUnixTimeColumnToNullableDateTime(s);
                }
            }
            // A missing column also yields null, so Go still builds the map, but without a date.
            return new DateTime?();
        }

        public static List<DateTime> GetValidAvwapDateTimes(List<AvwapColumnMap> avwapColumnMaps) {
            if(avwapColumnMaps.DoesNotHaveAny()) {
                return new List<DateTime>();
            }
            return avwapColumnMaps.Where(x => x.AvwapDate.HasValue).Select(x => x.AvwapDate.Value).ToList();
        }
    }
}
