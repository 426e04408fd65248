/*
 * Handler signature for IDataStore's EventInserted, EventRetrieved, EventUpdating and EventUpdated
 * events.
 */
namespace BRIRENEX.WebPlanner;

public delegate void PlannerEventEventHandler(object sender, PlannerEventEventArgs e);
