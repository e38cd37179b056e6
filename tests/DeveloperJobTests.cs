/*
 * Runs the developer-only handlers of the shipped build directly, through the fixture's Field,
 * Call and Invoke helpers, because their controls are hidden in that build. Each test reads the
 * effect back from the program's fields, its log folder, an exported file or a bitmap it paints. A
 * test that switches a setting off switches it back in a finally block, since every test shares
 * the one running program.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Taskposé.Tests
{
	/// <summary>
	/// The jobs of the developer's build (DEBUG = true), run through their own handlers on the
	/// shipped build, where the control panel, the Forces menu and the tracker are hidden.
	/// </summary>
	[Collection("Desktop")]
	public class DeveloperJobTests
	{
		private readonly Desktop desktop;

		public DeveloperJobTests(Desktop desktop)
		{
			this.desktop = desktop;
		}

		[Fact]
		public void ScatterIsLoggedByATickByHandWhileTickingAutomaticallyIsOff()
		{
			desktop.Tile(Desktop.One);
			CheckBox tickBox = desktop.Field<CheckBox>("tickBox");
			System.Timers.Timer refresh = desktop.Field<System.Timers.Timer>("RefreshClock");
			try
			{
				// Unchecking the box must disable RefreshClock, which is checked 2.5 s later.
				desktop.OnUi(() => tickBox.Checked = false);
				Thread.Sleep(2500);
				Assert.False(refresh.Enabled);
				int scatters = Desktop.Log(desktop.Folder).Split('\n').Count(l => l.StartsWith("C"));
				desktop.Call("scatterButton_Click", null, EventArgs.Empty);
				Thread.Sleep(500);
				// While ticking is off, a scatter alone adds no log line starting with C. The tick
				// by hand below adds exactly one, and does so before the call returns.
				Assert.Equal(scatters, Desktop.Log(desktop.Folder).Split('\n').Count(l => l.StartsWith("C")));
				desktop.Call("tickButton_Click", null, EventArgs.Empty);
				Assert.Equal(scatters + 1, Desktop.Log(desktop.Folder).Split('\n').Count(l => l.StartsWith("C")));
			}
			finally
			{
				// Restored even when an assertion fails, and RefreshClock must be running again
				// for the other tests.
				desktop.OnUi(() => tickBox.Checked = true);
			}
			Assert.True(refresh.Enabled);
		}

		[Fact]
		public void ResetStartsANewLogAndTheTilesComeBack()
		{
			desktop.Tile(Desktop.One);
			int logs = Directory.GetFiles(desktop.Folder, "*.txt").Length;
			Thread.Sleep(1000);
			int count = desktop.OnUi(() =>
			{
				// The reset and both counts run in one UI call, so the tiles are counted before
				// anything can add them back.
				Desktop.Invoke(desktop.Program, "resetButton_Click", null, EventArgs.Empty);
				return desktop.Program.windows.Count + desktop.Program.Controls.OfType<WindowIcon>().Count();
			});
			Assert.Equal(0, count);
			// A reset creates exactly one new .txt log in the folder.
			Assert.Equal(logs + 1, Directory.GetFiles(desktop.Folder, "*.txt").Length);
			desktop.Tile(Desktop.One);
		}

		[Fact]
		public void TheForceItemsSwitchTheirForcesAndTheirCheckMarks()
		{
			foreach (string name in new string[] { "springItem", "electricItem" })
			{
				MenuItem item = desktop.Field<MenuItem>(name);
				string force = name == "springItem" ? "useSpringForce" : "useElectricForce";
				// Both items start checked with their force on; each click flips the check mark
				// and the force field together.
				Assert.True(desktop.OnUi(() => item.Checked) && desktop.Field<bool>(force));
				desktop.OnUi(() => { item.PerformClick(); return 0; });
				Assert.False(desktop.OnUi(() => item.Checked) || desktop.Field<bool>(force));
				desktop.OnUi(() => { item.PerformClick(); return 0; });
				Assert.True(desktop.OnUi(() => item.Checked) && desktop.Field<bool>(force));
			}
		}

		[Fact]
		public void SpringLabelsDrawTheEdgesAndAnchors()
		{
			desktop.Tile(Desktop.One);
			MenuItem item = desktop.Field<MenuItem>("showLabelsItem");
			// Paints the form into an off-screen bitmap of its client size by calling OnPaint. It
			// then counts the exact IndianRed pixels on every second column and row, a quarter of
			// the area.
			Func<int> redPixels = () => desktop.OnUi(() =>
			{
				using (Bitmap canvas = new Bitmap(desktop.Program.ClientSize.Width, desktop.Program.ClientSize.Height))
				using (Graphics g = Graphics.FromImage(canvas))
				{
					Desktop.Invoke(desktop.Program, "OnPaint", new PaintEventArgs(g, desktop.Program.ClientRectangle));
					int red = 0;
					for (int x = 0; x < canvas.Width; x += 2)
						for (int y = 0; y < canvas.Height; y += 2)
							if (canvas.GetPixel(x, y).ToArgb() == Color.IndianRed.ToArgb())
								red++;
					return red;
				}
			});
			Assert.Equal(0, redPixels());
			desktop.OnUi(() => { item.PerformClick(); return 0; });
			try
			{
				Assert.True(desktop.OnUi(() => item.Checked));
				// With labels on, more than 100 sampled pixels must be red; with labels off there
				// must be none.
				Assert.True(redPixels() > 100);
			}
			finally
			{
				desktop.OnUi(() => { item.PerformClick(); return 0; });
			}
		}

		[Fact]
		public void TheSpringDialogSetsTheSpringConstantAndLength()
		{
			MenuItem item = desktop.Field<MenuItem>("springConstantsItem");
			try
			{
				desktop.OnUi(() => { item.PerformClick(); return 0; });
				SpringDialog dialog = desktop.Field<SpringDialog>("springDialog");
				desktop.OnUi(() =>
				{
					// Setting Value does not raise Scroll, so each Scroll handler is invoked by
					// hand after its bar is moved.
					Desktop.Field<TrackBar>(dialog, "kBar").Value = 25;
					Desktop.Invoke(dialog, "kBar_Scroll", null, EventArgs.Empty);
					Desktop.Field<TrackBar>(dialog, "springBar").Value = 400;
					return Desktop.Invoke(dialog, "springBar_Scroll", null, EventArgs.Empty);
				});
				// A kBar value of 25 gives a spring constant of 0.25, and the springBar value of
				// 400 becomes the edge length as it is.
				Assert.Equal(0.25, Edge.GlobalSpringK);
				Assert.Equal(400, Edge.GlobalEdgeLength);
				desktop.OnUi(() => { dialog.Close(); return 0; });
			}
			finally
			{
				// These globals are static and outlive the test, so the defaults are put back.
				Edge.GlobalSpringK = Edge.DEFAULT_SPRING_K;
				Edge.GlobalEdgeLength = Edge.DEFAULT_EDGE_LENGTH;
			}
		}

		[Fact]
		public void TheSpringDialogGetsNoTileWhenShownAgain()
		{
			desktop.OnUi(() => { desktop.Field<MenuItem>("springConstantsItem").PerformClick(); return 0; });
			SpringDialog dialog = desktop.Field<SpringDialog>("springDialog");
			IntPtr handle = desktop.OnUi(() => dialog.Handle);
			// The loop runs twice, checking the dialog both when it is first shown and after a
			// Hide and a Show.
			for (int shown = 0; shown < 2; shown++)
			{
				Assert.True(Desktop.Until(() => Win32.IsWindowVisible(handle)));
				Assert.False(Taskposé.IsTaskbarWindow(handle));
				desktop.OnUi(() => { dialog.Hide(); return 0; });
				Assert.True(Desktop.Until(() => !Win32.IsWindowVisible(handle)));
				desktop.OnUi(() => { dialog.Show(); return 0; });
			}
			desktop.OnUi(() => { dialog.Close(); return 0; });
		}

		[Fact]
		public void ExportRelationshipsWritesThePairGridAndTheRanks()
		{
			desktop.Tile(Desktop.One);
			WindowIcon[] tiles = desktop.OnUi(() =>
			{
				desktop.Field<MenuItem>("exportRelationshipsItem").PerformClick();
				return desktop.Program.windows.Cast<WindowIcon>().ToArray();
			});
			string[] lines = File.ReadAllLines(Path.Combine(desktop.Folder, "relationships.csv"));
			int n = tiles.Length;
			// The header is an empty cell, then each title followed by a comma, in window-list
			// order.
			Assert.Equal("," + string.Concat(tiles.Select(t => t.WindowName + ",")), lines[0]);
			for (int j = 0; j < n; j++)
			{
				Assert.StartsWith(tiles[j].WindowName + ",", lines[1 + j]);
				// Each grid row holds exactly one field reading same.
				Assert.Single(lines[1 + j].Split(','), f => f == "same");
				Assert.Equal(tiles[j].WindowName + "," + tiles[j].WindowRank, lines[3 + n + j]);
			}
			Assert.Equal("", lines[1 + n] + lines[2 + n]);
		}

		[Fact]
		public void TheWindowTrackerListsTheTilesAndEditsTheSelectedOne()
		{
			WindowIcon one = desktop.Tile(Desktop.One), three = desktop.Tile(Desktop.Three);
			WindowTracker tracker = desktop.Field<WindowTracker>("tracker");
			ListBox list = Desktop.Field<ListBox>(tracker, "windowListBox");
			Assert.True(Desktop.Until(() => desktop.OnUi(() => list.Items.Contains(three.WindowNumber + "-" + Desktop.Three))));
			// Selecting one and then three in the list is logged as a switch from one to three.
			desktop.OnUi(() => list.SelectedItem = one.WindowNumber + "-" + Desktop.One);
			desktop.OnUi(() => list.SelectedItem = three.WindowNumber + "-" + Desktop.Three);
			Assert.Same(three, desktop.OnUi(() => desktop.Program.GetCurrentWindow()));
			Assert.True(desktop.Logged("S-" + one.WindowNumber + "-" + three.WindowNumber));
			desktop.OnUi(() =>
			{
				Desktop.Field<TextBox>(tracker, "applicationBox").Text = "Editor";
				Desktop.Field<TextBox>(tracker, "pathBox").Text = "/tmp/notes.txt";
				// Fills the tracker's edit boxes and runs its update handler on the UI thread.
				return Desktop.Invoke(tracker, "updateBtn_Click", null, EventArgs.Empty);
			});
			Assert.Equal("Editor", three.Application);
			Assert.Equal("/tmp/notes.txt", three.Path);
			Assert.True(desktop.Logged("P-" + three.WindowNumber + "-Editor"));
		}
	}
}
