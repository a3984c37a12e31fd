/*
 * Pins down RecurrenceEvent in both directions: ConstructValue turns its start, end and pattern
 * fields into a DTSTART line, a DTEND line and an RRULE line, and the string constructor reads
 * such text back into the same fields. Both theories share the Times prefix, so every expected
 * value and every parsed input begins with the same two lines and only the rule differs per row.
 * The last test repeats the parse under a day-first culture with a UTC end date, then restores the
 * thread's culture.
 */
using System;
using System.Globalization;
using GCalenderSync;
using Xunit;

namespace GCalenderSync.Tests
{
    /// <summary>
    /// The rules of RecurrenceEvent that the repeating-event jobs rest on: the RRULE text it
    /// writes and what it reads back from one.
    /// </summary>
    public class RecurrenceEventTests
    {
        /// <summary>
        /// The two lines ConstructValue must write, each ended by CRLF, for a start at 10:00 and an
        /// end at 11:30 on the same day; the time zone id and the VALUE parameter are part of the
        /// expected text, and the parse tests feed these same lines in.
        /// </summary>
        private const string Times = "DTSTART;TZID=Asia/Calcutta;VALUE=DATETIME:20270301T100000\r\n"
            + "DTEND;TZID=Asia/Calcutta;VALUE=DATETIME:20270301T113000\r\n";

        /// <summary>
        /// Reading the rows against their rules: a nonzero occurrence count gives COUNT and wins
        /// over an end date, since the first row's end date does not appear; otherwise an end date
        /// gives UNTIL as yyyyMMddTHHmmss. INTERVAL appears only above 1, day of month gives
        /// BYMONTHDAY, and the Nth types put the instance before the day, so instance 2 with TU
        /// gives 2TU. Parts keep the order COUNT or UNTIL, INTERVAL, then the BY part, and the last
        /// row shows that a zero interval and an empty end date leave a bare FREQ=YEARLY.
        /// </summary>
        [Theory]
        [InlineData(GCRecurrenceType.gcRecursWeekly, 5, "2027/06/01", 1, 0, 0, GCDaysOfWeek.MO | GCDaysOfWeek.WE, "RRULE:FREQ=WEEKLY;COUNT=5;BYDAY=MO,WE")]
        [InlineData(GCRecurrenceType.gcRecursDaily, 0, "06/01/2027 00:00:00", 2, 0, 0, (GCDaysOfWeek)0, "RRULE:FREQ=DAILY;UNTIL=20270601T000000;INTERVAL=2")]
        [InlineData(GCRecurrenceType.gcRecursMonthly, 3, null, 1, 15, 0, (GCDaysOfWeek)0, "RRULE:FREQ=MONTHLY;COUNT=3;BYMONTHDAY=15")]
        [InlineData(GCRecurrenceType.gcRecursMonthNth, 3, null, 1, 0, 2, GCDaysOfWeek.TU, "RRULE:FREQ=MONTHLY;COUNT=3;BYDAY=2TU")]
        [InlineData(GCRecurrenceType.gcRecursYearNth, 0, null, 3, 0, 1, GCDaysOfWeek.MO, "RRULE:FREQ=YEARLY;INTERVAL=3;BYDAY=1MO")]
        [InlineData(GCRecurrenceType.olRecursYearly, 0, "", 0, 0, 0, (GCDaysOfWeek)0, "RRULE:FREQ=YEARLY")]
        public void ConstructValue_WritesTheTimesAndTheRule(GCRecurrenceType type, int occurrences, string patternEndDate,
            int interval, int dayOfMonth, int instance, GCDaysOfWeek days, string rule)
        {
            RecurrenceEvent recurrence = new RecurrenceEvent
            {
                _StartTime = new DateTime(2027, 3, 1, 10, 0, 0).ToString("G"),
                _EndTime = new DateTime(2027, 3, 1, 11, 30, 0).ToString("G"),
                _RecurrenceType = type,
                _Occurrences = occurrences,
                _PatternEndDate = patternEndDate,
                _Interval = interval,
                _DayOfMonth = dayOfMonth,
                _Instance = instance,
                _eDaysOfweekMaask = days
            };

            recurrence.ConstructValue();

            // Compared as one string, so separators, part order and the CRLF endings all count.
            Assert.Equal(Times + rule, recurrence._RecurrentValue);
        }

