namespace Taskposé.Events
{
	/// <summary>
	/// this event models the addition of a new window to the graph.
	/// </summary>
	public class AddEvent : GraphEvent
	{
		public WindowIcon newWindow;
		public static readonly string ADD_EXPORT = "A";

		public AddEvent(Taskposé tm, WindowIcon newIcon) : base(tm)
		{
			newWindow = newIcon;
		}

		public override string ExportDetail() 
		{
			// The window count is read at export time, not when the window was added.
			return ADD_EXPORT + DIVIDER + newWindow.WindowNumber + DIVIDER + newWindow.WindowName + 
				DIVIDER + manager.windows.Count;
		}
	}
}
