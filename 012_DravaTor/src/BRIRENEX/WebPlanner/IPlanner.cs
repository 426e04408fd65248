using System;
using System.Collections;

namespace BRIRENEX.WebPlanner;

/// <summary>
/// Contract a planner exposes to its data stores and controller.
/// </summary>
public interface IPlanner
{
    /// <summary>
    /// Main store used to load and save the planner's events.
    /// </summary>
    IDataStore DataStore { get; set; }

    // Represents the default event values and is used when a new event is created
    PlannerEvent DefaultEvent { get; set; }

    /// <summary>
    /// Events currently held by the planner.
    /// </summary>
    PlannerEventCollection Items { get; }

    /// <summary>
    /// When set, events added by the application are kept alongside those read from the store.
    /// </summary>
    bool PreserveApplicationEvents { get; set; }

    /// <summary>
    /// End of the date window that a store should read.
    /// </summary>
    DateTime RetrievalEndDate { get; }

    /// <summary>
    /// Start of the date window that a store should read.
    /// </summary>
    DateTime RetrievalStartDate { get; }

    /// <summary>
    /// Side bar shown next to the planner.
    /// </summary>
    PlannerSideBar SideBar { get; set; }

    /// <summary>
    /// Every data store attached to the planner.
    /// </summary>
    ArrayList GetDataStores();

    /// <summary>
    /// Computes the start or end time of an event, as chosen by boundaryToCalculate.
    /// </summary>
    DateTime GetEventTime(PlannerEvent plannerEvent, TimeBoundaries boundaryToCalculate);

    // Indicates if a feature is supported
    bool HasFeature(Features feature);

    // Sets a specific time value in the date.
    void SetEventTime(PlannerEvent plannerEvent, TimeBoundaries boundaryToSet, DateTime timeValue);

    /// <summary>
    /// Sets where the event is placed in the planner's layout.
    /// </summary>
    void SetPosition(PlannerEvent plannerEvent);

    /// <summary>
    /// Sets the time precision of an event.
    /// </summary>
    void SetPrecision(PlannerEvent plannerEvent);
}
