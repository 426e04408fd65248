/*
 * Handler signature taking a sender and PlannerEventCreateDTEventArgs for event creation.
 */
namespace BRIRENEX.WebPlanner;

public delegate void PlannerEventCreateDTHandler(object sender, PlannerEventCreateDTEventArgs e);
