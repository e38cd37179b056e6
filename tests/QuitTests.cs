using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Taskposé.Tests
{
	[Collection("Desktop")]
	public class QuitTests
	{
		private readonly Desktop desktop;

		public QuitTests(Desktop desktop)
		{
			this.desktop = desktop;
		}

		/// <summary>
		/// The overlays on the display that another X client than the in-process program made.
		/// </summary>
		private string[] Overlays()
		{
			long own = desktop.OnUi(() => (long)desktop.Program.Handle) >> 21;
			return Desktop.Run("wmctrl", "-l").Split('\n').Where(l => l.EndsWith("Taskposé")).Select(l => l.Split(' ')[0]).Where(id => Convert.ToInt64(id, 16) >> 21 != own).ToArray();
		}

		/// <summary>
		/// Closing the overlay ends the program, so this runs it as its own process.
		/// </summary>
		[Fact]
		public void ClosingTheOverlayEndsTheLogAndTheProgram()
		{
			string folder = Path.Combine(Path.GetTempPath(), "taskpose-quit-" + Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			Process program = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(Taskposé).Assembly.Location + "\"") { UseShellExecute = false, WorkingDirectory = folder, RedirectStandardOutput = true });
			program.BeginOutputReadLine();
			string overlay = null;
			Assert.True(Desktop.Until(() => (overlay = Overlays().FirstOrDefault()) != null && Desktop.Log(folder).Contains("\nA-")));
			Desktop.Run("wmctrl", "-i -c " + overlay);
			Assert.True(program.WaitForExit(15000));
			Assert.Equal(0, program.ExitCode);
			string[] lines = Desktop.Log(folder).Trim().Split('\n');
			Assert.StartsWith("START-", lines.First());
			Assert.StartsWith("END-", lines.Last());
		}
	}
}
