namespace BRIRENEX.WebPlanner;

// All known browsers
public enum BrowserType
{
    // Unknown browsers
    Unknown = 0,

    // Internet Explorer / MSIE
    IE = 1,

    // Opera
    Opera = 2
}
