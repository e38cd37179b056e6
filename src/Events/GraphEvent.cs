using System;
using System.IO;

namespace Taskposé.Events
{
	/// <summary>
	/// Base class of all events occurring in the graph. Each event records the time it was
	/// created and can export its details followed by the current positions of all windows
	/// and the spring lengths between them.
	/// </summary>
	public abstract class GraphEvent
	{
		public static readonly string DIVIDER = "-";

		protected Taskposé manager;
		private string timeExecuted;

		public GraphEvent(Taskposé tm)
		{
			manager = tm;
			// The time is captured when the event is built, not when it is exported.
			timeExecuted = DateTime.Now.ToLongTimeString();
		}

		public abstract string ExportDetail();

		/// <summary>
		/// writes the event detail, its time and the state of every window and edge to the file.
		/// </summary>
		public void Export(StreamWriter file)
		{
			file.WriteLine(ExportDetail());
			file.WriteLine(timeExecuted);
			for(int i=0; i<manager.windows.Count; i++) 
			{
				WindowIcon win = (WindowIcon)manager.windows[i];
				file.WriteLine(i + DIVIDER + win.Location.X + DIVIDER + win.Location.Y + DIVIDER + 
					win.WindowRank + DIVIDER + win.Size.Width + DIVIDER + win.Size.Height);
				// Starting j at i+1 writes each pair of windows only once. GetEdgeForTarget must
				// return an edge for every pair, or GetSpringLength throws.
				for(int j=i+1; j<manager.windows.Count; j++) 
				{
					Edge edge = win.GetEdgeForTarget((WindowIcon)manager.windows[j]);
					file.WriteLine(j + DIVIDER + edge.GetSpringLength());
				}
			}
			file.Flush();
		}
	}
}
