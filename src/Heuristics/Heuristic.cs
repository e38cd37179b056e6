using Taskposé.Events;

namespace Taskposé.Heuristics
{
    public interface Heuristic
    {
        /// <summary>
        /// Receives each logged event, switch or scatter alike.
        /// </summary>
        void EventUpdate(GraphEvent ge);

        /// <summary>
        /// The method called when Taskpose goes out of focus.
        /// </summary>
        void IdleUpdate();
    }
}
