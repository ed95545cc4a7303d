/*
 * Plain enumerations with hand-set values starting at zero, so default(T) and any unset field of
 * these types read as the first member: Info, Reset, StayOpen, Compact, One, Green, Stop,
 * NoLongerApplies, ProtectiveStop, Send, NothingToDo, Silent, Excitement, Fast or Top.
 */
namespace EvvoTia.BrokeragePlusV2
{
    public enum AccountCardSign
    {
        Info = 0,
        Warning = 1,
        Add = 2,
    }

    public enum AccountResetKind
    {
        Reset = 0,
        Emptied = 1,
    }

    public enum BPlusCloseChoice
    {
        StayOpen = 0,
        KeepConnected = 1,
        Disconnect = 2,
    }

    public enum BPlusLayout
    {
        Compact = 0,
        Medium = 1,
        Wide = 2,
    }

    public enum ChartFlattenPick
    {
        One = 0,
        None = 1,
        Several = 2,
    }

    public enum MmEntryMode
    {
        Green = 0,
        Blue = 1,
        Black = 2,
    }

    public enum MmExit
    {
        Stop = 0,
        Take = 1,
        Trail = 2,
        ReEntry = 3,
        TimeDecay = 4,
        Wave = 5,
    }

    /// <summary>
    /// MmLevel and MmExit share some member names but not numbers: MmExit.ReEntry is 3 while
    /// MmLevel.ReEntry is 7, and TimeDecay is 4 against 6, so casting one to the other through int
    /// does not carry the meaning across.
    /// </summary>
    public enum MmLevel
    {
        Stop = 0,
        TrailArm = 1,
        TrailDistance = 2,
        Take1 = 3,
        Take2 = 4,
        Take3 = 5,
        TimeDecay = 6,
        ReEntry = 7,
    }

    public enum OutageExitDropped
    {
        NoLongerApplies = 0,
        PositionGone = 1,
        EpisodeOver = 2,
    }

    public enum OutageExitKind
    {
        ProtectiveStop = 0,
        TrailingStop = 1,
        ProfitTake = 2,
        TimeDecay = 3,
        RaceRanking = 4,
        TradeWave = 5,
        MaxLoss = 6,
    }

    public enum OutageExitVerdict
    {
        Send = 0,
        Hold = 1,
        SendLate = 2,
        RebaseStop = 3,
        SendPastMaxLoss = 4,
        SkipLevel = 5,
        Suppress = 6,
    }

    public enum RapidActionOutcome
    {
        NothingToDo = 0,
        AlreadyPending = 1,
        Sent = 2,
        SentWithOrdersStillWorking = 3,
        Refused = 4,
        RefusedAfterCancels = 5,
    }

    /// <summary>
    /// The values rise from Silent at 0 to Alarm at 3, so a test such as severity &gt;= Warning
    /// picks Warning and Alarm.
    /// </summary>
    public enum RapidActionSeverity
    {
        Silent = 0,
        Note = 1,
        Warning = 2,
        Alarm = 3,
    }

    /// <summary>
    /// Declared internal, so unlike its neighbours it cannot appear in public signatures seen
    /// outside this assembly.
    /// </summary>
    internal enum RiskLineKind
    {
        Stop = 0,
        MaxLoss = 1,
        Take = 2,
        Breakeven = 3,
        TrailArm = 4,
        TrailBand = 5,
        TimeDecay = 6,
        ReEntry = 7,
    }

    public enum TimoStyle
    {
        Excitement = 0,
        Smart = 1,
    }

    public enum TradeWaveStyle
    {
        Fast = 0,
        Normal = 1,
        Slow = 2,
        Custom = 3,
    }

    public enum WaveBand
    {
        Top = 0,
        Bottom = 1,
    }
}
