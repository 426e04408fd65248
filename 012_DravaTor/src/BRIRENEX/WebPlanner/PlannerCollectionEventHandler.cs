/*
 * Handler signature used by IDataStore.EventsRetrieved, passing a PlannerCollectionEventArgs
 * argument.
 */
namespace BRIRENEX.WebPlanner;

public delegate void PlannerCollectionEventHandler(object sender, PlannerCollectionEventArgs e);
