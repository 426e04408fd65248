/*
 * Handler signature taking a sender and PlannerEventResizeEventArgs for event resize
 * notifications.
 */
namespace BRIRENEX.WebPlanner;

public delegate void PlannerEventResizeHandler(object sender, PlannerEventResizeEventArgs e);
