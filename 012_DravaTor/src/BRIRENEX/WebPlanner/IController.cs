using System;

namespace BRIRENEX.WebPlanner;

/// <summary>
/// Navigation controller that is bound to one planner and moves its current date.
/// </summary>
public interface IController
{
    /// <summary>
    /// The date the controller is showing; Next and Prev move it.
    /// </summary>
    DateTime Date { get; set; }

    // Gets or sets a bool value to define if a connection is about to be disconnected.
    bool Disconnecting { get; set; }

    /// <summary>
    /// The planner this controller drives.
    /// </summary>
    WebPlanner Planner { get; set; }

    // Gets the namespace qualified name of the planner.
    string PlannerTypeName { get; }

    // Handles the next button.
    void Next();

    // Handles the previous button.
    void Prev();
}
