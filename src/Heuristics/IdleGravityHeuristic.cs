using System;
using Taskposé.Events;

namespace Taskposé.Heuristics
{
	/// <summary>
	/// This heuristic causes the spring lengths of a window's edges to get shorter
	/// after that window has been in focus for a the idle period. The effect is that
	/// a window will move towards its old neighbors when left idle.
	/// </summary>
	public class IdleGravityHeuristic : Heuristic
	{
		private WindowIcon current = null;
		private DateTime lastSwitch;

		public IdleGravityHeuristic()
		{
		}

		#region Heuristic Methods

		public void EventUpdate(GraphEvent ge)
		{
			if(ge is SwitchEvent) 
			{
				current = ((SwitchEvent)ge).newWindow;
				lastSwitch = DateTime.Now;
			}
		}

		public void IdleUpdate()
		{
			// Fires at most once per three seconds while the same window stays focused, because
			// the timer is reset after each shrink.
			if(current != null && (DateTime.Now - lastSwitch) >= TimeSpan.FromSeconds(3)) 
			{
				for(int i=0; i<current.NumEdges(); i++) 
				{
					// Each pass multiplies the ratio by 0.75, so 1.0 becomes 0.75 and then 0.5625;
					// the ratio never reaches zero and stays within SetSpringRatio's 0..1 range.
					current.GetEdge(i).SetSpringRatio(current.GetEdge(i).GetSpringRatio() * .75);
				}
				lastSwitch = DateTime.Now;
			}
		}

		#endregion Heuristic Methods
	}
}
