/*
 * Splits time into minute, hour, day, week, month, quarter or year periods: RoundDown gives the
 * start of the period holding a moment, Range lists period starts between two moments, and
 * PeriodName builds a short label for a period. Weeks start on Monday and quarters on months 1, 4,
 * 7 and 10; RoundDown, AddPeriod and the names all follow these rules.
 */
using System;
using System.Collections.Generic;

namespace Dorranor
{
	public class Periods
	{
		public enum PeriodSize { Minute, Hour, Day, Week, Month, Quarter, Year };

		public static DateTime[] Range(PeriodSize periodSize, DateTime firstDate, DateTime lastDate)
		{
			// Both ends are rounded down, so a partly covered last period is included: Hour from
			// 09:40 to 11:05 gives 09:00, 10:00 and 11:00; if lastDate is earlier, the array is
			// empty.
			firstDate = RoundDown(periodSize, firstDate);
			lastDate = RoundDown(periodSize, lastDate);

			List<DateTime> dates = new List<DateTime>();

			for (DateTime date = firstDate; date <= lastDate; date = AddPeriod(periodSize, date))
			{
				dates.Add(date);
			}

			return dates.ToArray();
		}

		public static string PeriodName(Periods.PeriodSize periodSize, DateTime date)
		{
			return PeriodNameRaw(periodSize, Periods.RoundDown(periodSize, date));
		}

		public static string PeriodNameRaw(Periods.PeriodSize periodSize, DateTime date)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			switch (periodSize)
			{
				case Periods.PeriodSize.Minute:
					sb.Append("N");
					// Minute and hour names carry no month or year, so they repeat from month to
					// month.
					sb.Append(date.ToString("mm-HH-dd"));
					break;

				case Periods.PeriodSize.Hour:
					sb.Append("H");
					sb.Append(date.ToString("HH-dd"));
					break;

				case Periods.PeriodSize.Day:
					sb.Append("D");
					sb.Append(date.ToString("dd-MM-yyyy"));
					break;

				case Periods.PeriodSize.Week:
					// Rounds to Monday here too, so that PeriodNameRaw also works on dates not yet
					// rounded.
					date = RoundToMonday(date);
					sb.Append("W");
					sb.Append(date.ToString("dd-MM-yyyy"));
					break;

				case Periods.PeriodSize.Month:
					sb.Append("M");
					sb.Append(date.ToString("MM-yyyy"));
					break;

				case Periods.PeriodSize.Quarter:
					sb.Append("Q");
					// Month 5 gives (4 / 3) + 1 = 2 with integer division, so the name is "Q2-"
					// plus the year.
					int q = ((date.Month - 1) / 3) + 1;
					sb.Append(q.ToString());
					sb.Append("-");
					sb.Append(date.ToString("yyyy"));
					break;

				case Periods.PeriodSize.Year:
					sb.Append("Y");
					sb.Append(date.ToString("yyyy"));
					break;

				default:
					throw new ApplicationException("PeriodSize not supported: " + periodSize.ToString());
			}

			return sb.ToString();
		}

		public static DateTime RoundDown(PeriodSize periodSize, DateTime dateTime)
		{
			switch (periodSize)
			{
				case Periods.PeriodSize.Minute:
					return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);

				case Periods.PeriodSize.Hour:
					return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0);

				case Periods.PeriodSize.Day:
					return dateTime.Date;

				case Periods.PeriodSize.Week:
					return RoundToMonday(dateTime.Date);

				case Periods.PeriodSize.Month:
					return new DateTime(dateTime.Year, dateTime.Month, 1);

				case Periods.PeriodSize.Quarter:
					return RoundToQuarter(dateTime);

				case Periods.PeriodSize.Year:
					return new DateTime(dateTime.Year, 1, 1);

				default:
					throw new ApplicationException("PeriodSize not supported: " + periodSize.ToString());
			}
		}

		private static DateTime RoundToMonday(DateTime date)
		{
			date = date.Date;
			// Steps back one day at a time, at most six steps; a Sunday goes back to the Monday
			// six days before.
			for (; date.DayOfWeek != DayOfWeek.Monday; date = date.AddDays(-1)) { }
			return date;
		}

		private static DateTime RoundToQuarter(DateTime date)
		{
			date = new DateTime(date.Year, date.Month, 1);
			// Month 6 steps back to 5 and then to 4, where 4 % 3 == 1 stops the loop.
			for (; date.Month % 3 != 1; date = date.AddMonths(-1)) { }
			return date;
		}

		private static DateTime AddPeriod(PeriodSize periodSize, DateTime dateTime)
		{
			switch (periodSize)
			{
				case Periods.PeriodSize.Minute:
					return dateTime.AddMinutes(1);

				case Periods.PeriodSize.Hour:
					return dateTime.AddHours(1);

				case Periods.PeriodSize.Day:
					return dateTime.AddDays(1);

				case Periods.PeriodSize.Week:
					return dateTime.AddDays(7);

				case Periods.PeriodSize.Month:
					// Month and quarter starts are always on day 1, so AddMonths never has to clip
					// the day of the month.
					return dateTime.AddMonths(1);

				case Periods.PeriodSize.Quarter:
					return dateTime.AddMonths(3);

				case Periods.PeriodSize.Year:
					return dateTime.AddYears(1);

				default:
					throw new ApplicationException("PeriodSize not supported: " + periodSize.ToString());
			}
		}
	}
}
