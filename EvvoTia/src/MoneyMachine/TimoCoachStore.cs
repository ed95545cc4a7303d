/*
 * Stores coaching records as newline-delimited JSON in the play-log folder and reads back the
 * records for one day. Append writes each record as a single line under a static lock, while Day
 * reads the whole file without that lock and keeps only records whose day field matches the
 * requested date. Errors are swallowed in both directions, so a failed append writes nothing and a
 * failed read returns an empty or partial list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>The day's coaching, one record per line beside the play log:
    /// survives a restart, a torn line costs only itself, and appends share
    /// one gate.</summary>
    internal static class TimoCoachStore
    {
        /// <summary>
        /// Serializes appends within this process only; Day never takes it.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Null properties are left out of each line, so they come back at their default values
        /// when the line is read.
        /// </summary>
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
        };

        public static string PathFor()
        {
            return Path.Combine(TimoPlayLog.Folder(), "coaching.jsonl");
        }

        public static void Append(TimoCoach.Record record)
        {
            if (record == null) return;
            try
            {
                lock (Gate)
                {
                    // The folder is created before every append, so the first write after the
                    // folder goes missing still succeeds.
                    Directory.CreateDirectory(TimoPlayLog.Folder());
                    File.AppendAllText(PathFor(),
                        JsonConvert.SerializeObject(record, Formatting.None, Json)
                            + Environment.NewLine);
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }

        public static List<TimoCoach.Record> Day(DateTime day)
        {
            var list = new List<TimoCoach.Record>();
            // The invariant culture keeps this key in the same form on any machine, so it can
            // match each record's day string exactly.
            string date = day.ToString("yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture);
            try
            {
                string path = PathFor();
                if (!File.Exists(path)) return list;
                var lines = new List<string>();
                // Sharing ReadWrite and Delete lets an append go ahead while this read holds the
                // file open.
                using (var stream = new FileStream(path, FileMode.Open,
                           FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null) lines.Add(line);
                }
                // Each line is parsed on its own, so a torn or malformed line is dropped by the
                // inner catch and the other lines still count.
                foreach (var line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    try
                    {
                        var record = JsonConvert.DeserializeObject<TimoCoach.Record>(line);
                        if (record != null && record.day == date) list.Add(record);
                    }
                    catch (Exception e) { e.ToString(); }
                }
            }
            catch (Exception e) { e.ToString(); }
            return list;
        }
    }
}
