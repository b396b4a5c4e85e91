using System;
using System.Threading;

namespace com.garvilin.Common.UI
{
	/// <summary>
	/// Queues actions to the UI thread. Context is the UI thread's synchronization context, taken
	/// by CommonWPF.Init; while it is null (no UI, as in tests) the action runs at once on the
	/// calling thread.
	/// </summary>
	public class UIDispatcher
	{
		public static SynchronizationContext Context { get; set; }

		public static void UIDispatch(Action action)
		{
			var context = Context;
			if (context == null) {
				action();
			} else {
				context.Post(_ => action(), null);
			}
		}
	}
}
