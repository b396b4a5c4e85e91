namespace Belrevel.Common.Networks {
	using System;

	public static class NetworkUtils {
		/// <summary>Module numbers travel as one byte.</summary>
		public static byte Module(int module) {
			return ToByte(module, nameof(module));
		}

		/// <summary>Action numbers travel as one byte.</summary>
		public static byte Action(int action) {
			return ToByte(action, nameof(action));
		}

		static byte ToByte(int value, string name) {
			if (value < byte.MinValue || value > byte.MaxValue) {
				throw new ArgumentOutOfRangeException(name, value, "Must fit in one byte");
			}
			return (byte) value;
		}
	}
}
