/*
 * Handler signature taking a sender and PlannerEventCreateEventArgs for event creation
 * notifications.
 */
namespace BRIRENEX.WebPlanner;

public delegate void PlannerEventCreateHandler(object sender, PlannerEventCreateEventArgs e);
