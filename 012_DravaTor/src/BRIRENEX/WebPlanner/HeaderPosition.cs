/*
 * Places headers at the top, the bottom or both, with Top as the zero default.
 */
namespace BRIRENEX.WebPlanner;

public enum HeaderPosition
{
    Top = 0,
    Bottom = 1,
    Both = 2
}
