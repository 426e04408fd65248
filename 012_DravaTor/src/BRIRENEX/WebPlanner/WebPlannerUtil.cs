/*
 * Converts between planner cell indexes and times or dates using the planner's Display settings
 * and Mode settings, and maps a column to a resource ID. In the formulas, TimeUnit is the number
 * of minutes per cell, StartPosition is a cell shift and Offset is usually a minute shift. The
 * Active methods count cells from StartPosition, while CellToTimeSpan and TimeSpanToCell do not.
 * CellToDateTime chooses its rule by the PlannerType string.
 */
using System;

namespace BRIRENEX.WebPlanner {
	public class WebPlannerUtil
	{
		private WebPlannerUtil() {}

		public static TimeSpan ActiveCellToTimeSpan(WebPlanner planner, int cell)  {
			// With TimeUnit 30, StartPosition 16 and Offset 0, cell 2 gives 30 * 18 = 540 minutes,
			// which is 9:00.
			double minutes = planner.Display.TimeUnit
				* (cell + planner.Display.StartPosition)
				+ planner.Display.Offset;
			return TimeSpan.FromMinutes(minutes);

		}

		public static int ActiveTimeSpanToCell(WebPlanner planner, TimeSpan time, bool EndPosition)  {
			int minutes = 0;
			// An end at 00:00 counts as 1440 minutes, so it maps to the end of the day rather than
			// its start. Seconds and days of the TimeSpan are ignored.
			if(time.Hours == 0 && time.Minutes == 0 && EndPosition != false)
				minutes = DateUtil.MinutesInaDay;
			else
				minutes = time.Hours * 60 + time.Minutes;

			// Integer division truncates. For example, 10:45 with TimeUnit 30, Offset 0 and
			// StartPosition 16 gives 645 / 30 = 21, then 21 - 16 = 5.
			return ((minutes - planner.Display.Offset)
				/ planner.Display.TimeUnit)
				- planner.Display.StartPosition;
		}

		public static TimeSpan CellToTimeSpan(WebPlanner planner, int cell) {
			// Here Offset is added to the cell before multiplying, so it counts in cells, not
			// minutes.
			double minutes = planner.Display.TimeUnit * (cell + planner.Display.Offset);
			return TimeSpan.FromMinutes(minutes);

		}
		
