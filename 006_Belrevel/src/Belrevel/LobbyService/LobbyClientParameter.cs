namespace Belrevel.LobbyService {
	using System.Security.Cryptography;
	using System.Text;

	/// <summary>
	/// Constants of the lobby's message service: the version sent with Register, the service code
	/// (the register's game code and the key of the main jackpot) and the game hash.
	/// </summary>
	public static class LobbyClientParameter {
		public static readonly int Version = 1;
		public static readonly string LobbyServiceCode = "Lobby";
		/// <summary>SHA-256 of the service code.</summary>
		public static readonly byte[] GameHash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(LobbyServiceCode));
	}
}
