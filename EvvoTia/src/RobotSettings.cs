/*
 * Stores user-scoped settings under the given settings key, holding the ConnectedBrokers string,
 * which defaults to "PAP".
 */
using System.Configuration;

namespace EvvoTia
{
    public sealed class RobotSettings : ApplicationSettingsBase
    {
        public RobotSettings(string settingsKey) : base(settingsKey)
        {
        }

        [UserScopedSetting]
        [DefaultSettingValue("PAP")]
        public string ConnectedBrokers
        {
            get => (string)this["ConnectedBrokers"];
            set => this["ConnectedBrokers"] = value;
        }
    }
}
