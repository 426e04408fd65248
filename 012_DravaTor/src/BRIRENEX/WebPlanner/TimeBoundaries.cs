namespace BRIRENEX.WebPlanner;

/// <summary>
/// End is 0, so a default-valued field means End and not Start.
/// </summary>
public enum TimeBoundaries
{
    // The end time of a PlannerEvent
    End = 0,

    // The start time of a PlannerEvent
    Start = 1
}
