using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Effects;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Hides selected accounts' numbers behind a blur, and optionally their names
    /// and charts. Each hidden set is persisted in the settings.
    /// </summary>
    internal static class Privacy
    {
        internal static readonly BlurEffect Blur = CreateBlur(9);

        // A heavier blur, frozen like the panel blur.
        internal static readonly BlurEffect StrongBlur = CreateBlur(20);

        private static BlurEffect CreateBlur(double radius)
        {
            var effect = new BlurEffect { Radius = radius, KernelType = KernelType.Gaussian };
            effect.Freeze();
            return effect;
        }

        /// <summary>
        /// Fires whenever one of the hidden sets changes, so open views can refresh.
        /// </summary>
        internal static event Action Changed;

        private static HashSet<string> Load()
        {
            // One key per line, so a key can never contain '\n'. Set order is not kept across a
            // save and reload.
            var raw = BrokeragePlusV2Settings.Instance.PrivateAccounts ?? "";
            return new HashSet<string>(raw.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Loaded once, when the class is first used. Settings changed elsewhere afterwards are not
        /// picked up.
        /// </summary>
        private static readonly HashSet<string> _hidden = Load();

        /// <summary>Broker-qualified, because account names repeat across brokers.</summary>
        internal static string Key(Account account)
        {
            // A null broker still yields "|Name", so such an account can be hidden, but under a
            // key of its own that differs from any broker-qualified one.
            return account == null ? "" : account.Broker?.InternalCode() + "|" + account.Name;
        }

        internal static bool IsHidden(Account account)
        {
            return account != null && _hidden.Contains(Key(account));
        }

        internal static bool AnyHidden(IEnumerable<Account> accounts)
        {
            foreach (var a in accounts)
                if (IsHidden(a))
                    return true;
            return false;
        }

        /// <summary>Null when the account is visible, so callers can assign it directly.</summary>
        internal static System.Windows.Media.Effects.Effect EffectFor(Account account)
        {
            // The shared frozen instance is returned, so one effect object can be assigned to many
            // elements.
            return IsHidden(account) ? (System.Windows.Media.Effects.Effect)Blur : null;
        }

        internal static System.Windows.Media.Effects.Effect EffectFor(IEnumerable<Account> accounts)
        {
            return AnyHidden(accounts) ? (System.Windows.Media.Effects.Effect)Blur : null;
        }

        /// <summary>Hides or shows the given accounts and persists the set.</summary>
        internal static void SetHidden(IEnumerable<Account> accounts, bool hidden)
        {
            // Null accounts are skipped. Adding an already-hidden key or removing an absent one
            // does not count as a change.
            var changed = false;
            foreach (var account in accounts)
                if (account != null)
                    changed |= hidden ? _hidden.Add(Key(account)) : _hidden.Remove(Key(account));
            // Nothing is written and no Changed fires unless the set really changed. This keeps
            // repeated toggles from causing saves and refreshes.
            if (!changed) return;

            var settings = BrokeragePlusV2Settings.Instance;
            // The whole set is rewritten each time, not appended, so the setting always mirrors
            // memory exactly.
            settings.PrivateAccounts = string.Join("\n", _hidden);
            settings.Save();
            Changed?.Invoke();
        }

        // Hidden ACCOUNT NAMES. A name is swapped for a label instead of blurred.
        // It keeps its own persisted set the same way _hidden does, broker-qualified
        // key and all, and reuses Changed.
        private static readonly HashSet<string> _hiddenNames =
            new HashSet<string>((BrokeragePlusV2Settings.Instance.PrivateAccountNames ?? "")
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));

        internal static bool IsNameHidden(Account account)
        {
            return account != null && _hiddenNames.Contains(Key(account));
        }

        internal static bool AnyNameHidden(IEnumerable<Account> accounts)
        {
            foreach (var a in accounts)
                if (IsNameHidden(a))
                    return true;
            return false;
        }

        /// <summary>
        /// The displayed account name: the account's own name, or, when its name is
        /// hidden, the label AccountLabels gives it among all known accounts.
        /// </summary>
        internal static string ShownName(Account account)
        {
            if (account == null) return "";
            // A visible account with a null name shows as an empty string, never as null.
            if (!IsNameHidden(account)) return account.Name ?? "";
            // The label depends on every known account, not only this one. The book is rebuilt on
            // each call.
            return AccountLabels.Shown(EntryFor(account), Book());
        }

        /// <summary>
        /// The account's privacy name, or its label when the name is hidden.
        /// </summary>
        internal static string ShownPrivacyName(Account account)
        {
            if (account == null) return "";
            return IsNameHidden(account) ? ShownName(account) : account.PrivacyName;
        }

        /// <summary>
        /// The same, given only the string a Position holds. Walks the live account
        /// table for a match before giving up. Falls back to verbatim only when
        /// nothing is hidden or the text does not carry an account number; otherwise
        /// it is labelled "Account" rather than shown raw.
        /// </summary>
        internal static string ShownName(string accountName)
        {
            // Null comes back as "", and "" comes back unchanged.
            if (string.IsNullOrEmpty(accountName)) return accountName ?? "";
            Account match = null;
            try
            {
                // The first account whose name or privacy name matches wins. Later accounts with
                // the same text are not considered.
                foreach (var account in AllAccounts())
                    if (account != null && (account.Name == accountName || account.PrivacyName == accountName))
                    {
                        match = account;
                        break;
                    }
            }
            catch (Exception ex)
            {
                // A failure while reading the account table counts as "no match", so the text
                // falls through to the checks below.
                ex.ToString();
            }
            if (match != null) return match.Name == accountName ? ShownName(match) : ShownPrivacyName(match);
            // Verbatim text is returned only when no name is hidden at all, or when AccountLabels
            // finds no account number in it.
            if (_hiddenNames.Count == 0 || !AccountLabels.CarriesNumber(accountName)) return accountName;
            return "Account"; // safe failure: a raw account number must never leak
        }

        /// <summary>
        /// Rewrites any raw account identifier in the text to its shown label.
        /// </summary>
        internal static string Scrub(string text)
        {
            // With no hidden names there is nothing to rewrite, so the text is returned as is and
            // no book is built.
            if (string.IsNullOrEmpty(text) || _hiddenNames.Count == 0) return text;
            return AccountLabels.Scrub(text, Book());
        }

        private static List<Account> AllAccounts()
        {
            var engine = BrokeragePlusV2Engine.Existing;
            // With no engine, or an account list of another type, the result is an empty list
            // rather than null.
            return engine?.AccountsList is IEnumerable<Account> all ? all.ToList() : new List<Account>();
        }

        private static List<AccountLabels.Entry> Book()
        {
            var book = new List<AccountLabels.Entry>();
            try
            {
                // Accounts read before a failure are kept, so the book may be partial but is never
                // null.
                foreach (var account in AllAccounts())
                    if (account != null) book.Add(EntryFor(account));
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            return book;
        }

        private static AccountLabels.Entry EntryFor(Account account)
        {
            return new AccountLabels.Entry
            {
                Name = account.Name,
                BrokerCode = account.Broker?.InternalCode(),
                BrokerName = account.Broker?.Name(),
                Hidden = IsNameHidden(account)
            };
        }

        // Hidden ACCOUNT CHARTS. A third set, same shape as _hidden and _hiddenNames.
        private static readonly HashSet<string> _hiddenCharts =
            new HashSet<string>((BrokeragePlusV2Settings.Instance.PrivateAccountCharts ?? "")
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));

        internal static bool IsChartHidden(Account account)
        {
            return account != null && _hiddenCharts.Contains(Key(account));
        }

        internal static bool AnyChartHidden(IEnumerable<Account> accounts)
        {
            foreach (var a in accounts)
                if (IsChartHidden(a))
                    return true;
            return false;
        }

        internal static void SetChartHidden(IEnumerable<Account> accounts, bool hidden)
        {
            var changed = false;
            foreach (var account in accounts)
                if (account != null)
                    changed |= hidden ? _hiddenCharts.Add(Key(account)) : _hiddenCharts.Remove(Key(account));
            if (!changed) return;

            var settings = BrokeragePlusV2Settings.Instance;
            // This is the same pattern as SetHidden, but it writes PrivateAccountCharts, so the
            // three sets persist independently.
            settings.PrivateAccountCharts = string.Join("\n", _hiddenCharts);
            settings.Save();
            Changed?.Invoke();
        }

        internal static void SetNameHidden(IEnumerable<Account> accounts, bool hidden)
        {
            var changed = false;
            foreach (var account in accounts)
                if (account != null)
                    changed |= hidden ? _hiddenNames.Add(Key(account)) : _hiddenNames.Remove(Key(account));
            if (!changed) return;

            var settings = BrokeragePlusV2Settings.Instance;
            // This is the same pattern again, written to PrivateAccountNames.
            settings.PrivateAccountNames = string.Join("\n", _hiddenNames);
            settings.Save();
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Turns a position's raw account name into what should actually be on screen,
    /// for the grid columns that bind it.
    /// </summary>
    internal sealed class ShownAccountConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value arrives as null and is shown as "".
            return Privacy.ShownName(value as string);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The grid is display-only, so edits never flow back into the position.
            return System.Windows.Data.Binding.DoNothing;
        }

        // The cell is a plain TextBlock whose text goes through this converter.
        internal static System.Windows.DataTemplate Template()
        {
            var text = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));
            text.SetBinding(System.Windows.Controls.TextBlock.TextProperty,
                new System.Windows.Data.Binding { Converter = new ShownAccountConverter() });
            // The Binding has no path, so the whole bound item is passed to the converter. The
            // converter only shows it when that item is itself a string.
            return new System.Windows.DataTemplate { VisualTree = text };
        }
    }
}
