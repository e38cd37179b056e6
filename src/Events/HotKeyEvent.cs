namespace Taskposé.Events
{
	/// <summary>
	/// To track when the hot key shows or hides the display.
	/// </summary>
	public class HotKeyEvent : GraphEvent
	{
		public bool showing;
		public static readonly string HOTKEY_EXPORT = "H";
		public HotKeyEvent(Taskposé tm, bool showing) : base(tm)
		{
			this.showing = showing;
		}
		
		public override string ExportDetail() {
			// Record fields: hot key code, then True when showing or False when hiding.
			return HOTKEY_EXPORT + DIVIDER + showing;
		}
	}
}
