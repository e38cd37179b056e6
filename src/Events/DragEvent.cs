namespace Taskposé.Events
{
	/// <summary>
	/// To track when windows are dragged within a page.
	/// </summary>
	public class DragEvent : GraphEvent
	{
		public WindowIcon dragged;
		public static readonly string DRAG_EXPORT = "R";
		
		public DragEvent(Taskposé tm, WindowIcon win) : base(tm) 
		{
			dragged = win;
		}
		
        public override string ExportDetail() {
            // Record fields: drag code, window number, then X and Y location.
            return DRAG_EXPORT + DIVIDER + dragged.WindowNumber + DIVIDER + dragged.Location.X + DIVIDER + dragged.Location.Y;
        }
	}
}
