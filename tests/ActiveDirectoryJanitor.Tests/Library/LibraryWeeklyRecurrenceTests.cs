// Tests for DalnoVik's WeeklyRecurrence (Scheduling/WeeklyRecurrence.cs): its XML form, its Add/Remove rules and the time to the next run.
using System;
using DalnoVik.Scheduling;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
	/// <summary>
	/// Each test builds a schedule with Add and reads WeekSchedule back, where every entry is a
	/// TimeSpan counted from Sunday midnight and kept in ascending order. For example, Tuesday
	/// 14:30 reads as 2 days 14:30, and Sunday (DayOfWeek value 0) sorts first whatever order the
	/// entries were added in.
	/// </summary>
	public class LibraryWeeklyRecurrenceTests
	{
		[Fact]
		public void XmlRoundTripKeepsEveryTime()
		{
			WeeklyRecurrence schedule = new WeeklyRecurrence();
			schedule.Add(DayOfWeek.Tuesday, 14, 30);
			schedule.Add(DayOfWeek.Sunday, 0, 5);
			schedule.Add(DayOfWeek.Saturday, 23, 59);

			WeeklyRecurrence copy = new WeeklyRecurrence(schedule.ToString());

			Assert.Equal(new[] { new TimeSpan(0, 0, 5, 0), new TimeSpan(2, 14, 30, 0), new TimeSpan(6, 23, 59, 0) }, copy.WeekSchedule);
		}

		[Fact]
		public void AddSkipsDuplicatesAndRemoveDayDropsOnlyThatDay()
		{
			WeeklyRecurrence schedule = new WeeklyRecurrence();
			schedule.Add(DayOfWeek.Friday, 8, 0);
			schedule.Add(DayOfWeek.Monday, 9, 0);
			// A second Friday time, so Remove(Friday) must drop both 8:00 and 7:00 to leave only
			// Monday and Wednesday.
			schedule.Add(DayOfWeek.Friday, 7, 0);
			// An exact repeat of Monday 9:00; the expected result holds a single Monday entry.
			schedule.Add(DayOfWeek.Monday, 9, 0);
			schedule.Add(DayOfWeek.Wednesday, 10, 0);

			schedule.Remove(DayOfWeek.Friday);

			Assert.Equal(new[] { new TimeSpan(1, 9, 0, 0), new TimeSpan(3, 10, 0, 0) }, schedule.WeekSchedule);
			// A time that is not in the schedule, here one minute off, makes Remove return false.
			Assert.False(schedule.Remove(DayOfWeek.Monday, 9, 1));
		}

		[Theory]
		[InlineData("<Monday><Schedule Start=\"24:00\"/></Monday>", typeof(ArgumentOutOfRangeException))]
		[InlineData("<Monday><Schedule Start=\"10:60\"/></Monday>", typeof(ArgumentOutOfRangeException))]
		[InlineData("<Monday><Schedule Start=\"10:-5\"/></Monday>", typeof(FormatException))]
		[InlineData("<Funday/>", typeof(ArgumentException))]
		public void BadXmlIsRefused(string days, Type error)
		{
			// Hour 24 and minute 60 are out of range, a negative minute is a format error, and an
			// unknown day name is an argument error.
			Assert.Throws(error, () => new WeeklyRecurrence("<WeeklyRecurrence>" + days + "</WeeklyRecurrence>"));
		}

		// Entries lie the given hours from now, in the order added; the wait is to the nearest one, wrapping to next week.
		[Theory]
		[InlineData(new int[0], 0)]
		[InlineData(new[] { 3, 1 }, 1)]
		[InlineData(new[] { -2 }, 7 * 24 - 2)]
		public void NextScheduleIsTheNearestComingTime(int[] hoursFromNow, int expectedHours)
		{
			WeeklyRecurrence schedule = new WeeklyRecurrence();
			DateTime now = DateTime.Now;
			foreach (int hours in hoursFromNow)
			{
				schedule.Add(now.AddHours(hours));
			}

			TimeSpan next = schedule.GetNextSchedule();

			TimeSpan expected = TimeSpan.FromHours(expectedHours);
			// With entries, the wait may fall up to 62 seconds short of the whole hours. With
			// none, it must be exactly zero. The -2 case expects 166 hours, wrapping to the same
			// time next week.
			Assert.InRange(next, expected - TimeSpan.FromSeconds(hoursFromNow.Length == 0 ? 0 : 62), expected);
		}
	}
}
