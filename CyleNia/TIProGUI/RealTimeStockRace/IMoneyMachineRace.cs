using System;
using System.Collections.Generic;
using CyleNia.MiscSupport;

namespace CyleNia.TIProGUI.RealTimeStockRace
{
    /// <summary>
    /// A race window the Money Machine can enter from: it attaches to the race, reads the race's
    /// rows in order and starts or stops the race.
    /// </summary>
    public interface IMoneyMachineRace
    {
        /// <summary>The window's title.</summary>
        string Text { get; }

        /// <summary>The title without the race's running state.</summary>
        string BaseWindowTitle { get; }

        bool IsDisposed { get; }

        bool RaceRunning { get; }

        /// <summary>The race is playing a recording, not the market.</summary>
        bool Replaying { get; }

        /// <summary>A Money Machine may attach to this race.</summary>
        bool CanAttachToMoneyMachine { get; set; }

        bool AttachedToMoneyMachine { get; set; }

        /// <summary>Tells the race whether the Money Machine holds a symbol, to mark it; null for none.</summary>
        Func<string, bool> CheckRacePositionFunction { get; set; }

        /// <summary>The race's rows, leader first.</summary>
        List<RowData> GetSortedRaceData();

        /// <summary>Also fetches the values of this filter for every racer (the Money Machine's stop filter).</summary>
        void AlsoFetch(string filterCode);

        void EnableDisableLaunchMoneyMachineButton(bool enabled);

        /// <summary>Starts the race when stopped, stops it when running.</summary>
        void StartStopRaceClick();
    }
}
