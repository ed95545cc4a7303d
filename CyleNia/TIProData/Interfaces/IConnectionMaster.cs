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
    }
}
