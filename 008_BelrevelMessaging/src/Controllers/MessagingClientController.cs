/*
 * Sends messaging requests to the server through a NetworkSessionClient, all under the module byte
 * that MessagingClientModule also uses for pushes. Register packs the token and platform into
 * RegisterData, wraps it in an initial request with the game code and version, and runs the
 * response through a status check. RemoveToken and SendAck send bare requests named only by their
 * action byte. Each call takes a fresh id from NextID and returns a Future.
 */
namespace Belrevel.Messaging.Controllers {
	using Belrevel.Common;
	using Belrevel.Common.Clients;
	using Belrevel.Common.Controllers;
	using Belrevel.Common.Models;
	using Belrevel.Common.Networks;

	public class MessagingClientController : BaseClientController {
		public static readonly string MessagingGameCode = "Messaging";
		public static readonly byte MessagingModule = NetworkUtils.Module(4);

		public static readonly byte RegisterAction = NetworkUtils.Action(1);
		public static readonly byte RemoveTokenAction = NetworkUtils.Action(2);
		public static readonly byte SendAckAction = NetworkUtils.Action(3);

		public MessagingClientController(NetworkSessionClient networkSessionClient) : base(MessagingModule, networkSessionClient) {
		}

		public Future Register(string token, int version, string clientPlatform = null) {
			var registerData = new RegisterData {
				Token = token,
				ClientPlatform = clientPlatform
			};
			// The (byte) cast keeps only the low 8 bits of version, so 102 passes unchanged but
			// 300 would become 44.
			var networkRequest = NetworkRequest.Initial(NextID(), MessagingGameCode, (byte) version, Module, RegisterAction);
			networkRequest.RequestData = registerData.Serialize();
			return SendRequestFuture(networkRequest).ContinueWith(resp => {
				Responses.CheckResponseStatus(resp);
				return resp;
			}).Done();
		}

		public Future RemoveToken() {
			return SendRequestFuture(NextID(), RemoveTokenAction).Done();
		}

		public Future SendAck() {
			return SendRequestFuture(NextID(), SendAckAction).Done();
		}
	}
}
