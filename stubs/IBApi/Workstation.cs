// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.
// This is the workstation itself, simulated in this process: a plain stand-in, not a market.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace IBApi
{
    /// <summary>
    /// A workstation simulated in this process, one for each port, with one account. It keeps its
    /// orders, positions and executions for as long as the process runs, across connections.
    /// <list type="bullet">
    /// <item>The account is a paper account ("DU...") on the usual paper ports 7497 and 4002, and a
    /// live one ("U...") on any other port.</item>
    /// <item>It starts with <see cref="StartingCash"/> dollars. Fills move the cash, the positions
    /// and the realized profit; account values are sent again after every fill.</item>
    /// <item>Prices are the data-server stand-in's (MarketData.PriceAt over bin/DataServerData's
    /// MarketData.xml), or a random walk for a symbol that it lacks, stepped every second
    /// (Workstation.Market.cs); orders fill at them (Workstation.Orders.cs).</item>
    /// </list>
    /// All state is guarded by one lock; answers are queued on the asking connection under it, so
    /// they keep their order.
    /// </summary>
    internal partial class Workstation
    {
        private const double StartingCash = 100000;
        private static readonly int[] PaperPorts = { 7497, 4002 };
        private static readonly Dictionary<int, Workstation> Running = new Dictionary<int, Workstation>();

        private readonly object _lock = new object();
        private readonly string _account;
        private readonly List<EClientSocket> _clients = new List<EClientSocket>();
        private readonly Dictionary<string, HeldPosition> _positions = new Dictionary<string, HeldPosition>();
        private readonly List<FilledExecution> _executions = new List<FilledExecution>();
        private readonly HashSet<EClientSocket> _accountSubscribers = new HashSet<EClientSocket>();
        private readonly Dictionary<(EClientSocket, int), string> _accountMultiSubscribers = new Dictionary<(EClientSocket, int), string>();
        private readonly HashSet<EClientSocket> _positionSubscribers = new HashSet<EClientSocket>();
        private readonly Dictionary<(EClientSocket, int), (string Account, int ConId)> _pnlSubscribers = new Dictionary<(EClientSocket, int), (string, int)>();
        private double _cash = StartingCash;
        private double _realized;

        private Workstation(int port)
        {
            _account = (PaperPorts.Contains(port) ? "DU" : "U") + (1000000 + port).ToString(CultureInfo.InvariantCulture);
            _timer = new Timer(_ => Step(), null, StepMilliseconds, StepMilliseconds);
        }

        /// <summary>The workstation listening on the port, started on first use.</summary>
        public static Workstation OnPort(int port)
        {
            lock (Running)
            {
                if (!Running.TryGetValue(port, out var workstation))
                {
                    workstation = new Workstation(port);
                    Running.Add(port, workstation);
                }
                return workstation;
            }
        }

        public void Attach(EClientSocket client)
        {
            lock (_lock)
            {
                _clients.Add(client);
                client.Post(w => w.connectAck());
            }
        }

        /// <summary>Forgets the connection and every subscription it made.</summary>
        public void Detach(EClientSocket client)
        {
            lock (_lock)
            {
                _clients.Remove(client);
                _accountSubscribers.Remove(client);
                _positionSubscribers.Remove(client);
                foreach (var key in _accountMultiSubscribers.Keys.Where(k => k.Item1 == client).ToList())
                {
                    _accountMultiSubscribers.Remove(key);
                }
                foreach (var key in _pnlSubscribers.Keys.Where(k => k.Item1 == client).ToList())
                {
                    _pnlSubscribers.Remove(key);
                }
                foreach (var key in _marketDataSubscribers.Keys.Where(k => k.Item1 == client).ToList())
                {
                    _marketDataSubscribers.Remove(key);
                }
            }
        }

        /// <summary>The session starts with the next order id and the account list.</summary>
        public void StartApi(EClientSocket client)
        {
            SendNextValidId(client);
            SendManagedAccounts(client);
        }

        public void SendNextValidId(EClientSocket client)
        {
            lock (_lock)
            {
                var id = _nextOrderId;
                client.Post(w => w.nextValidId(id));
            }
        }

        public void SendManagedAccounts(EClientSocket client)
        {
            lock (_lock)
            {
                client.Post(w => w.managedAccounts(_account));
            }
        }

        public void SendCurrentTime(EClientSocket client)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            lock (_lock)
            {
                client.Post(w => w.currentTime(now));
            }
        }

        /// <summary>
        /// Allocation profiles (type 2) are answered with the workstation's list, which has none;
        /// other advisor data is not kept and gets an error.
        /// </summary>
        public void SendFA(EClientSocket client, int faDataType)
        {
            lock (_lock)
            {
                if (faDataType == 2)
                {
                    client.Post(w => w.receiveFA(faDataType, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ListOfAllocationProfiles/>"));
                }
                else
                {
                    Error(client, -1, 321, $"Advisor data of type {faDataType} is not kept by this workstation.");
                }
            }
        }

        private static void Error(EClientSocket client, int id, int code, string text)
        {
            client.Post(w => w.error(id, code, text, ""));
        }

        /// <summary>
        /// The account's values and portfolio, then accountDownloadEnd; they come again after each
        /// fill until unsubscribed.
        /// </summary>
        public void SubscribeAccount(EClientSocket client, bool subscribe, string account)
        {
            lock (_lock)
            {
                if (!subscribe)
                {
                    _accountSubscribers.Remove(client);
                    return;
                }
                _accountSubscribers.Add(client);
                SendAccount(client);
                client.Post(w => w.accountDownloadEnd(_account));
            }
        }

        public void SubscribeAccountMulti(EClientSocket client, int reqId, string account, string modelCode)
        {
            lock (_lock)
            {
                _accountMultiSubscribers[(client, reqId)] = modelCode;
                SendAccountMulti(client, reqId, modelCode);
                client.Post(w => w.accountUpdateMultiEnd(reqId));
            }
        }

        public void CancelAccountMulti(EClientSocket client, int reqId)
        {
            lock (_lock)
            {
                _accountMultiSubscribers.Remove((client, reqId));
            }
        }

        /// <summary>Every position, then positionEnd; a changed position comes again after each fill.</summary>
        public void SubscribePositions(EClientSocket client)
        {
            lock (_lock)
            {
                _positionSubscribers.Add(client);
                foreach (var position in _positions.Values)
                {
                    SendPosition(client, position);
                }
                client.Post(w => w.positionEnd());
            }
        }

        /// <summary>The profit of the position in the contract, now and after each fill in it.</summary>
        public void SubscribePnL(EClientSocket client, int reqId, string account, int conId)
        {
            lock (_lock)
            {
                _pnlSubscribers[(client, reqId)] = (account, conId);
                SendPnL(client, reqId, account, conId);
            }
        }

        public void CancelPnL(EClientSocket client, int reqId)
        {
            lock (_lock)
            {
                _pnlSubscribers.Remove((client, reqId));
            }
        }

        /// <summary>Every execution of the session with its commission, then execDetailsEnd.</summary>
        public void SendExecutions(EClientSocket client, int reqId)
        {
            lock (_lock)
            {
                foreach (var fill in _executions)
                {
                    var contract = fill.Contract.Copy();
                    client.Post(w => w.execDetails(reqId, contract, fill.Execution));
                    client.Post(w => w.commissionReport(fill.Commission));
                }
                client.Post(w => w.execDetailsEnd(reqId));
            }
        }

        /// <summary>
        /// Books a fill: cash, position and realized profit. Returns the profit that the fill
        /// closed, less its commission (0 for a fill that only opens or adds).
        /// </summary>
        private double Book(Contract contract, string account, bool buy, decimal shares, double price, double commission)
        {
            var key = account + "|" + contract.ConId.ToString(CultureInfo.InvariantCulture);
            if (!_positions.TryGetValue(key, out var position))
            {
                var listed = contract.Copy();
                listed.Exchange = listed.PrimaryExch;
                position = new HeldPosition { Account = account, Contract = listed };
                _positions.Add(key, position);
            }

            var signed = buy ? shares : -shares;
            var before = position.Quantity;
            double realized = 0;
            if (before == 0 || Math.Sign(before) == Math.Sign(signed))
            {
                position.AverageCost = (position.AverageCost * (double)Math.Abs(before) + price * (double)shares) / (double)Math.Abs(before + signed);
            }
            else
            {
                var closed = Math.Min(Math.Abs(before), shares);
                realized = Math.Round((double)closed * (price - position.AverageCost) * Math.Sign(before) - commission, 4);
                if (Math.Abs(signed) > Math.Abs(before))
                {
                    // The fill went through zero: what is left is a new position at the fill price.
                    position.AverageCost = price;
                }
            }
            position.Quantity = before + signed;
            position.Realized += realized;
            _realized += realized;
            _cash -= (double)signed * price + commission;
            return realized;
        }

        /// <summary>Sends the positions, the account values and the profits to their subscribers.</summary>
        private void PublishHoldings()
        {
            foreach (var client in _accountSubscribers)
            {
                SendAccount(client);
            }
            foreach (var subscription in _accountMultiSubscribers)
            {
                SendAccountMulti(subscription.Key.Item1, subscription.Key.Item2, subscription.Value);
            }
            foreach (var client in _positionSubscribers)
            {
                foreach (var position in _positions.Values)
                {
                    SendPosition(client, position);
                }
            }
            foreach (var subscription in _pnlSubscribers)
            {
                SendPnL(subscription.Key.Item1, subscription.Key.Item2, subscription.Value.Account, subscription.Value.ConId);
            }
        }

        private double MarketValue(HeldPosition position)
        {
            return Math.Round((double)position.Quantity * QuoteFor(position.Contract).Last, 4);
        }

        private double Unrealized(HeldPosition position)
        {
            return Math.Round((double)position.Quantity * (QuoteFor(position.Contract).Last - position.AverageCost), 4);
        }

        /// <summary>
        /// Net liquidation is cash plus the market value of the positions. Half the gross position
        /// value is held as margin, what is left is available, and buying power is twice that.
        /// </summary>
        private List<KeyValuePair<string, string>> AccountValues()
        {
            var netLiquidation = _cash + _positions.Values.Sum(MarketValue);
            var gross = _positions.Values.Sum(p => Math.Abs(MarketValue(p)));
            var available = netLiquidation - gross / 2;
            return new List<KeyValuePair<string, string>>
            {
                Value("NetLiquidation", netLiquidation),
                Value("AvailableFunds", available),
                Value("BuyingPower", 2 * available),
                Value("RealizedPnL", _realized),
                Value("UnrealizedPnL", _positions.Values.Sum(Unrealized)),
            };
        }

        private static KeyValuePair<string, string> Value(string key, double value)
        {
            return new KeyValuePair<string, string>(key, value.ToString("F2", CultureInfo.InvariantCulture));
        }

        private void SendAccount(EClientSocket client)
        {
            foreach (var value in AccountValues())
            {
                client.Post(w => w.updateAccountValue(value.Key, value.Value, "USD", _account));
            }
            foreach (var position in _positions.Values)
            {
                var contract = position.Contract.Copy();
                var quantity = position.Quantity;
                var price = QuoteFor(position.Contract).Last;
                var marketValue = MarketValue(position);
                var averageCost = position.AverageCost;
                var unrealized = Unrealized(position);
                var realized = position.Realized;
                client.Post(w => w.updatePortfolio(contract, quantity, price, marketValue, averageCost, unrealized, realized, position.Account));
            }
            var time = DateTime.Now.ToString("HH:mm", CultureInfo.InvariantCulture);
            client.Post(w => w.updateAccountTime(time));
        }

        private void SendAccountMulti(EClientSocket client, int reqId, string modelCode)
        {
            foreach (var value in AccountValues())
            {
                client.Post(w => w.accountUpdateMulti(reqId, _account, modelCode, value.Key, value.Value, "USD"));
            }
        }

        private void SendPosition(EClientSocket client, HeldPosition position)
        {
            var contract = position.Contract.Copy();
            var quantity = position.Quantity;
            var averageCost = position.AverageCost;
            client.Post(w => w.position(position.Account, contract, quantity, averageCost));
        }

        /// <summary>The day's profit is the position's realized plus unrealized; no position gives zeros.</summary>
        private void SendPnL(EClientSocket client, int reqId, string account, int conId)
        {
            var position = _positions.Values.FirstOrDefault(p => p.Account == account && p.Contract.ConId == conId);
            decimal quantity = position?.Quantity ?? 0;
            var unrealized = position == null ? 0 : Unrealized(position);
            var realized = position?.Realized ?? 0;
            var marketValue = position == null ? 0 : MarketValue(position);
            client.Post(w => w.pnlSingle(reqId, quantity, realized + unrealized, unrealized, realized, marketValue));
        }
    }
}
