/*
 * IMomentumSource hands out MarketMomentum readings through Latest and the Updated event, is
 * disposable, and Want takes an owner object and a flag; the two enums start at Columns and
 * Waiting.
 */
using System;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MarketMomentumV2
{
    public interface IMomentumSource : IDisposable
    {
        MarketMomentum Latest { get; }
        double IntervalSeconds { get; }
        bool WaitingForConnection { get; }
        double? FeedSilentSeconds { get; }
        bool IsCurrent(MarketMomentum reading);
        event Action<MarketMomentum> Updated;
        event Action Empty;
        event Action<string> Note;
        void Want(object owner, bool wanted);
    }

    public enum MomentumArrangement
    {
        Columns = 0,
        Rows = 1,
    }

    public enum MomentumState
    {
        Waiting = 0,
        Live = 1,
        Late = 2,
        Stale = 3,
        Quiet = 4,
        Resuming = 5,
        Sample = 6,
        Empty = 7,
    }
}
