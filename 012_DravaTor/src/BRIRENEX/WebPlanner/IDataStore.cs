using System.Data;

namespace BRIRENEX.WebPlanner;

/// <summary>
/// Maps planner events onto one table of a DataSet through column names held in the field
/// properties.
/// </summary>
public interface IDataStore
{
    /// <summary>
    /// Backing data; Read, Insert, Update and Delete all work against it.
    /// </summary>
    DataSet DataSet { get; set; }

    /// <summary>
    /// The field properties hold column names in Table, not values, and must name existing columns.
    /// </summary>
    string EndTimeField { get; set; }

    string KeyField { get; set; }

    string NotesField { get; set; }

    string ResourceField { get; set; }

    string StartTimeField { get; set; }

    string SubjectField { get; set; }

    /// <summary>
    /// Column holding the recurrence data of an event.
    /// </summary>
    string RecurrencyField { get; set; }

    /// <summary>
    /// Together with FirstEndTimeField, holds the times of the first occurrence of a recurring
    /// event.
    /// </summary>
    string FirstStartTimeField { get; set; }

    string FirstEndTimeField { get; set; }

    /// <summary>
    /// Name of the table inside DataSet that holds the events.
    /// </summary>
    string Table { get; set; }

    // Deletes the given <see cref="PlannerEvent"/> from the underlying <see cref="DataSet"/>.
    void Delete(PlannerEvent plannerEvent);

    // Inserts the given <see cref="PlannerEvent"/> to the underlying <see cref="DataSet"/> and fires the <see cref="EventInserted"/> <see cref="PlannerEventEventHandler"/>.
    bool Insert(PlannerEvent plannerEvent);

    // Called after the event has been inserted
    void OnEventInserted(PlannerEventEventArgs e);

    // Fires when an event is retrieved
    void OnEventRetrieved(PlannerEventEventArgs e);

    // Fires when an event collection is retrieved
    void OnEventsRetrieved(PlannerCollectionEventArgs e);

    // Called after the event has been updated.
    void OnEventUpdated(PlannerEventEventArgs e);

    // Called just before the event is updated.
    void OnEventUpdating(PlannerEventEventArgs e);

    /// <summary>
    /// Loads events for the given planner into the supplied collection and returns a collection.
    /// </summary>
    PlannerEventCollection Read(IPlanner planner, PlannerEventCollection events);

    // Updates the event in the underlying <see cref="DataSet"/> and fires the <see cref="EventUpdated"/> <see cref="PlannerEventEventHandler"/>.
    void Update(PlannerEvent plannerEvent);

    /// <summary>
    /// Raised by OnEventInserted after Insert.
    /// </summary>
    event PlannerEventEventHandler EventInserted;

    /// <summary>
    /// Raised for each event read from the store.
    /// </summary>
    event PlannerEventEventHandler EventRetrieved;

    /// <summary>
    /// Raised once a whole collection has been read.
    /// </summary>
    event PlannerCollectionEventHandler EventsRetrieved;

    /// <summary>
    /// Raised by OnEventUpdated after Update.
    /// </summary>
    event PlannerEventEventHandler EventUpdated;

    /// <summary>
    /// Raised by OnEventUpdating before the update is written, so handlers can act first.
    /// </summary>
    event PlannerEventEventHandler EventUpdating;
}
