/*
 * Records that a window icon's application changed, keeping the old name; its export line carries
 * the window number and the current application.
 */
namespace Taskposé.Events
{
	public class ApplicationEvent : GraphEvent
	{
		public static readonly string APPLICATION_EXPORT = "P";
		public readonly WindowIcon icon;
		public readonly string oldApplication;

		public ApplicationEvent(Taskposé tm, WindowIcon icon, string oldApplication) : base(tm)
		{
			this.icon = icon;
			this.oldApplication = oldApplication;
		}

		public override string ExportDetail()
		{
			return APPLICATION_EXPORT + DIVIDER + icon.WindowNumber + DIVIDER + icon.Application;
		}
	}
}
