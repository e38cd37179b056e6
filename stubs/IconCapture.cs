// Stand-in for IconCapture of the VALTAZO.Guardian.RuntimeComponents library, which no registry
// serves: asks a window for its large icon through user32.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace VALTAZO.Guardian.RuntimeComponents
{
	public class IconCapture
	{
		private const uint WM_GETICON = 0x007F;
		private const int ICON_BIG = 1;
		[DllImport("user32", EntryPoint = "SendMessageW")]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// The window's large icon as a Bitmap, or null where the window has none.
		/// </summary>
		public static Bitmap GetWindowLargeIconAsBitmap(int handle)
		{
			IntPtr hIcon = SendMessage((IntPtr)handle, WM_GETICON, (IntPtr)ICON_BIG, IntPtr.Zero);
			if (hIcon == IntPtr.Zero)
				return null;
			using (Icon icon = Icon.FromHandle(hIcon))
				return icon.ToBitmap();
		}
	}
}
