namespace BRIRENEX.WebPlanner;

// Defines options for showing the View column in a WebPlanner.
public enum ShowViewTargetOptions
{
    // Never
    Never = 0,

    // NotesClick
    NotesClick = 1,

    // ReadOnly
    ReadOnly = 2
}
