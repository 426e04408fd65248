/*
 * Handler signature taking a sender and PlannerEventResizeDTEventArgs for event resizes.
 */
namespace BRIRENEX.WebPlanner;

public delegate void PlannerEventResizeDTHandler(object sender, PlannerEventResizeDTEventArgs e);
