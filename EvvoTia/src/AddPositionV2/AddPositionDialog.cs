using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ModernConfig;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.AddPositionV2
{
    /// <summary>The OK result of the dialog, in Position's own terms.</summary>
    public sealed class AddPositionResult
    {
        public AddPositionResult(Account account, string symbol, double entryPrice, DateTime entryDate, short isLong, int shares)
        {
            Account = account;
            Symbol = symbol;
            EntryPrice = entryPrice;
            EntryDate = entryDate;
            IsLong = isLong;
            Shares = shares;
        }

        /// <summary>The chosen account's Account handle.</summary>
        public Account Account { get; private set; }

        public string Symbol { get; private set; }

        /// <summary>The entered price, or -1 when unset (Position's convention).</summary>
        public double EntryPrice { get; private set; }

        public DateTime EntryDate { get; private set; }

        /// <summary>1 when long, 0 when short (Position.IsLong's convention).</summary>
        public short IsLong { get; private set; }

        /// <summary>The entered quantity, or -1 when unset.</summary>
        public int Shares { get; private set; }
    }

    /// <summary>
    /// Opens the Add a Position dialog in one call.
    ///
    /// The modern window is shown first; if it cannot be built, the classic
    /// <see cref="AddPositionCreateForm"/> opens in its place. The result is null when the dialog
    /// is cancelled.
    /// </summary>
    public static class AddPositionDialog
    {
        /// <summary>
        /// Shows the dialog modally over <paramref name="owner"/>. <paramref name="accounts"/> is the
        /// user's accounts and <paramref name="preferred"/> the accounts to offer first.
        /// </summary>
        public static AddPositionResult Show(List<Account> accounts, IEnumerable<Account> preferred, IWin32Window owner)
        {
            AddPositionWindowV2 window = null;
            // A null accounts list throws here too, which also lands on the classic form below.
            try { window = new AddPositionWindowV2(accounts, preferred); }
            catch (Exception exc)
            {
                // A build failure must never lose the dialog: the classic form below is the
                // fallback.
                try { SupportUploadLogger.Log("AddPositionV2 - the dialog could not be built, the classic form is used: " + exc.GetType().Name + ": " + exc.Message); }
                catch (Exception) { }
            }

            if (window != null)
            {
                using (window)
                {
                    // With no owner given, an owner is looked up so the modal dialog still has a
                    // parent window.
                    DialogResult result = owner == null
                        ? window.ShowDialog(ModernConfigWindowWrapper.OwnerFor(null))
                        : window.ShowDialog(owner);
                    // OK without a chosen account yields null, the same as a cancel.
                    return result == DialogResult.OK && window.SelectedAccount != null
                        ? new AddPositionResult(window.SelectedAccount, window.Symbol, window.EntryPrice, window.EntryDate, window.IsLong, window.Shares)
                        : null;
                }
            }

            // Reached only when the modern window could not be built.
            using (AddPositionCreateForm form = new AddPositionCreateForm(accounts))
            {
                DialogResult result = owner == null ? form.ShowDialog() : form.ShowDialog(owner);
                return result == DialogResult.OK && form.SelectedAccount != null
                    ? new AddPositionResult(form.SelectedAccount, form.Symbol, form.EntryPrice, form.EntryDate, form.IsLong, form.Shares)
                    : null;
            }
        }
    }
}
