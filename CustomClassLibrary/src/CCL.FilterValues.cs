/*
 * Holds a set of optional numeric bounds, parsed from text, and uses them to decide whether a row
 * is shown. Each setter parses its text into a double and stores NaN when the text is empty or
 * does not parse; NaN means that bound is not applied. willRowBeDisplayed reads five values from a
 * RowData and checks each set bound through compareRowDataValueWithFilterValueMember. Each check
 * appends a pass or fail to the shared _truthValues list, and the row is shown only if no check
 * failed.
 */
using System;
using System.Collections.Generic;
using CyleNia.MiscSupport;

namespace CustomClassLibrary
{
    public class FilterValues
    {
        #region Filter Values Members (doubles)
        /// <summary>
        /// NaN in any bound marks it as unset, and compareRowDataValueWithFilterValueMember then
        /// skips it.
        /// </summary>
        double _minPrice = double.NaN;
        double _maxPrice = double.NaN;
        double _minVolToday = double.NaN;
        double _minAvDailyVol = double.NaN;
        double _minVolumePercent = double.NaN;
        double _minPositionInRange = double.NaN;
        double _maxPositionInRange = double.NaN;
        #endregion

        string _windowName = "";

        /// <summary>
        /// Holds the pass or fail result of each applied bound for one row. It is cleared at the
        /// start of willRowBeDisplayed, so it only reflects the most recently tested row.
        /// </summary>
        List<bool> _truthValues = new List<bool>();

        enum Compare
        {
            Min, // >=
            Max // <=
        }

        public FilterValues()
        {

        }

        /// <summary>
        /// Returns the parsed number, or NaN for empty or unparsable text. It never returns null,
        /// so the (double) casts in the setters cannot fail. For example, "12.5" gives 12.5 and
        /// "abc" gives NaN.
        /// </summary>
        private double? getTextBoxValue(string text)
        {
            if (text != "" && TryParse(text) != null)
            {
                return TryParse(text);
            }
            else
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// double.TryParse follows the current culture's decimal and group separators, so the same
        /// text can parse differently on another locale.
        /// </summary>
        private double? TryParse(string asText)
        {
            if (double.TryParse(asText, out double value))
            {
                return value;
            }
            return null;
        }

        public void setWindowName(string text)
        {
            _windowName = text;
        }

        public void setMinPrice(string text)
        {
            // Empty or unparsable text, such as "" or "abc", leaves the minimum price unset.
            _minPrice = (double)getTextBoxValue(text);
        }

        public void setMaxPrice(string text)
        {
            _maxPrice = (double)getTextBoxValue(text);
        }

        public void setMinVolToday(string text)
        {
            _minVolToday = (double)getTextBoxValue(text);
        }

        public void setMinAvDailyVolume(string text)
        {
            _minAvDailyVol = (double)getTextBoxValue(text);
        }

        public void setMinVolumePercent(string text)
        {
            _minVolumePercent = (double)getTextBoxValue(text);
        }

        public void setMinPosInRange(string text)
        {
            _minPositionInRange = (double)getTextBoxValue(text);
        }

        public void setMaxPosInRange(string text)
        {
            _maxPositionInRange = (double)getTextBoxValue(text);
        }

        public string getWindowName()
        {
            return _windowName;
        }

        public double getMinPrice()
        {
            return _minPrice;
        }

        public double getMaxPrice()
        {
            return _maxPrice;
        }

        public double getMinVolToday()
        {
            return _minVolToday;
        }

        public double getMinAvDailyVolume()
        {
            return _minAvDailyVol;
        }

        public double getMinVolumePercent()
        {
            return _minVolumePercent;
        }

        public double getMinPosInRange()
        {
            return _minPositionInRange;
        }

        public double getMaxPosInRange()
        {
            return _maxPositionInRange;
        }

        /// <summary>
        /// Returns this same instance rather than a copy, so changes made through the result affect
        /// this filter.
        /// </summary>
        public FilterValues getFilterValuesObject()
        {
            return this;
        }

        public bool willRowBeDisplayed(RowData data)
        {
            _truthValues.Clear();

            // A field missing from the row defaults to NaN, and a NaN value fails any bound
            // applied to it.
            double tvol = data.GetAsDouble("tvol", double.NaN);
            double advol = data.GetAsDouble("advol", double.NaN);
            double volPercent = data.GetAsDouble("volPercent", double.NaN);
            double positionInRange = data.GetAsDouble("RD", double.NaN); // if I write "RangePosition" it doesn't work!
            double price = data.GetAsDouble("price", double.NaN);
            
            compareRowDataValueWithFilterValueMember(tvol, _minVolToday, Compare.Min);
            compareRowDataValueWithFilterValueMember(advol, _minAvDailyVol, Compare.Min);
            // Price is checked against both bounds. If the minimum exceeds the maximum, every row
            // with a price fails.
            compareRowDataValueWithFilterValueMember(price, _minPrice, Compare.Min);
            compareRowDataValueWithFilterValueMember(price, _maxPrice, Compare.Max);
            compareRowDataValueWithFilterValueMember(volPercent, _minVolumePercent, Compare.Min);
            compareRowDataValueWithFilterValueMember(positionInRange, _minPositionInRange, Compare.Min);
            compareRowDataValueWithFilterValueMember(positionInRange, _maxPositionInRange, Compare.Max);

            // No bound was set, so every row is shown.
            if (_truthValues.Count == 0)
            {
                return true;
            }

            // A single failed bound hides the row. For example, a price of 5 against a minimum
            // price of 10 adds false.
            if (_truthValues.Contains(false))
            {
                return false;
            }

            return true;
        }

        private void compareRowDataValueWithFilterValueMember(double rowDataValue, double filterValuesValue, Compare compare)
        {
            // if the user didn't enter any filter for that member, the value imported will be NaN
            if (double.IsNaN(filterValuesValue)) { return; } 
            // however, the value compared could also be NaN.  In this case, the row fails the filter. 
            if (double.IsNaN(rowDataValue))
            {
                _truthValues.Add(false);
                return;
            }
                
            // Bounds are inclusive: with a maximum of 100, a value of 100 passes.
            if (compare == Compare.Max)
            {
                if (rowDataValue <= filterValuesValue)
                {
                    _truthValues.Add(true);
                    return;
                }
                else
                {
                    _truthValues.Add(false);
                    return;
                }
            }

            // Example: with a minimum of 10, a value of 9.99 adds false and a value of 10 adds
            // true.
            if (compare == Compare.Min)
            {
                if (rowDataValue >= filterValuesValue)
                {
                    _truthValues.Add(true);
                    return;
                }
                else
                {
                    _truthValues.Add(false);
                    return;
                }
            }
        }
    }
}
