using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The card that adds a paper account: a name and a starting value, checked before the card
    /// answers yes. A name already in use among the paper accounts, an empty name or a value
    /// below one dollar keeps the card open with the reason shown.
    /// </summary>
    public class AddAccountCard : AccountCard
    {
        /// <summary>The value a new paper account starts with unless the user types another.</summary>
        public const int StartingValue = 100000;

        private readonly List<string> _existing;
        private TextBox _nameBox;
        private TextBox _valueBox;
        private TextBlock _problem;

        public AddAccountCard(IEnumerable<string> existing)
            : base(AccountCardSign.Add, "Add a paper account", "Trade it like a real account, with pretend money.", null, null)
        {
            _existing = (existing ?? Enumerable.Empty<string>()).Where(n => n != null).ToList();
        }

        /// <summary>The name typed, trimmed.</summary>
        public string AccountName { get { return (_nameBox?.Text ?? "").Trim(); } }

        /// <summary>The starting value typed, in whole dollars; zero when it can't be read.</summary>
        public int AccountValue
        {
            get
            {
                decimal value;
                string text = (_valueBox?.Text ?? "").Trim().TrimStart('$').Replace(",", "");
                return decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out value) && value >= 1m && value <= int.MaxValue
                    ? (int)Math.Round(value) : 0;
            }
        }

        protected override bool HasOwnButtons { get { return true; } }

        protected override void AddFields(StackPanel body)
        {
            _nameBox = AddField(body, "Account name", "");
            _valueBox = AddField(body, "Starting value ($)", StartingValue.ToString("N0", CultureInfo.CurrentCulture));
            _problem = new TextBlock { FontSize = 11.5, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0), Visibility = Visibility.Collapsed };
            _problem.SetResourceReference(TextBlock.ForegroundProperty, "LossBrush");
            body.Children.Add(_problem);
        }

        protected override void AddButtons(StackPanel body)
        {
            GoButton = MakeButton("Add account", "AccentBrush", true);
            GoButton.Margin = new Thickness(0, 20, 0, 0);
            GoButton.Click += (s, e) => Enter();
            body.Children.Add(GoButton);
            BackButton = MakeButton("Cancel", "ButtonFillBrush", false);
            BackButton.Margin = new Thickness(0, 8, 0, 0);
            BackButton.Click += (s, e) => Choose(false);
            body.Children.Add(BackButton);
        }

        /// <summary>Enter adds the account when the fields are good, as the Add button does.</summary>
        protected override void Enter()
        {
            string problem = Problem();
            _problem.Text = problem ?? "";
            _problem.Visibility = problem == null ? Visibility.Collapsed : Visibility.Visible;
            if (problem == null)
                Choose(true);
        }

        public override void FocusFirst()
        {
            _nameBox?.Focus();
        }

        private string Problem()
        {
            string name = AccountName;
            if (name.Length == 0)
                return "Give the account a name.";
            if (_existing.Any(n => string.Equals(n.Trim(), name, StringComparison.CurrentCultureIgnoreCase)))
                return "There is already a paper account named " + name + ".";
            if (AccountValue < 1)
                return "The starting value must be a dollar amount of at least $1.";
            return null;
        }

        private static TextBox AddField(StackPanel body, string label, string text)
        {
            var caption = new TextBlock { Text = label, FontSize = 11.5, Margin = new Thickness(0, 12, 0, 4) };
            caption.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
            body.Children.Add(caption);
            var box = new TextBox { Text = text, FontSize = 12.5, Padding = new Thickness(6, 4, 6, 4) };
            box.SetResourceReference(Control.BackgroundProperty, "InsetBrush");
            box.SetResourceReference(Control.ForegroundProperty, "TextBrush");
            box.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
            body.Children.Add(box);
            return box;
        }
    }
}
