/*
 * Takes a snapshot of a window into a new bitmap through the user32 PrintWindow call. The window's
 * device context is opened only to read the size of its visible clip bounds, then released, and a
 * bitmap of that size receives the print. The window is then asked to redraw, with one extra flag
 * when it is the switcher's current window. Errors while printing are logged and shown in a
 * message box, and the bitmap's device context is released in every case.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Taskposé
{
	public class WindowCapture
	{
		private const string strUSER32DLL = "user32.dll";
		[DllImport(strUSER32DLL, EntryPoint = "PrintWindow")]
		public static extern int PrintWindow(IntPtr iHwnd, IntPtr hdcBlt, uint iFlags);
		[DllImport(strUSER32DLL, EntryPoint = "GetWindowDC")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);
		[DllImport(strUSER32DLL, EntryPoint = "ReleaseDC")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		public enum PrintWindowFlags : uint { PW_ALL = 0, PW_CLIENTONLY = 1 }

		// captures an image of the window
		public static Bitmap PrintWindow(Taskposé t, WindowIcon win, IntPtr hWnd, PrintWindowFlags flags)
		{
			Rectangle rc = Rectangle.Empty;
			Bitmap bmp = null;
			IntPtr windowDC = GetWindowDC(hWnd);
			using (Graphics graphics = Graphics.FromHdc(windowDC))
			{
				rc = Rectangle.Round(graphics.VisibleClipBounds);
			}
			ReleaseDC(hWnd, windowDC);
			try
			{
				// A zero width or height makes the Bitmap constructor throw; the message is logged
				// and bmp stays null.
				bmp = new Bitmap(rc.Width, rc.Height);
			}
			catch (Exception ex) // sometimes the window has a dimension of zero
			{
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			}
			using (Graphics graphics = Graphics.FromImage(bmp))
			{
				IntPtr hdc = graphics.GetHdc();
				try
				{
					PrintWindow(hWnd, hdc, (uint)(flags));
					if (t.GetCurrentWindow() == win)
					{
						// The current window's redraw adds flag 256 to the flags that the other
						// windows get.
						if (Win32.RedrawWindow(hWnd, IntPtr.Zero, IntPtr.Zero, 256 | 1 | 2 | 128) == 0)
							Console.WriteLine("Redraw failed.");
					}
					else
					{
						if (Win32.RedrawWindow(hWnd, IntPtr.Zero, IntPtr.Zero, 1 | 2 | 128) == 0)
							Console.WriteLine("Redraw failed.");
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					System.Windows.Forms.MessageBox.Show(ex.ToString());
				}
				finally
				{
					graphics.ReleaseHdc(hdc);
				}
			}
			return bmp;
		}
	}
}
