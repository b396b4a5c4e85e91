/*
 * Turns each push from the lobby message server's module into a typed C# event. ProcessCore builds
 * a ModuleProcessContext for the incoming action and chains one ActionFor per action byte. Each
 * ActionFor names the data type to read and a handler that passes the data to the matching event
 * through Raise. Subscribers run synchronously inside ProcessCore, on the thread that calls it.
 * AnnouncementAction and MessageAction both carry MessageData but raise separate events.
 */
namespace Belrevel.LobbyService.Modules {
	using System;
	using Belrevel.Common;
	using Belrevel.Common.Models;
	using Belrevel.Common.Modules;
	using Belrevel.Common.Networks;
	using Belrevel.LobbyService.Models;

	/// <summary>
	/// The pushes of the lobby message server, one event each.
	/// </summary>
	public class LobbyClientModule : NetworkModule {
		/// <summary>
		/// Module byte passed to the base constructor; every action below belongs to this module.
		/// </summary>
		public static readonly byte LobbyModule = NetworkUtils.Module(2);

		/// <summary>
		/// Each action byte selects exactly one ActionFor branch in ProcessCore, so two actions
		/// must not share a value.
		/// </summary>
		public static readonly byte AnnouncementAction = NetworkUtils.Action(1);
		public static readonly byte MessageAction = NetworkUtils.Action(2);
		public static readonly byte CommandAction = NetworkUtils.Action(3);
		public static readonly byte JackpotAction = NetworkUtils.Action(4);
		public static readonly byte LuckyDrawAction = NetworkUtils.Action(5);
		public static readonly byte GameJackpotAction = NetworkUtils.Action(6);
		public static readonly byte PointAction = NetworkUtils.Action(7);
		public static readonly byte QuitAction = NetworkUtils.Action(8);
		public static readonly byte RefreshAction = NetworkUtils.Action(9);
		public static readonly byte SessionEventAction = NetworkUtils.Action(10);
		public static readonly byte PrizeAction = NetworkUtils.Action(11);
		public static readonly byte CompetitionAction = NetworkUtils.Action(12);
		public static readonly byte CompetitionWinnerAction = NetworkUtils.Action(13);

		/// <summary>
		/// Announcement pushes arrive here, separate from ordinary messages, even though both carry
		/// MessageData.
		/// </summary>
		public event Action<MessageData> OnAnnouncementAction;
		public event Action<MessageData> OnMessageAction;
		public event Action<CommandData> OnCommandAction;
		public event Action<JackpotData> OnJackpotAction;
		public event Action<LuckyDrawData> OnLuckyDrawAction;
		public event Action<GameJackpotData> OnGameJackpotAction;
		public event Action<PointData> OnPointAction;
		public event Action<QuitRequestData> OnQuitAction;
		public event Action<RefreshData> OnRefreshAction;
		public event Action<SessionEventData> OnSessionEventAction;
		public event Action<PrizeData> OnPrizeAction;
		public event Action<CompetitionData> OnCompetitionAction;
		public event Action<CompetitionWinnerData> OnCompetitionWinnerAction;

		/// <summary>
		/// Only the module byte is handed to the base class; the actions are bound per request in
		/// ProcessCore.
		/// </summary>
		public LobbyClientModule(ServiceRegister serviceRegister) : base(LobbyModule, serviceRegister) {
		}

		protected override ModuleProcessContext ProcessCore(object handle, byte action, NetworkSession session, NetworkRequest networkRequest) {
			// The chain lists all thirteen actions. Adding a push type needs three things: an
			// action byte, an event, and an ActionFor line here.
			return ModuleProcessContext.Create(this, handle, action, session, networkRequest)
				.ActionFor<MessageData>(AnnouncementAction, (h, ns, nr, data) => Raise(OnAnnouncementAction, data))
				.ActionFor<MessageData>(MessageAction, (h, ns, nr, data) => Raise(OnMessageAction, data))
				.ActionFor<CommandData>(CommandAction, (h, ns, nr, data) => Raise(OnCommandAction, data))
				.ActionFor<JackpotData>(JackpotAction, (h, ns, nr, data) => Raise(OnJackpotAction, data))
				.ActionFor<LuckyDrawData>(LuckyDrawAction, (h, ns, nr, data) => Raise(OnLuckyDrawAction, data))
				.ActionFor<GameJackpotData>(GameJackpotAction, (h, ns, nr, data) => Raise(OnGameJackpotAction, data))
				.ActionFor<PointData>(PointAction, (h, ns, nr, data) => Raise(OnPointAction, data))
				.ActionFor<QuitRequestData>(QuitAction, (h, ns, nr, data) => Raise(OnQuitAction, data))
				.ActionFor<RefreshData>(RefreshAction, (h, ns, nr, data) => Raise(OnRefreshAction, data))
				.ActionFor<SessionEventData>(SessionEventAction, (h, ns, nr, data) => Raise(OnSessionEventAction, data))
				.ActionFor<PrizeData>(PrizeAction, (h, ns, nr, data) => Raise(OnPrizeAction, data))
				.ActionFor<CompetitionData>(CompetitionAction, (h, ns, nr, data) => Raise(OnCompetitionAction, data))
				.ActionFor<CompetitionWinnerData>(CompetitionWinnerAction, (h, ns, nr, data) => Raise(OnCompetitionWinnerAction, data));
		}

		/// <summary>
		/// Shared by every branch so that each handler returns a result after raising its event.
		/// </summary>
		static ModuleProcessResult Raise<T>(Action<T> handler, T data) {
			// With no subscriber the event is null, and the push is silently dropped.
			handler?.Invoke(data);
			// Processed is returned even when nobody listened, so an unsubscribed push still
			// counts as handled.
			return ModuleProcessResult.Processed;
		}
	}
}
