namespace Taskposé.Events
{
    /// <summary>
    /// Logs a scatter event - where the User has scattered all open windows.
    /// </summary>
    public class ScatterEvent : GraphEvent
    {
        public static readonly string SCATTER_EXPORT = "C";

        public ScatterEvent(Taskposé tm) : base(tm)
        {
        }

        /// <summary>
        /// A scatter involves every window, so only the code is exported.
        /// </summary>
        public override string ExportDetail()
        {
            return ScatterEvent.SCATTER_EXPORT;
        }
    }
}
