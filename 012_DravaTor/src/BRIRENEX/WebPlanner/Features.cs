/*
 * Lists the planner features whose support IPlanner.HasFeature reports for a given planner.
 */
namespace BRIRENEX.WebPlanner;

public enum Features
{
    // CalculateEventTimes
    CalculateEventTimes = 0,

    // CalculateEventPrecision
    CalculateEventPrecision = 1,

    // Positions
    Positions = 2,

    // SideBar
    SideBar = 3
}
