using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;

namespace DataServer
{
    /// <summary>
    /// "top_list" (collaborate, columns, streaming, single_symbol, count, skip_metadata): the
    /// symbols of MarketData.xml that pass the config's filters, ranked by its sort, at most count
    /// (the request's, else the config's, else 100); with single_symbol just that symbol, whatever
    /// the filters say (a symbol it does not know gets a row with no values). Each row has SYMBOL,
    /// EXCHANGE, c_Price and "c_" + code for the config's showN columns and the requested ones.
    /// The reply is API type="top_list" with METADATA (unless skip_metadata is 1; first reply
    /// only) and DATA START/END (time_t). A streaming request gets a fresh reply every second
    /// until it is cancelled.
    /// </summary>
    public class TopListHandler : ICommandHandler
    {
        public const int STREAMING_INTERVAL_MS = 1000;

        private readonly MarketData _market;

        public TopListHandler(ServerData data)
        {
            _market = new MarketData(data);
        }

        public string Command
        {
            get { return "top_list"; }
        }

        public void Handle(Request request)
        {
            ConfigString config = new ConfigString(request.Get("collaborate"));
            string singleSymbol = request.Get("single_symbol", config.Get("SingleSymbol"));
            List<string> columns = config.ShownColumns()
                .Concat(request.Get("columns").Split(',').Where(c => c != "")).Distinct().ToList();
            int count;
            if (!int.TryParse(request.Get("count"), out count) && !int.TryParse(config.Get("count"), out count))
                count = 100;
            bool metaData = request.Get("skip_metadata") != "1";
            request.Reply(Answer(config, singleSymbol, columns, count, metaData));
            if (request.Get("streaming") != "1")
                return;
            Thread stream = new Thread(() =>
            {
                try
                {
                    while (!request.IsCancelled)
                    {
                        Thread.Sleep(STREAMING_INTERVAL_MS);
                        if (!request.IsCancelled)
                            request.Reply(Answer(config, singleSymbol, columns, count, false));
                    }
                }
                catch (Exception ex)
                {
                    // A stream whose data went away ends; the rest of the server goes on.
                    Console.WriteLine("top_list stream ended: " + ex.Message);
                }
            });
            stream.IsBackground = true;
            stream.Start();
        }

        private XmlDocument Answer(ConfigString config, string singleSymbol, List<string> columns, int count, bool metaData)
        {
            XmlDocument document = Request.NewApi();
            document.DocumentElement.SetAttribute("type", "top_list");
            if (metaData)
                document.DocumentElement.AppendChild(_market.MetaData(document, columns, config.Get("WN")));
            XmlElement data = document.CreateElement("DATA");
            string now = Now();
            data.SetAttribute("START", now);
            data.SetAttribute("END", now);
            document.DocumentElement.AppendChild(data);
            IEnumerable<Dictionary<string, string>> symbols;
            if (singleSymbol != "")
            {
                // A symbol the market does not know still gets its row, with no values.
                Dictionary<string, string> symbol = _market.Find(singleSymbol)
                    ?? new Dictionary<string, string> { { "D_Symbol", singleSymbol.ToUpperInvariant() } };
                symbols = new[] { symbol };
            }
            else
                symbols = config.TopList(_market, count);
            foreach (Dictionary<string, string> symbol in symbols)
                data.AppendChild(MarketData.Row(document, symbol, columns));
            return document;
        }

        /// <summary>The time now as seconds since 1970, UTC.</summary>
        public static string Now()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
        }
    }
}
