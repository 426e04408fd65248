namespace BRIRENEX.WebPlanner;

// Represents the Align attribute of a WebControl.
public enum WebPlannerAlignment
{
    // Center
    Center = 0,

    // Left
    Left = 1,

    // Right
    Right = 2
}
