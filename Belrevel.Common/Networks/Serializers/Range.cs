namespace Belrevel.Common.Networks.Serializers {
	using System;

	/// <summary>
	/// Allowed values of a number, or allowed lengths of a string (null is allowed).
	/// </summary>
	public sealed class Range {
		public Range(long min, long max) {
			Min = min;
			Max = max;
		}

		public long Min { get; }

		public long Max { get; }

		internal void Check(string name, long value) {
			if (value < Min || value > Max) {
				throw new ArgumentOutOfRangeException(name, value, string.Format("{0} must be within {1}..{2}", name, Min, Max));
			}
		}

		internal void Check(string name, string value) {
			if (value != null) {
				Check(name, value.Length);
			}
		}
	}
}
