using System.Collections.Generic;

namespace CyleNia.TIProGUI.OptionsV2
{
    /// <summary>
    /// What the Options window needs from the program: the live values, applying the edited
    /// ones, the lists to choose from, and the few actions the window offers. The main program
    /// implements it (OptionsV2World).
    /// </summary>
    public interface IOptionsWorld
    {
        /// <summary>The values in force now.</summary>
        OptionsValues Read();

        /// <summary>Applies the values that differ between before and after.</summary>
        ApplyReport Apply(OptionsValues before, OptionsValues after);

        /// <summary>Puts the AI trade size in force at once (before OK).</summary>
        void ApplyAiTradeSize(OptionsValues values);

        /// <summary>Puts the Money Machine trade size in force at once (before OK).</summary>
        void ApplyMoneyMachineSize(OptionsValues values);

        /// <summary>Puts back the sizes that were put in force early, when the window is cancelled.</summary>
        void RestoreTradeSizes(OptionsValues original, bool ai, bool moneyMachine);

        IReadOnlyList<ConnectionChoice> Connections { get; }

        IReadOnlyList<TimeZoneChoice> TimeZones { get; }

        IReadOnlyList<string> FontFamilies { get; }

        IReadOnlyList<string> DefaultHashtags { get; }

        IReadOnlyList<MonitorChoice> NotificationMonitors { get; }

        IReadOnlyList<QuickButtonSetup> DefaultButtons { get; }

        UpgradeStatus Upgrade { get; }

        int MoneyMachineDefaultSize { get; }

        /// <summary>The X (Twitter) set-up is offered.</summary>
        bool ShowXSetup { get; }

        string Phrase(string key, string fallback);

        /// <summary>Edits a quick button; null when cancelled.</summary>
        QuickButtonSetup EditQuickButton(string mode, QuickButtonSetup button);

        void OpenUpgradePage();

        void ConfigureX();

        void Log(string message);
    }
}
