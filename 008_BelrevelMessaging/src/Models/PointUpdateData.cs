/*
 * Payload of a point-update push, passed to PointUpdated. Points is bounded by
 * MaxSafeIntegerURange, Additional by the separate AnyLongRange, and PopUp is serialized without a
 * range.
 */
namespace Belrevel.Messaging.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	public class PointUpdateData : NetworkDataStruct {
		public string Token;
		public long Points;
		public long Additional;
		public bool PopUp;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(Token), ShortStringRange, ref Token);
			process.Serialize(nameof(Points), MaxSafeIntegerURange, ref Points);
			process.Serialize(nameof(Additional), AnyLongRange, ref Additional);
			process.Serialize(nameof(PopUp), ref PopUp);
		}
	}
}
