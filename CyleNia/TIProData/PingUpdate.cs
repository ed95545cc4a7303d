using System;

namespace CyleNia.TIProData
{
    /// <summary>Raised by the PingManager with the round-trip time of each answered ping. Runs off the UI thread.</summary>
    public delegate void PingUpdate(TimeSpan pingTime);
}
