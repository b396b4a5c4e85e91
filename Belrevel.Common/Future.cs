namespace Belrevel.Common {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Runtime.ExceptionServices;
	using System.Threading;

	/// <summary>
	/// Result of an asynchronous network operation. Callbacks run once, on the thread that
	/// completes it (a network thread), or at once when it is already done.
	/// </summary>
	public class Future {
		readonly object sync = new object();
		List<Action> callbacks = new List<Action>();
		bool done;
		Exception exception;

		/// <summary>Waits for completion; null when the operation succeeded.</summary>
		public Exception GetException() {
			lock (sync) {
				while (!done) {
					Monitor.Wait(sync);
				}
				return exception;
			}
		}

		public Future OnDone(Action<Future> callback) {
			AddCallback(() => callback(this));
			return this;
		}

		internal void AddCallback(Action callback) {
			lock (sync) {
				if (!done) {
					callbacks.Add(callback);
					return;
				}
			}
			callback();
		}

		internal void Complete(Exception error) {
			List<Action> pending;
			lock (sync) {
				if (done) {
					return;
				}
				done = true;
				exception = error;
				pending = callbacks;
				callbacks = null;
				Monitor.PulseAll(sync);
			}
			foreach (var callback in pending) {
				try {
					callback();
				} catch (Exception ex) {
					Trace.TraceError("Future callback failed: {0}", ex);
				}
			}
		}
	}

	public class Future<T> : Future {
		T result;

		internal void SetResult(T value) {
			result = value;
			Complete(null);
		}

		/// <summary>Waits for completion and rethrows the failure, if any.</summary>
		public T GetResult() {
			var exception = GetException();
			if (exception != null) {
				ExceptionDispatchInfo.Capture(exception).Throw();
			}
			return result;
		}

		public Future<T> OnDone(Action<Future<T>> callback) {
			AddCallback(() => callback(this));
			return this;
		}

		/// <summary>
		/// Maps the result; a failed source skips the mapper, and a throw in the mapper fails the
		/// returned future.
		/// </summary>
		public Future<TResult> ContinueWith<TResult>(Func<T, TResult> mapper) {
			var next = new Future<TResult>();
			AddCallback(() => {
				var exception = GetException();
				if (exception != null) {
					next.Complete(exception);
					return;
				}
				try {
					next.SetResult(mapper(result));
				} catch (Exception ex) {
					next.Complete(ex);
				}
			});
			return next;
		}

		/// <summary>A result-less future that completes with this one.</summary>
		public Future Done() {
			var next = new Future();
			AddCallback(() => next.Complete(GetException()));
			return next;
		}
	}
}
