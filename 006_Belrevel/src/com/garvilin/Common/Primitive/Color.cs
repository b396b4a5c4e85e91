using System;
using System.Globalization;

namespace com.garvilin.Common.Primitive
{
	/// <summary>
	/// An RGB colour. ToString gives six hex digits (RRGGBB), the form the game's /color
	/// argument and the lobby protocol carry; Parse reads it back.
	/// </summary>
	public class Color
	{
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public Color()
		{
		}
		public Color(byte r, byte g, byte b)
		{
			R = r;
			G = g;
			B = b;
		}
		public override string ToString()
		{
			return string.Format("{0:X2}{1:X2}{2:X2}", R, G, B);
		}
		/// <summary>
		/// Anything that is not six hex digits gives black.
		/// </summary>
		public static Color Parse(string text)
		{
			int rgb;
			if (text == null || text.Length != 6 || !int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb)) {
				return new Color(0, 0, 0);
			}
			return new Color((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
		}
	}
}
