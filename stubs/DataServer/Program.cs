using System;
using System.IO;
using System.Threading;

namespace DataServer
{
    /// <summary>
    /// Stand-in for the program's data server, on 127.0.0.1. It speaks the wire format of
    /// CyleNia.ServerConnection.TalkWithServer and answers these commands (each handler's own
    /// comment, under Handlers/, says how): login (the users of DataServer.xml; no account is a
    /// paid one), ping, perms_command (get_tipro_settings; perms_is_authorized: no paid service
    /// granted), download, misc_command (get_default_layout), user_file_load, cloud_export and
    /// cloud_import, record_use_case, general_info, get_holidays, image, symbol_list,
    /// auth_token_command, top_list, alerts, alert_history, traditional_alerts, config_window,
    /// market_snapshot, chart_bars, oddsmaker, money_machine_profile, journal and journal_command,
    /// performance and performance_command (both from the trading log that execution_message
    /// writes), ai_feed_command, trade_wave, candles_command
    /// (make_and_show), execution_message, market_explorer, quadaro_command, limit_alert_command,
    /// ai_long_term, and paper_command and
    /// paper_trading_command (simulated trading). Market data comes from Data/MarketData.xml;
    /// simulated trading, the AI feed, candles, trade_wave and the prices of top lists and alerts
    /// take prices from it that move over time (MarketData.PriceAt). Other commands get an error reply.
    /// Usage: DataServer.exe [--port N] [--data FOLDER]
    /// Defaults: port 7500 (0 picks a free one), the DataServerData folder beside the exe. No paid service is granted:
    /// only a test's own call to ServerData.Grant grants one.
    /// Prints "listening on 127.0.0.1:PORT" once it accepts connections.
    /// </summary>
    public static class Program
    {
        public const int DEFAULT_PORT = 7500;

        public static int Main(string[] args)
        {
            int port = DEFAULT_PORT;
            string dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataServerData");
            ServerData data = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--data":
                        dataFolder = args[i + 1];
                        break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return 2;
                }
            }
            data = new ServerData(dataFolder);
            Server server = new Server(data, port);
            server.Start();
            Console.WriteLine("listening on 127.0.0.1:" + server.Port);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
