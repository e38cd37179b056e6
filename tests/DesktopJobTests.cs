/*
 * Drives the shipped program on the shared virtual desktop the way a user would: it starts xterm
 * clients, sends input and window commands through xdotool, then polls with Desktop.Until until
 * the tiles, overlay and log catch up. Program state is read through desktop.OnUi, and expected
 * log entries are checked with desktop.Logged. All tests share one running program and one set of
 * windows, so a test that starts its own client kills it before it ends.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using JouniHeikniemi.Tools.Strings;
using Xunit;

namespace Taskposé.Tests
{
	/// <summary>
	/// The jobs of the shipped program, run on the virtual desktop.
	/// </summary>
	[Collection("Desktop")]
	public class DesktopJobTests
	{
		private readonly Desktop desktop;

		public DesktopJobTests(Desktop desktop)
		{
			this.desktop = desktop;
		}

		/// <summary>
		/// Samples every fourth pixel along each axis, so a 100 by 100 capture costs 625 reads, and
		/// stops at the first pixel brighter than 0.95.
		/// </summary>
		private static bool HasWhite(Bitmap image)
		{
			for (int x = 0; x < image.Width; x += 4)
				for (int y = 0; y < image.Height; y += 4)
					if (image.GetPixel(x, y).GetBrightness() > 0.95)
						return true;
			return false;
		}

		/// <summary>
		/// Reads a private static image from WindowIcon by reflection. Captures are compared to it
		/// by reference, so only that very object counts as the placeholder.
		/// </summary>
		private static object Placeholder(string name)
		{
			return typeof(WindowIcon).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		}

		[Fact]
		public void EachTaskbarWindowGetsATileWithItsThumbnailAndTheProgramsOwnFormsNone()
		{
			WindowIcon clock = desktop.Tile("xclock");
			// Neither the program's own forms nor the panel may appear among the tiles.
			string[] names = desktop.OnUi(() => desktop.Program.windows.Cast<WindowIcon>().Select(w => w.WindowName).ToArray());
			Assert.DoesNotContain("Taskposé", names);
			Assert.DoesNotContain("Window Tracker", names);
			Assert.DoesNotContain("panel", names);
			Assert.True(desktop.Logged("A-" + clock.WindowNumber + "-xclock-"));
			desktop.Show();
			// The condition holds only once the capture has replaced the loading placeholder and
			// has a near-white sampled pixel.
			Assert.True(Desktop.Until(() => desktop.OnUi(() => clock.ScreenCapture != Placeholder("LoadingImage") && HasWhite(clock.ScreenCapture))));
		}

		/// <summary>
		/// The screenshot clock takes a tile's capture on its own thread, and the new capture
		/// invalidates the tile; Mono's double buffer may be changed only on the painting thread.
		/// </summary>
		[Fact]
		public void TilesAreInvalidatedOnTheUiThreadOnly()
		{
			WindowIcon tile = desktop.Tile(Desktop.One);
			desktop.Show();
			ConcurrentQueue<Thread> threads = new ConcurrentQueue<Thread>();
			// The handler may run on any thread, hence the concurrent queue; it records the thread
			// each invalidation happened on.
			InvalidateEventHandler record = (sender, e) => threads.Enqueue(Thread.CurrentThread);
			Bitmap before = tile.ScreenCapture;
			// The subscription is made inside OnUi, and the thread it runs on is kept as the one
			// every invalidation must match.
			Thread ui = desktop.OnUi(() => { tile.Invalidated += record; return Thread.CurrentThread; });
			// Waits for a new capture object and at least one invalidation, so the assertion below
			// has something to check.
			Assert.True(Desktop.Until(() => desktop.OnUi(() => tile.ScreenCapture) != before && !threads.IsEmpty));
			desktop.OnUi(() => { tile.Invalidated -= record; return 0; });
			Assert.All(threads, thread => Assert.Same(ui, thread));
		}

		[Fact]
		public void ARenamedWindowRenamesItsTileAndAClosedOneLosesIt()
		{
			Process client = desktop.Start("xterm", "-T \"Tile Short\" -geometry 30x5+900+100");
			WindowIcon tile = desktop.Tile("Tile Short");
			Desktop.Xdotool("set_window --name \"Tile Renamed\" " + tile.WindowNumber);
			Assert.True(Desktop.Until(() => desktop.OnUi(() => tile.WindowName) == "Tile Renamed"));
			desktop.Show();
			Point p = desktop.Centre(tile);
			// The window is killed while the pointer rests on its tile, so removing a hovered tile
			// is covered as well.
			Desktop.Xdotool("mousemove " + p.X + " " + p.Y);
			client.Kill();
			Assert.True(Desktop.Until(() => desktop.Find("Tile Renamed") == null));
			Assert.True(desktop.Logged("D-" + tile.WindowNumber + "-Tile Renamed-"));
			// Half a second later, the log must still hold no END- entry.
			Thread.Sleep(500);
			Assert.DoesNotContain("END-", Desktop.Log(desktop.Folder));
		}

		[Fact]
		public void HoveringATileShowsItsTitleLarge()
		{
			desktop.Show();
			WindowIcon tile = desktop.Tile(Desktop.Three);
			Control overlay = desktop.Field<Control>("titleOverlay");
			Point p = desktop.Centre(tile);
			// The pointer first leaves for a point near the top edge and returns after 0.3 s, so
			// the program sees a fresh entry onto the tile.
			Desktop.Xdotool("mousemove 300 5 sleep 0.3 mousemove " + p.X + " " + p.Y);
			Assert.True(Desktop.Until(() => desktop.OnUi(() => overlay.Visible && overlay.Text == Desktop.Three)));
			Desktop.Xdotool("mousemove 300 5");
			Assert.True(Desktop.Until(() => !desktop.OnUi(() => overlay.Visible)));
		}

		[Fact]
		public void ClickingATileBringsItsWindowForwardAndHidesTheOverlay()
		{
			desktop.Show();
			WindowIcon tile = desktop.Tile(Desktop.One);
			desktop.Click(tile);
			Assert.True(Desktop.Until(() => (long)Win32.GetForegroundWindow() == tile.WindowNumber && !desktop.OnUi(() => desktop.Program.Visible)));
			Assert.True(desktop.Logged("T-" + tile.WindowNumber));
		}

		[Fact]
		public void AMinimizedWindowShowsThePlaceholderAndAClickRestoresIt()
		{
			// -iconic starts the xterm minimized, so its tile shows the minimized placeholder
			// instead of a capture.
			Process client = desktop.Start("xterm", "-iconic -T \"Tile Iconic\" -geometry 30x5+900+300");
			WindowIcon tile = desktop.Tile("Tile Iconic");
			desktop.Show();
			Assert.True(Desktop.Until(() => desktop.OnUi(() => tile.ScreenCapture) == Placeholder("DefaultMinimizedImage")));
			desktop.Click(tile);
			Assert.True(Desktop.Until(() => !Win32.IsIconic((IntPtr)tile.WindowNumber) && (long)Win32.GetForegroundWindow() == tile.WindowNumber));
			client.Kill();
		}

		[Fact]
		public void SwitchingBetweenWindowsGrowsTheOftenUsedTile()
		{
			WindowIcon one = desktop.Tile(Desktop.One), two = desktop.Tile(Desktop.Two), three = desktop.Tile(Desktop.Three);
			int width = desktop.OnUi(() => two.Width);
			// Two sits between every other activation, so it is activated six times against three
			// each for one and three.
			foreach (WindowIcon tile in new WindowIcon[] { one, two, three, two, one, two, three, two, one, two, three, two })
			{
				Desktop.Xdotool("windowactivate --sync " + tile.WindowNumber);
				Thread.Sleep(200);
			}
			// The switches reach the program at its UI thread's next call into the desktop.
			desktop.Show();
			Assert.True(desktop.Logged("S-" + three.WindowNumber + "-" + two.WindowNumber));
			// Waits with the longer limit of 12 for two's tile to outgrow the width it had before
			// the switches.
			Assert.True(Desktop.Until(() => desktop.OnUi(() => two.Width) > width, 12));
		}

		[Fact]
		public void DraggingATileMovesIt()
		{
			desktop.Show();
			WindowIcon tile = desktop.Tile("xclock");
			Point start = desktop.OnUi(() => tile.Location);
			Point p = desktop.Centre(tile);
			// Towards the middle of the screen, so neither the pointer nor the tile meets an edge;
			// the drop may then move the tile off the others.
			int dx = p.X < 640 ? 20 : -20, dy = p.Y < 512 ? 10 : -10;
			// For example, a pointer at x 300 gives dx 20, and ten relative moves then carry it
			// 200 px right and 100 px in y. The check below asks for more than 150 and 70, which
			// leaves slack.
			Desktop.Xdotool("mousemove " + p.X + " " + p.Y + " mousedown 1");
			for (int i = 0; i < 10; i++)
				Desktop.Xdotool("mousemove_relative -- " + dx + " " + dy);
			// The pointer's motion is taken in before the tile is read; it may reach the program
			// over a few reads.
			Point end = start;
			bool followed = Desktop.Until(() =>
			{
				end = desktop.OnUi(() =>
				{
					// Pumps pending input on the UI thread so the drag handler has moved the tile
					// before Location is read.
					Application.DoEvents();
					return tile.Location;
				});
				return (end.X - start.X) * Math.Sign(dx) > 150 && (end.Y - start.Y) * Math.Sign(dy) > 70;
			}, 3);
			// Released before the assertions, so a failure does not leave the button held down for
			// the tests that follow.
			Desktop.Xdotool("mouseup 1");
			Assert.True(followed, start + " to " + end);
			Assert.True(desktop.Logged("R-" + tile.WindowNumber + "-"));
		}

		[Fact]
		public void TheAnchorMenuItemTogglesAStrongAnchor()
		{
			WindowIcon tile = desktop.Tile(Desktop.Three);
			MenuItem item = desktop.OnUi(() => tile.ContextMenu.MenuItems[0]);
			desktop.OnUi(() => { item.PerformClick(); return 0; });
			Assert.True(desktop.OnUi(() => tile.ManualAnchor && tile.LocationAnchor.AnchorK == AnchorEdge.STRONG_ANCHOR_K && item.Text == "Unanchor"));
			Assert.True(desktop.Logged("M-" + tile.WindowNumber + "-"));
			desktop.OnUi(() => { item.PerformClick(); return 0; });
			Assert.True(desktop.OnUi(() => !tile.ManualAnchor && item.Text == "Anchor"));
			// Unanchoring is awaited in the log as an entry holding -False.
			Assert.True(Desktop.Until(() => Desktop.Log(desktop.Folder).Contains("-False")));
			// The right-click that opens the menu does not switch to the window.
			desktop.Show();
			// Escape then closes the menu this click opens without choosing an item.
			desktop.Click(tile, 3);
			Desktop.Xdotool("sleep 0.5 key Escape sleep 1");
			Assert.True(desktop.OnUi(() => desktop.Program.Visible));
		}

		[Fact]
		public void AltBacktickHidesAndShowsTheOverlay()
		{
			desktop.Show();
			Desktop.Xdotool("key alt+grave");
			Assert.True(Desktop.Until(() => !desktop.OnUi(() => desktop.Program.Visible)));
			Assert.True(desktop.Logged("H-False"));
			Desktop.Xdotool("key alt+grave");
			Assert.True(Desktop.Until(() => desktop.OnUi(() => desktop.Program.Visible)));
			Assert.True(desktop.Logged("H-True"));
		}

		[Fact]
		public void DoubleClickingTheTrayIconHidesAndShowsTheOverlay()
		{
			desktop.Show();
			string[] geometry = Desktop.Xdotool("search --name ^panel$ getwindowgeometry --shell").Split('\n');
			// Parses the X=, Y= and WIDTH= lines that getwindowgeometry --shell prints for the
			// panel.
			int x = int.Parse(geometry.First(l => l.StartsWith("X=")).Substring(2)), width = int.Parse(geometry.First(l => l.StartsWith("WIDTH=")).Substring(6));
			int y = int.Parse(geometry.First(l => l.StartsWith("Y=")).Substring(2));
			// Aims 12 px inside the panel's top-right corner: a panel at X 0, Y 0 with width 1280
			// is clicked at (1268, 12), twice, 80 ms apart.
			string click = "mousemove " + (x + width - 12) + " " + (y + 12) + " click --repeat 2 --delay 80 1";
			Desktop.Xdotool(click);
			Assert.True(Desktop.Until(() => !desktop.OnUi(() => desktop.Program.Visible)));
			Desktop.Xdotool(click);
			Assert.True(Desktop.Until(() => desktop.OnUi(() => desktop.Program.Visible)));
		}

		[Fact]
		public void ExportWritesARowPerTile()
		{
			WindowIcon two = desktop.Tile(Desktop.Two);
			MenuItem export = desktop.Field<MenuItem>("exportItem");
			int count = desktop.OnUi(() =>
			{
				export.PerformClick();
				// Counted in the same UI call as the export, so the count matches the rows that
				// were written.
				return desktop.Program.windows.Count;
			});
			string[][] rows;
			// Reads one line past the expected rows. GetCsvLine must return null there, which
			// shows the file has no extra row.
			using (CsvReader reader = new CsvReader(Path.Combine(desktop.Folder, "SaveLoad.csv")))
				rows = Enumerable.Range(0, count + 1).Select(i => reader.GetCsvLine()).ToArray();
			Assert.Null(rows[count]);
			// Each row has eight fields, with the title first and the window number fourth.
			Assert.Contains(rows.Take(count), r => r[0] == Desktop.Two && r[3] == two.WindowNumber.ToString() && r.Length == 8);
		}

		[Fact]
		public void ImportBringsTheTilesBackWhereTheyWere()
		{
			Process client = desktop.Start("xterm", "-T \"Tile Imported\" -geometry 30x5+900+500");
			WindowIcon tile = desktop.Tile("Tile Imported"), one = desktop.Tile(Desktop.One);
			// A switch into the window is counted before the Import resets the records.
			Desktop.Xdotool("windowactivate --sync " + one.WindowNumber + " sleep 0.3 windowactivate --sync " + tile.WindowNumber);
			desktop.Show();
			Assert.True(desktop.Logged("S-" + one.WindowNumber + "-" + tile.WindowNumber));
			MenuItem export = desktop.Field<MenuItem>("exportItem"), import = desktop.Field<MenuItem>("importItem");
			// Before any export, Import finds no file and leaves the tiles as they are.
			File.Delete(Path.Combine(desktop.Folder, "SaveLoad.csv"));
			desktop.OnUi(() => { import.PerformClick(); return 0; });
			Assert.Same(tile, desktop.Find("Tile Imported"));
			// The export and the location snapshot happen in one UI call, so both describe the
			// same state.
			Point[] saved = desktop.OnUi(() =>
			{
				export.PerformClick();
				return desktop.Program.windows.Cast<WindowIcon>().Select(w => w.Location).ToArray();
			});
			// The tiles are scattered before importing, so locations that match the saved ones
			// must come from the import.
			desktop.Call("scatterButton_Click", null, EventArgs.Empty);
			desktop.Show();
			Point p = desktop.Centre(tile);
			Desktop.Xdotool("mousemove " + p.X + " " + p.Y);
			Point[] imported = desktop.OnUi(() =>
			{
				import.PerformClick();
				return desktop.Program.windows.Cast<WindowIcon>().Select(w => w.Location).ToArray();
			});
			// The imported locations are read in the same UI call as the import, before the layout
			// can move anything.
			Assert.Equal(saved, imported);
			WindowIcon back = desktop.Find("Tile Imported");
			Assert.True(desktop.OnUi(() => desktop.Program.Controls.Contains(back)));
			// The layout goes on moving the imported tiles.
			Assert.True(Desktop.Until(() => !desktop.OnUi(() => desktop.Program.windows.Cast<WindowIcon>().Select(w => w.Location).ToArray()).SequenceEqual(saved), 5));
			Desktop.Xdotool("set_window --name \"Tile Imported Renamed\" " + tile.WindowNumber);
			// The tile present after the import must follow a later rename of the same window.
			Assert.True(Desktop.Until(() => desktop.Find("Tile Imported Renamed") == back));
			client.Kill();
			Assert.True(Desktop.Until(() => desktop.Find("Tile Imported Renamed") == null));
			Assert.True(desktop.Logged("D-" + tile.WindowNumber + "-Tile Imported Renamed-"));
		}
	}
}
