using System;
using Taskposé.Events;

namespace Taskposé.Heuristics
{
	/// <summary>
	/// This implementation of the <c>Heuristic</c> interface will change the spring k-value
	/// of edges when an <c>ApplicationEvent</c> has occurred: if a neighbor, the parent, now
	/// shares an application with the child's node, it will make their association stronger.
	/// If a child window has just become attached to a new parent window via the ApplicationEvent,
	/// the 'stronger' effect will be removed.
	/// </summary>
	public class ApplicationHeuristic : Heuristic
	{
		public ApplicationHeuristic()
		{
		}

		#region Heuristic Methods

		public void EventUpdate(GraphEvent ge)
		{
			if(ge is ApplicationEvent) 
			{
				WindowIcon parent = ((ApplicationEvent)ge).icon;

				// Every edge of the changed window is checked against the window at its other end.
				for(int i=0; i<parent.NumEdges(); i++) 
				{
					// Application must not be null, or Equals throws. GetAdjacentVertex returns
					// null for a StaticEdge, so an anchored window here would throw as well.
					if(parent.Application.Equals(parent.GetEdge(i).GetAdjacentVertex(parent).Application)) 
					{
						// make stronger due to coincidental place in the list of any windows of the same
						// application
						parent.GetEdge(i).SetSpringRatio(parent.GetEdge(i).GetSpringRatio() * .2);
					} 
					else if(((ApplicationEvent)ge).oldApplication.Equals(parent.GetEdge(i).GetAdjacentVertex(parent).Application)) 
					{
						// windows previously of the same application now no longer are, weaken their relationships
						parent.GetEdge(i).SetSpringRatio(parent.GetEdge(i).GetSpringRatio() * 5);
					}
				}
			}
		}

		public void IdleUpdate()
		{}

		#endregion Heuristic Methods
	}
}
