namespace CyleNia.TIProData.Interfaces
{
    /// <summary>
    /// The connection to the data server and the managers that share it, handed to every part.
    /// </summary>
    public interface IConnectionMaster
    {
        /// <summary>The connection itself; its ConnectionFactory says how the server is reached.</summary>
        ConnectionBase ConnectionBase { get; }

        /// <summary>The login: credentials, account status and its events.</summary>
        LoginManager LoginManager { get; }

        /// <summary>Sends requests and hands back the replies.</summary>
        ISendManager SendManager { get; }

        /// <summary>Measures the round trip to the server.</summary>
        PingManager PingManager { get; }

        /// <summary>Requests of this kind, sent through SendManager.</summary>
        StreamingAlertsManager StreamingAlertsManager { get; }

        /// <summary>Requests of this kind, sent through SendManager.</summary>
        TraditionalAlertsManager TraditionalAlertsManager { get; }

        /// <summary>Requests of this kind, sent through SendManager.</summary>
        HistoryManager HistoryManager { get; }

        /// <summary>Requests of this kind, sent through SendManager.</summary>
        SymbolDetailsCacheManager SymbolDetailsCacheManager { get; }

        /// <summary>Requests of this kind, sent through SendManager.</summary>
        ImageCacheManager ImageCacheManager { get; }

        /// <summary>Requests of this kind, sent through SendManager.</summary>
        ListManager ListManager { get; }

        /// <summary>Requests of this kind, sent through SendManager.</summary>
        MoneyMachineManager MoneyMachineManager { get; }

        /// <summary>Requests of this kind, sent through SendManager.</summary>
        OddsMakerManager OddsMakerManager { get; }
    }
}
