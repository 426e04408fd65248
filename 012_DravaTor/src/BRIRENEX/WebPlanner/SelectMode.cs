/*
 * Chooses single or multiple selection, each with or without automatic creation;
 * SingleSelectAutoCreate is the zero default.
 */
namespace BRIRENEX.WebPlanner;

public enum SelectMode
{
    // SingleSelectAutoCreate
    SingleSelectAutoCreate = 0,

    // SingleSelect
    SingleSelect = 1,

    // MultiSelect
    MultiSelect = 2,

    // MultiSelectAutoCreate
    MultiSelectAutoCreate = 3
}
