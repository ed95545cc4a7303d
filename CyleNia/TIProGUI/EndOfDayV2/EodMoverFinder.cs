using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;

namespace CyleNia.TIProGUI.EndOfDayV2
{
    /// <summary>
    /// Tells the listeners about each mover the end-of-day review finds (Report). Find asks the
    /// server once for the day's movers top list (END_OF_DAY TOPLIST) and reports each row with
    /// its change from the open as a mover, its numeric values as its fingerprint.
    /// </summary>
    public static class EodMoverFinder
    {
        public static event Action<EodMover> Found;

        /// <summary>
        /// A mover was found.
        /// </summary>
        public static void Report(EodMover mover)
        {
            Found?.Invoke(mover);
        }

        /// <summary>
        /// Asks for the rows of the movers top list config (a strategy's config string) and
        /// reports each of them; nothing without a connection or a config.
        /// </summary>
        public static void Find(IConnectionMaster connectionMaster, string config)
        {
            ISendManager sendManager = connectionMaster?.SendManager;
            if (sendManager == null || string.IsNullOrEmpty(config))
            {
                return;
            }
            TopListRequest request = new TopListRequest { Collaborate = config, OutsideMarketHours = true };
            request.AddStandardRowDataColumns();
            request.AddExtraColumn("FOP");
            request.Send(sendManager, new RowsListener(GuiEnvironment.GetNowInMarketTimeZone().Date), null);
        }

        /// <summary>
        /// The mover of one row: the symbol, its change from the open (FOP), and every value of
        /// the row that is a number under its column code; null for a row without a symbol.
        /// </summary>
        public static EodMover FromRow(RowData row, DateTime sessionDay)
        {
            string symbol = row?.GetSymbol("") ?? "";
            if (symbol == "")
            {
                return null;
            }
            EodMover mover = new EodMover { SessionDay = sessionDay, Symbol = symbol, UpFromOpen = row.GetAsDouble("c_FOP", 0) };
            foreach (KeyValuePair<object, object> value in row.Data.ToList())
            {
                string key = value.Key as string;
                double? number = key == null ? null : row.GetAsDouble(key);
                if (number.HasValue)
                {
                    mover.Fingerprint[key.StartsWith("c_") ? key.Substring(2) : key] = number.Value;
                }
            }
            return mover;
        }

        private class RowsListener : TopListRequest.Listener
        {
            private readonly DateTime _sessionDay;

            public RowsListener(DateTime sessionDay)
            {
                _sessionDay = sessionDay;
            }

            public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
            {
                foreach (RowData row in rows ?? new List<RowData>())
                {
                    EodMover mover = FromRow(row, _sessionDay);
                    if (mover != null)
                    {
                        Report(mover);
                    }
                }
            }

            public void OnMetaData(TopListRequest.Token token)
            {
            }

            public void OnDisconnect(TopListRequest.Token token)
            {
            }
        }
    }
}
