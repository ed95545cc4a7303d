using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using CyleNia.TIProGUI.WatchlistV2;

namespace EvvoTia.AddPositionV2
{
    /// <summary>
    /// One account to put a position into.
    /// </summary>
    public sealed class AccountChoice
    {
        /// <summary>
        /// A null label becomes empty, so ToString never returns null.
        /// </summary>
        public AccountChoice(object handle, string label)
        {
            Handle = handle;
            Label = label ?? "";
        }

        /// <summary>
        /// The account itself, kept exactly as it came in.
        /// </summary>
        public object Handle { get; private set; }

        public string Label { get; private set; }

        public override string ToString() { return Label; }
    }

    /// <summary>
    /// The values of an entry, as a plain bag of fields.
    /// </summary>
    public sealed class AddPositionEntry
    {
        public object Account;
        public string Symbol;
        public double EntryPrice;
        public DateTime EntryDate;
        /// <summary>0 when short, 1 when long.</summary>
        public short IsLong;
        /// <summary>The number of shares, always above zero.</summary>
        public int Shares;
    }

    /// <summary>
    /// Holds the add-position form's rules and values, apart from any screen.
    /// </summary>
    public sealed class AddPositionModel
    {
        /// <summary>How many symbol suggestions are worth keeping.</summary>
        public const int MaxSuggestions = 8;

        private readonly List<AccountChoice> _accounts;
        private readonly IWatchlistSymbolLookup _lookup;
        private readonly Func<DateTime> _now;

        // The symbol picked from the suggestions, so it is not looked up again.
        private string _chosenSymbol = "";

        /// <summary>
        /// A null account list means no accounts and no selection. Preferred handles are matched by
        /// reference; with no match the first account is taken, and the date and time boxes start
        /// at now.
        /// </summary>
        public AddPositionModel(
            IList<AccountChoice> accounts,
            IEnumerable<object> preferred = null,
            IWatchlistSymbolLookup lookup = null,
            Func<DateTime> now = null)
        {
            _accounts = (accounts ?? new List<AccountChoice>()).ToList();
            _lookup = lookup;
            // The clock is injectable so tests can fix now; every date default reads it.
            _now = now ?? (() => DateTime.Now);
            Culture = CultureInfo.CurrentCulture;

            var wanted = preferred == null ? new List<object>() : preferred.Where(p => p != null).ToList();
            // A wanted handle is matched by reference, not by what it is called.
            _account = wanted.Select(w => _accounts.FirstOrDefault(a => a.Handle == w)).FirstOrDefault(a => a != null)
                    ?? _accounts.FirstOrDefault();

            // Raise fires here, but no handler can be attached yet, so nothing is notified.
            UseNow();
        }

        /// <summary>Something about the entry changed; read the rest again.</summary>
        public event Action Changed;

        public CultureInfo Culture { get; set; }

        public IReadOnlyList<AccountChoice> Accounts { get { return _accounts; } }

        /// <summary>
        /// The account the entry is for; whatever the caller named first when it exists.
        /// </summary>
        /// <value>The account that is chosen, or <c>null</c> when there is none.</value>
        public AccountChoice SelectedAccount
        {
            get { return _account; }
            set
            {
                // Assigning the same instance again raises no Changed.
                if (ReferenceEquals(_account, value))
                    return;
                _account = value;
                Raise();
            }
        }

        // -- the symbol: what you said about it, and where it came from ------------

        /// <summary>
        /// The symbol as it stands in the box.  Text that differs from the picked
        /// symbol stops counting as the one you picked.
        /// </summary>
        public string SymbolText
        {
            get { return _symbolText; }
            set
            {
                var text = value ?? "";
                if (text == _symbolText)
                    return;
                _symbolText = text;
                // The comparison ignores case and surrounding spaces, so retyping the picked
                // symbol in other case keeps the pick.
                if (!string.Equals(text.Trim(), _chosenSymbol, StringComparison.OrdinalIgnoreCase))
                {
                    // A pick answers the form once; editing afterwards asks again.
                    _chosenSymbol = "";

                    // An empty box has nothing more to offer.
                    if (_suggestions.Count > 0 && text.Trim().Length == 0)
                        _suggestions = new List<SymbolSuggestion>();
                }

                Raise();
            }
        }

