namespace Taskposé.Events 
{
    /// <summary>
    /// This event represents a transition between windows where the newly activated window was
    /// a taskposé window. An <c>EventUpdate</c> sent to the previous window is NOT invoked
    /// by this event nor is a log caused by this event; instead these intend to be invoked when
    /// the next window switches AWAY from the taskposé window. Logs saved in this event will overwrite
    /// the information regarding the last application switch so as not to include taskposé as
    /// a valid window switch.
    /// </summary>
	public class TaskposeSwitchEvent : GraphEvent
	{
		public WindowIcon newWindow;
		public static readonly string TASKPOSE_SWITCH_EXPORT = "T";

		/// <summary>
		/// This event carries no log or previous-window update; those are left to the next switch
		/// away from the Taskposé window.
		/// </summary>
		public TaskposeSwitchEvent(Taskposé tm, WindowIcon to) : base(tm)
		{
			newWindow = to;
		}

		public override string ExportDetail() 
		{
			return TASKPOSE_SWITCH_EXPORT + DIVIDER + newWindow.WindowNumber;
		}
	}
}
