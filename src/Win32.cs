/*
 * Wraps the user32 and winmm calls the program makes on the desktop. These cover a hook for
 * foreground changes, listing and inspecting top-level windows, bringing a window forward or
 * restoring it, reading window geometry, and playing a sound file. Most members are bare imports
 * that callers use directly. GetWindowText and PlaySound wrap private imports to return a managed
 * string or to fix the flags. Handles appear as both int and IntPtr, so callers cast between the
 * two.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Taskposé
{
	/// <summary>
	/// P/Invoke declarations of the Windows desktop calls (user32, winmm) that Taskposé makes.
	/// </summary>
	public class Win32
	{
		////////////// Foreground window hook /////////////////
		public delegate void WinEventProc(int hWinEventHook, uint eventType, int hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);
		/// <summary>
		/// Giving this as both eventMin and eventMax limits a hook to foreground changes only.
		/// </summary>
		public const uint EVENT_SYSTEM_FOREGROUND = 0x0003;
		/// <summary>
		/// Returns the hook handle that UnhookWinEvent takes, or zero on failure. The callback
		/// delegate must stay referenced from managed code while the hook is set, because the
		/// native side holds only a function pointer.
		/// </summary>
		[DllImport("user32")]
		public static extern int SetWinEventHook(uint eventMin, uint eventMax, int hmodWinEventProc, WinEventProc lpfnWinEventProc, int idProcess, int idThread, uint dwFlags);
		[DllImport("user32")]
		public static extern bool UnhookWinEvent(int hWinEventHook);

		////////////// Top-level windows /////////////////
		public delegate bool EnumWindowEventHandler(IntPtr hWnd, IntPtr lParam);
		/// <summary>
		/// The callback returns true to go on to the next window and false to stop the enumeration.
		/// </summary>
		[DllImport("user32")]
		public static extern bool EnumWindows(EnumWindowEventHandler lpEnumFunc, IntPtr lParam);

		[DllImport("user32", EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode)]
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
		[DllImport("user32", EntryPoint = "GetWindowTextLengthW")]
		private static extern int GetWindowTextLength(IntPtr hWnd);

		public static string GetWindowText(int hWnd)
		{
			// Leaves room for the title plus its terminating null, since nMaxCount counts the
			// terminator: a 5-character title needs capacity 6. An empty title gives capacity 1
			// and an empty string.
			StringBuilder title = new StringBuilder(GetWindowTextLength((IntPtr)hWnd) + 1);
			GetWindowText((IntPtr)hWnd, title, title.Capacity);
			return title.ToString();
		}

		public const int GWL_EXSTYLE = -20;
		/// <summary>
		/// Tested by a bitwise AND against the extended style, which GetWindowLongPtr returns when
		/// given GWL_EXSTYLE.
		/// </summary>
		public const long WS_EX_TOOLWINDOW = 0x00000080;
		[DllImport("user32", EntryPoint = "GetWindowLongPtrW")]
		public static extern long GetWindowLongPtr(IntPtr hWnd, int nIndex);
		[DllImport("user32")]
		public static extern IntPtr GetParent(IntPtr hWnd);
		[DllImport("user32")]
		public static extern IntPtr GetDesktopWindow();
		public const int GW_OWNER = 4;
		[DllImport("user32")]
		public static extern int GetWindow(IntPtr hWnd, int uCmd);
		[DllImport("user32")]
		public static extern bool IsWindowVisible(IntPtr hWnd);
		[DllImport("user32")]
		public static extern bool IsIconic(IntPtr hWnd);

		////////////// Switching /////////////////
		[DllImport("user32")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("user32")]
		public static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// ShowWindow commands. SHOW is SW_RESTORE, which brings a minimized window back.
		/// </summary>
		public enum WindowState
		{
			SHOW = 9
		}
		[DllImport("user32")]
		public static extern bool ShowWindowAsync(IntPtr hWnd, WindowState nCmdShow);
		[DllImport("user32")]
		public static extern int RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

		////////////// Window geometry /////////////////
		[StructLayout(LayoutKind.Sequential)]
		public struct Rect
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
			public int Left { get { return left; } }
			public int Top { get { return top; } }
			public int Right { get { return right; } }
			public int Bottom { get { return bottom; } }
			/// <summary>
			/// Width and Height are derived from the edges: left 10 and right 110 give Width 100.
			/// </summary>
			public int Width { get { return right - left; } }
			public int Height { get { return bottom - top; } }
		}
		[DllImport("user32")]
		public static extern bool GetWindowRect(IntPtr hWnd, ref Rect lpRect);

		/// <summary>
		/// The WINDOWINFO layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WindowInfo
		{
			/// <summary>
			/// Must hold the size of this struct before GetWindowInfo is called, as WINDOWINFO
			/// requires.
			/// </summary>
			public uint size;
			public Rect window;
			public Rect client;
			public uint style;
			public uint exStyle;
			public uint windowStatus;
			public uint windowBordersX;
			public uint windowBordersY;
			public ushort atomWindowType;
			public ushort creatorVersion;
		}
		[DllImport("user32")]
		public static extern bool GetWindowInfo(IntPtr hWnd, ref WindowInfo pwi);

		////////////// Sound /////////////////
		private const uint SND_ASYNC = 0x0001;
		private const uint SND_FILENAME = 0x00020000;
		[DllImport("winmm.dll", CharSet = CharSet.Auto)]
		private static extern bool PlaySound(string pszSound, IntPtr hmod, uint fdwSound);

		public static bool PlaySound(string sound, Form owner)
		{
			// SND_FILENAME treats sound as a file path, and SND_ASYNC returns at once while the
			// sound plays; the result says whether the call succeeded.
			return PlaySound(sound, IntPtr.Zero, SND_ASYNC | SND_FILENAME);
		}
	}
}