        /// <summary>
        /// What would be saved: the box's text in upper case.  Empty while it is
        /// not a symbol, which is what the form means by not having one chosen.
        /// </summary>
        public string Symbol
        {
            get
            {
                var text = _symbolText.Trim();
                // Trimmed text that fits the shape is upper-cased, so " msft " saves as "MSFT".
                return SymbolShape.IsMatch(text) ? text.ToUpperInvariant() : "";
            }
        }

        /// <summary>
        /// Why the box is not right yet, or <c>null</c>.  Empty is not a complaint:
        /// the symbol is required, but there is nothing wrong with not knowing it yet.
        /// </summary>
        public string SymbolProblem
        {
            get
            {
                var text = _symbolText.Trim();
                // Null for an empty box; non-empty text outside the symbol shape gets the message.
                return text.Length == 0 || SymbolShape.IsMatch(text) ? null : "That is not a symbol.";
            }
        }

        /// <summary>What the box has been suggested, in the order to show it.</summary>
        public IReadOnlyList<SymbolSuggestion> Suggestions { get { return _suggestions; } }

        /// <summary>
        /// Asks for suggestions for whatever is in the box right now.  An answer is
        /// ignored if the box was edited or a symbol was picked while it was asking.
        /// </summary>
        public void AskForSuggestions()
        {
            var text = _symbolText.Trim();
            // No lookup for an empty or malformed box, or for text that already equals the picked
            // symbol.
            if (_lookup == null || text.Length == 0 || SymbolProblem != null || string.Equals(text, _chosenSymbol, StringComparison.OrdinalIgnoreCase))
                return;

            _lookup.Search(text, (asked, found) =>
            {
                // The answer is compared with the current box, not with what was asked, so a late
                // reply for older text is dropped.
                if (!string.Equals(asked, _symbolText.Trim(), StringComparison.OrdinalIgnoreCase))
                    return;                                    // edited while it was asking
                if (string.Equals(_symbolText.Trim(), _chosenSymbol, StringComparison.OrdinalIgnoreCase))
                    return;                                    // picked while it was asking

                // A null result clears the list; otherwise at most MaxSuggestions are kept, in the
                // lookup's order.
                _suggestions = (found ?? new List<SymbolSuggestion>()).Take(MaxSuggestions).ToList();
                Raise();
            });
        }

        /// <summary>
        /// The suggestion that was picked: what the box is set to and what is saved.
        /// Ignores an empty suggestion and one with no symbol.
        /// </summary>
        public void Choose(SymbolSuggestion suggestion)
        {
            if (suggestion == null || string.IsNullOrWhiteSpace(suggestion.Symbol))
                return;
            _chosenSymbol = suggestion.Symbol.Trim();
            // The box is set without going through SymbolText, so the pick is not cleared by its
            // own text.
            _symbolText = _chosenSymbol;
            _suggestions = new List<SymbolSuggestion>();
            Raise();
        }

        /// <summary>Forgets the suggestions, so a closed list is not reopened later.</summary>
        public void DismissSuggestions()
        {
            if (_suggestions.Count == 0)
                return;
            _suggestions = new List<SymbolSuggestion>();
            Raise();
        }

        private string _symbolText = "";

        /// <summary>True when this will be a buy, false when a short.</summary>
        public bool IsLong
        {
            get { return _isLong; }
            set
            {
                if (value == _isLong)
                    return;
                _isLong = value;
                Raise();
            }
        }

        /// <summary>
        /// The shares as they stand in the box.  Kept as the words you typed until
        /// asked, so half a number does not have to snap to something the moment it
        /// is written.
        /// </summary>
        public string SharesText
        {
            get { return _sharesText; }
            set
            {
                var text = value ?? "";
                if (text == _sharesText)
                    return;
                _sharesText = text;
                Raise();
            }
        }

        /// <summary>
        /// What those shares become: the size of the number, always above zero.
        /// Null while it is not a whole number other than zero.
        /// </summary>
        public int? Shares
        {
            get
            {
                // The culture's thousands separator is allowed, so in en-US "1,500" reads as 1500;
                // "-200" becomes 200 below.
                if (!int.TryParse(_sharesText.Trim(), NumberStyles.Integer | NumberStyles.AllowThousands, Culture, out int number))
                    return null;
                // Math.Abs cannot make this one positive.
                if (number == int.MinValue)
                    return null;
                // The sign is dropped: direction comes from IsLong, never from the share count.
                number = Math.Abs(number);
                if (number == 0)
                    return null;
                return number;
            }
        }

