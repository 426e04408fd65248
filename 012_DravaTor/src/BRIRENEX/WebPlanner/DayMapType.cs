namespace BRIRENEX.WebPlanner;

// Represents the different ways of displaying the day of a <see cref="WebPlanner"/>
public enum DayMapType
{
    /// <summary>
    /// Values are positional; code that stores or compares the numbers relies on this order.
    /// </summary>
    MultiDay = 0,
    MultiDayResource = 1,
    MultiResourceDay = 2,
    MultiResource = 3
}
