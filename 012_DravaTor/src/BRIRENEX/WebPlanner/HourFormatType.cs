namespace BRIRENEX.WebPlanner;

/// <summary>
/// Numeric values are fixed; keep them stable if they are persisted or posted back.
/// </summary>
public enum HourFormatType
{
    // Hours24
    Hours24 = 0,

    // Hours12
    Hours12 = 1,

    // AMPM0
    AMPM0 = 2,

    // AMPM1
    AMPM1 = 3,

    // AMPMOnce
    AMPMOnce = 4
}
