namespace Belrevel.Common.Controllers {
	using Belrevel.Common.Clients;
	using Belrevel.Common.Networks;

	/// <summary>
	/// Sends the requests of one module through a NetworkSessionClient.
	/// </summary>
	public abstract class BaseClientController {
		readonly NetworkSessionClient networkSessionClient;

		protected BaseClientController(byte module, NetworkSessionClient networkSessionClient) {
			Module = module;
			this.networkSessionClient = networkSessionClient;
		}

		public byte Module { get; }

		protected long NextID() {
			return networkSessionClient.ServiceRegister.GenerateID();
		}

		/// <summary>Completes with the response of the same id, whatever its status.</summary>
		protected Future<NetworkRequest> SendRequestFuture(NetworkRequest networkRequest) {
			return networkSessionClient.SendRequest(networkRequest);
		}

		/// <summary>A request without payload, under the register's game code and version 0.</summary>
		protected Future<NetworkRequest> SendRequestFuture(long id, byte action) {
			return SendRequestFuture(NetworkRequest.Initial(id, networkSessionClient.ServiceRegister.GameCode, 0, Module, action));
		}
	}
}
