namespace Belrevel.LobbyService.Controllers {
	using System.Linq;
	using Belrevel.Common;
	using Belrevel.Common.Clients;
	using Belrevel.Common.Controllers;
	using Belrevel.Common.Models;
	using Belrevel.Common.Networks;
	using Belrevel.LobbyService.Modules;

	/// <summary>
	/// Requests of the lobby module; the server answers each with the same id and a status.
	/// </summary>
	public class LobbyClientController : BaseClientController {
		public static readonly byte RegisterAction = NetworkUtils.Action(1);
		public static readonly byte SendAckAction = NetworkUtils.Action(2);
		public static readonly byte RefreshAction = NetworkUtils.Action(3);

		public LobbyClientController(NetworkSessionClient networkSessionClient) : base(LobbyClientModule.LobbyModule, networkSessionClient) {
		}

		/// <summary>
		/// Payload: RegisterData with the token, then the session info. The version is cast to byte.
		/// </summary>
		public Future Register(string token, int version, string gameCode, SessionInfo sessionInfo) {
			var networkRequest = NetworkRequest.Initial(NextID(), gameCode, (byte) version, Module, RegisterAction);
			networkRequest.RequestData = new RegisterData { Token = token }.Serialize().Concat(sessionInfo.Serialize()).ToArray();
			return SendRequestFuture(networkRequest).ContinueWith(resp => {
				Responses.CheckResponseStatus(resp);
				return resp;
			}).Done();
		}

		public Future SendAck() {
			return SendRequestFuture(NextID(), SendAckAction).Done();
		}

		/// <summary>The answer carries the current points.</summary>
		public Future<RefreshData> Refresh() {
			return SendRequestFuture(NextID(), RefreshAction).ContinueWith(resp => {
				Responses.CheckResponseStatus(resp);
				return NetworkDataStruct.Deserialize<RefreshData>(resp.RequestData);
			});
		}
	}
}
