using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DalneVia.Clients.MarketData
{
	/// <summary>
	/// Sends the subscription messages one at a time, for the life of one connection.
	///
	/// <para>The socket is allowed one send at a time, so every message, the first one
	/// too, goes through the pump and nothing else can get in ahead of it.
	/// </para>
	///
	/// <para>It also gives up when a second connection needs the queue: the message it
	/// is holding is kept back unsent, the next run sends it first, and this run ends.
	/// Without that, the two pumps would take turns with each other's messages.
	/// </para>
	///
	/// <para>Dependency-free. The connection client passes everything it touches in as a
	/// delegate, so this stays testable on its own.
	/// </para>
	/// </summary>
	/// <remarks>
	/// The owner token is never read, only compared. It has to be an object that stays
	/// alive for as long as the connection it names, so a stop from one client cannot
	/// end the run of the next.
	/// </remarks>
	public sealed class SubscriptionPump
	{
		private readonly BlockingCollection<string> _queue;
		private readonly int _waitMs;
		private readonly int _handoverMs;
		private readonly object _lock = new object();
		private readonly Queue<string> _kept = new Queue<string>();
		private CancellationTokenSource _cancel;
		private object _owner;
		private Task _task = Task.CompletedTask;

		public SubscriptionPump(BlockingCollection<string> queue, int waitMs, int handoverMs)
		{
			if (queue == null) throw new ArgumentNullException("queue");
			if (waitMs < 1) throw new ArgumentOutOfRangeException("waitMs");
			if (handoverMs < 0) throw new ArgumentOutOfRangeException("handoverMs");
			_queue = queue;
			_waitMs = waitMs;
			_handoverMs = handoverMs;
		}

		/// <summary>
		/// Starts a run, and waits inside it for the previous one to give up. Returns the
		/// run so a caller that has to know it ended can wait for it with its own time
		/// limit. Start does not wait: that would pause the caller for up to the handover
		/// time, and the run has to wait inside itself anyway so it never overlaps the
		/// previous one's send.
		/// </summary>
		public Task Start(object owner, Func<bool> isOpen, Func<string, Task> send,
		                  Action<Exception> sendFailed, Action exited)
		{
			if (isOpen == null) throw new ArgumentNullException("isOpen");
			if (send == null) throw new ArgumentNullException("send");

			CancellationTokenSource cancel = new CancellationTokenSource();
			CancellationTokenSource old;
			Task before;
			Task run;
			// The swap of cancel, owner and task happens together so Stop never sees one run's
			// token with another's owner.
			lock (_lock)
			{
				old = _cancel;
				before = _task;
				_cancel = cancel;
				_owner = owner;
				// The new run captures the previous task and waits for it to end before taking any
				// message.
				run = Task.Run(() => Run(cancel.Token, before, isOpen, send, sendFailed, exited));
				_task = run;
			}

			// Outside the lock. The run might already be waiting on this one giving up.
			if (old != null) old.Cancel();
			return run;
		}

		/// <summary>
		/// Stops the current run, but only if this owner started it, and waits at most the
		/// handover time for it to end. The owner token is how Stop knows one run has to
		/// give up without touching a run another owner started.
		/// </summary>
		public Task Stop(object owner)
		{
			CancellationTokenSource cancel = null;
			Task held = null;
			lock (_lock)
			{
				// Reference comparison; a different owner, or a null one when the run had an
				// owner, leaves the run alone.
				if (_cancel != null && _owner == owner)
				{
					cancel = _cancel;
					held = _task;
				}
			}
			if (cancel == null) return Task.CompletedTask;
			cancel.Cancel();
			// The returned task completes at the handover time even if the run has not ended.
			return WaitAtMost(held, _handoverMs);
		}

		private async Task Run(CancellationToken token, Task before, Func<bool> isOpen,
		                       Func<string, Task> send, Action<Exception> sendFailed,
		                       Action exited)
		{
			try
			{
				// Never overlap the previous connection's send, and never take a message before
				// it has put back the one it was holding. Without the handover, the old run
				// and this one take turns with each other's messages.
				await WaitAtMost(before, _handoverMs);

				while (!token.IsCancellationRequested && isOpen())
				{
					string message = null;
					lock (_lock)
					{
						// Kept messages are sent before anything new from the queue, in the order
						// they were kept.
						if (_kept.Count > 0) message = _kept.Dequeue();
					}
					if (message == null)
					{
						try
						{
							// A timeout loops back to recheck cancellation and isOpen, so a closed
							// socket is noticed within waitMs.
							if (!_queue.TryTake(out message, _waitMs, token)) continue;
						}
						catch (OperationCanceledException)
						{
							return;
						}
					}
					// Checked again because the connection may have closed or been cancelled
					// during the wait for a message.
					if (!isOpen() || token.IsCancellationRequested)
					{
						// Held rather than thrown away: the next run sends it first.
						lock (_lock) { _kept.Enqueue(message); }
						return;
					}
					try
					{
						// A message taken and then failed in send is not kept; it is reported and
						// dropped.
						await send(message);
					}
					catch (Exception ex)
					{
						// A failed send is reported and the run goes on with the next message.
						Report(sendFailed, ex);
					}
				}
			}
			catch (Exception ex)
			{
				Report(sendFailed, ex);
			}
			finally
			{
				Done(exited);
			}
		}

		private static async Task WaitAtMost(Task task, int ms)
		{
			// Skips the timer for the common case where the earlier run already ended.
			if (task.IsCompleted) return;
			using (CancellationTokenSource stopTimer = new CancellationTokenSource())
			{
				await Task.WhenAny(task, Task.Delay(ms, stopTimer.Token));
				// Cancels the delay so a run that ended early does not leave a timer pending.
				stopTimer.Cancel();
			}
		}

		private static void Report(Action<Exception> sendFailed, Exception ex)
		{
			if (sendFailed == null) return;
			// Callback exceptions are swallowed so a bad handler cannot end the run or skip the
			// exited call.
			try { sendFailed(ex); } catch (Exception) { }
		}

		private static void Done(Action exited)
		{
			if (exited == null) return;
			try { exited(); } catch (Exception) { }
		}
	}
}
