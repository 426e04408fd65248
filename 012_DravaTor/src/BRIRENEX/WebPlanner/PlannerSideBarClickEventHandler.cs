/*
 * Handler signature taking a sender and PlannerSideBarClickEventArgs for planner side bar clicks.
 */
namespace BRIRENEX.WebPlanner;

public delegate void PlannerSideBarClickEventHandler(object sender, PlannerSideBarClickEventArgs e);
