/*
 * Receives server pushes on the messaging module and turns each into a C# event. ProcessCore
 * builds a ModuleProcessContext and registers one handler per action byte; handlers with a payload
 * parameter get the request data as the model their event expects, and each handler raises its
 * event and then returns Processed. An event with no subscribers is skipped by the
 * null-conditional invoke.
 */
namespace Belrevel.Messaging.Modules {
	using Belrevel.Common;
	using Belrevel.Common.Modules;
	using Belrevel.Common.Networks;
	using Belrevel.Messaging.Controllers;
	using Belrevel.Messaging.Models;

	public class MessagingClientModule : NetworkModule {
		public event System.Action<string> OnAnnouncement;

		public event System.Action SignedOff;

		public event System.Action<PointUpdateData> PointUpdated;

		public event System.Action<GameAccessData> TokenRenewed;

		public event System.Action<LuckyDrawData> LuckyDraw;

		/// <summary>
		/// MessagingClientController.MessagingModule, so pushes and requests use the same module
		/// number.
		/// </summary>
		public static readonly byte MessagesModule = MessagingClientController.MessagingModule;

		/// <summary>
		/// Push actions form their own numbering, separate from the controller's request actions:
		/// Action(1) here is an announcement, while in the controller it is Register.
		/// </summary>
		public static readonly byte AnnounceAction = NetworkUtils.Action(1);

		public static readonly byte SignedOffAction = NetworkUtils.Action(2);

		public static readonly byte PointUpdatedAction = NetworkUtils.Action(3);

		public static readonly byte TokenRenewedAction = NetworkUtils.Action(4);

		public static readonly byte LuckyDrawAction = NetworkUtils.Action(5);

		/// <summary>
		/// SignedOff's handler takes no payload, and OnAnnouncement passes on only the Message text
		/// rather than the Announcement object.
		/// </summary>
		protected override ModuleProcessContext ProcessCore(object handle, byte action, NetworkSession session, NetworkRequest networkRequest) {
			return ModuleProcessContext.Create(this, handle, action, session, networkRequest)
				.ActionFor(SignedOffAction, (h, ns, nr) => {
					SignedOff?.Invoke();
					return ModuleProcessResult.Processed;
				})
				.ActionFor(PointUpdatedAction, (h, ns, nr, pointUpdateData) => {
					PointUpdated?.Invoke(pointUpdateData);
					return ModuleProcessResult.Processed;
				})
				.ActionFor(AnnounceAction, (h, ns, nr, announcement) => {
					OnAnnouncement?.Invoke(announcement.Message);
					return ModuleProcessResult.Processed;
				})
				.ActionFor(TokenRenewedAction, (h, ns, nr, gameAccessData) => {
					TokenRenewed?.Invoke(gameAccessData);
					return ModuleProcessResult.Processed;
				})
				.ActionFor(LuckyDrawAction, (h, ns, nr, luckyDrawData) => {
					LuckyDraw?.Invoke(luckyDrawData);
					return ModuleProcessResult.Processed;
				});
		}

		public MessagingClientModule(ServiceRegister serviceRegister) : base(MessagesModule, serviceRegister) {
		}
	}
}
