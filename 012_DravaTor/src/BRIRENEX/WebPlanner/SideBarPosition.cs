namespace BRIRENEX.WebPlanner;

/// <summary>
/// LeftRight shows the side bar on both sides.
/// </summary>
public enum SideBarPosition
{
    // Left
    Left = 0,

    // LeftRight
    LeftRight = 1,

    // Right
    Right = 2
}