        /// <summary>
        /// Rows show the defaults a parse leaves: no COUNT reads as 0, no UNTIL as an empty end
        /// date, and no INTERVAL as 1. MONTHLY or YEARLY with BYDAY reads as the matching Nth type,
        /// a negative instance such as -1SU is kept as -1, and a date-only UNTIL becomes midnight.
        /// In the last row the RRULE comes after a BEGIN line and is not read, so every field stays
        /// at its default. The expected end-date text assumes a culture that writes the month
        /// first.
        /// </summary>
        [Theory]
        [InlineData("RRULE:FREQ=DAILY;COUNT=4", GCRecurrenceType.gcRecursDaily, 4, "", 1, 0, (GCDaysOfWeek)0, 0)]
        [InlineData("RRULE:FREQ=WEEKLY;UNTIL=20270601;INTERVAL=2;BYDAY=MO,WE", GCRecurrenceType.gcRecursWeekly, 0, "06/01/2027 00:00:00", 2, 0, GCDaysOfWeek.MO | GCDaysOfWeek.WE, 0)]
        [InlineData("RRULE:FREQ=MONTHLY;BYMONTHDAY=15", GCRecurrenceType.gcRecursMonthly, 0, "", 1, 0, (GCDaysOfWeek)0, 15)]
        [InlineData("RRULE:FREQ=MONTHLY;BYDAY=2TU", GCRecurrenceType.gcRecursMonthNth, 0, "", 1, 2, GCDaysOfWeek.TU, 0)]
        [InlineData("RRULE:FREQ=YEARLY;BYDAY=2TU", GCRecurrenceType.gcRecursYearNth, 0, "", 1, 2, GCDaysOfWeek.TU, 0)]
        [InlineData("RRULE:FREQ=MONTHLY;BYDAY=-1SU", GCRecurrenceType.gcRecursMonthNth, 0, "", 1, -1, GCDaysOfWeek.SU, 0)]
        [InlineData("BEGIN:VTIMEZONE\r\nRRULE:FREQ=WEEKLY;COUNT=3", GCRecurrenceType.gcRecursDaily, 0, "", 1, 0, (GCDaysOfWeek)0, 0)]
        public void Parsing_ReadsTheTimesAndTheRuleUpToABeginLine(string rule, GCRecurrenceType type, int occurrences,
            string patternEndDate, int interval, int instance, GCDaysOfWeek days, int dayOfMonth)
        {
            RecurrenceEvent recurrence = new RecurrenceEvent(Times + rule);

            Assert.Equal(new DateTime(2027, 3, 1, 10, 0, 0), Convert.ToDateTime(recurrence._StartTime));
            Assert.Equal(new DateTime(2027, 3, 1, 11, 30, 0), Convert.ToDateTime(recurrence._EndTime));
            Assert.Equal(type, recurrence._RecurrenceType);
            Assert.Equal(occurrences, recurrence._Occurrences);
            Assert.Equal(patternEndDate, recurrence._PatternEndDate);
            // _NoEndDate follows the end date alone: the COUNT=4 row has no UNTIL and so expects
            // it true.
            Assert.Equal(patternEndDate == "", recurrence._NoEndDate);
            Assert.Equal(interval, recurrence._Interval);
            Assert.Equal(instance, recurrence._Instance);
            Assert.Equal(days, recurrence._eDaysOfweekMaask);
            Assert.Equal(dayOfMonth, recurrence._DayOfMonth);
        }

        [Fact]
        public void Parsing_ReadsDatesUnderADayFirstCultureAndUtcAsLocalTime()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // CurrentCulture is per thread; the finally block puts the old one back so that later
            // tests on this thread do not parse day first.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                // Under a day-first culture, reading the start month first would swap its day and
                // month, which the next assert catches. The trailing Z marks UNTIL as UTC, so the
                // end date is expected as that instant in local time, while DTSTART, which has no
                // Z, is taken as local time unchanged.
                RecurrenceEvent recurrence = new RecurrenceEvent(Times + "RRULE:FREQ=DAILY;UNTIL=20270601T100000Z");

                Assert.Equal(new DateTime(2027, 3, 1, 10, 0, 0), Convert.ToDateTime(recurrence._StartTime));
                Assert.Equal(new DateTime(2027, 6, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime(), Convert.ToDateTime(recurrence._PatternEndDate));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
