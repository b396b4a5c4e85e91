namespace Belrevel.Common {
	using System.Threading;
	using Belrevel.Common.Models;
	using Belrevel.Common.Modules;

	/// <summary>
	/// What a connection knows about its service: the session, the game code sent with requests,
	/// the game hash, the modules that take server pushes, and request ids.
	/// </summary>
	public class ServiceRegister {
		long lastID;

		public SessionInfo SessionInfo { get; set; }

		public string GameCode { get; set; }

		public byte[] GameHash { get; set; }

		public NetworkModuleRegister NetworkModuleRegister { get; } = new NetworkModuleRegister();

		/// <summary>Ids start at 1; 0 marks a server push on the wire.</summary>
		public long GenerateID() {
			return Interlocked.Increment(ref lastID);
		}
	}
}
