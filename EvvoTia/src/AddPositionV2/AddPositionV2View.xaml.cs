/*
 * Binds a position-entry form to an AddPositionModel. Each control writes its value into the model
 * as it changes, and each Changed event from the model is pushed back into every control by
 * ApplyState. The _syncing flag stops those pushes from echoing back into the model as edits.
 * Symbol suggestions are requested after a 250 ms pause in typing and shown only while the symbol
 * field or its list holds keyboard focus. The calendar, time and account popups edit the model
 * through its own methods, so redraws follow from the model's Changed event. Until Attach supplies
 * a model, the handlers return without acting, and Dispose unhooks the model and the static theme
 * and font events.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CyleNia.TIProGUI.ModernTheme;
using CyleNia.TIProGUI.WatchlistV2;

namespace EvvoTia.AddPositionV2
{
    /// <summary>
    /// Form for entering one position: symbol with suggestions, side, shares,
    /// price, entry date and time, and account.
    /// </summary>
    public partial class AddPositionV2View : UserControl, IDisposable
    {
        /// <summary>
        /// Null until Attach and again after Detach; every handler checks it before touching the
        /// model.
        /// </summary>
        private AddPositionModel _model;
        /// <summary>
        /// True while the view itself is writing into controls. Their change handlers then skip
        /// writing back, so a push from the model does not turn into a fresh edit and loop through
        /// Changed again.
        /// </summary>
        private bool _syncing;
        private bool _disposed;
        /// <summary>
        /// Debounces suggestion requests: each keystroke restarts the timer, so typing four letters
        /// quickly leads to one AskForSuggestions call, 250 ms after the last key.
        /// </summary>
        private readonly DispatcherTimer _suggestTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        /// <summary>
        /// Carries true from the Save button and false from Cancel or from Escape when no popup is
        /// open.
        /// </summary>
        public event Action<bool> CloseRequested;

        public AddPositionV2View()
        {
            InitializeComponent();
            ModernThemeService.Register(Resources);
            ModernFontService.Register(Resources);
            // Unregistering before registering keeps a view that is unloaded and loaded again from
            // being registered twice. Focus is posted at Input priority so it runs after the
            // control has been laid out and rendered.
            Loaded += (s, e) =>
            {
                // Adopt the app theme as soon as we are on screen.
                ModernThemeService.Unregister(Resources);
                ModernThemeService.Register(Resources);
                ModernFontService.Unregister(Resources);
                ModernFontService.Register(Resources);
                RefreshColors();
                ApplyFont();
                Dispatcher.BeginInvoke(new Action(() => { if (!_disposed) SymbolBox.Focus(); }),
                    DispatcherPriority.Input);
            };
            Unloaded += (s, e) =>
            {
                ModernThemeService.Unregister(Resources);
                ModernFontService.Unregister(Resources);
            };
            ModernThemeService.Changed += OnThemeChanged;
            ModernFontService.Changed += OnFontChanged;
            PreviewKeyDown += OnPreviewKeyDown;

            // Stopping on the first tick makes each pause in typing yield a single request.
            _suggestTimer.Tick += (s, e) =>
            {
                _suggestTimer.Stop();
                if (_model != null) _model.AskForSuggestions();
            };

            // Skipped while ApplyState is writing the model's text back, so only user typing
            // restarts the timer.
            SymbolBox.TextChanged += (s, e) =>
            {
                if (_syncing || _model == null) return;
                _model.SymbolText = SymbolBox.Text;
                _suggestTimer.Stop();
                _suggestTimer.Start();
            };
            SymbolBox.LostKeyboardFocus += (s, e) =>
            {
                // Keyboard focus moves after this event, so wait for it to settle.
                if (SuggestList.IsKeyboardFocusWithin || SuggestPopup.IsKeyboardFocusWithin) return;
                // Background priority runs after input work, by the time the new focus owner is
                // set. Suggestions are dismissed only if focus ended up outside both the field and
                // the list.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_disposed || _model == null) return;
                    if (!SymbolBox.IsKeyboardFocusWithin && !SuggestList.IsKeyboardFocusWithin)
                        _model.DismissSuggestions();
                }), DispatcherPriority.Background);
            };
            // The mouse lands on an inner element of the item, so the parent walk finds the
            // ListBoxItem and its bound suggestion. A click on empty list space finds no item and
            // does nothing.
            SuggestList.PreviewMouseLeftButtonUp += (s, e) =>
            {
                var item = FindParent<ListBoxItem>(e.OriginalSource as DependencyObject);
                if (item != null) ChooseSuggestion(item.DataContext as SymbolSuggestion);
            };
            SuggestList.PreviewKeyDown += (s, e) =>
            {
                // With nothing selected, SelectedItem is null and ChooseSuggestion returns without
                // acting.
                if (e.Key == Key.Return)
                {
                    e.Handled = true;
                    ChooseSuggestion(SuggestList.SelectedItem as SymbolSuggestion);
                }
                else if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    if (_model != null) _model.DismissSuggestions();
                    SymbolBox.Focus();
                }
            };

            // Every control feeds the model the moment it changes - nothing has
            // to remember to push values anywhere.
            LongRadio.Checked += (s, e) => { if (!_syncing && _model != null) _model.IsLong = true; };
            ShortRadio.Checked += (s, e) => { if (!_syncing && _model != null) _model.IsLong = false; };
            SharesBox.TextChanged += (s, e) => { if (!_syncing && _model != null) _model.SharesText = SharesBox.Text; };
            PriceBox.TextChanged += (s, e) => { if (!_syncing && _model != null) _model.PriceText = PriceBox.Text; };
            DateBox.TextChanged += (s, e) => { if (!_syncing && _model != null) _model.DateText = DateBox.Text; };
            TimeBox.TextChanged += (s, e) => { if (!_syncing && _model != null) _model.TimeText = TimeBox.Text; };

            // Up and down step the date and the time; with Shift the time
            // takes steps of sixty.
            DateBox.PreviewKeyDown += (s, e) =>
            {
                if (_model == null) return;
                if (e.Key == Key.Up) { e.Handled = true; _model.StepDate(1); }
                else if (e.Key == Key.Down) { e.Handled = true; _model.StepDate(-1); }
            };
            TimeBox.PreviewKeyDown += (s, e) =>
            {
                if (_model == null) return;
                // Shift+Up, for example, calls StepTime(60) and plain Up calls StepTime(1).
                var step = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? 60 : 1;
                if (e.Key == Key.Up) { e.Handled = true; _model.StepTime(step); }
                else if (e.Key == Key.Down) { e.Handled = true; _model.StepTime(-step); }
            };

            NowButton.Click += (s, e) => { if (_model != null) _model.UseNow(); };
            // A click arriving within 250 ms of the popup closing is taken as the click that
            // closed it and is ignored.
            CalendarButton.Click += (s, e) => { if (!JustClosed(_calendarClosedAt)) OpenCalendar(); };
            ClockButton.Click += (s, e) => { if (!JustClosed(_timeClosedAt)) OpenTimePicker(); };
            // Remember when a popup closed, so the click that closed it does not
            // reopen it through its button.
            CalendarPopup.Closed += (s, e) => { _calendarClosedAt = Environment.TickCount; };
            TimePopup.Closed += (s, e) => { _timeClosedAt = Environment.TickCount; };
            // A second key handler on the same box; it opens the picker on F4 or Alt+Down, while
            // the earlier one handles Up and Down.
            DateBox.PreviewKeyDown += (s, e) =>
            {
                if (IsOpenKey(e)) { e.Handled = true; OpenCalendar(); }
            };
            TimeBox.PreviewKeyDown += (s, e) =>
            {
                if (IsOpenKey(e)) { e.Handled = true; OpenTimePicker(); }
            };
            // These change only the page shown, not the model's date, and DrawCalendar keeps that
            // page until the model's calendar day itself changes.
            PrevMonthButton.Click += (s, e) => ShowMonth(EntryPickerMath.StepMonth(_shownMonth, -1));
            NextMonthButton.Click += (s, e) => ShowMonth(EntryPickerMath.StepMonth(_shownMonth, 1));
            TodayButton.Click += (s, e) => { if (_model != null) PickDay(_model.Today); };
            CalendarPanel.PreviewKeyDown += OnCalendarKey;
            // All four time columns share handlers; a selection made by the view while _syncing is
            // set is not read back into the model.
            foreach (var list in new[] { HourList, MinuteList, SecondList, HalfList })
            {
                list.SelectionChanged += (s, e) => { if (!_syncing) TakeTimeFromColumns(); };
                list.PreviewKeyDown += (s, e) =>
                {
                    // Picking a time most often ends the action, so Enter in a
                    // column takes it and hands keyboard back to the time field.
                    if (e.Key == Key.Return) { e.Handled = true; TimePopup.IsOpen = false; TimeBox.Focus(); }
                };
            }

            // Does nothing when there are no accounts. It preselects the model's account in the
            // list, toggles the popup, and moves focus into the list only if the popup ended up
            // open.
            AccountButton.Click += (s, e) =>
            {
                if (_model == null || _model.Accounts.Count == 0) return;
                AccountList.SelectedItem = _model.SelectedAccount;
                AccountPopup.IsOpen = !AccountPopup.IsOpen;
                if (AccountPopup.IsOpen)
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!_disposed && AccountPopup.IsOpen) AccountList.Focus();
                    }), DispatcherPriority.Input);
            };
            AccountList.SelectionChanged += (s, e) =>
            {
                if (_syncing || _model == null) return;
                // Ignores a cleared selection; a real pick sets the model's account, closes the
                // popup and returns focus to the button.
                if (!(AccountList.SelectedItem is AccountChoice choice)) return;
                _model.SelectedAccount = choice;
                AccountPopup.IsOpen = false;
                AccountButton.Focus();
            };
            AccountList.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Return)
                {
                    e.Handled = true;
                    AccountPopup.IsOpen = false;
                    AccountButton.Focus();
                }
                else if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    AccountPopup.IsOpen = false;
                    AccountButton.Focus();
                }
            };

            // CanSave is checked again here, not only through the button's enabled state set in
            // ApplyState.
            SaveButton.Click += (s, e) => { if (_model != null && _model.CanSave) CloseRequested?.Invoke(true); };
            CancelButton.Click += (s, e) => CloseRequested?.Invoke(false);
        }

        public AddPositionModel Model { get { return _model; } }

        /// <summary>
        /// Throws on null and returns at once for the model already attached, so its Changed event
        /// is never subscribed twice. Any previous model is detached first, then the new one is
        /// hooked up and its state pushed into the controls.
        /// </summary>
        public void Attach(AddPositionModel model)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (model == _model) return;
            Detach();
            _model = model;
            _model.Changed += OnModelChanged;
            AccountList.ItemsSource = _model.Accounts;
            ApplyState();
        }

        /// <summary>
        /// Unsubscribes and clears the account list so the old model no longer drives this view;
        /// safe to call with no model attached.
        /// </summary>
        private void Detach()
        {
            if (_model == null) return;
            _model.Changed -= OnModelChanged;
            AccountList.ItemsSource = null;
            _model = null;
        }

        /// <summary>
        /// Runs only once. It stops the timer, closes the calendar and time popups, and removes
        /// this view from the static theme and font services, whose events would otherwise keep a
        /// reference to it.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _suggestTimer.Stop();
            CalendarPopup.IsOpen = false;
            TimePopup.IsOpen = false;
            Detach();
            ModernThemeService.Changed -= OnThemeChanged;
            ModernThemeService.Unregister(Resources);
            ModernFontService.Changed -= OnFontChanged;
            ModernFontService.Unregister(Resources);
        }

        /// <summary>
        /// A Changed event that arrives after Dispose is ignored.
        /// </summary>
        private void OnModelChanged()
        {
            if (!_disposed) ApplyState();
        }

        /// <summary>
        /// After the model takes the suggestion, focus goes back to the field with the caret at the
        /// end so typing can continue after the chosen symbol.
        /// </summary>
        private void ChooseSuggestion(SymbolSuggestion suggestion)
        {
            if (_model == null || suggestion == null) return;
            _model.Choose(suggestion);
            SymbolBox.Focus();
            SymbolBox.CaretIndex = SymbolBox.Text.Length;
        }

        /// <summary>
        /// Pushes the whole model into the controls. The previous _syncing value is restored rather
        /// than cleared, so a call nested inside another synced write does not end that write's
        /// guard early.
        /// </summary>
        private void ApplyState()
        {
            var m = _model;
            if (m == null) return;
            var old = _syncing;
            _syncing = true;
            try
            {
                // Text is assigned only when it differs, so a field the user is typing in keeps
                // its caret. When it is replaced, the caret is moved to the end.
                if (SymbolBox.Text != m.SymbolText)
                {
                    SymbolBox.Text = m.SymbolText;
                    SymbolBox.CaretIndex = SymbolBox.Text.Length;
                }
                if (SharesBox.Text != m.SharesText) SharesBox.Text = m.SharesText;
                if (PriceBox.Text != m.PriceText) PriceBox.Text = m.PriceText;
                if (DateBox.Text != m.DateText) DateBox.Text = m.DateText;
                if (TimeBox.Text != m.TimeText) TimeBox.Text = m.TimeText;
                LongRadio.IsChecked = m.IsLong;
                ShortRadio.IsChecked = !m.IsLong;
                SuggestList.ItemsSource = m.Suggestions;
                AccountList.SelectedItem = m.SelectedAccount;
            }
            finally { _syncing = old; }

            // Only while the field has the keyboard - a suggestion cannot
            // outlive the focus that summoned it.
            bool open = m.Suggestions.Count > 0
                && (SymbolBox.IsKeyboardFocusWithin || SuggestList.IsKeyboardFocusWithin);
            // The popup state is touched only when it has to change, which avoids redundant open
            // or close calls on every model change.
            if (SuggestPopup.IsOpen != open) SuggestPopup.IsOpen = open;

            // The button shows the chosen account's label, or explains that there is nothing to
            // choose or that a choice is still needed. It is disabled when the list is empty.
            AccountButton.Content = m.SelectedAccount != null
                ? m.SelectedAccount.Label
                : (m.Accounts.Count == 0 ? "No simulated account" : "Choose an account");
            AccountButton.IsEnabled = m.Accounts.Count > 0;

            // A null FirstProblem becomes empty text, which collapses the message line.
            ProblemText.Text = m.FirstProblem ?? "";
            ProblemText.Visibility = ProblemText.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            Mark(SymbolBox, m.SymbolProblem != null);
            Mark(SharesBox, m.SharesProblem != null);
            Mark(PriceBox, m.PriceProblem != null);
            Mark(DateBox, m.DateProblem != null);
            Mark(TimeBox, m.TimeProblem != null);

            SaveButton.IsEnabled = m.CanSave;

            // Keep a calendar page already drawn and the time columns in step
            // with the model.
            if (DayGrid.ItemsSource != null) DrawCalendar();
            // SelectTimeColumns returns early until the time columns have been filled by opening
            // the time picker once.
            SelectTimeColumns();
        }

        // ----- calendar and time pickers --------------------------------

        // The month on the calendar page and the day that page was drawn for.
        private DateTime _shownMonth;
        private DateTime? _pageFor;
        /// <summary>
        /// Environment.TickCount values taken when each popup last closed; 0 means it has not
        /// closed yet, and JustClosed treats that as not recent.
        /// </summary>
        private int _calendarClosedAt;
        private int _timeClosedAt;

        /// <summary>The month the calendar page is showing.</summary>
        public DateTime ShownMonth { get { return _shownMonth; } }

        /// <summary>
        /// Closes the time popup first, so at most one picker is open. Clearing _pageFor makes
        /// DrawCalendar jump to the month of the model's day on every opening, and focus moves into
        /// the panel once it is shown.
        /// </summary>
        public void OpenCalendar()
        {
            if (_model == null) return;
            TimePopup.IsOpen = false;
            _pageFor = null;
            DrawCalendar();
            CalendarPopup.IsOpen = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_disposed && CalendarPopup.IsOpen) CalendarPanel.Focus();
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// The shown month follows the model's day only when that day differs from the one the page
        /// was drawn for. Browsing with the month buttons therefore survives model changes that
        /// leave the day alone.
        /// </summary>
        private void DrawCalendar()
        {
            var m = _model;
            if (m == null) return;
            var day = m.CalendarDay;
            if (_pageFor != day)
            {
                _pageFor = day;
                _shownMonth = EntryPickerMath.MonthOf(day);
            }
            ShowMonth(_shownMonth);
        }

        /// <summary>
        /// Normalises the month, then builds the title, weekday headers and day grid from the
        /// model's culture and its first day of the week. Today is always passed in, but the picked
        /// day is marked only when the model has a date.
        /// </summary>
        private void ShowMonth(DateTime month)
        {
            var m = _model;
            if (m == null) return;
            _shownMonth = EntryPickerMath.MonthOf(month);
            var culture = m.Culture;
            var first = culture.DateTimeFormat.FirstDayOfWeek;
            MonthTitle.Text = _shownMonth.ToString("Y", culture);
            WeekdayHeads.ItemsSource = EntryPickerMath.WeekdayHeads(culture, first);
            DayGrid.ItemsSource = EntryPickerMath.Page(_shownMonth, first, m.Today,
                m.HasDate ? m.CalendarDay : (DateTime?)null, culture);
        }

        /// <summary>Each day button carries its date in its Tag.</summary>
        private void Day_Click(object sender, RoutedEventArgs e)
        {
            // A sender whose Tag is not a DateTime is ignored.
            var day = (sender as FrameworkElement)?.Tag;
            if (day is DateTime date) PickDay(date);
        }

        /// <summary>
        /// Sets the model's date, closes the popup and returns focus to the date field with the
        /// caret at the end.
        /// </summary>
        private void PickDay(DateTime day)
        {
            if (_model == null) return;
            _model.PickDate(day);
            CalendarPopup.IsOpen = false;
            DateBox.Focus();
            DateBox.CaretIndex = DateBox.Text.Length;
        }

        /// <summary>
        /// Arrows move the model's date by one day or one week, Page Up and Page Down by one month,
        /// and Home jumps to today. Enter takes the current day and closes; any other key is left
        /// unhandled.
        /// </summary>
        private void OnCalendarKey(object sender, KeyEventArgs e)
        {
            var m = _model;
            if (m == null) return;
            var day = m.CalendarDay;
            DateTime? moved = null;
            switch (e.Key)
            {
                case Key.Left: moved = day.AddDays(-1); break;
                case Key.Right: moved = day.AddDays(1); break;
                case Key.Up: moved = day.AddDays(-7); break;
                case Key.Down: moved = day.AddDays(7); break;
                case Key.Prior: moved = day.AddMonths(-1); break;
                case Key.Next: moved = day.AddMonths(1); break;
                case Key.Home: moved = m.Today; break;
                case Key.Return: e.Handled = true; PickDay(day); return;
                default: return;
            }
            e.Handled = true;
            // The popup stays open; the model's Changed event runs ApplyState, which redraws the
            // page around the moved day.
            m.PickDate(moved.Value);
        }

        /// <summary>Fills the columns for a 12 hour clock with AM/PM or a 24 hour one, and shows seconds only where the culture's long time pattern has them.</summary>
        public void OpenTimePicker()
        {
            // The columns are rebuilt on each opening so they follow the model's current culture.
            // Scrolling and focus are deferred until the popup's lists exist; Math.Max makes focus
            // go to the first hour when none is selected.
            if (_model == null) return;
            CalendarPopup.IsOpen = false;
            FillTimeColumns();
            SelectTimeColumns();
            TimePopup.IsOpen = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_disposed || !TimePopup.IsOpen) return;
                foreach (var list in new[] { HourList, MinuteList, SecondList, HalfList })
                    if (list.SelectedItem != null) list.ScrollIntoView(list.SelectedItem);
                (HourList.ItemContainerGenerator.ContainerFromIndex(
                    Math.Max(0, HourList.SelectedIndex)) as ListBoxItem)?.Focus();
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Set by FillTimeColumns and read when mapping between column indexes and hours; false
        /// until the picker is first filled.
        /// </summary>
        private bool _24Hour;

        /// <summary>
        /// A 24-hour culture gets hours 00 to 23; otherwise twelve entries come from
        /// EntryPickerMath.ClockHour. The minute and second columns share one array of 00 to 59. An
        /// empty AM or PM designator falls back to "AM" or "PM".
        /// </summary>
        private void FillTimeColumns()
        {
            var culture = _model.Culture;
            _24Hour = EntryPickerMath.Uses24Hour(culture);
            var hours = new string[_24Hour ? 24 : 12];
            for (int i = 0; i < hours.Length; i++)
                hours[i] = _24Hour ? i.ToString("00") : EntryPickerMath.ClockHour(i).ToString();
            var units = new string[60];
            for (int i = 0; i < 60; i++) units[i] = i.ToString("00");
            bool old = _syncing;
            _syncing = true;
            try
            {
                HourList.ItemsSource = hours;
                MinuteList.ItemsSource = units;
                SecondList.ItemsSource = units;
                string am = culture.DateTimeFormat.AMDesignator;
                string pm = culture.DateTimeFormat.PMDesignator;
                HalfList.ItemsSource = new[]
                {
                    string.IsNullOrEmpty(am) ? "AM" : am,
                    string.IsNullOrEmpty(pm) ? "PM" : pm,
                };
            }
            finally { _syncing = old; }
            // The seconds column shows only if the long time pattern contains an 's', as in
            // "h:mm:ss tt"; with "HH:mm" it is collapsed.
            var pattern = culture.DateTimeFormat.LongTimePattern ?? "";
            SecondList.Visibility = pattern.IndexOf('s') >= 0 ? Visibility.Visible : Visibility.Collapsed;
            HalfList.Visibility = _24Hour ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>Selects the column entries that match the model's time.</summary>
        private void SelectTimeColumns()
        {
            if (_model == null || HourList.ItemsSource == null) return;
            var time = _model.PickerTime;
            bool old = _syncing;
            _syncing = true;
            try
            {
                // With a 12-hour clock, 15:30:05 selects hour index 3, minute 30, second 5 and
                // half index 1, while 09:00:00 selects half index 0.
                HourList.SelectedIndex = _24Hour ? time.Hours : time.Hours % 12;
                MinuteList.SelectedIndex = time.Minutes;
                SecondList.SelectedIndex = time.Seconds;
                HalfList.SelectedIndex = time.Hours >= 12 ? 1 : 0;
            }
            finally { _syncing = old; }
        }

        /// <summary>
        /// Waits until both an hour and a minute are selected. In 12-hour mode the hour index goes
        /// back through ClockHour and HourOfDay with the half column as the PM flag. When the
        /// seconds column is hidden, the model's current seconds are kept.
        /// </summary>
        private void TakeTimeFromColumns()
        {
            if (_model == null || HourList.SelectedIndex < 0 || MinuteList.SelectedIndex < 0) return;
            var t = _model.PickerTime;
            int hour = _24Hour
                ? HourList.SelectedIndex
                : EntryPickerMath.HourOfDay(EntryPickerMath.ClockHour(HourList.SelectedIndex),
                    HalfList.SelectedIndex == 1);
            int second = SecondList.Visibility == Visibility.Visible && SecondList.SelectedIndex >= 0
                ? SecondList.SelectedIndex : t.Seconds;
            _model.PickTime(hour, MinuteList.SelectedIndex, second);
        }

        /// <summary>F4 and Alt+Down, what comboboxes use - neither is text input.</summary>
        private static bool IsOpenKey(KeyEventArgs e)
        {
            // Alt+Down reaches WPF as Key.System with the real key in SystemKey, which is why both
            // are tested.
            return e.Key == Key.F4
                || (e.Key == Key.System && e.SystemKey == Key.Down && (Keyboard.Modifiers & ModifierKeys.Alt) != 0);
        }

        /// <summary>A click on the button that closed the picker should not reopen it.</summary>
        private static bool JustClosed(int closedAt)
        {
            // If a popup closed at tick 1000 and the button click arrives at tick 1100, the 100 ms
            // gap is under 250 and the click is ignored.
            return closedAt != 0 && Environment.TickCount - closedAt < 250;
        }

        /// <summary>
        /// A field with a problem gets the theme's LossBrush border. Clearing the local value
        /// restores whatever border the style supplies.
        /// </summary>
        private void Mark(TextBox box, bool bad)
        {
            if (bad) box.BorderBrush = (Brush)FindResource("LossBrush");
            else box.ClearValue(Control.BorderBrushProperty);
        }

        /// <summary>
        /// Visual and Visual3D elements are walked through the visual tree; other elements, such as
        /// text content, are walked through the logical tree. Returns null when no ancestor of type
        /// T exists.
        /// </summary>
        private static T FindParent<T>(DependencyObject from) where T : DependencyObject
        {
            while (from != null && !(from is T))
                from = from is System.Windows.Media.Visual || from is System.Windows.Media.Media3D.Visual3D
                    ? System.Windows.Media.VisualTreeHelper.GetParent(from)
                    : LogicalTreeHelper.GetParent(from);
            return from as T;
        }

        /// <summary>
        /// Escape closes only one open popup, checked in the order suggestions, account, calendar
        /// and time, and returns focus to that popup's field. With none open, Escape cancels the
        /// form.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                if (SuggestPopup.IsOpen)
                {
                    if (_model != null) _model.DismissSuggestions();
                    SymbolBox.Focus();
                }
                else if (AccountPopup.IsOpen)
                {
                    AccountPopup.IsOpen = false;
                    AccountButton.Focus();
                }
                else if (CalendarPopup.IsOpen)
                {
                    CalendarPopup.IsOpen = false;
                    DateBox.Focus();
                }
                else if (TimePopup.IsOpen)
                {
                    TimePopup.IsOpen = false;
                    TimeBox.Focus();
                }
                else CloseRequested?.Invoke(false);
            }
            else if (e.Key == Key.Down && SymbolBox.IsKeyboardFocused
                && SuggestPopup.IsOpen && SuggestList.Items.Count > 0)
            {
                // The conventional move from the symbol field into its list.
                e.Handled = true;
                // The first suggestion is selected and its container focused; the container can be
                // null if it has not been generated yet, and then focus stays put.
                SuggestList.SelectedIndex = 0;
                (SuggestList.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem)?.Focus();
            }
            else if (e.Key == Key.Return && SymbolBox.IsKeyboardFocused
                && SuggestPopup.IsOpen && SuggestList.SelectedItem != null)
            {
                // Enter in the symbol field takes the highlighted suggestion without the user
                // leaving the field.
                e.Handled = true;
                ChooseSuggestion(SuggestList.SelectedItem as SymbolSuggestion);
            }
        }

        /// <summary>
        /// Posted to the dispatcher so the refresh runs on the view's thread after the current
        /// work, and skipped once disposed.
        /// </summary>
        private void OnThemeChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => { if (!_disposed) RefreshColors(); }));
        }

        /// <summary>
        /// Raises ColorsChanged so a hosting window can redraw, if one has subscribed.
        /// </summary>
        private void RefreshColors()
        {
            var handler = ColorsChanged;
            if (handler != null) handler();
        }

        /// <summary>Raised when the theme changes, so a window hosting this view can redraw.</summary>
        public event Action ColorsChanged;

        /// <summary>The palette registered for this view.</summary>
        public ModernPalette ThemePalette { get { return ModernThemeService.PaletteFor(Resources); } }

        /// <summary>The theme's background as a GDI color.</summary>
        public System.Drawing.Color BackgroundColor
        {
            get
            {
                // The alpha channel is dropped. When the palette has no solid brush under
                // "BgBrush", a fixed RGB value is returned.
                var brush = ThemePalette["BgBrush"] as SolidColorBrush;
                return brush != null
                    ? System.Drawing.Color.FromArgb(brush.Color.R, brush.Color.G, brush.Color.B)
                    : System.Drawing.Color.FromArgb(5, 8, 11);
            }
        }

        /// <summary>
        /// Queued the same way as theme changes and skipped after Dispose.
        /// </summary>
        private void OnFontChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => { if (!_disposed) ApplyFont(); }));
        }

        /// <summary>
        /// Sets the small font to an 11 pixel design size, scaled by the app's
        /// font scale.
        /// </summary>
        private void ApplyFont()
        {
            // A scale of 1.25 gives 13.75; a missing, non-double or non-positive scale falls back
            // to 1, which gives 11.
            var scale = Resources["AppFontScale"] is double value && value > 0 ? value : 1;
            Resources["Ap.SmallFont"] = 11 * scale;
        }
    }
}
