// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.
// There is no socket: the workstation is simulated in this process (Workstation), one for each port.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace IBApi
{
    /// <summary>
    /// The caller's end of the workstation connection. Requests go to the simulated workstation on
    /// the port given to <see cref="eConnect"/>; its answers are queued on the connection and reach
    /// the wrapper through an <see cref="EReader"/>. A request made while not connected is answered
    /// at once with error 504.
    /// </summary>
    public class EClientSocket
    {
        private readonly EWrapper _wrapper;
        private readonly EReaderMonitorSignal _signal;
        private volatile Workstation _workstation;
        private volatile BlockingCollection<Action<EWrapper>> _wire;
        private int _clientId;

        public EClientSocket(EWrapper wrapper, EReaderMonitorSignal signal)
        {
            _wrapper = wrapper;
            _signal = signal;
        }

        /// <summary>
        /// When true, <see cref="eConnect"/> only opens the connection and the caller starts the
        /// session with <see cref="startApi"/> once connectAck has arrived.
        /// </summary>
        public bool AsyncEConnect { get; set; }

        internal EWrapper Wrapper => _wrapper;

        internal int ClientId => _clientId;

        /// <summary>The open connection's messages, in the order the workstation sent them.</summary>
        internal BlockingCollection<Action<EWrapper>> Wire => _wire;

        /// <summary>Messages read off the connection and not yet handed to the wrapper.</summary>
        internal ConcurrentQueue<Action<EWrapper>> Received { get; } = new ConcurrentQueue<Action<EWrapper>>();

        /// <summary>
        /// Connects to the workstation on this machine at <paramref name="port"/>. Only this
        /// machine answers: any other host gets error 502 and no connection.
        /// </summary>
        public void eConnect(string host, int port, int clientId)
        {
            if (IsConnected())
            {
                return;
            }
            if (!IsThisMachine(host))
            {
                _wrapper.error(-1, 502, $"Couldn't connect to TWS on {host}:{port}: only the workstation on this machine answers.", "");
                return;
            }
            _clientId = clientId;
            _wire = new BlockingCollection<Action<EWrapper>>();
            _workstation = Workstation.OnPort(port);
            _workstation.Attach(this);
            if (!AsyncEConnect)
            {
                startApi();
            }
        }

        private static bool IsThisMachine(string host)
        {
            return string.IsNullOrEmpty(host) || host == "localhost" || host == "127.0.0.1" || host == "::1";
        }

        public void startApi()
        {
            Session(-1)?.StartApi(this);
        }

        public bool IsConnected()
        {
            var wire = _wire;
            return wire != null && !wire.IsAddingCompleted;
        }

        /// <summary>
        /// Closes the connection. The workstation drops this connection's subscriptions; its
        /// orders stay, as they would in a workstation.
        /// </summary>
        public void eDisconnect(bool resetState = true)
        {
            var workstation = _workstation;
            if (workstation == null)
            {
                return;
            }
            workstation.Detach(this);
            _workstation = null;
            _wire.CompleteAdding();
            _signal.issueSignal();
        }

        /// <summary>
        /// Queues a message of the workstation on this connection. An answer to a request that
        /// crossed <see cref="eDisconnect"/> is dropped, as on a closed socket.
        /// </summary>
        internal void Post(Action<EWrapper> message)
        {
            try
            {
                _wire.Add(message);
            }
            catch (InvalidOperationException)
            {
            }
        }

        private Workstation Session(int id)
        {
            var workstation = _workstation;
            if (workstation == null)
            {
                _wrapper.error(id, 504, "Not connected", "");
            }
            return workstation;
        }

        public void reqIds(int numIds)
        {
            Session(-1)?.SendNextValidId(this);
        }

        public void reqManagedAccts()
        {
            Session(-1)?.SendManagedAccounts(this);
        }

        public void reqCurrentTime()
        {
            Session(-1)?.SendCurrentTime(this);
        }

        /// <summary>The simulated workstation writes no log, so the level changes nothing.</summary>
        public void setServerLogLevel(int logLevel)
        {
            Session(-1);
        }

        /// <summary>Asks for the advisor data of a type (2 = allocation profiles).</summary>
        public void requestFA(int faDataType)
        {
            Session(-1)?.SendFA(this, faDataType);
        }

        public void reqAccountUpdates(bool subscribe, string acctCode)
        {
            Session(-1)?.SubscribeAccount(this, subscribe, acctCode);
        }

        public void reqAccountUpdatesMulti(int reqId, string account, string modelCode, bool ledgerAndNLV)
        {
            Session(reqId)?.SubscribeAccountMulti(this, reqId, account, modelCode);
        }

        public void cancelAccountUpdatesMulti(int reqId)
        {
            Session(reqId)?.CancelAccountMulti(this, reqId);
        }

        public void reqPositions()
        {
            Session(-1)?.SubscribePositions(this);
        }

        public void reqPnLSingle(int reqId, string account, string modelCode, int conId)
        {
            Session(reqId)?.SubscribePnL(this, reqId, account, conId);
        }

        public void cancelPnLSingle(int reqId)
        {
            Session(reqId)?.CancelPnL(this, reqId);
        }

        public void reqExecutions(int reqId, ExecutionFilter filter)
        {
            Session(reqId)?.SendExecutions(this, reqId);
        }

        /// <summary>The working orders placed through this client id.</summary>
        public void reqOpenOrders()
        {
            Session(-1)?.SendOpenOrders(this, false);
        }

        /// <summary>The working orders of every client.</summary>
        public void reqAllOpenOrders()
        {
            Session(-1)?.SendOpenOrders(this, true);
        }

        /// <summary>
        /// Binds orders entered by hand at the workstation to this client. The simulated
        /// workstation has no hand-entered orders, so there is nothing to bind.
        /// </summary>
        public void reqAutoOpenOrders(bool autoBind)
        {
            Session(-1);
        }

        public void reqContractDetails(int reqId, Contract contract)
        {
            Session(reqId)?.SendContractDetails(this, reqId, contract);
        }

        public void reqMarketRule(int marketRuleId)
        {
            Session(-1)?.SendMarketRule(this, marketRuleId);
        }

        /// <summary>
        /// Bid, ask and last prices with their sizes for the contract, then a tick every second; a
        /// snapshot gets one set of ticks and tickSnapshotEnd.
        /// </summary>
        public void reqMktData(int tickerId, Contract contract, string genericTickList, bool snapshot, bool regulatorySnapshot,
            IList<KeyValuePair<string, string>> mktDataOptions)
        {
            Session(tickerId)?.SubscribeMarketData(this, tickerId, contract, snapshot);
        }

        public void cancelMktData(int tickerId)
        {
            Session(tickerId)?.CancelMarketData(this, tickerId);
        }

        /// <summary>
        /// Places the order, or changes it when the id is one of the workstation's working orders.
        /// </summary>
        public void placeOrder(int id, Contract contract, Order order)
        {
            Session(id)?.PlaceOrder(this, id, contract, order);
        }

        public void cancelOrder(int orderId, string manualOrderCancelTime)
        {
            Session(orderId)?.CancelOrder(this, orderId);
        }
    }
}
