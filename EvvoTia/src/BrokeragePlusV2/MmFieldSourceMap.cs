using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Where each Money Machine risk level's value came from: "Auto" (the level follows its
    /// automatic rule, and presets may rewrite it) or "Custom" (the user set it, and it stays).
    /// A level not yet recorded is Auto until <see cref="Classify"/> records it from the settings.
    /// Saved as a small JSON document in the Brokerage+ settings.
    /// </summary>
    public sealed class MmFieldSourceMap
    {
        private const string Auto = "Auto";
        private const string Custom = "Custom";

        private readonly Dictionary<string, string> _sources;

        private MmFieldSourceMap(Dictionary<string, string> sources)
        {
            _sources = sources ?? new Dictionary<string, string>();
        }

        /// <summary>An empty map: every level counts as Auto.</summary>
        public static MmFieldSourceMap Empty()
        {
            return new MmFieldSourceMap(null);
        }

        /// <summary>Reads back what <see cref="ToJson"/> wrote; anything unreadable is an empty map.</summary>
        public static MmFieldSourceMap Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return Empty();
            try
            {
                return new MmFieldSourceMap(JsonConvert.DeserializeObject<Dictionary<string, string>>(json));
            }
            catch (Exception)
            {
                return Empty();
            }
        }

        /// <summary>A stable document: levels in ordinal order, so the same map always saves the same text.</summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(
                _sources.OrderBy(p => p.Key, StringComparer.Ordinal).ToDictionary(p => p.Key, p => p.Value));
        }

        /// <summary>True when the level follows its automatic rule (or has no source yet).</summary>
        public bool IsAuto(MmLevel level)
        {
            string source;
            return !_sources.TryGetValue(level.ToString(), out source) || source != Custom;
        }

        /// <summary>True when the user has set any level by hand.</summary>
        public bool AnyCustom
        {
            get { return _sources.Values.Any(v => v == Custom); }
        }

        public void SetCustom(MmLevel level)
        {
            _sources[level.ToString()] = Custom;
        }

        public void SetAuto(MmLevel level)
        {
            _sources[level.ToString()] = Auto;
        }

        /// <summary>Every level back to Auto.</summary>
        public void ResetAll()
        {
            foreach (MmLevel level in MmRiskFields.AllLevels)
                SetAuto(level);
        }

        /// <summary>
        /// Records a source for each level that has none yet, from the settings: a level holding
        /// its Auto value (or off) is Auto, any other value was set by hand. True when anything
        /// was recorded, so the caller can save.
        /// </summary>
        public bool Classify(MoneyMachineSettingsClass settings)
        {
            bool added = false;
            foreach (MmLevel level in MmRiskFields.AllLevels)
            {
                if (_sources.ContainsKey(level.ToString()))
                    continue;
                _sources[level.ToString()] = MmRiskAuto.LooksAuto(level, settings) ? Auto : Custom;
                added = true;
            }
            return added;
        }

        /// <summary>
        /// A setting was edited on the classic page: each level that property writes becomes
        /// Custom, unless the edit left it at its Auto value.
        /// </summary>
        public void NoteEdit(string property, MoneyMachineSettingsClass after)
        {
            foreach (MmLevel level in MmRiskFields.LevelsTouchedBy(property))
                _sources[level.ToString()] = MmRiskAuto.LooksAuto(level, after) ? Auto : Custom;
        }
    }
}
