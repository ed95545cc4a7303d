using EvvoTia.MoneyMachine.Ports;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// One strategy a running session trades: its settings, and the alert source feeding it
    /// (null for the session's own strategy and for top-list arms, which have their own list arm).
    /// </summary>
    public sealed class ArmedStrategy
    {
        public ArmedStrategy(MoneyMachineSettingsClass settings, IMoneyMachineAlertSource source)
        {
            Settings = settings;
            Source = source;
        }

        /// <summary>The strategy's settings.</summary>
        public MoneyMachineSettingsClass Settings { get; }

        /// <summary>Where the strategy's alert rows come from; null when the session feeds it itself.</summary>
        public IMoneyMachineAlertSource Source { get; }

        /// <summary>The name the session gives the arm; unique among its arms (see NameArm).</summary>
        public string Name { get; set; }

        /// <summary>
        /// The name the arm goes by before numbering: the rule name, else the source's
        /// description, else "Money Machine".
        /// </summary>
        public string DefaultName
        {
            get
            {
                string rule = (Settings?.RuleName ?? "").Replace("[FAKE STRATEGY]", "").Trim();
                if (rule.Length > 0)
                {
                    return rule;
                }
                return string.IsNullOrWhiteSpace(Source?.Description) ? "Money Machine" : Source.Description;
            }
        }

        public override string ToString()
        {
            return Name ?? DefaultName;
        }
    }
}
