/*
 * Marks whether an event came from the application or from the data store.
 */
namespace BRIRENEX.WebPlanner;

public enum EventOrigin
{
    // Application
    Application = 0,

    // DataStore
    DataStore = 1
}
