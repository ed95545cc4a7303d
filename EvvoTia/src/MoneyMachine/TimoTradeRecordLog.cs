using System;
using System.IO;
using Newtonsoft.Json;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// Appends each trade record TIGmo writes, one JSON line per leg ("in" at the entry, "out"
    /// at the exit), to a day file beside its play log.
    /// </summary>
    internal static class TimoTradeRecordLog
    {
        private static readonly object Gate = new object();

        public static string PathFor(DateTime day)
        {
            return Path.Combine(TimoPlayLog.Folder(), "trades-" + day.ToString("yyyy-MM-dd") + ".jsonl");
        }

        public static void Write(TimoTradeRecord record, string leg)
        {
            if (record == null) return;
            try
            {
                string line = JsonConvert.SerializeObject(new { Leg = leg, At = DateTime.Now, Record = record });
                lock (Gate)
                {
                    File.AppendAllText(PathFor(DateTime.Today), line + Environment.NewLine);
                }
            }
            catch (Exception ex) { ex.ToString(); }
        }
    }
}
