using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AlertV2;
using EvvoTia;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MarketMomentumV2;

// Readings from the shared momentum feed, subscribed on behalf of each owner
// that wants them.
public sealed class LiveMomentumSource : IMomentumSource, IDisposable
{
    readonly Func<IConnectionMaster> _connection;
    bool _waitingForConnection;
    bool _disposed;
    readonly HashSet<object> _owners = new HashSet<object>();

    public LiveMomentumSource(Func<IConnectionMaster> connection)
    {
        _connection = connection;
        MomentumFeed.Updated += OnUpdated;
        MomentumFeed.Empty += OnEmpty;
        MomentumFeed.Note += OnNote;
    }

    public MarketMomentum Latest => MomentumFeed.Latest;
    public double IntervalSeconds => MomentumFeed.IntervalSeconds;
    public bool WaitingForConnection => _waitingForConnection;

    // How long the feed has been silent, for a reading that came off the feed;
    // null for a sample reading or when there is no reading.
    public double? FeedSilentSeconds =>
        MomentumFeed.Latest is { Sample: false } ? MomentumFeed.SilentSeconds : (double?)null;

    // Whether the reading belongs to the feed's current subscription.
    public bool IsCurrent(MarketMomentum reading) => MomentumFeed.FromCurrentSubscription(reading);

    public event Action<MarketMomentum> Updated;
    public event Action Empty;
    public event Action<string> Note;

    public void Want(object owner, bool wanted)
    {
        if (_disposed || owner == null) return;
        IConnectionMaster connection = null;
        if (wanted)
        {
            // A failing connection lookup is treated as no connection; the owner is still
            // registered.
            try { connection = _connection == null ? null : _connection(); } catch (Exception) { connection = null; }
            _owners.Add(owner);
        }
        else _owners.Remove(owner);
        // Without a connection the owner is still registered, and the source
        // reports that it is waiting for one.
        _waitingForConnection = wanted && connection == null;
        // The feed is told even without a connection, so it keeps the owner's wish.
        MomentumFeed.Want(owner, wanted, connection);
    }

    void OnUpdated(MarketMomentum reading) => Updated?.Invoke(reading);
    void OnEmpty() => Empty?.Invoke();
    void OnNote(string text) => Note?.Invoke(text);

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        MomentumFeed.Updated -= OnUpdated;
        MomentumFeed.Empty -= OnEmpty;
        MomentumFeed.Note -= OnNote;
        // Copied first so the set is not changed while it is looped over; every owner still
        // registered is withdrawn from the shared feed.
        foreach (var owner in new List<object>(_owners)) MomentumFeed.Want(owner, false, null);
        _owners.Clear();
    }
}

// A source fed by hand, for tests and previews.
public sealed class ManualMomentumSource : IMomentumSource, IDisposable
{
    public MarketMomentum Latest { get; set; }
    public bool WaitingForConnection { get; set; }
    public double IntervalSeconds { get; set; } = 60;
    public double? FeedSilentSeconds { get; set; }
    public bool Current { get; set; } = true;
    /// <summary>
    /// Every reading counts as current unless a test sets Current to false.
    /// </summary>
    public bool IsCurrent(MarketMomentum reading) => Current;

    public event Action<MarketMomentum> Updated;
    public event Action Empty;
    public event Action<string> Note;

    /// <summary>
    /// How many distinct owners want readings; WantCalls counts every call, including ones with a
    /// null owner.
    /// </summary>
    public int Wanters => _owners.Count;
    public int WantCalls { get; private set; }

    readonly HashSet<object> _owners = new HashSet<object>();

    public void Want(object owner, bool wanted)
    {
        WantCalls++;
        if (owner == null) return;
        if (wanted) _owners.Add(owner); else _owners.Remove(owner);
    }

    public void Push(MarketMomentum reading)
    {
        Latest = reading;
        Updated?.Invoke(reading);
    }

    public void PushEmpty() => Empty?.Invoke();
    public void Say(string text) => Note?.Invoke(text);

    // A reading with the session, last 15 minutes and last 5 minutes windows.
    public static MarketMomentum Reading(double day, double fifteen, double five, DateTime asOf,
        string marketState = "regular", bool sample = false) => new MarketMomentum
        {
            AsOf = asOf, Received = asOf, MarketState = marketState, Sample = sample,
            Session = Split(day), Last15m = Split(fifteen), Last5m = Split(five)
        };

    /// <summary>
    /// The bearish share is always the rest of 100.
    /// </summary>
    public static MomentumWindow Split(double bullish, int highs = 0, int lows = 0) =>
        new MomentumWindow { BullishPercent = bullish, BearishPercent = 100 - bullish, NewHighs = highs, NewLows = lows };

    public void Dispose() => _owners.Clear();
}

// The status line and items for the dock corner's own context menu.
public sealed class MomentumDockChoices
{
    public MomentumDockChoices(string status, IReadOnlyList<DockMenuItem> items)
    {
        Status = status ?? "";
        Items = items ?? new List<DockMenuItem>();
    }

    public string Status { get; private set; }
    public IReadOnlyList<DockMenuItem> Items { get; private set; }
}
