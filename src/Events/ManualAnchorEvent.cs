namespace Taskposé.Events
{
    /// <summary>
    /// this event models the addition or removal of an anchor for a particular window.
    /// </summary>
	public class ManualAnchorEvent : GraphEvent
	{
		public WindowIcon win;
		public bool isNowAnchored;
		public static readonly string MANUAL_ANCHOR_EXPORT = "M";

		public ManualAnchorEvent(Taskposé tm, WindowIcon win, bool anchored) : base(tm)
		{
			this.win = win;
			isNowAnchored = anchored;
		}

		public override string ExportDetail() {
			// The position is read when the log is written, so it records where the window is at
			// export time.
			return MANUAL_ANCHOR_EXPORT + DIVIDER + win.WindowNumber + DIVIDER + win.Location.X + 
				DIVIDER + win.Location.Y + DIVIDER + isNowAnchored;
		}
	}
}
