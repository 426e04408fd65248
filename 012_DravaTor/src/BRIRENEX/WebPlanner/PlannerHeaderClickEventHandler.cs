/*
 * Handler signature taking a sender and PlannerHeaderClickEventArgs for planner header clicks.
 */
namespace BRIRENEX.WebPlanner;

public delegate void PlannerHeaderClickEventHandler(object sender, PlannerHeaderClickEventArgs e);
