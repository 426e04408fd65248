/*
 * Defines a cloneable position descriptor and two planner types that convert between an event's
 * stored numbers and real DateTimes. PlannerTypeDay measures time in minutes from midnight:
 * SetEventTime turns a DateTime into BeginPrecision/EndPrecision plus cell and offset indices on
 * the display's TimeUnit grid, and GetEventTime and UpdateItemTimes rebuild DateTimes from those
 * numbers, taking the calendar day from DayMapping and the event's Position. PlannerTypeDayPeriod
 * measures whole days, counting cells from the mode's PeriodStartDate and keeping days outside the
 * period in BeginOffset and EndOffset. Each type also fills captions, maps columns back to
 * resources, and reports its placement window.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace BRIRENEX.WebPlanner
{
    /// <summary>
    /// Describes one planner column. Caption is the text the planner types overwrite in SetCaptions
    /// with resource names or dates. Name and PositionStyle are carried along unchanged.
    /// </summary>
    [Serializable]
    [ToolboxItem(false)]
    public class Position : ICloneable
    {
        private string _caption;

        private string _name;

        private string _positionStyleName;

        /// <summary>
        /// All three strings start empty, so a new Position never returns null from its getters
        /// unless a caller assigns null.
        /// </summary>
        public Position()
        {
            _caption = string.Empty;
            _name = string.Empty;
            _positionStyleName = string.Empty;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so caption and style stay empty and only the
        /// name is given.
        /// </summary>
        public Position(string name)
            : this()
        {
            _name = name;
        }

        public Position(string caption, string name, string positionStyleName)
            : this()
        {
            _caption = caption;
            _name = name;
            _positionStyleName = positionStyleName;
        }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The public name PositionStyle differs from the backing field _positionStyleName, and the
        /// value is passed through unchanged.
        /// </summary>
        public string PositionStyle
        {
            get { return _positionStyleName; }
            set { _positionStyleName = value; }
        }

        #region ICloneable Members

        /// <summary>
        /// Builds a new Position from the same three strings. Strings are immutable, so the copy
        /// and the original share no state that could change.
        /// </summary>
        public object Clone()
        {
            return new Position(_caption, _name, _positionStyleName);
        }

        #endregion
    }

    /// <summary>
    /// Single-day planner type. Rows are TimeUnit-minute cells from the display's StartPosition.
    /// Columns are resources, days or both, depending on Mode.DayMapping. Event times are held as
    /// minute counts that may run past 1440 when an event ends on a later day.
    /// </summary>
    [Serializable]
    public class PlannerTypeDay : PlannerType
    {
        public override string Name
        {
            get { return Day; }
        }

        /// <summary>
        /// True because rows in this type represent times of day rather than whole dates.
        /// </summary>
        public override bool TimeOfDayDisplayed
        {
            get { return true; }
        }

        /// <summary>
        /// Builds the caption text "begin - end". When the event spans different calendar days,
        /// each side also gets its date, using Mode.DateTimeFormat or the culture's short date when
        /// that format is empty.
        /// </summary>
        public override string GetCaptionTimeString(WebPlanner planner, PlannerEvent plannerEvent)
        {
            PlannerDisplay display = planner.Display;
            PlannerMode mode = planner.Mode;

            // Adding MinutesInaDay keeps the argument positive when BeginOffset reaches back past midnight;
            // with BeginPrecision 60, BeginOffset 4 and TimeUnit 30 it is 60 - 120 + 1440 = 1380.
            string sBeginTime = DateUtil.GetTimeString(
                plannerEvent.BeginPrecision - (plannerEvent.BeginOffset * display.TimeUnit) + DateUtil.MinutesInaDay,
                display.HourFormat);
            // These precision-based strings are fallbacks. They are replaced below whenever
            // PlannerStartTime has been set.
            string sEndTime = DateUtil.GetTimeString(plannerEvent.EndPrecision, display.HourFormat);
            int intHourPart;
            int intMinutePart;

            // A PlannerStartTime other than DateTime(0) means resolved times exist. Both strings
            // are then rebuilt from the clock time of PlannerStartTime and PlannerEndTime.
            if (plannerEvent.PlannerStartTime != new DateTime(0))
            {
                DateTime dtBegin = plannerEvent.PlannerStartTime;
                DateTime dtEnd = plannerEvent.PlannerEndTime;

                intHourPart = dtBegin.Hour;
                intMinutePart = dtBegin.Minute;
                int intSecondPart = dtBegin.Second;
                int intMsSecondPart = dtBegin.Millisecond;
                // Converts to minutes since midnight so GetTimeString gets the same unit as a
                // precision. For example, 14:30 gives 30 + 14*60 = 870.
                intMinutePart += (intHourPart * 60);

                sBeginTime = DateUtil.GetTimeString(intMinutePart, display.HourFormat);

                intHourPart = dtEnd.Hour;
                intMinutePart = dtEnd.Minute;
                intSecondPart = dtEnd.Second;
                intMsSecondPart = dtEnd.Millisecond;
                intMinutePart += (intHourPart * 60);

                sEndTime = DateUtil.GetTimeString(intMinutePart, display.HourFormat);

                // A date part equal to DateTime(0) carries only a time, so no dates are appended
                // and the plain range is used.
                if (dtBegin.Date != new DateTime(0))
                {
                    // Dates are appended only when the begin and end fall on different calendar
                    // days. A same-day event shows just the two times.
                    if (dtBegin.Date.CompareTo(dtEnd.Date) != 0)
                    {
                        if (mode.DateTimeFormat == "")
                        {
                            sBeginTime = sBeginTime + " " + dtBegin.ToShortDateString() + " - " + sEndTime + " " +
                                         dtEnd.ToShortDateString();
                        }
                        else
                        {
                            sBeginTime = sBeginTime + " " + dtBegin.ToString(mode.DateTimeFormat) + " - " + sEndTime + " " +
                                         dtEnd.ToString(mode.DateTimeFormat);
                        }
                    }
                    else
                    {
                        sBeginTime = sBeginTime + " - " + sEndTime;
                    }
                }
                else
                {
                    sBeginTime = sBeginTime + " - " + sEndTime;
                }
            }
            else
            {
                // Without resolved planner times, the strings stay precision-based and only the
                // dates come from StartTime and EndTime.
                DateTime dtBegin = plannerEvent.StartTime;
                DateTime dtEnd = plannerEvent.EndTime;

                // Dates are added only when both dates are known and they differ.
                if (dtBegin.Date.CompareTo(dtEnd.Date) != 0 && dtBegin.Date != new DateTime(0) &&
                    dtEnd.Date != new DateTime(0))
                {
                    if (mode.DateTimeFormat == "")
                    {
                        sBeginTime = sBeginTime + " " + dtBegin.ToShortDateString() + " - " + sEndTime + " " +
                                     dtEnd.ToShortDateString();
                    }
                    else
                    {
                        sBeginTime = sBeginTime + " " + dtBegin.ToString(mode.DateTimeFormat) + " - " + sEndTime + " " +
                                     dtEnd.ToString(mode.DateTimeFormat);
                    }
                }
                else
                {
                    sBeginTime = sBeginTime + " - " + sEndTime;
                }
            }

            return sBeginTime;
        }

        /// <summary>
        /// Rebuilds a DateTime for one boundary from the event's minute precision. The hours and
        /// minutes come from the precision. The day comes from PlannerStartTime when it has a date,
        /// or otherwise from CurrentDate shifted by the event's Position according to DayMapping.
        /// Any other boundary value throws.
        /// </summary>
        public override DateTime GetEventTime(WebPlanner planner, PlannerEvent item,
            TimeBoundaries boundaryToCalculate)
        {
            DateTime result = new DateTime(0);

            PlannerMode mode = planner.Mode;
            PlannerDisplay display = planner.Display;

            int intRelativeDayNr = 0;
            int intMinutePart;

            if (boundaryToCalculate.Equals(TimeBoundaries.End))
            {
                // EndPrecision can exceed a day when the event ends after midnight. Whole days are
                // peeled off first and added back at the end.
                intMinutePart = item.EndPrecision;

                // For example, 1530 minutes leaves 90 after one pass, so intRelativeDayNr is 1 and
                // the clock time becomes 01:30.
                while (intMinutePart >= DateUtil.MinutesInaDay)
                {
                    intMinutePart -= DateUtil.MinutesInaDay;
                    intRelativeDayNr++;
                }

                int intHourPart = intMinutePart / 60;
                intMinutePart = intMinutePart % 60;

                intHourPart = intHourPart % 24;

                // The end is anchored on the start's calendar day, and the days peeled off
                // EndPrecision then move it forward.
                DateTime dtFirstDay = item.PlannerStartTime;
                if (dtFirstDay.Date == new DateTime(0))
                {
                    // Each mapping turns the column index into a day offset from CurrentDate.
                    // MultiResource keeps every column on the same day. MultiDay uses the column
                    // as the day number.
                    switch (mode.DayMapping)
                    {
                        case DayMapType.MultiResource:
                            dtFirstDay = mode.CurrentDate;
                            break;
                        case DayMapType.MultiDay:
                            dtFirstDay = mode.CurrentDate.AddDays(item.Position);
                            break;
                        case DayMapType.MultiDayResource:
                            // Columns are grouped by day, with PositionsPerGroup resources per
                            // day. With 3 per group, column 7 falls on day 7/3 = 2.
                            dtFirstDay = mode.CurrentDate.AddDays(item.Position/planner.PositionsPerGroup);
                            break;
                        // Columns are grouped by resource, with PositionsPerGroup days each. The
                        // empty-bodied loop subtracts the group size until the index drops below
                        // it, which is Position modulo PositionsPerGroup. For example, 7 with 3
                        // gives 1.
                        case DayMapType.MultiResourceDay:
                            int intResourceOffset = 0;
                            int intResources = planner.PositionsPerGroup;

                            if (item.Position >= intResources)
                            {
                                int intPositionCorrected;
                                for (intPositionCorrected = item.Position; intPositionCorrected >= intResources;
                                    intPositionCorrected = intPositionCorrected - intResources)
                                { }
                                // The remainder is added to the day of the month, and the date is
                                // then reached through AddDays.
                                intResourceOffset = mode.CurrentDate.Day + intPositionCorrected;
                            }
                            else
                            {
                                intResourceOffset = item.Position + mode.CurrentDate.Day;
                            }

                            // Subtracting CurrentDate.Day cancels the addition above, so the net
                            // shift is the remainder in days. For example, Day 15 and remainder 1
                            // give 16 - 15 = 1.
                            dtFirstDay = mode.CurrentDate.AddDays(intResourceOffset - mode.CurrentDate.Day);
                            break;
                    }
                }

                // Seconds and milliseconds are always zero because precisions carry whole minutes
                // only.
                result = new DateTime(dtFirstDay.Year, dtFirstDay.Month, dtFirstDay.Day, intHourPart,
                    intMinutePart, 0, 0);

                if (intRelativeDayNr > 0)
                {
                    result = result.AddDays(intRelativeDayNr);
                }

                return result;
            }
            else if (boundaryToCalculate.Equals(TimeBoundaries.Start))
            {
                // SetPrecision is called before BeginPrecision is read, so the start is built from
                // the values it leaves on the item.
                item.SetPrecision();

                intMinutePart = item.BeginPrecision;

                while (intMinutePart >= DateUtil.MinutesInaDay)
                {
                    intMinutePart -= DateUtil.MinutesInaDay;
                    intRelativeDayNr++;
                }

                int intHourPart = intMinutePart / 60;
                intMinutePart = intMinutePart % 60;

                intHourPart = intHourPart % 24;

                DateTime dtFirstDay = item.PlannerStartTime;
                if (dtFirstDay.Date == new DateTime(0))
                {
                    switch (mode.DayMapping)
                    {
                        case DayMapType.MultiResource:
                            dtFirstDay = mode.CurrentDate;
                            break;
                        case DayMapType.MultiDay:
                            dtFirstDay = mode.CurrentDate.AddDays(item.Position);
                            break;
                        case DayMapType.MultiDayResource:
                            dtFirstDay = mode.CurrentDate.AddDays(item.Position/planner.PositionsPerGroup);
                            break;
                        case DayMapType.MultiResourceDay:
                            int intResources = planner.PositionsPerGroup;

                            if (item.Position >= intResources)
                            {
                                int intPositionCorrected;
                                for (intPositionCorrected = item.Position; intPositionCorrected >= intResources;
                                    intPositionCorrected = intPositionCorrected - intResources)
                                { }
                                // Same day offset as the end branch's MultiResourceDay case,
                                // applied directly as the remainder.
                                dtFirstDay = mode.CurrentDate.AddDays(intPositionCorrected);
                            }
                            else
                            {
                                dtFirstDay = mode.CurrentDate.AddDays(item.Position);
                            }
                            break;
                    }
                }

                result = new DateTime(dtFirstDay.Year, dtFirstDay.Month, dtFirstDay.Day, intHourPart,
                    intMinutePart, 0, 0);

                if (intRelativeDayNr > 0)
                {
                    result = result.AddDays(intRelativeDayNr);
                }

                // BeginOffset counts cells hidden above the display start. Their minutes are
                // subtracted. For example, offset 3 with TimeUnit 30 is 90 minutes, split into 1
                // hour and 30 minutes.
                if (item.BeginOffset > 0)
                {
                    intMinutePart = item.BeginOffset*display.TimeUnit;
                    result = result.AddHours(-(intMinutePart/60));
                    result = result.AddMinutes(-(intMinutePart%60));
                }

                return result;
            }
            else
            {
                // Only Start and End are handled, and any other TimeBoundaries value reaches this
                // throw.
                throw new NotSupportedException("Time boundary not supported: " + boundaryToCalculate.ToString());
            }
        }

        /// <summary>
        /// Formats EndPrecision as a time, appending the EndTime short date when TimesAreSet(true)
        /// returns true.
        /// </summary>
        public override string GetItemEndTimeString(PlannerEvent item, PlannerMode mode, PlannerDisplay display)
        {
            string sTime = DateUtil.GetTimeString(item.EndPrecision, display.HourFormat);
            if (item.TimesAreSet(true))
            {
                sTime = sTime + " " + item.EndTime.ToShortDateString();
            }
            return sTime;
        }

        public override string GetItemStartTimeString(PlannerEvent item, PlannerMode mode, PlannerDisplay display)
        {
            string sTime = DateUtil.GetTimeString(item.BeginPrecision, display.HourFormat);
            if (item.TimesAreSet(true))
            {
                sTime = sTime + " " + item.StartTime.ToShortDateString();
            }
            return sTime;
        }

        /// <summary>
        /// Sidebar label for row index. For example, index 2, StartPosition 16, TimeUnit 30 and
        /// Offset 0 give (2+16)*30 = 540 minutes, which GetTimeStrings formats as 9:00.
        /// </summary>
        public override TimeStrings GetTimeStrings(int index, int position, PlannerMode mode, PlannerDisplay display,
            PlannerSideBar sideBar)
        {
            int minutes = (index + display.StartPosition)*display.TimeUnit + display.Offset;
            return DateUtil.GetTimeStrings(minutes, display.HourFormat);
        }

        /// <summary>
        /// Placement starts at CurrentDate, and PlacementEndPeriod decides how many days follow.
        /// </summary>
        public override DateTime PlacementBeginPeriod(WebPlanner planner)
        {
            return planner.Mode.CurrentDate;
        }

        /// <summary>
        /// The window length follows the column layout. MultiResource covers one day and MultiDay
        /// covers one day per column. The remaining cases divide by or use PositionsPerGroup.
        /// </summary>
        public override DateTime PlacementEndPeriod(WebPlanner planner)
        {
            DateTime dtResult = planner.Mode.CurrentDate;

            switch (planner.Mode.DayMapping)
            {
                case DayMapType.MultiResource:
                    return dtResult.AddDays(1);
                case DayMapType.MultiDay:
                    return dtResult.AddDays(planner.Positions.Count);
                case DayMapType.MultiDayResource:
                    // PositionsPerGroup of zero would make the division above infinite, so the
                    // plain column count is used instead.
                    if (planner.PositionsPerGroup == 0)
                    {
                        return dtResult.AddDays(planner.Positions.Count);
                    }
                    // Floating division keeps a fraction of a day. For example, 7 columns with 3
                    // per group give 2.33 days, which AddDays turns into 56 hours.
                    return dtResult.AddDays((double) planner.Positions.Count/planner.PositionsPerGroup);
                default:
                    return dtResult.AddDays(planner.PositionsPerGroup);
            }
        }

        /// <summary>
        /// Same day counts as PlacementEndPeriod, but mappings outside the listed cases get one
        /// day.
        /// </summary>
        public override DateTime RetrievalEndDate(WebPlanner planner)
        {
            PlannerMode mode = planner.Mode;

            DateTime dtResult = mode.CurrentDate;

            switch (mode.DayMapping)
            {
                case DayMapType.MultiResource:
                    return dtResult.AddDays(1);
                case DayMapType.MultiDay:
                    return dtResult.AddDays(planner.Positions.Count);
                case DayMapType.MultiDayResource:
                    return dtResult.AddDays((double) planner.Positions.Count/planner.PositionsPerGroup);
                case DayMapType.MultiResourceDay:
                    return dtResult.AddDays(planner.PositionsPerGroup);
                default:
                    return dtResult.AddDays(1);
            }
        }

        /// <summary>
        /// Starts at midnight of CurrentDate, dropping any time of day it carries, so retrieval
        /// covers whole days.
        /// </summary>
        public override DateTime RetrievalStartDate(WebPlanner planner)
        {
            return new DateTime(planner.Mode.CurrentDate.Year, planner.Mode.CurrentDate.Month,
                planner.Mode.CurrentDate.Day, 0, 0, 0);
        }

        /// <summary>
        /// Fills column and group captions for the current DayMapping. It first guarantees at least
        /// one resource and one column, so the mapping cases can divide by the resource count and
        /// index the first entries.
        /// </summary>
        public override void SetCaptions(WebPlanner planner)
        {
            DateTime dtCaptionDate = planner.Mode.CurrentDate;
            Resource resource;

            if (planner.Resources.Count == 0)
            {
                // The placeholder resource has ID 0 and is added to the planner's own collection,
                // so it persists after this call.
                resource = new Resource(0, "Default resource");
                planner.Resources.Add(resource);
            }

            if (planner.Positions.Count == 0)
            {
                planner.Positions.SetCount(1);
            }

            Position position;

            switch (planner.Mode.DayMapping)
            {
                // Each column shows one date, starting at CurrentDate and advancing a day per
                // column.
                case DayMapType.MultiDay:
                    for (int i = 0; i < planner.Positions.Count; i++)
                    {

                        ((Position) planner.Positions[i]).Caption =
                            DateUtil.GetShortDateString(dtCaptionDate, planner.Mode.DateTimeFormat);
                        dtCaptionDate = dtCaptionDate.AddDays(1);
                    }
                    break;
                case DayMapType.MultiDayResource:
                    dtCaptionDate = planner.Mode.CurrentDate;
                    int intNrOfResources = planner.Resources.Count;
                    // In this mapping a group is one day and holds one column per resource, so
                    // PositionsPerGroup becomes the resource count. Later day-index divisions
                    // depend on that assignment.
                    planner.PositionsPerGroup = intNrOfResources;
                    int intNrOfGroups;
                    if (planner.PositionsPerGroup > 0)
                    {
                        // Integer division drops leftover columns. For example, 7 columns with 3
                        // resources give 2 groups, and column 6 keeps its old caption.
                        intNrOfGroups = planner.Positions.Count/planner.PositionsPerGroup;
                    }
                    else
                    {
                        intNrOfGroups = 0;
                    }
                    for (int i = 0; i < intNrOfGroups; i++)
                    {
                        // Existing group captions are reused by index, and missing ones are
                        // appended, so GroupCaptions grows but never shrinks here.
                        if (i < planner.GroupCaptions.Count)
                        {

                            planner.GroupCaptions[i].Caption =
                                DateUtil.GetShortDateString(dtCaptionDate, planner.Mode.DateTimeFormat);
                        }
                        else
                        {

                            planner.GroupCaptions.Add(DateUtil.GetShortDateString(dtCaptionDate,
                                planner.Mode.DateTimeFormat));
                        }
                        dtCaptionDate = dtCaptionDate.AddDays(1);

                        for (int j = 0; j < intNrOfResources; j++)
                        {
                            // Columns are laid out day-major. For example, resource 1 on day 2
                            // with 3 resources is column 1 + 2*3 = 7.
                            int intPositionIndex = j + (i*intNrOfResources);
                            resource = (Resource) planner.Resources[j];
                            if (intPositionIndex < planner.Positions.Count)
                            {
                                position = (Position) planner.Positions[intPositionIndex];
                            }
                            else
                            {
                                position = new Position();
                                planner.Positions.Add(position);
                            }

                            position.Caption = resource != null ? resource.Name : string.Empty;
                        }
                    }

                    break;
                case DayMapType.MultiResourceDay:
                    int intNrOfPositions = planner.Positions.Count;
                    intNrOfResources = planner.Resources.Count;
                    // Here a group is one resource spanning several days, so PositionsPerGroup
                    // becomes days per resource. For example, 6 columns with 2 resources give 3.
                    // The resource count is at least 1 because of the step at the top.
                    intNrOfGroups = planner.Positions.Count/intNrOfResources;
                    planner.PositionsPerGroup = intNrOfGroups;

                    for (int intOffsetResource = 0; intOffsetResource < intNrOfResources; intOffsetResource++)
                    {
                        for (int intOffsetDay = 0; intOffsetDay < intNrOfGroups; intOffsetDay++)
                        {
                            // Columns are laid out resource-major. For example, resource 1 on day
                            // 2 with 3 days per resource is column 2 + 1*3 = 5, captioned with
                            // CurrentDate plus 2 days.
                            int intPositionIndex = intOffsetDay + (intOffsetResource*intNrOfGroups);
                            dtCaptionDate = planner.Mode.CurrentDate.AddDays(intOffsetDay);
                            if (intPositionIndex < planner.Positions.Count)
                            {
                                position = (Position) planner.Positions[intPositionIndex];
                            }
                            else
                            {
                                position = new Position();
                                planner.Positions.Add(position);
                            }

                            position.Caption = DateUtil.GetShortDateString(dtCaptionDate, planner.Mode.DateTimeFormat);
                        }

                        resource = (Resource) planner.Resources[intOffsetResource];
                        string sCaption = resource != null ? resource.Name : string.Empty;
                        if (intOffsetResource < planner.GroupCaptions.Count)
                        {
                            planner.GroupCaptions[intOffsetResource].Caption = sCaption;
                        }
                        else
                        {
                            planner.GroupCaptions.Add(sCaption);
                        }
                    }

                    break;
                // Only columns that have a matching resource are captioned. Extra columns keep
                // whatever caption they had.
                case DayMapType.MultiResource:
                    for (int i = 0; i < planner.Positions.Count; i++)
                    {
                        if (i < planner.Resources.Count)
                        {
                            resource = (Resource) planner.Resources[i];
                            position = ((Position) planner.Positions[i]);
                            position.Caption = resource != null ? resource.Name : string.Empty;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Stores a DateTime as precision, cell and offset values on the display grid. End
        /// precisions may exceed 1440 for later days. Cells outside the visible range become
        /// offsets or move the event into the header.
        /// </summary>
        public override void SetEventTime(WebPlanner planner, PlannerEvent item, TimeBoundaries boundaryToSet,
            DateTime timeValue)
        {
            PlannerDisplay disp = planner.Display;

            if (boundaryToSet.Equals(TimeBoundaries.End))
            {
                // Minutes added for each calendar day between PlannerStartTime's date and the end
                // date.
                int dayAddition = 0;
                if (DateTime.Compare(timeValue.Date, item.PlannerStartTime.Date) > 0)
                {
                    TimeSpan ts = timeValue.Date.Subtract(item.PlannerStartTime.Date);

                    // An end two or more days after the start puts the event in the header when
                    // AutoHeaderPositioning allows it.
                    if (ts.TotalDays > 1)
                    {
                        dayAddition = ((int) ts.TotalDays)*DateUtil.MinutesInaDay;
                        if (item.AutoHeaderPositioning)
                        {
                            item.InHeader = true;
                        }
                    }
                    else
                    {
                        // A gap of exactly one day adds 1440 minutes and leaves InHeader
                        // unchanged.
                        if ((ts.TotalDays == 1) && (timeValue.Date.Hour == 0) && (timeValue.Date.Minute == 0) &&
                            (timeValue.Date.Second == 0))
                        {
                            dayAddition = DateUtil.MinutesInaDay;
                        }
                        else
                        {
                            dayAddition = ((int) ts.TotalDays)*DateUtil.MinutesInaDay;
                            if (item.AutoHeaderPositioning)
                            {
                                item.InHeader = true;
                            }
                        }
                    }
                }
                // An end date before the start date also marks the event for the header when
                // AutoHeaderPositioning is on.
                if (DateTime.Compare(timeValue.Date, item.PlannerStartTime.Date) < 0)
                {
                    TimeSpan ts = timeValue.Date.Subtract(item.PlannerStartTime.Date);

                    dayAddition = -((int) ts.TotalDays)*DateUtil.MinutesInaDay;
                    if (item.AutoHeaderPositioning)
                    {
                        item.InHeader = true;
                    }
                }

                // Clock minutes plus the day addition. For example, 01:30 on the next day gives 90
                // + 1440 = 1530.
                long intNewPrecision = timeValue.Minute + (timeValue.Hour*60);
                intNewPrecision = intNewPrecision + dayAddition;

                item.EndPrecision = (int) intNewPrecision;

                // An end earlier than the begin is read as past midnight. For example, begin 1380
                // (23:00) and end 60 become end 1500.
                if (item.EndPrecision < item.BeginPrecision)
                {
                    item.EndPrecision = item.EndPrecision + DateUtil.MinutesInaDay;
                    intNewPrecision = intNewPrecision + DateUtil.MinutesInaDay;
                }

                // Past the last visible minute, the end is clamped to the last cell and the rest
                // is counted in EndOffset. For example, display end 1080, new end 1200 and
                // TimeUnit 30 give (120/30 + 0.5) truncated to 4.
                if (intNewPrecision > disp.EndPrecision)
                {
                    item.EndOffset = (int) ((intNewPrecision - (double) disp.EndPrecision)/(double) disp.TimeUnit + 0.5);
                    item.EndCell = disp.EndPosition - disp.StartPosition;
                    // The event moves to the header when it lies entirely outside the visible
                    // hours or runs past midnight.
                    if (item.BeginPrecision > disp.EndPrecision || item.EndPrecision < disp.StartPrecision ||
                        intNewPrecision > DateUtil.MinutesInaDay)
                    {
                        item.InHeader = true;
                    }
                }
                else if (item.BeginPrecision < disp.StartPrecision)
                {
                    // When the whole event is above the visible start, EndCell is negative. For
                    // example, start 480 and end 420 with TimeUnit 30 give an offset of 2, so
                    // EndCell is -2.
                    if (intNewPrecision < disp.StartPrecision)
                    {
                        item.InHeader = true;
                        int offset = (disp.StartPrecision - item.EndPrecision)/disp.TimeUnit;
                        item.EndCell = -offset;
                    }
                    else
                    {
                        item.BeginCell = 0;
                        // Cells the event occupies above the visible start, rounded to the nearest
                        // cell.
                        item.BeginOffset =
                            (int)
                                Math.Round((disp.StartPrecision - (double) item.BeginPrecision)/(double) disp.TimeUnit);
                        // The minus 1 keeps an end on a cell boundary in the cell before it. With
                        // StartPosition 16 and TimeUnit 30, end 600 gives 599/30 + 1 - 16 = 4,
                        // while 601 gives 5.
                        item.EndCell = ((int) (intNewPrecision - 1 - disp.Offset)/disp.TimeUnit) + 1 -
                                       disp.StartPosition;
                    }
                }
                else
                {
                    item.EndCell = ((int) (intNewPrecision - 1 - disp.Offset)/disp.TimeUnit) + 1 - disp.StartPosition;
                }

                // Stores the same minute value used for the cell math above, including any day
                // added for a past-midnight end.
                item.EndPrecision = (int) intNewPrecision;
                item.PlannerEndTime = timeValue;
            }
            else if (boundaryToSet.Equals(TimeBoundaries.Start))
            {
                PlannerMode mode = planner.Mode;
                DateTime dtBeginDay = mode.PeriodStartDate;
                DateTime dtEndDay = mode.PeriodEndDate;

                item.BeginOffset = 0;
                // Only the clock time is measured. The date of timeValue survives only in
                // PlannerStartTime.
                long intNewPrecision = timeValue.Minute + (timeValue.Hour*60);

                // For example, 09:15 is 555 minutes, and with Offset 0, TimeUnit 30 and
                // StartPosition 16 it gives 18 - 16 = cell 2.
                item.BeginCell = ((int) (intNewPrecision - disp.Offset)/disp.TimeUnit) - disp.StartPosition;

                // A start above the display gives a negative cell. For example, 07:00 gives 14 -
                // 16 = -2, so BeginOffset 2 and BeginCell 0.
                if (item.BeginCell < 0)
                {
                    item.BeginOffset = -item.BeginCell;
                    item.BeginCell = 0;
                }

                item.BeginPrecision = (int) intNewPrecision;
                item.PlannerStartTime = timeValue;
            }
            else
            {
                throw new NotSupportedException("Time boundary not supported: " + boundaryToSet.ToString());
            }
        }

        /// <summary>
        /// Sets the event's column from its resource and start date for the current DayMapping. It
        /// is the inverse of the column-to-resource mapping in UpdateItemEndOffset.
        /// </summary>
        public override void SetPosition(WebPlanner planner, PlannerEvent item)
        {
            PlannerMode mode = planner.Mode;
            DateTime dtBeginDay = mode.CurrentDate;

            switch (mode.DayMapping)
            {
                case DayMapType.MultiResource:
                    item.Position = ResourceToPosition(planner, item.ResourceID);
                    break;
                case DayMapType.MultiDay:
                    // Day number from CurrentDate. Days before it are clamped to column 0.
                    TimeSpan ts = item.StartTime.Date.Subtract(dtBeginDay.Date);
                    item.Position = ts.Days;
                    if (item.Position < 0)
                    {
                        item.Position = 0;
                    }
                    break;
                case DayMapType.MultiDayResource:
                    ts = item.StartTime.Date.Subtract(dtBeginDay.Date);
                    // Results of -1 or less from ResourceToPosition are left unchanged, so the day
                    // shift applies only to a found resource.
                    item.Position = ResourceToPosition(planner, item.ResourceID);
                    if (item.InHeader)
                    {
                        if (item.Position > -1 && ts.Days > -1)
                        {
                            // Day-major layout. For example, resource 1 on day 2 with 3 per group
                            // gives column 7. A header event with a negative day count keeps its
                            // resource column.
                            item.Position = item.Position + (ts.Days*planner.PositionsPerGroup);
                        }
                    }
                    else
                    {
                        if (item.Position > -1)
                        {
                            // Outside the header a negative day count is applied as is and lowers
                            // the column.
                            item.Position = item.Position + (ts.Days*planner.PositionsPerGroup);
                        }
                    }
                    break;
                case DayMapType.MultiResourceDay:
                    ts = item.StartTime.Date.Subtract(dtBeginDay.Date);
                    item.Position = ResourceToPosition(planner, item.ResourceID);
                    if (item.InHeader)
                    {
                        if (item.Position > -1 && ts.Days > -1)
                        {
                            // Resource-major layout. For example, resource 1 on day 2 with 3 days
                            // per group gives column 5.
                            item.Position = (item.Position*planner.PositionsPerGroup) + ts.Days;
                        }
                    }
                    else
                    {
                        if (item.Position > -1)
                        {
                            item.Position = (item.Position*planner.PositionsPerGroup) + ts.Days;
                        }
                    }
                    break;
            }
        }

        public override void UpdateDisplayBoundaries(WebPlanner planner)
        {
            //not used here
        }

        /// <summary>
        /// Clamps a dragged or resized end cell to the visible grid, with the overflow going into
        /// EndOffset. It then reassigns the event's resource and start day from the column index
        /// itemPos. Returns the clamped end cell.
        /// </summary>
        public override int UpdateItemEndOffset(WebPlanner planner, PlannerEvent item, int itemEnd, int itemPos)
        {
            PlannerDisplay display = planner.Display;
            PlannerMode mode = planner.Mode;

            if (itemEnd > display.EndPosition - display.StartPosition)
            {
                // Moves the event into the header when its end would reach past midnight. For
                // example, StartPosition 16, TimeUnit 30 and itemEnd 33 give 49*30 = 1470.
                if ((itemEnd + display.StartPosition)*display.TimeUnit >= DateUtil.MinutesInaDay)
                {
                    item.InHeader = true;
                }

                item.EndOffset = itemEnd - (display.EndPosition - display.StartPosition);
                itemEnd = display.EndPosition - display.StartPosition;
            }
            else
            {
                item.EndOffset = 0;
            }

            Resource resource = null;

            DateTime dt;
            // The new start keeps the old StartTime's hour and minute, drops the seconds, and
            // takes its date from CurrentDate plus the column's day.
            DateTime diagramDay = item.StartTime;

            switch (mode.DayMapping)
            {
                case DayMapType.MultiResource:
                    resource = (Resource) planner.Resources[itemPos];
                    item.ResourceID = resource.ResourceID;
                    break;
                case DayMapType.MultiDay:
                    dt = new DateTime(mode.CurrentDate.Year, mode.CurrentDate.Month,
                        mode.CurrentDate.Day, diagramDay.Hour, diagramDay.Minute, 0);
                    item.StartTime = dt.AddDays(itemPos);
                    break;
                case DayMapType.MultiDayResource:
                    // Day-major columns use modulo for the resource and division for the day. For
                    // example, column 7 with 3 per group is resource 1 on day 2.
                    resource = (Resource) planner.Resources[(itemPos%planner.PositionsPerGroup)];
                    item.ResourceID = resource.ResourceID;
                    dt = new DateTime(mode.CurrentDate.Year, mode.CurrentDate.Month,
                        mode.CurrentDate.Day, diagramDay.Hour, diagramDay.Minute, 0);
                    item.StartTime = dt.AddDays(itemPos/planner.PositionsPerGroup);
                    break;
                case DayMapType.MultiResourceDay:
                    // Resource-major columns reverse the roles. For example, column 5 with 3 days
                    // per group is resource 1 on day 2.
                    resource = (Resource) planner.Resources[itemPos/planner.PositionsPerGroup];
                    item.ResourceID = resource.ResourceID;
                    dt = new DateTime(mode.CurrentDate.Year, mode.CurrentDate.Month,
                        mode.CurrentDate.Day, diagramDay.Hour, diagramDay.Minute, 0);
                    item.StartTime = dt.AddDays(itemPos%planner.PositionsPerGroup);
                    break;
            }
            return itemEnd;
        }

        /// <summary>
        /// Rebuilds PlannerStartTime from BeginPrecision and BeginOffset, and PlannerEndTime from
        /// the end cell, both on StartTime's calendar day.
        /// </summary>
        public override void UpdateItemTimes(PlannerMode mode, PlannerDisplay display, PlannerEvent item)
        {
            item.SetPrecision();

            int intMinutePart = item.BeginPrecision;
            int intRelativeDayNr = 0;

            while (intMinutePart >= DateUtil.MinutesInaDay)
            {
                intMinutePart -= DateUtil.MinutesInaDay;
                intRelativeDayNr++;
            }

            int intHourPart = intMinutePart/60;
            intMinutePart = intMinutePart%60;

            intHourPart = intHourPart%24;

            DateTime dtDiagramDay = item.StartTime;
            // A StartTime with no date is replaced by CurrentDate and written back to the item, so
            // later calls see the same day.
            if (dtDiagramDay.Date == new DateTime(0))
            {
                dtDiagramDay = mode.CurrentDate;
                item.StartTime = dtDiagramDay;
            }

            item.PlannerStartTime = new DateTime(dtDiagramDay.Year, dtDiagramDay.Month, dtDiagramDay.Day, intHourPart,
                intMinutePart, 0, 0);

            if (intRelativeDayNr > 0)
            {
                item.PlannerStartTime = item.PlannerStartTime.AddDays(intRelativeDayNr);
            }

            // Hidden cells above the display move the start earlier, as in GetEventTime's start
            // branch.
            if (item.BeginOffset > 0)
            {
                intMinutePart = item.BeginOffset*display.TimeUnit;
                item.PlannerStartTime = item.PlannerStartTime.AddHours(-(intMinutePart/60));
                item.PlannerStartTime = item.PlannerStartTime.AddMinutes(-(intMinutePart%60));
            }

            // The end is rebuilt from cells rather than EndPrecision: with StartPosition 16,
            // EndCell 4, EndOffset 0 and TimeUnit 30 it is 600, that is 10:00. The display Offset
            // is added as well.
            int intPrecision = (display.StartPosition*display.TimeUnit) + display.Offset +
                               ((item.EndCell + item.EndOffset)*display.TimeUnit);
            // Reset so the start's peeled days are not added to the end.
            intRelativeDayNr = 0;

            while (intPrecision >= DateUtil.MinutesInaDay)
            {
                intPrecision -= DateUtil.MinutesInaDay;
                intRelativeDayNr++;
            }

            intHourPart = intPrecision/60;
            intMinutePart = intPrecision%60;
            intHourPart = intHourPart%24;

            // The end uses the StartTime day, not PlannerStartTime, so only the days peeled from
            // intPrecision advance it.
            item.PlannerEndTime = new DateTime(dtDiagramDay.Year, dtDiagramDay.Month, dtDiagramDay.Day, intHourPart,
                intMinutePart, 0, 0);

            if (intRelativeDayNr > 0)
            {
                item.PlannerEndTime = item.PlannerEndTime.AddDays(intRelativeDayNr);
            }
        }
    }

    /// <summary>
    /// Multi-day planner type. Rows are calendar days from PeriodStartDate, and each column is one
    /// resource by index. BeginOffset holds days before the period, and EndOffset holds days after
    /// its last cell.
    /// </summary>
    [Serializable]
    public class PlannerTypeDayPeriod : PlannerType
    {
        public override string Name
        {
            get { return DayPeriod; }
        }

        /// <summary>
        /// False because cells represent whole days and no time of day is shown.
        /// </summary>
        public override bool TimeOfDayDisplayed
        {
            get { return false; }
        }

        /// <summary>
        /// Builds "start date - end date" from cells and offsets, not from stored times. The end is
        /// omitted when EndCell does not exceed BeginCell.
        /// </summary>
        public override string GetCaptionTimeString(WebPlanner planner, PlannerEvent plannerEvent)
        {
            PlannerDisplay display = planner.Display;
            PlannerMode mode = planner.Mode;

            string sBeginTime = string.Empty;
            string sEndTime = string.Empty;

            DateTime dtDate;

            // The start day is BeginCell days from the period start, moved back by BeginOffset for
            // an event that began before the period.
            dtDate = mode.PeriodStartDate.AddDays(plannerEvent.BeginCell);
            dtDate = dtDate.AddDays(-plannerEvent.BeginOffset);

            // With no format, the date part is cut from ToString() at the first space. Hiding the
            // year removes five more characters, which expects the date text to end in a separator
            // and a four-digit year.
            if (mode.DateTimeFormat.Length == 0)
            {
                string sDate = dtDate.ToString();

                if (planner.SideBar.ShowYear == false)
                {
                    sDate = sDate.Substring(0, (sDate.IndexOf(' ') - 5));
                }
                else
                {
                    sDate = sDate.Substring(0, (sDate.IndexOf(' ')));
                }
                sBeginTime = sDate;
            }
            else
            {
                sBeginTime = dtDate.ToString(mode.DateTimeFormat);
            }

            // EndCell is one past the last occupied day, so the last day is EndCell - 1. EndOffset
            // then adds days beyond the period.
            dtDate = mode.PeriodStartDate.AddDays(plannerEvent.EndCell - 1);

            if (plannerEvent.EndOffset > 0)
            {
                dtDate = dtDate.AddDays(plannerEvent.EndOffset);
            }

            if (mode.DateTimeFormat.Length == 0)
            {
                string sEnd = dtDate.ToString();

                if (planner.SideBar.ShowYear == false)
                {
                    sEnd = sEnd.Substring(0, (sEnd.IndexOf(' ') - 5));
                }
                else
                {
                    sEnd = sEnd.Substring(0, (sEnd.IndexOf(' ')));
                }
                if (plannerEvent.EndCell > plannerEvent.BeginCell)
                {
                    sEndTime = sEnd;
                }
            }
            else
            {
                if (plannerEvent.EndCell > plannerEvent.BeginCell)
                {
                    sEndTime = dtDate.ToString(mode.DateTimeFormat);
                }
            }

            if (sEndTime.Length > 0)
            {
                sBeginTime = sBeginTime + " - " + sEndTime;
            }

            return sBeginTime;
        }

        /// <summary>
        /// Returns the stored planner time when it carries a date. Otherwise it derives the date
        /// from the period start and the cells, and keeps only the stored hour and minute.
        /// </summary>
        public override DateTime GetEventTime(WebPlanner planner, PlannerEvent item,
            TimeBoundaries boundaryToCalculate)
        {
            PlannerMode mode = planner.Mode;
            DateTime result = new DateTime(0);

            if (boundaryToCalculate.Equals(TimeBoundaries.End))
            {
                if (item.PlannerEndTime.Date == new DateTime(0))
                {
                    result = mode.PeriodStartDate;
                    // An end with a time of day lies within the day after EndCell - 1, while a
                    // midnight end is the start of day EndCell - 1. For example, EndCell 3 at
                    // 10:00 gives start + 3 days.
                    if (item.PlannerEndTime.TimeOfDay.Ticks > 0)
                    {
                        result = result.AddDays(item.EndCell + item.EndOffset);
                    }
                    else
                    {
                        result = result.AddDays((item.EndCell - 1) + item.EndOffset);
                    }
                    result = new DateTime(result.Year, result.Month, result.Day,
                        item.PlannerEndTime.Hour, item.PlannerEndTime.Minute, 0, 0);
                }
                else
                {
                    result = item.PlannerEndTime;
                }

                return result;
            }
            else if (boundaryToCalculate.Equals(TimeBoundaries.Start))
            {
                if (item.PlannerStartTime.Date == new DateTime(0))
                {
                    DateTime dtPeriodStart = mode.PeriodStartDate.Date;
                    // Cells count forward from the period start, while BeginOffset counts days
                    // before it.
                    result = dtPeriodStart.AddDays(-item.BeginOffset + item.BeginCell);
                    result = new DateTime(result.Year, result.Month, result.Day,
                        item.PlannerStartTime.Hour, item.PlannerStartTime.Minute, 0, 0);
                }
                else
                {
                    result = item.PlannerStartTime;
                }

                return result;
            }
            else
            {
                throw new NotSupportedException("Time boundary not supported: " + boundaryToCalculate.ToString());
            }
        }

        /// <summary>
        /// Last occupied day. For example, EndCell 5 and EndOffset 0 give PeriodStartDate + 4 days,
        /// formatted through GetShortDateString.
        /// </summary>
        public override string GetItemEndTimeString(PlannerEvent item, PlannerMode mode, PlannerDisplay display)
        {
            double days = item.EndCell + item.EndOffset - 1;
            return DateUtil.GetShortDateString(mode.PeriodStartDate.AddDays(days), mode.DateTimeFormat);
        }

        public override string GetItemStartTimeString(PlannerEvent item, PlannerMode mode, PlannerDisplay display)
        {
            DateTime dtDate = mode.PeriodStartDate;
            // Same start day as GetCaptionTimeString, always formatted as the culture's short
            // date.
            dtDate = dtDate.AddDays(item.BeginCell - item.BeginOffset);
            return dtDate.ToShortDateString();
        }

        /// <summary>
        /// Sidebar label for row index, that is, PeriodStartDate plus index days. Without a sidebar
        /// format it prefixes the day name when ShowDayName is set. With a format, the row equal to
        /// DateTime.Today is wrapped in bold tags, which matches only when PeriodStartDate is at
        /// midnight.
        /// </summary>
        public override TimeStrings GetTimeStrings(int index, int position, PlannerMode mode, PlannerDisplay display,
            PlannerSideBar sideBar)
        {
            string sDays = string.Empty;
            string sDate = string.Empty;

            DateTime dtNow = mode.PeriodStartDate.AddDays(index);

            if (sideBar.DateTimeFormat.Length == 0)
            {
                if (sideBar.ShowDayName)
                {
                    sDays = display.DayNames[dtNow.DayOfWeek] + " ";
                }
                string ss = dtNow.ToString();
                if (sideBar.ShowYear == false)
                {
                    ss = ss.Substring(0, (ss.IndexOf(' ') - 5));
                }
                else
                {
                    ss = ss.Substring(0, (ss.IndexOf(' ')));
                }

                sDate = ss;
            }
            else
            {
                sDate = dtNow.ToString(sideBar.DateTimeFormat);
                if (dtNow == DateTime.Today)
                {
                    return new TimeStrings("<b>", sDate, "</b>");
                }
            }
            return new TimeStrings(sDays, sDate, string.Empty);
        }

        public override DateTime PlacementBeginPeriod(WebPlanner planner)
        {
            return planner.Mode.PeriodStartDate;
        }

        public override DateTime PlacementEndPeriod(WebPlanner planner)
        {
            return planner.Mode.PeriodEndDate;
        }

        /// <summary>
        /// Captions column i with resource i's name, and columns without a resource get an empty
        /// caption.
        /// </summary>
        public override void SetCaptions(WebPlanner planner)
        {
            {
                Position position;

                for (int i = 0; i < planner.Positions.Count; i++)
                {
                    position = (Position) planner.Positions[i];
                    if (i < planner.Resources.Count)
                    {
                        position.Caption = ((Resource) planner.Resources[i]).Name;
                    }
                    else
                    {
                        position.Caption = string.Empty;
                    }
                }
            }
        }

        public override void SetEventTime(WebPlanner planner, PlannerEvent item, TimeBoundaries boundaryToSet,
            DateTime timeValue)
        {
            PlannerMode mode = planner.Mode;
            DateTime periodBegin = mode.PeriodStartDate;
            DateTime periodEnd = mode.PeriodEndDate;

            if (boundaryToSet.Equals(TimeBoundaries.End))
            {
                int extraDay = 0;

                // An end carrying a time of day also occupies that day, so it counts as one more
                // cell than a midnight end.
                if (timeValue.TimeOfDay.Ticks > 0)
                {
                    extraDay = 1;
                }

                item.PlannerEndTime = timeValue;
                item.EndOffset = 0;

                TimeSpan ts = timeValue.Date.Date.Subtract(periodEnd.Date.Date);

                // Days past the period end go into EndOffset, minus 1 because the period's last
                // day is itself a cell, plus the day an end with a time of day fills: ending at
                // midnight 3 days after the period end gives an offset of 2.
                if (DateTime.Compare(timeValue.Date.Date, periodEnd.Date.Date) > 0)
                {
                    item.EndOffset = ts.Days - 1 + extraDay;
                }

                // With days past the period, the end cell is clamped to the period length. For
                // example, start and end dates 6 days apart give EndCell 7.
                if (item.EndOffset > 0)
                {
                    ts = periodEnd.Date.Date.Subtract(periodBegin.Date.Date);
                    item.EndCell = ts.Days + 1;
                }
                else
                {
                    ts = timeValue.Date.Date.Subtract(periodBegin.Date.Date);
                    // For example, an end 3 days after the period start gives EndCell 3 at
                    // midnight, or 4 at 10:00.
                    item.EndCell = ts.Days + extraDay;
                }
            }
            else if (boundaryToSet.Equals(TimeBoundaries.Start))
            {
                // Starts within the period, end day included, become a cell index. Earlier starts
                // keep cell 0 and store the days before the period in BeginOffset.
                if ((DateTime.Compare(timeValue.Date, periodBegin.Date) >= 0) &&
                    ((DateTime.Compare(timeValue.Date, periodEnd.Date) < 0) ||
                     (DateTime.Compare(timeValue.Date, periodEnd.Date) == 0)))
                {
                    TimeSpan ts = timeValue.Date.Subtract(periodBegin.Date);
                    item.BeginCell = ts.Days;
                    item.BeginOffset = 0;
                }
                else
                {
                    TimeSpan ts = periodBegin.Date.Subtract(timeValue.Date);
                    item.BeginOffset = ts.Days;
                    item.BeginCell = 0;
                }

                item.PlannerStartTime = timeValue;
            }
            else
            {
                throw new NotSupportedException("Time boundary not supported: " + boundaryToSet.ToString());
            }
        }

        /// <summary>
        /// Rows run from 0 to one per day in the period, both ends included. For example, dates 6
        /// days apart give EndPosition 7.
        /// </summary>
        public override void UpdateDisplayBoundaries(WebPlanner planner)
        {
            planner.Display.StartPosition = 0;
            TimeSpan ts = planner.Mode.PeriodEndDate.Date.Subtract(planner.Mode.PeriodStartDate.Date);
            planner.Display.EndPosition = ts.Days + 1;
        }

        public override int UpdateItemEndOffset(WebPlanner planner, PlannerEvent item, int itemEnd, int itemPos)
        {
            DateTime dtBeginDay = planner.Mode.PeriodStartDate;
            DateTime dtEndDay = planner.Mode.PeriodEndDate;
            TimeSpan ts = dtEndDay.Date.Subtract(dtBeginDay.Date);
            // ts.Days is the last row index. For example, with 6 and itemEnd 9, EndOffset is 9 - 6
            // - 1 = 2 and the end is clamped to 7.
            if (itemEnd > ts.Days)
            {
                item.EndOffset = itemEnd - ts.Days - 1;
                itemEnd = ts.Days + 1;
            }
            else
            {
                item.EndOffset = 0;
            }

            // Columns map one-to-one to resources, so itemPos must be a valid resource index.
            Resource resource = (Resource) planner.Resources[itemPos];
            item.ResourceID = resource.ResourceID;
            return itemEnd;
        }

        public override void UpdateItemTimes(PlannerMode mode, PlannerDisplay display, PlannerEvent item)
        {
            // SetPrecision runs before the times are rebuilt, so it sees the item's times as they
            // stood before this method changed them.
            item.SetPrecision();

            DateTime dtBeginDay = mode.PeriodStartDate;
            DateTime dtBeginDate = dtBeginDay.AddDays(-item.BeginOffset + item.BeginCell);
            // EndCell is one past the last day, so an end with a time of day falls on the day
            // before it, while a midnight end is that day's start. Both times keep their hour and
            // minute, and seconds are dropped.
            DateTime dtEndDate = dtBeginDay.AddDays(item.EndCell + item.EndOffset - (item.PlannerEndTime.TimeOfDay.Ticks > 0 ? 1 : 0));
            // The old times are captured to keep their hour and minute while the dates change to
            // those derived from cells.
            DateTime dtCurrentBeginTime = item.PlannerStartTime;
            DateTime dtCurrentEndTime = item.PlannerEndTime;
            item.PlannerStartTime = new DateTime(dtBeginDate.Year, dtBeginDate.Month, dtBeginDate.Day,
                dtCurrentBeginTime.Hour, dtCurrentBeginTime.Minute, 0, 0);
            item.PlannerEndTime = new DateTime(dtEndDate.Year, dtEndDate.Month, dtEndDate.Day,
                dtCurrentEndTime.Hour, dtCurrentEndTime.Minute, 0, 0);
        }
    }
}