        /// <summary>Why the shares are not right yet, or <c>null</c>.</summary>
        public string SharesProblem
        {
            get
            {
                return _sharesText.Trim().Length == 0 || Shares != null ? null : "Shares are a whole number, 1 or more.";
            }
        }

        private string _sharesText = "";

        /// <summary>The price as written, kept as the words rather than snapped to a number on every keystroke.</summary>
        public string PriceText
        {
            get { return _priceText; }
            set
            {
                var text = value ?? "";
                if (text == _priceText)
                    return;
                _priceText = text;
                Raise();
            }
        }

        /// <summary>
        /// The price when it reads as one: a plain number above zero, in whatever way
        /// this culture writes one.  Null while it is not -- in particular while the
        /// box is empty, which is what the form means by not having chosen a price.
        /// </summary>
        public double? EntryPrice
        {
            get
            {
                // Currency signs and exponents are accepted in the culture's own format; NaN fails
                // the greater-than-zero test too.
                if (!double.TryParse(_priceText.Trim(), NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol, Culture, out double price))
                    return null;
                // A price of zero or less is refused.
                return price > 0 && !double.IsInfinity(price) ? price : (double?)null;
            }
        }

        /// <summary>Why the price is not right yet, or <c>null</c>.  Empty is not a complaint.</summary>
        public string PriceProblem
        {
            get { return _priceText.Trim().Length == 0 || EntryPrice != null ? null : "The price is a number above 0."; }
        }

        private string _priceText = "";
        private bool _isLong = true;

        // -- the moment the trade is considered entered ----------------------------

        /// <summary>The day, as it stands in the box.</summary>
        public string DateText
        {
            get { return _dateText; }
            set
            {
                var text = value ?? "";
                if (text == _dateText)
                    return;
                _dateText = text;
                Raise();
            }
        }

        /// <summary>The time of day, as it stands in the box.</summary>
        public string TimeText
        {
            get { return _timeText; }
            set
            {
                var text = value ?? "";
                if (text == _timeText)
                    return;
                _timeText = text;
                Raise();
            }
        }

        private DateTime? ParsedDate
        {
            get
            {
                // The time part of whatever the date box parses to is thrown away.
                return DateTime.TryParse(_dateText.Trim(), Culture, DateTimeStyles.None, out DateTime date)
                    ? date.Date
                    : (DateTime?)null;
            }
        }

        private DateTime? ParsedTime
        {
            get
            {
                // Only the time of day is used; any date the text also yields is ignored.
                return DateTime.TryParse(_timeText.Trim(), Culture, DateTimeStyles.None, out DateTime time)
                    ? time
                    : (DateTime?)null;
            }
        }

        /// <summary>
        /// The moment the trade is considered entered, or null while the day or the
        /// time does not read as one.  Built from the day and the time down to the
        /// second.
        /// </summary>
        public DateTime? EntryDate
        {
            get
            {
                var day = ParsedDate;
                var time = ParsedTime;
                if (day == null || time == null)
                    return null;
                // Milliseconds are dropped, and the result's Kind is always Unspecified.
                return new DateTime(day.Value.Year, day.Value.Month, day.Value.Day, time.Value.Hour, time.Value.Minute, time.Value.Second);
            }
        }

        /// <summary>Why the day is not right yet, or <c>null</c>.  Empty is not a complaint.</summary>
        public string DateProblem
        {
            get { return _dateText.Trim().Length == 0 || ParsedDate != null ? null : "That is not a date."; }
        }

        /// <summary>Why the time is not right yet, or <c>null</c>.</summary>
        public string TimeProblem
        {
            get { return _timeText.Trim().Length == 0 || ParsedTime != null ? null : "That is not a time."; }
        }

        /// <summary>The two boxes over again from now, for starting a quick entry over.</summary>
        public void UseNow()
        {
            var now = _now();
            // "d" and "T" are the culture's short date and long time patterns, which the parsers
            // above read back.
            _dateText = now.ToString("d", Culture);
            _timeText = now.ToString("T", Culture);
            Raise();
        }

