/*
 * Handler signature taking a sender and PlannerEventCopyEventArgs for event copy notifications.
 */
namespace BRIRENEX.WebPlanner;

public delegate void PlannerEventCopyHandler(object sender, PlannerEventCopyEventArgs e);
