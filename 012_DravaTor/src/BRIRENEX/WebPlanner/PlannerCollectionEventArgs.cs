namespace BRIRENEX.WebPlanner
{
	using System;
	
	/// <summary>
	/// PlannerCollectionEventArgs provide data for events that carry a collection of planner event objects.
	/// <para>A PlannerEventCollection holds multiple PlannerEvent objects, which can be added to and removed from the collection.</para>
	/// </summary>
	public class PlannerCollectionEventArgs: EventArgs
	{
		private PlannerEventCollection _events;

		/// <summary>
		/// Constructor for the planner event collection.
		/// </summary>
		/// <param name="events">The events in the collection.</param>
		public PlannerCollectionEventArgs(PlannerEventCollection events)
		{
			// The collection is stored by reference, so handlers see and change the caller's
			// collection.
			_events = events;
		}

		/// <summary>
		/// Gets the list of planner events in the collection.
		/// </summary>
		/// <value>A PlannerEventCollection holding the list of planner events contained in the collection.</value>
		public PlannerEventCollection Events
		{
			get
			{
				return _events;
			}
		}
	}
}
