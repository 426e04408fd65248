/*
 * Handler signature taking a sender and PlannerEventCopyingEventArgs while an event copy is in
 * progress.
 */
namespace BRIRENEX.WebPlanner;

public delegate void PlannerEventCopyingHandler(object sender, PlannerEventCopyingEventArgs e);
