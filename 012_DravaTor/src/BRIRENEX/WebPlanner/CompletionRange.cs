/*
 * Names two completion ranges: Full, which is the zero default, and Active.
 */
namespace BRIRENEX.WebPlanner;

public enum CompletionRange
{
    // Full
    Full = 0,

    // Active
    Active = 1
}
