/*
 * Keeps at most one status window open at a time through the static _open reference. ShowFor
 * brings the existing window forward when the account is empty or matches, and otherwise tries to
 * close it and open one for the new account. The Closed handler clears _open, so a window that
 * refuses or fails to close stays the shown one. CloseOpen closes whatever window is current and
 * drops any exception.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CyleNia.TIProGUI;
using ModernTheme = CyleNia.TIProGUI.ModernTheme;
using EvvoTia.BrokeragePlusV2;
using MenuItem = System.Windows.Controls.MenuItem;
namespace EvvoTia.MoneyMachine
{
    internal sealed partial class TimoStatusWindow : Window
    {
        const int PlaysShown = 8;
        /// <summary>
        /// The single live window shared by all callers. ShowFor sets it and the window's Closed
        /// event resets it to null.
        /// </summary>
        static TimoStatusWindow _open;

        readonly Func<MoneyMachineSessionClass> _session;
        readonly Action _turnOff;
        readonly Action _turnOn;
        readonly Action _cancelStart;
        /// <summary>
        /// ShowFor matches this against a requested account case-insensitively, so "ABC" and "abc"
        /// reuse the same window.
        /// </summary>
        readonly string _account;
        TimoDayScore.Score _lastDayScore;
        const double MaxBoardChartHeight = 260;
        bool _showClosed;
        bool _showOrders;


        string _closedShown;
        string _ordersShown;
        DateTime? _lastScoreAt;
        CalrarelTape.Sample _lastScoreSample;
        int _scoreTurn;
        int _pausedTurn;
        double _lastScore;
        double _dayHigh;
        DateTime _dayHighDay;
        readonly bool _live;
        DateTime? _freshAt;
        DateTime? _freshAskedAt;
        const double FreshForSeconds = 5;
        const double FreshWaitSeconds = 10;
        readonly Func<List<TimoAccountSwitch.Choice>> _choices;
        readonly Action<string> _switchTo;
        readonly Action _openChoices;
        bool _asking;
        TimoSpeaker _voice;
        const int MoreSeats = 5;
        const int SeatAskEveryMinutes = 20;
        const double AskMinutesBeforeClose = 30;
        const double CloseOutMinutesBeforeClose = 6;
        TimoCloseChoice.Choice _closeChoice;
        bool _closeAskShown;
        /// <summary>
        /// Static, so these day markers outlive any one window and carry over when a window is
        /// closed and reopened.
        /// </summary>
        static string _askedCloseDay;
        static string _closedOutDay;
        static string _highlightsDay;
        static string _morningDay;
        TimoStudy.Result _shownStudy;
        DateTime _unwatchedAt;
        CornerAct? _cornerAct;
        bool _speechPaused;
        readonly double _sizeDollars;
        readonly MmEntryMode _mode;
        bool _replaying;
        List<TimoShow.Line> _showLines;
        object _showPrompt;
        TimoReplayClock _replayClock;
        bool _revealFinal;
        double _replayTotal;
        string _extremesShown;
        /// <summary>
        /// Volatile, so a write made on one thread is seen by reads on another without caching.
        /// </summary>
        static volatile bool _appClosing;
        const int SurfSeconds = 7;
        const int SurfHoldSeconds = 30;
        const int SurfIdleSeconds = 30;
        bool _surfing;
        bool _pausedRegularSurf;
        int _surfIndex;
        string _chartPick;
        bool _primed;
        bool _storyTold;
        static int _marketTurn;
        List<System.Collections.Generic.KeyValuePair<DateTime, string>> _beforeRestart;
        long _playsSeq;
        string _playsAccount;
        string _prevCall;
        string _shownSignature;

        public static void ShowFor(System.Windows.Forms.IWin32Window owner, string account, int sizeDollars,
            MmEntryMode mode, Func<MoneyMachineSessionClass> session, Action turnOff,
            bool live = false, Func<List<TimoAccountSwitch.Choice>> choices = null,
            Action<string> switchTo = null, Action openChoices = null, Action turnOn = null,
            Action cancelStart = null)
        {
            if (_open != null)
            {
                // An empty account means "show whatever is open", so it is treated like a matching
                // account.
                if (string.IsNullOrEmpty(account) ||
                    string.Equals(_open._account, account, StringComparison.OrdinalIgnoreCase))
                {
                    _open.Activate();
                    return;
                }
                CloseOpen();
                // Close can be cancelled by a Closing handler, or throw and be swallowed, and then
                // Closed never fires and _open stays set; the old window is reused rather than
                // stacking a second one.
                if (_open != null)
                {
                    _open.Activate();
                    return;
                }
            }
            // Reached only with no window open; without an account there is nothing to build.
            if (string.IsNullOrEmpty(account)) return;
            _open = new TimoStatusWindow(account, sizeDollars, mode, session, turnOff, live,
                choices, switchTo, openChoices, turnOn, cancelStart);
            // Clearing the reference on close lets the next ShowFor create a fresh window instead
            // of activating a closed one.
            _open.Closed += (s, e) => _open = null;
            ModernTheme.ModernWindowHost.Show(_open, owner);
        }

        public static void CloseOpen()
        {
            // Any exception from Close is caught and dropped, so callers learn whether closing
            // worked only by checking _open afterwards.
            try { _open?.Close(); }
            catch (Exception e3) { e3.ToString(); }
        }
    }
}
