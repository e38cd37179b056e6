using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Taskposé.Tests
{
	[CollectionDefinition("Desktop")]
	public class DesktopCollection : ICollectionFixture<Desktop>
	{
	}

	/// <summary>
	/// The program started as Main starts it, on the X display, over X windows of the test's own.
	/// The tests drive it as a user would, with xdotool, and read its log and its tiles.
	/// </summary>
	public class Desktop : IDisposable
	{
		public const string One = "Tile One", Two = "Tile, \"Two\"", Three = "Tile Three";
		public Taskposé Program;
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "taskpose-" + Guid.NewGuid().ToString("N"));
		private readonly ArrayList clients = new ArrayList();

		public Desktop()
		{
			Directory.CreateDirectory(Folder);
			Environment.CurrentDirectory = Folder;
			Start("xclock", "-geometry 160x160+40+40");
			Start("xterm", "-T \"" + One + "\" -geometry 50x12+300+40");
			Start("xterm", "-T \"Tile, \\\"Two\\\"\" -geometry 40x20+300+300");
			Start("xterm", "-T \"" + Three + "\" -geometry 60x10+700+500");
			ManualResetEvent started = new ManualResetEvent(false);
			Thread ui = new Thread(() =>
			{
				Program = new Taskposé();
				started.Set();
				Application.Run(Program);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
			Assert.True(started.WaitOne(30000), "the program did not start");
			Tile(One);
			Tile(Two);
			Tile(Three);
			Tile("xclock");
		}

		public Process Start(string program, string arguments)
		{
			Process client = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
			clients.Add(client);
			return client;
		}

		public void Dispose()
		{
			foreach (Process client in clients)
			{
				if (!client.HasExited)
					client.Kill();
			}
		}

		public static bool Until(Func<bool> condition, int seconds = 15)
		{
			for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
			{
				if (condition())
					return true;
			}
			return condition();
		}

		public T OnUi<T>(Func<T> f)
		{
			return (T)Program.Invoke(f);
		}

		/// <summary>
		/// Calls one of the program's own methods on its UI thread.
		/// </summary>
		public object Call(string method, params object[] arguments)
		{
			return OnUi(() => Invoke(Program, method, arguments));
		}

		public T Field<T>(string name)
		{
			return Field<T>(Program, name);
		}

		/// <summary>
		/// Calls a method of a form or control of the program's, on the calling thread.
		/// </summary>
		public static object Invoke(object owner, string method, params object[] arguments)
		{
			return owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, arguments);
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		public WindowIcon Find(string title)
		{
			return OnUi(() => Program.windows.Cast<WindowIcon>().FirstOrDefault(w => w.WindowName == title));
		}

		/// <summary>
		/// The tile of the window with this title, once the program has made it.
		/// </summary>
		public WindowIcon Tile(string title)
		{
			Assert.True(Until(() => Find(title) != null), "no tile for " + title);
			return Find(title);
		}

		public Point Centre(WindowIcon tile)
		{
			Rectangle r = OnUi(() => tile.RectangleToScreen(tile.ClientRectangle));
			return new Point(r.X + r.Width / 2, r.Y + (r.Height - WindowIcon.TITLE_HEIGHT) / 2);
		}

		public static string Run(string program, string arguments)
		{
			Process p = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}

		public static string Xdotool(string arguments)
		{
			return Run("xdotool", arguments);
		}

		public void Click(WindowIcon tile, int button = 1)
		{
			Point p = Centre(tile);
			Xdotool("mousemove " + p.X + " " + p.Y + " click " + button);
		}

		/// <summary>
		/// Shows the overlay and lets the program take in the foreground changes so far.
		/// </summary>
		public void Show()
		{
			// Another window that comes forward meanwhile hides the overlay again.
			Assert.True(Until(() =>
			{
				Call("TaskposeInForeground");
				if (!OnUi(() => Program.Visible))
					Call("ShowTaskpose");
				Thread.Sleep(500);
				Call("TaskposeInForeground");
				return OnUi(() => Program.Visible);
			}, 10));
		}

		/// <summary>
		/// The session logs as the program has written them so far, oldest first.
		/// </summary>
		public static string Log(string folder)
		{
			string text = "";
			foreach (string log in Directory.GetFiles(folder, "*.txt").OrderBy(f => File.GetCreationTime(f)))
			{
				using (FileStream stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					text += new StreamReader(stream).ReadToEnd();
			}
			return text;
		}

		public bool Logged(string line)
		{
			return Until(() => Log(Folder).Split('\n').Any(l => l.TrimEnd('\r').StartsWith(line)));
		}
	}
}
