using System;
using System.IO;
using Newtonsoft.Json;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// Keeps TIGmo's tuning in tuning.json beside its play log, and loads it into
    /// TimoTuning.Current once.
    /// </summary>
    internal static class TimoTuningStore
    {
        private static readonly object Gate = new object();
        private static bool _loaded;

        public static string PathFor()
        {
            return Path.Combine(TimoPlayLog.Folder(), "tuning.json");
        }

        /// <summary>Loads the saved tuning the first time it is asked for; a missing or bad file keeps the defaults.</summary>
        public static void EnsureLoaded()
        {
            lock (Gate)
            {
                if (_loaded) return;
                _loaded = true;
                try
                {
                    string path = PathFor();
                    if (!File.Exists(path)) return;
                    TimoTuning saved = TimoTuning.Defaults();
                    JsonConvert.PopulateObject(File.ReadAllText(path), saved);
                    TimoTuning.Current = saved;
                }
                catch (Exception ex) { ex.ToString(); }
            }
        }
    }
}
