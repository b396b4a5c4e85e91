/*
 * Reads the desktop work area from user32 through SystemParametersInfo, returning its edges as a
 * RECT in pixels.
 */
namespace Belrevel.Common.Native.Windows {
	using System.Runtime.InteropServices;

	public static class WinAPI {
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT {
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		/// <summary>
		/// Action code that asks SystemParametersInfo for the work area; uiParam and fWinIni are 0
		/// because this action takes neither.
		/// </summary>
		const uint SPI_GETWORKAREA = 0x0030;

		[DllImport("user32.dll", SetLastError = true)]
		static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref RECT pvParam, uint fWinIni);

		/// <summary>The desktop work area: the primary screen without the taskbar.</summary>
		public static RECT GetWindowClientArea() {
			var rect = new RECT();
			SystemParametersInfo(SPI_GETWORKAREA, 0, ref rect, 0);
			return rect;
		}
	}
}
