/*
 * Records a window icon's removal; its export line holds the window number, the name and the
 * manager's window count at export time.
 */
using System.Windows.Forms;

namespace Taskposé.Events
{
	public class DeleteEvent : GraphEvent
	{
		public static readonly string DELETE_EXPORT = "D";

		public WindowIcon deadWindow;

		public DeleteEvent(Taskposé tm, WindowIcon deadIcon) : base(tm)
		{
			deadWindow = deadIcon;
		}

		public override string ExportDetail()
		{
			return DELETE_EXPORT + DIVIDER + deadWindow.WindowNumber + DIVIDER + deadWindow.WindowName + DIVIDER + manager.windows.Count;
		}
	}
}