        /// <summary>
        /// Moves the day by the given number of days, from the day the box holds (or
        /// from today, when it holds no day).
        /// </summary>
        public void StepDate(int days)
        {
            // An unreadable box steps from today, so -1 on bad text gives yesterday.
            var day = ParsedDate ?? _now().Date;
            _dateText = day.AddDays(days).ToString("d", Culture);
            Raise();
        }

        /// <summary>Moves the time of day by the given number of minutes.</summary>
        public void StepTime(int minutes)
        {
            // Stepping past midnight only wraps the time of day, because the date box is never
            // touched here.
            var time = ParsedTime ?? _now();
            _timeText = time.AddMinutes(minutes).ToString("T", Culture);
            Raise();
        }

        /// <summary>Today, the day the calendar is showing when the box says nothing.</summary>
        public DateTime Today { get { return _now().Date; } }

        /// <summary>
        /// The day the calendar should be showing: what the box holds when it holds a
        /// day, and today otherwise.
        /// </summary>
        /// <value>The day to point the expanded calendar at.</value>
        public DateTime CalendarDay { get { return ParsedDate ?? _now().Date; } }

        /// <summary>Whether the box holds a day at all.</summary>
        public bool HasDate { get { return ParsedDate != null; } }

        /// <summary>
        /// A day from the expanded calendar, for the day box to hold.  Only a day, so
        /// the time of day stays the one it was.
        /// </summary>
        public void PickDate(DateTime day)
        {
            _dateText = day.Date.ToString("d", Culture);
            Raise();
        }

        /// <summary>The time of day in spinner shape, whose hands run 0-23, 0-59 and 0-59.</summary>
        public TimeSpan PickerTime
        {
            get
            {
                var time = ParsedTime ?? _now();
                return new TimeSpan(time.Hour, time.Minute, time.Second);
            }
        }

        /// <summary>The spinner's reading stored on its own, so time only comes from the pickers.</summary>
        public void PickTime(int hour, int minute, int second)
        {
            if (hour < 0 || hour > 23)
                throw new ArgumentOutOfRangeException("hour");
            if (minute < 0 || minute > 59)
                throw new ArgumentOutOfRangeException("minute");
            if (second < 0 || second > 59)
                throw new ArgumentOutOfRangeException("second");
            // The fixed date only carries the time of day into the "T" format; it is never stored.
            _timeText = new DateTime(2000, 1, 1, hour, minute, second).ToString("T", Culture);
            Raise();
        }

        /// <summary>One problem to show, the earliest one; null when there is none.</summary>
        public string FirstProblem { get { return SymbolProblem ?? SharesProblem ?? PriceProblem ?? DateProblem ?? TimeProblem; } }

        /// <summary>
        /// Whether the whole entry reads as complete and right: what adding has to
        /// wait for, so no caller re-derives the shape and the two cannot disagree.
        /// </summary>
        public bool CanSave
        {
            // Needs every parsed value and an account, so an empty box blocks saving without
            // showing a message.
            get { return Symbol.Length > 0 && Shares != null && EntryPrice != null && EntryDate != null && _account != null; }
        }

        /// <summary>
        /// The entry the boxes read as, or nothing while it does not read as complete.
        /// </summary>
        public AddPositionEntry Entry()
        {
            // Null unless CanSave, which makes the Value reads below safe to use.
            return CanSave ? new AddPositionEntry
            {
                Account = _account.Handle,
                Symbol = Symbol,
                EntryPrice = EntryPrice.Value,
                EntryDate = EntryDate.Value,
                IsLong = (short)(_isLong ? 1 : 0),
                Shares = Shares.Value
            } : null;
        }

        private void Raise()
        {
            // The handler is copied first so an unsubscribe between the test and the call cannot
            // give a null call.
            var changed = Changed;
            if (changed != null)
                changed();
        }

        private List<SymbolSuggestion> _suggestions = new List<SymbolSuggestion>();
        private string _dateText;
        private string _timeText;

        private AccountChoice _account;

        /// <summary>The shape a symbol must have.</summary>
        private static readonly Regex SymbolShape = new Regex(@"^[A-Za-z0-9][A-Za-z0-9.\-/_]*$", RegexOptions.Compiled);
    }
}
