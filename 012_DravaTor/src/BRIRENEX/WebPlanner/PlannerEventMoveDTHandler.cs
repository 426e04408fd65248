/*
 * Handler signature taking a sender and PlannerEventMoveDTEventArgs for event moves.
 */
namespace BRIRENEX.WebPlanner;

public delegate void PlannerEventMoveDTHandler(object sender, PlannerEventMoveDTEventArgs e);
