/*
 * Models one trading account as a grid row, with balance fields shown as formatted columns,
 * identity by Name and an optional privacy mode. When EnablePrivacy is set, DisplayName, ToString
 * and ToRowData use a masked name built from the broker code and the last three characters of
 * Name. ToRowData also passes a fixed list of property names to the private row helper.
 * PropertyChanged is raised automatically only by the AccountValue setter; other changes go
 * through MarkChanged.
 */
using System;
using System.Collections.Generic;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public class Account : IRowDataCapable, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Lets callers raise PropertyChanged for any property name, since the auto-properties such
        /// as BuyingPower raise no event on their own.
        /// </summary>
        public void MarkChanged(string changeType)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(changeType));
        }
        [System.ComponentModel.Browsable(false)]
        public string Firm { get; set; }
        [System.ComponentModel.Browsable(false)]
        public int UserAccountId { get; set; }

        [System.ComponentModel.Browsable(false)]
        public IBroker Broker { get; set; }

        private double _accountValue;
        [ColumnInfo(DisplayName = "Account Value", Format = "2")]
        public double AccountValue
        {
            get { return _accountValue; }
            set
            {
                double oldValue = _accountValue;
                _accountValue = value;
                // The event fires only when the stored value differs, so assigning the same value
                // again stays silent.
                if (PropertyChanged != null && oldValue != value)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("AccountValue"));
            }
        }
        [ColumnInfo(DisplayName = "Buying Power", Format = "2")]
        public double BuyingPower { get; set; }
        [ColumnInfo(DisplayName = "Available Funds", Format = "2")]
        public double AvailableFunds { get; set; }
        [ColumnInfo(DisplayName = "Buying Power in Use", Format = "2")]
        public double BuyingPowerInUse { get; set; }
        [ColumnInfo(DisplayName = "Unrealized Profit", Format = "2")]
        public double UnrealizedProfit { get; set; }
        [ColumnInfo(DisplayName = "Realized Profit", Format = "2")]
        public double RealizedProfit { get; set; }

        [ColumnInfo(DisplayName = "Fractional Trading")]
        public string FractionalTradingDetails
        {
            get
            {
                if (FractionalTrading.Enabled)
                {
                    // For example, MinimumShares 0.01 yields "Enabled with 0.01 minimum share
                    // size".
                    return $"Enabled with {FractionalTrading.MinimumShares} minimum share size";
                }
                return "Disabled";
            }
        }

        [System.ComponentModel.Browsable(false)]
        public string DisplayName
        {
            get
            {
                String dname = Name;
                // PrivacyName already falls back to Name when privacy is off, so this check only
                // decides which value feeds the suffix below.
                if (EnablePrivacy)
                {
                    dname = PrivacyName;
                }


                if (Broker == null)
                {
                    return dname;
                }
                else
                {
                    // Accounts whose broker code is "PAP" get a fixed suffix instead of the
                    // broker's name. For example, Name "A100" gives "A100 (CyleNia)".
                    if (Broker.InternalCode() == "PAP")
                        return dname + " (CyleNia)";
                    else
                        return dname + " (" + Broker.Name() + ")";
                }
            }
        }

        public bool EnablePrivacy { get; set; }

        public string PrivacyName
        {
            get
            {
                if (EnablePrivacy)
                    return PrivateName;
                else
                    return Name;
            }
        }

        public string PrivateName
        {
            get
            {
                string id = Name;
                // Without a broker, or for code "PAP", the full Name is returned unmasked.
                if (Broker != null && Broker.InternalCode() != "PAP")
                {
                    try
                    {
                        int len = id.Length;
                        // For example, broker code "XY" and Name "U1234567" give "XY_567". A Name
                        // shorter than three characters makes Substring throw, and the empty catch
                        // then leaves id as the full Name.
                        String last3 = id.Substring(len - 3, 3);
                        id = Broker.InternalCode() + "_" + last3;
                    }
                    catch
                    {

                    }
                }
                return id;
            }
        }

        public FractionalTrading FractionalTrading { get; set; } = new FractionalTrading() { Enabled = false };

        /// <summary>
        /// These names are passed to the private row helper when privacy is enabled.
        /// </summary>
        private readonly List<string> _privateProperties = new List<string>() {
            "AccountValue",
            "BuyingPower"
        };

        public string Name { get; set; } = "";

        /// <summary>
        /// Equality compares only Name, so accounts from different brokers that share a Name count
        /// as equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            Account c = obj as Account;
            if (c == null)
                return false;
            else
                return Name == c.Name;
        }
        public bool Equals(Account c)
        {
            if (c == null)
                return false;
            else
                return Name == c.Name;
        }

        /// <summary>
        /// This matches Equals. Changing Name after the account is stored in a hashed collection
        /// makes it unfindable there, and a null Name throws here.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override string ToString()
        {
            return PrivacyName;
        }

        public RowData ToRowData()
        {
            // In privacy mode the Name column is overridden with PrivacyName, so the real name
            // never reaches the row.
            if (EnablePrivacy)
            {
                var overrideData = new Dictionary<string, object>() {
                    {"Name", PrivacyName}
                };
                return RowDataHelper.GetRowDataFromObjectPrivately(this, _privateProperties, overrideData);
            }
            else
            {
                return RowDataHelper.GetRowDataFromObject(this);
            }
        }
    }
}
