namespace Belrevel.Messaging.Modules {
	using System;
	using Belrevel.Common.Modules;
	using Belrevel.Common.Networks;
	using Belrevel.Messaging.Models;

	/// <summary>
	/// Typed ActionFor overloads for the pushes of MessagingClientModule: its handlers leave the
	/// payload type implicit, so the compiler picks the one overload whose type fits the handler
	/// body, and the payload is read as that type.
	/// </summary>
	internal static class MessagingActionExtensions {
		public static ModuleProcessContext ActionFor(this ModuleProcessContext context, byte action, Func<object, NetworkSession, NetworkRequest, Announcement, ModuleProcessResult> handler) {
			return context.ActionFor<Announcement>(action, handler);
		}

		public static ModuleProcessContext ActionFor(this ModuleProcessContext context, byte action, Func<object, NetworkSession, NetworkRequest, PointUpdateData, ModuleProcessResult> handler) {
			return context.ActionFor<PointUpdateData>(action, handler);
		}

		public static ModuleProcessContext ActionFor(this ModuleProcessContext context, byte action, Func<object, NetworkSession, NetworkRequest, GameAccessData, ModuleProcessResult> handler) {
			return context.ActionFor<GameAccessData>(action, handler);
		}

		public static ModuleProcessContext ActionFor(this ModuleProcessContext context, byte action, Func<object, NetworkSession, NetworkRequest, LuckyDrawData, ModuleProcessResult> handler) {
			return context.ActionFor<LuckyDrawData>(action, handler);
		}
	}
}
