/*
 * Handler signature taking a sender and PlannerEventMoveEventArgs for event move notifications.
 */
namespace BRIRENEX.WebPlanner;

public delegate void PlannerEventMoveHandler(object sender, PlannerEventMoveEventArgs e);