		public static DateTime CellToDateTime(WebPlanner planner, int cell, int column, bool starttime) {
			// DateTime tick 0 is returned when PlannerType matches no case.
			DateTime time = new DateTime(0);
			double minutes = 0;
			int useCell = cell;
			// For an end time the next cell is used, so the result is the boundary after the cell.
			if (!starttime) {
				useCell = useCell +1;
			}
			switch (planner.Mode.PlannerType) {
				case "Day":
					DateTime baseTime = planner.Mode.CurrentDate;
					time = baseTime.Date;
					
					switch (planner.Mode.DayMapping) {
						// MultiDay uses the column as the day offset, MultiDayResource uses column
						// / PositionsPerGroup, MultiResourceDay uses column % PositionsPerGroup,
						// and MultiResource keeps every column on the same date. For example, with
						// 3 positions per group, column 7 is day 2 in MultiDayResource and day 1
						// in MultiResourceDay.
						case DayMapType.MultiDay:
							time = time.AddDays(column);
							minutes = planner.Display.TimeUnit
								* (useCell + planner.Display.StartPosition)
								+ planner.Display.Offset;
							time=time.AddMinutes(minutes);
							break;
						case DayMapType.MultiDayResource:
							time = time.AddDays(column / planner.PositionsPerGroup);
							minutes = planner.Display.TimeUnit * (useCell + planner.Display.StartPosition) + planner.Display.Offset;
							time=time.AddMinutes(minutes);
							break;
						case DayMapType.MultiResource:
							minutes = planner.Display.TimeUnit * (useCell + planner.Display.StartPosition) + planner.Display.Offset;
							time=time.AddMinutes(minutes);
							break;
						case DayMapType.MultiResourceDay:
							time = time.AddDays(column % planner.PositionsPerGroup);
							minutes = planner.Display.TimeUnit
								* (useCell + planner.Display.StartPosition)
								+ planner.Display.Offset;
							time=time.AddMinutes(minutes);
							break;
					}
					break;
				case "Day period":
					// Each cell is one day. For an end time the +1 from above is undone, so the
					// end of cell 3 is start + 3 days, the inclusive last day.
					if(starttime == true) {
						baseTime = planner.Mode.PeriodStartDate;
						time = baseTime.AddDays(useCell); 
					} else {
						baseTime = planner.Mode.PeriodStartDate;
						time = baseTime.AddDays(useCell-1);
					}
					break;
				// There are two cells per day, and odd cells start at noon: start cell 5 gives day
				// 2 at 12:00. For an end, cell 4 becomes 5, which gives day 2 at 12:00, and cell 5
				// becomes 6, which gives day 3 at 00:00.
				case "Half day period":
					if(starttime == true) {
						baseTime = planner.Mode.PeriodStartDate;
						time = baseTime.AddDays(useCell/2);
						if(useCell%2 ==1) {
							time = time.AddHours(12);
						}
					} else {
						if(useCell%2==0) {
							baseTime = planner.Mode.PeriodStartDate;
							time = baseTime.AddDays(useCell/2);
						} else { 
							baseTime = planner.Mode.PeriodStartDate;
							time = baseTime.AddDays((useCell -1)/2);
							time = time.AddHours(12);
						}
					}
					break;
				case "Week":
					if(starttime == true) {
						baseTime = planner.Mode.PeriodStartDate;
						time = baseTime.AddDays(useCell);
					} else {
						baseTime = planner.Mode.PeriodStartDate;
						time = baseTime.AddDays(useCell-1);
					}
					break;
				case "Month":
					// Month counts days from CurrentDate, not PeriodStartDate.
					if(starttime == true) {
						baseTime = planner.Mode.CurrentDate;
						time = baseTime.AddDays(useCell);
					} else {
						baseTime = planner.Mode.CurrentDate;
						time = baseTime.AddDays(useCell-1);
					}
					break;
				case "Multi month":
					baseTime = planner.Mode.CurrentDate;
					// The column picks a month after the first of CurrentDate's month, and the
					// cell is a day offset within it.
					time = new DateTime(baseTime.Year,baseTime.Month,1);
					time = time.AddMonths(column);
					if(starttime == true) {
						time = time.AddDays(useCell);
					} else {
						time = time.AddDays(useCell-1);
					}
					break;
				case "Timeline":
					baseTime = planner.Mode.PeriodStartDate;
					// The year comes from PeriodStartDate and the month and day from CurrentDate.
					// Minutes are then added as in Day mode.
					time = new DateTime(baseTime.Year,planner.Mode.CurrentDate.Month,planner.Mode.CurrentDate.Day);
					minutes = planner.Display.TimeUnit * (useCell + planner.Display.StartPosition) + planner.Display.Offset;
					time=time.AddMinutes(minutes);
					break;
				default:
					break;
			}

			return time;
		}

		public static int ColumnToResource(IPlanner planner, int column) {
			// -1 is returned when planner is not a WebPlanner.
			int result = -1;
			WebPlanner webPlanner = planner as WebPlanner;
			if (webPlanner!= null) {
				result =  webPlanner.PositionToResource(column).ResourceID;
			}
			return result;
		}

		public static int TimeSpanToCell(WebPlanner planner, TimeSpan time, bool EndPosition)  {
			int minutes = 0;
			if(time.Hours == 0 && time.Minutes == 0 && EndPosition != false)
				minutes = DateUtil.MinutesInaDay;
			else
				minutes = time.Hours * 60 + time.Minutes;

			// This is the same as ActiveTimeSpanToCell but without subtracting StartPosition, so
			// 10:45 with TimeUnit 30 and Offset 0 gives cell 21.
			return ((minutes - planner.Display.Offset)
				/ planner.Display.TimeUnit);
		}
	}
}
