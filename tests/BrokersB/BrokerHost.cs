/*
 * Stands in for the trading host that a broker reports to, so broker tests can run one broker
 * without the Robot's window. Attach initializes a broker and subscribes to its events. Accounts
 * go into a deduplicated list, and the other reports go into thread-safe queues or counters that a
 * test reads afterwards, usually by polling with WaitFor. The lookups a broker calls back into,
 * and the work it hands to the host, all share one lock. Construct the host before attaching
 * brokers, since it claims RobotUtils.Current, and dispose it to disconnect them and release that
 * slot.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyleNia.MiscSupport;
using EvvoTia;

namespace Tests.BrokersB
{
    /// <summary>
    /// The Robot's side of a broker in these tests: what a broker asks of its host (ITradingHost:
    /// accounts, positions and instruments by name, work on the host's thread), kept the way the
    /// Robot keeps them, and what the broker reports through its IBroker events, recorded in
    /// order. It becomes RobotUtils.Current, as the Robot does when it opens, and lets go again on
    /// Dispose.
    /// </summary>
    public sealed class BrokerHost : ITradingHost, IDisposable
    {
        /// <summary>
        /// One lock guards the three collections and also serializes the actions passed to
        /// InvokeIfRequired and BeginInvokeIfRequired. Monitor locks are reentrant, so an action
        /// that calls GetAccount or GetPosition on the same thread does not deadlock.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<Account> _accounts = new List<Account>();
        private readonly List<Instrument> _instruments = new List<Instrument>();
        private readonly Dictionary<Instrument, Dictionary<Account, Position>> _positions = new Dictionary<Instrument, Dictionary<Account, Position>>();
        /// <summary>
        /// Only Attach and Dispose touch this list, and they do so without the lock, so attach
        /// brokers from one thread during setup.
        /// </summary>
        private readonly List<IBroker> _brokers = new List<IBroker>();

        public BrokerHost(string userName = "trader")
        {
            Username = userName;
            // Set in the constructor, so it is in place before any broker is initialized. Any
            // earlier host is replaced.
            RobotUtils.Current = this;
        }

        public string Username { get; }

        /// <summary>
        /// Each report is queued in arrival order, and the concurrent queues let event handlers
        /// enqueue while a test reads or counts.
        /// </summary>
        public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();
        public ConcurrentQueue<TradeOrder> CreatedOrders { get; } = new ConcurrentQueue<TradeOrder>();
        /// <summary>Every OrderUpdated, with the order's status at that moment.</summary>
        public ConcurrentQueue<(TradeOrder Order, TradeOrderStatus Status)> OrderUpdates { get; } = new ConcurrentQueue<(TradeOrder, TradeOrderStatus)>();
        public ConcurrentQueue<(TradeExecution Execution, TradeOrder Order)> Executions { get; } = new ConcurrentQueue<(TradeExecution, TradeOrder)>();
        public ConcurrentQueue<(Account Account, AccountUpdateType Type, double Value)> AccountUpdates { get; } = new ConcurrentQueue<(Account, AccountUpdateType, double)>();
        public ConcurrentQueue<Position> PositionUpdates { get; } = new ConcurrentQueue<Position>();
        public ConcurrentQueue<(string Symbol, Robot.PriceType Type, decimal Price)> Ticks { get; } = new ConcurrentQueue<(string, Robot.PriceType, decimal)>();
        /// <summary>
        /// These are public fields rather than properties because the handlers pass them by ref to
        /// Interlocked.Increment. That keeps the counts exact when events arrive on several
        /// threads.
        /// </summary>
        public int ConnectedCount;
        public int DisconnectedCount;
        public int AccountsCompleteCount;
        public int PositionsEndCount;
        public int ExecutionsEndCount;

        public IReadOnlyList<Account> Accounts
        {
            // Returns a copy taken under the lock, so a caller can enumerate it while AddAccount
            // keeps adding.
            get { lock (_lock) return _accounts.ToList(); }
        }

        /// <summary>
        /// Listens to the broker as the Robot does after loading it (Robot.LoadBrokerInterfaces and
        /// its event hookup).
        /// </summary>
        public void Attach(IBroker broker)
        {
            // The broker is initialized before any handler is attached, so anything it raises
            // during BrokerInit is not recorded.
            broker.BrokerInit();
            _brokers.Add(broker);
            broker.Connected += b => Interlocked.Increment(ref ConnectedCount);
            broker.Disconnected += b => Interlocked.Increment(ref DisconnectedCount);
            broker.MessageSent += (b, message, source, useCase) => Messages.Enqueue(message);
            // Accounts are stored rather than queued, so the GetAccount lookups the broker makes
            // later can find them.
            broker.AccountReceived += (b, account) => AddAccount(account);
            broker.AccountsComplete += b => Interlocked.Increment(ref AccountsCompleteCount);
            broker.AccountUpdated += (b, account, type, value) => AccountUpdates.Enqueue((account, type, value));
            broker.PositionUpdated += (b, position) => PositionUpdates.Enqueue(position);
            broker.PositionsEnd += b => Interlocked.Increment(ref PositionsEndCount);
            broker.ExecutionsEnd += b => Interlocked.Increment(ref ExecutionsEndCount);
            broker.OrderCreated += (b, order) => CreatedOrders.Enqueue(order);
            // The status is read when the event fires, so the queue keeps each step even when the
            // same order object is reported again with a later status.
            broker.OrderUpdated += (b, order) => OrderUpdates.Enqueue((order, order.Status));
            broker.ExecutionReported += (b, execution, order) => Executions.Enqueue((execution, order));
            // The tick arrives as price, type, symbol and security type; the record reorders these
            // and drops the security type.
            broker.PriceTick += (price, type, symbol, secType) => Ticks.Enqueue((symbol, type, price));
        }

        private void AddAccount(Account account)
        {
            lock (_lock)
            {
                // A null account is ignored, and a second account with the same name from the same
                // broker is dropped, so resent accounts leave one entry each. The same name under
                // another broker is kept.
                if (account != null && !_accounts.Any(a => a.Name == account.Name && a.Broker == account.Broker))
                {
                    _accounts.Add(account);
                }
            }
        }

        public Account GetAccount(string accountName)
        {
            // Matches by name only, across all brokers, and returns the first one added if two
            // brokers share the name; returns null when none matches.
            lock (_lock) return _accounts.FirstOrDefault(a => a.Name == accountName);
        }

        public Account GetAccount(IBroker broker, string accountName)
        {
            lock (_lock) return _accounts.FirstOrDefault(a => a.Broker == broker && a.Name == accountName);
        }

        public Account GetAccount(IBroker broker, int accountId)
        {
            lock (_lock) return _accounts.FirstOrDefault(a => a.Broker == broker && a.UserAccountId == accountId);
        }

        /// <summary>The stored position of the account in the instrument, made on first use.</summary>
        public Position GetPosition(string symbol, IBroker broker, Account account, string secType = "STK")
        {
            lock (_lock)
            {
                // Goes through GetInstrument, which takes the same lock again on this thread, so
                // every position for a symbol and security type shares one Instrument object.
                var instrument = GetInstrument(symbol, secType);
                if (!_positions.TryGetValue(instrument, out var byAccount))
                {
                    _positions[instrument] = byAccount = new Dictionary<Account, Position>();
                }
                // A Dictionary cannot take a null key, so a new Account is used as the key, while
                // the stored Position keeps the null account.
                var key = account ?? new Account();
                if (!byAccount.TryGetValue(key, out var position))
                {
                    byAccount[key] = position = new Position { Instrument = instrument, Account = account, Broker = broker };
                }
                return position;
            }
        }

        public void RemovePositionFromPendingActionsList(Position position)
        {
        }

        public void RemoveAccount(IBroker broker, int accountId)
        {
            lock (_lock) _accounts.RemoveAll(a => a.Broker == broker && a.UserAccountId == accountId);
        }

        public Instrument GetInstrument(string symbol, string secType = "STK")
        {
            lock (_lock)
            {
                // Symbol and security type must both match exactly, case included. The same symbol
                // under another security type makes a second instrument.
                var instrument = _instruments.FirstOrDefault(i => i.Symbol == symbol && i.SecType == secType);
                if (instrument == null)
                {
                    instrument = new Instrument(symbol, secType);
                    _instruments.Add(instrument);
                }
                return instrument;
            }
        }

        public void BeginInvokeIfRequired(Action action)
        {
            // Runs the action at once on the calling thread, under the lock, instead of posting
            // it, so the work is done before this call returns.
            lock (_lock) action();
        }

        public void InvokeIfRequired(Action action)
        {
            lock (_lock) action();
        }

        /// <summary>Waits until the condition holds, for at most the timeout.</summary>
        public static bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!condition())
            {
                // The condition is checked before the deadline, so a condition that becomes true
                // as time runs out still returns true. The loop polls every 50 ms.
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            foreach (var broker in _brokers)
            {
                // Each broker is disconnected separately and any exception is swallowed, so one
                // failing broker neither stops the rest nor keeps RobotUtils.Current from being
                // released.
                try
                {
                    if (broker.IsConnected())
                    {
                        broker.Disconnect();
                    }
                }
                catch (Exception)
                {
                }
            }
            // Clears the slot only if it still points here, so a host created after this one keeps
            // it.
            if (ReferenceEquals(RobotUtils.Current, this))
            {
                RobotUtils.Current = null;
            }
        }
    }
}
