namespace BRIRENEX.WebPlanner;

/// <summary>
/// None is last, at 5, and not 0, so a default-valued field means Hourly.
/// </summary>
public enum RecurrencyFrequency
{
    // Hourly
    Hourly = 0,
    // Daily
    Daily = 1,
    // Weekly
    Weekly = 2,
    // Monthly
    Monthly = 3,
    // Yearly
    Yearly = 4,
    // None
    None = 5
}
