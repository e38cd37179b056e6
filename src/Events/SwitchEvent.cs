using System.Linq;

namespace Taskposé.Events
{
    /// <summary>
    /// SwitchEvent is a logged switch between two windows. Both Windows should exist in the map,
    /// but may not be continuous, as there may have been periods of inactivity between switches.
    /// </summary>
    public class SwitchEvent : GraphEvent
    {
        /// <summary>
        /// The WindowIcon that was moved off of. This is largely legacy, since windows can become un-intentionally
        /// minimised at the moment.
        /// </summary>
        public WindowIcon oldWindow;

        /// <summary>
        /// The new window the User arrived at.
        /// </summary>
        public WindowIcon newWindow;

        /// <summary>
        /// Distinct from ScatterEvent's "C" so exported lines can be told apart.
        /// </summary>
        public static readonly string SWITCH_EXPORT = "S";
        public static readonly string NO_WINDOW = "NoWindow";

        /// <summary>
        /// Either window may be null; ExportDetail writes NoWindow instead of failing.
        /// </summary>
        public SwitchEvent(Taskposé tm, WindowIcon from, WindowIcon to) : base(tm)
        {
            this.oldWindow = from;
            this.newWindow = to;
        }

        /// <summary>
        /// Always writes three fields: code, old window, new window. A null side becomes NoWindow,
        /// so a switch from window 3 to none exports as S, DIVIDER, 3, DIVIDER, NoWindow.
        /// </summary>
        public override string ExportDetail()
        {
            if (oldWindow == null)
            {
                if (newWindow == null)
                    return SWITCH_EXPORT + DIVIDER + NO_WINDOW + DIVIDER + NO_WINDOW;
                return SWITCH_EXPORT + DIVIDER + NO_WINDOW + DIVIDER + newWindow.WindowNumber;
            }
            else
            {
                if (newWindow == null)
                    return SWITCH_EXPORT + DIVIDER + oldWindow.WindowNumber + DIVIDER + NO_WINDOW;
                return SWITCH_EXPORT + DIVIDER + oldWindow.WindowNumber + DIVIDER + newWindow.WindowNumber;
            }
        }
    }
}
