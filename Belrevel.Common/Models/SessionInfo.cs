/*
 * Holds what a game session is started with, from the session hash and token to the server domain
 * and port, the currency and point rate, and the game version. Process covers all twelve fields,
 * passing each by reference under its own name.
 */
namespace Belrevel.Common.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>
	/// The session a game is started with (sent to games over the pipe).
	/// </summary>
	public class SessionInfo : NetworkDataStruct {
		public string SessionHash;
		public string Token;
		public string Domain;
		public int Port;
		public string GameAssetKey;
		public string Currency;
		public decimal PointRate;
		public string RollbarGameToken;
		public string RollbarGameEnvironment;
		public bool IsNew;
		public bool IsShowCurrencyByDefault;
		public int Version;

		/// <summary>
		/// Only Token and Currency take ShortStringRange; the other strings take AnyStringRange,
		/// the ints take AnyIntRange, and the decimal and the bools take no range.
		/// </summary>
		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(SessionHash), AnyStringRange, ref SessionHash);
			process.Serialize(nameof(Token), ShortStringRange, ref Token);
			process.Serialize(nameof(Domain), AnyStringRange, ref Domain);
			process.Serialize(nameof(Port), AnyIntRange, ref Port);
			process.Serialize(nameof(GameAssetKey), AnyStringRange, ref GameAssetKey);
			process.Serialize(nameof(Currency), ShortStringRange, ref Currency);
			process.Serialize(nameof(PointRate), ref PointRate);
			process.Serialize(nameof(RollbarGameToken), AnyStringRange, ref RollbarGameToken);
			process.Serialize(nameof(RollbarGameEnvironment), AnyStringRange, ref RollbarGameEnvironment);
			process.Serialize(nameof(IsNew), ref IsNew);
			process.Serialize(nameof(IsShowCurrencyByDefault), ref IsShowCurrencyByDefault);
			process.Serialize(nameof(Version), AnyIntRange, ref Version);
		}
	}
}
