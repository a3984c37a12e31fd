/*
 * Drives GCalenderSyncHelper the way a COM caller would, against the in-memory server of stubs.
 * Each test opens an account under a random user name, so tests sharing the process-wide store
 * never see each other's calendars, then creates calendars or events and reads them back through
 * the helper's own read methods. Most tests that check an edit or a deletion build a fresh helper
 * with SignInAgain before the step under test. Last-sync checks rely on stamps kept to whole
 * seconds, and the final two tests check the COM interface's dispatch ids and the log file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using GCalenderSync;
using Google.GData.Calendar;
using Xunit;

namespace GCalenderSync.Tests
{
    /// <summary>
    /// Each job through GCalenderSyncHelper as a COM caller uses it, one new account per test.
    /// </summary>
    public class SyncHelperTests
    {
        private const string Password = "secret";

        /// <summary>
        /// AddAccount also gives the account its primary calendar, titled with the user name; the
        /// random name keeps each test's account apart in the shared store.
        /// </summary>
        private static GCalenderSyncHelper SignIn(out string user)
        {
            user = Guid.NewGuid().ToString("N") + "@example.com";
            CalendarService.AddAccount(user, Password);
            return SignInAgain(user);
        }

        private static GCalenderSyncHelper SignInAgain(string user)
        {
            GCalenderSyncHelper helper = new GCalenderSyncHelper();
            int validUser;
            // validUser is ignored here; the credential test checks it separately.
            helper.SetCredentials(user, Password, out validUser);
            return helper;
        }

        /// <summary>
        /// The id the in-memory server gives an account's primary calendar: the user name with '@'
        /// written as %40. Passed as the feed string, it files events in the primary calendar, and
        /// getAllCalendars is expected to report it as that calendar's CalId.
        /// </summary>
        private static string PrimaryId(string user)
        {
            return user.Replace("@", "%40");
        }

        /// <summary>
        /// Times are written in the current culture's G format and read back with
        /// Convert.ToDateTime under the same culture. Duration 90 matches the 10:00 to 11:30 span,
        /// and the reminder is 1 day, 2 hours and 30 minutes by email.
        /// </summary>
        private static GenericEvent NewEvent(string eventId, string title, string feedString)
        {
            DateTime start = new DateTime(2027, 3, 1, 10, 0, 0);
            return new GenericEvent
            {
                Title = title,
                Contents = "Agenda",
                Location = "Room 4",
                StartTime = start.ToString("G"),
                EndTime = start.AddMinutes(90).ToString("G"),
                Duration = 90,
                EventID = eventId,
                EventReminder = new Reminder(1, 2, 30, ReminderMethod.email),
                CalendarFeedString = feedString
            };
        }

        /// <summary>
        /// An empty CalId asks for a new calendar; the feed string handed back is what later events
        /// name as their calendar and what getAllCalendars reports as CalId.
        /// </summary>
        private static string CreateCalendar(GCalenderSyncHelper helper, string name)
        {
            string feedString;
            helper.createCalendar(new CalendarDetails { CalName = name, CalDescription = "About " + name, CalId = "" }, out feedString);
            return feedString;
        }

        [Fact]
        public void SetCredentials_IsOneForTheAccountAndZeroForAWrongPassword()
        {
            string user;
            SignIn(out user);
            GCalenderSyncHelper helper = new GCalenderSyncHelper();
            int validUser;

            helper.SetCredentials(user, Password, out validUser);
            Assert.Equal(1, validUser);
            // The same helper drops to 0 after a wrong password, so the flag follows the latest
            // credentials rather than any earlier success.
            helper.SetCredentials(user, "wrong", out validUser);
            Assert.Equal(0, validUser);
        }

        [Fact]
        public void GetAllCalendars_ListsThePrimaryCalendarThenACreatedOne()
        {
            string user;
            GCalenderSyncHelper helper = SignIn(out user);
            string feedString = CreateCalendar(helper, "Work");

            CalendarDetails[] calendars;
            helper.getAllCalendars(out calendars);

            // The server lists calendars in the order they were added, so the primary calendar
            // from AddAccount comes first, titled with the user name.
            Assert.Equal(2, calendars.Length);
            Assert.Equal(user, calendars[0].CalName);
            Assert.Equal(PrimaryId(user), calendars[0].CalId);
            Assert.Equal("Work", calendars[1].CalName);
            Assert.Equal("About Work", calendars[1].CalDescription);
            Assert.Equal(feedString, calendars[1].CalId);
        }

        [Fact]
        public void CreateCalendar_CreatesForANewIdAndUpdatesAnExistingOne()
        {
            string user;
            GCalenderSyncHelper helper = SignIn(out user);
            string feedString = CreateCalendar(helper, "Work");
            Assert.False(string.IsNullOrEmpty(feedString));

            string secondFeed;
            // A CalId that matches an existing calendar updates it in place: the count stays 2 and
            // the id is unchanged, while the name and description change.
            helper.createCalendar(new CalendarDetails { CalName = "Office", CalDescription = "Renamed", CalId = feedString }, out secondFeed);

            CalendarDetails[] calendars;
            helper.getAllCalendars(out calendars);
            Assert.Equal(2, calendars.Length);
            Assert.Equal("Office", calendars[1].CalName);
            Assert.Equal("Renamed", calendars[1].CalDescription);
            Assert.Equal(feedString, calendars[1].CalId);
        }

        [Fact]
        public void CreateCalendars_SkipsOneNamedAsAnExistingCalendar()
        {
            string user;
            GCalenderSyncHelper helper = SignIn(out user);

            // The middle entry carries the primary calendar's title, the user name, and is
            // expected to be skipped; the others are created in array order.
            helper.createCalendars(new[]
            {
                new CalendarDetails { CalName = "Home", CalDescription = "Family" },
                new CalendarDetails { CalName = user, CalDescription = "Same name as the primary calendar" },
                new CalendarDetails { CalName = "Sport", CalDescription = "Matches" }
            });

            CalendarDetails[] calendars;
            helper.getAllCalendars(out calendars);
            Assert.Equal(new[] { user, "Home", "Sport" }, calendars.Select(c => c.CalName));
        }

        [Fact]
        public void DeleteCalendar_RemovesIt()
        {
            string user;
            GCalenderSyncHelper helper = SignIn(out user);
            string feedString = CreateCalendar(helper, "Work");

            helper.deleteCalendar(new CalendarDetails { CalName = "Work", CalId = feedString });

            CalendarDetails[] calendars;
            helper.getAllCalendars(out calendars);
            Assert.Equal(new[] { PrimaryId(user) }, calendars.Select(c => c.CalId));
        }

        [Fact]
        public void CreateEvent_IsReadBackByGetAllEvents()
        {
            string user;
            GCalenderSyncHelper helper = SignIn(out user);
            helper.CreateEvent(NewEvent("OL-1", "Review", PrimaryId(user)));
            GenericEvent noReminder = NewEvent("OL-2", "Call", PrimaryId(user));
            // A default Reminder is expected back as default, so no reminder is kept for it.
            noReminder.EventReminder = default(Reminder);
            helper.CreateEvent(noReminder);

            GenericEvent[] events;
            helper.GetAllEvents("", out events);

            Assert.Equal(2, events.Length);
            Assert.Equal(default(Reminder), events[1].EventReminder);
            GenericEvent read = events[0];
            Assert.Equal("Review", read.Title);
            Assert.Equal("Agenda", read.Contents);
            Assert.Equal("Room 4", read.Location);
            Assert.Equal(new DateTime(2027, 3, 1, 10, 0, 0), Convert.ToDateTime(read.StartTime));
            Assert.Equal(new DateTime(2027, 3, 1, 11, 30, 0), Convert.ToDateTime(read.EndTime));
            Assert.Equal(90, read.Duration);
            Assert.False(read.AllDay);
            // Days, hours and minutes come back as sent, but the method is expected back as all
            // although email was sent.
            Assert.Equal(new Reminder(1, 2, 30, ReminderMethod.all), read.EventReminder);
            Assert.Equal("OL-1", read.EventID);
            // GCalEventId is the id the server assigns on insert, kept apart from the caller's
            // EventID.
            Assert.False(string.IsNullOrEmpty(read.GCalEventId));
            Assert.True(read.IsPrimaryCalendarEvent);
            Assert.Equal(user, read.CalendarName);
            // With an empty last-sync time, an event never edited or deleted reads back as New.
            Assert.Equal(EventType.New, read.EType);
        }

        [Fact]
        public void GetAllEvents_SinceLastSync_LeavesOutUntouchedAndListsDeletedFirst()
        {
            string user;
            GCalenderSyncHelper helper = SignIn(out user);
            helper.CreateEvent(NewEvent("OL-1", "Untouched", PrimaryId(user)));
            helper.CreateEvent(NewEvent("OL-2", "Edited", PrimaryId(user)));
            helper.CreateEvent(NewEvent("OL-3", "Deleted", PrimaryId(user)));
            // The G format keeps only whole seconds, so lastSyncTime is cut to its second. The
            // pause puts that second after the three creation stamps, which could otherwise share
            // it and make the untouched event count as changed.
            Thread.Sleep(1100);
            string lastSyncTime = DateTime.Now.ToString("G");

            helper = SignInAgain(user);
            GenericEvent edit = NewEvent("OL-2", "Edited again", PrimaryId(user));
            // Set a minute ahead so the edit counts as newer;
            // EditEvent_AppliesANewerChangeAndLeavesAnOlderOneAlone shows that a change with an
            // older stamp is not applied.
            edit.LastModificationTime = DateTime.Now.AddMinutes(1).ToString("G");
            helper.EditEvent(edit);
            helper.DeleteEvent("OL-3");

            GenericEvent[] events;
            helper.GetAllEvents(lastSyncTime, out events);

            // The untouched event is left out, and the deleted event comes before the updated one
            // although it was changed after it.
            Assert.Equal(new[] { "OL-3", "OL-2" }, events.Select(e => e.EventID));
            Assert.Equal(new[] { EventType.Deleted, EventType.Updated }, events.Select(e => e.EType));
        }

        [Fact]
        public void GetCalendarEvents_ReadsOnlyTheNamedCalendarAndNeverIndianHolidays()
        {
            string user;
            GCalenderSyncHelper helper = SignIn(out user);
            helper.CreateEvent(NewEvent("OL-1", "Primary", PrimaryId(user)));
            helper.CreateEvent(NewEvent("OL-2", "At work", CreateCalendar(helper, "Work")));
            helper.CreateEvent(NewEvent("OL-3", "Holiday", CreateCalendar(helper, "Indian Holidays")));

            GenericEvent[] events;
            // Filters by calendar name. The calendar named Indian Holidays is expected to yield
            // nothing even when named outright, and GetAllEvents leaves it out as well.
            helper.GetCalendarEvents("", out events, "Work");
            GenericEvent read = Assert.Single(events);
            Assert.Equal("At work", read.Title);
            Assert.Equal("Work", read.CalendarName);
            Assert.False(read.IsPrimaryCalendarEvent);

            helper.GetCalendarEvents("", out events, "Indian Holidays");
            Assert.Empty(events);
            helper.GetAllEvents("", out events);
            Assert.Equal(new[] { "Primary", "At work" }, events.Select(e => e.Title));
        }

        [Fact]
        public void EditEvent_AppliesANewerChangeAndLeavesAnOlderOneAlone()
        {
            string user;
            GCalenderSyncHelper helper = SignIn(out user);
            helper.CreateEvent(NewEvent("OL-1", "First", PrimaryId(user)));
            helper.CreateEvent(NewEvent("OL-2", "Second", PrimaryId(user)));
            GenericEvent third = NewEvent("OL-3", "Third", PrimaryId(user));
            third.EventReminder = default(Reminder);
            helper.CreateEvent(third);
            GenericEvent[] events;
            helper.GetAllEvents("", out events);
            // Index 2 holds because events read back in creation order; this id is used below to
            // find the event when no source id matches.
            string thirdOnlineId = events[2].GCalEventId;

            helper = SignInAgain(user);
            GenericEvent newer = NewEvent("OL-1", "First moved", PrimaryId(user));
            // Moves the event to the next day, 08:00 to 09:00, with a 60-minute duration and a new
            // location, all expected back below.
            newer.StartTime = new DateTime(2027, 3, 2, 8, 0, 0).ToString("G");
            newer.EndTime = new DateTime(2027, 3, 2, 9, 0, 0).ToString("G");
            newer.Duration = 60;
            newer.Location = "Room 9";
            newer.LastModificationTime = DateTime.Now.AddMinutes(1).ToString("G");
            helper.EditEvent(newer);
            GenericEvent older = NewEvent("OL-2", "Second renamed", PrimaryId(user));
            // A day in the past, so this change is expected not to apply and the title stays
            // Second.
            older.LastModificationTime = DateTime.Now.AddDays(-1).ToString("G");
            helper.EditEvent(older);
            // No source id matches: the stored online id finds the event.
            GenericEvent byOnlineId = NewEvent("OL-9", "Third renamed", PrimaryId(user));
            byOnlineId.GCalEventId = thirdOnlineId;
            // No reminder on this edit, so the stored reminder is expected to be gone afterwards.
            byOnlineId.EventReminder = default(Reminder);
            byOnlineId.LastModificationTime = DateTime.Now.AddMinutes(1).ToString("G");
            helper.EditEvent(byOnlineId);

            helper.GetAllEvents("", out events);
            // The edits leave the order unchanged, so the positions still match OL-1, OL-2 and the
            // third event.
            Assert.Equal(new[] { "First moved", "Second", "Third renamed" }, events.Select(e => e.Title));
            Assert.Equal(new DateTime(2027, 3, 2, 8, 0, 0), Convert.ToDateTime(events[0].StartTime));
            Assert.Equal(60, events[0].Duration);
            Assert.Equal("Room 9", events[0].Location);
            Assert.Equal(default(Reminder), events[2].EventReminder);
            // The edit replaces the reminder and keeps the one "olid" property.
            EventEntry stored = CalendarHelper.GetAllEvents(CalendarHelper.GetService("Tests", user, Password), null, "")[0].events[0];
            Assert.Single(stored.Reminders);
            Assert.Single(stored.ExtensionElements.OfType<Google.GData.Extensions.ExtendedProperty>());
        }

        [Fact]
        public void DeleteEvent_CancelsTheEventWhoseSourceIdMatchesIgnoringCase()
        {
            string user;
            GCalenderSyncHelper helper = SignIn(out user);
            // Source ids are stored in lower case, and the deletion below names one in upper case.
            helper.CreateEvent(NewEvent("ol-1", "Kept", PrimaryId(user)));
            helper.CreateEvent(NewEvent("ol-2", "Gone", PrimaryId(user)));

            helper = SignInAgain(user);
            helper.DeleteEvent("OL-2");

            GenericEvent[] events;
            helper.GetAllEvents("", out events);
            // The deleted event is still listed, marked Deleted and ahead of the kept one, which
            // reads as New.
            Assert.Equal(new[] { "Gone", "Kept" }, events.Select(e => e.Title));
            Assert.Equal(new[] { EventType.Deleted, EventType.New }, events.Select(e => e.EType));
        }

        private static GenericEvent NewSeries(string eventId, string feedString)
        {
            GenericEvent series = NewEvent(eventId, "Standup", feedString);
            // IsRecurrence marks the event as a series; the pattern itself goes to
            // CreateRecurrentEvent as a separate RecurrenceEvent.
            series.IsRecurrence = true;
            return series;
        }

        /// <summary>
        /// Mondays and Wednesdays from Monday 1 March 2027, 10:00 to 11:30, five times.
        /// </summary>
        private static RecurrenceEvent WeeklyOnMondayAndWednesday()
        {
            // No _PatternEndDate is set, so only the count of five bounds the series.
            return new RecurrenceEvent
            {
                _StartTime = new DateTime(2027, 3, 1, 10, 0, 0).ToString("G"),
                _EndTime = new DateTime(2027, 3, 1, 11, 30, 0).ToString("G"),
                _RecurrenceType = GCRecurrenceType.gcRecursWeekly,
                _eDaysOfweekMaask = GCDaysOfWeek.MO | GCDaysOfWeek.WE,
                _Occurrences = 5,
                _Interval = 1
            };
        }

        [Fact]
        public void CreateRecurrentEvent_IsReadBackWithItsPattern()
        {
            string user;
            GCalenderSyncHelper helper = SignIn(out user);
            helper.CreateRecurrentEvent(NewSeries("OL-1", PrimaryId(user)), WeeklyOnMondayAndWednesday());

            // Two series with no source id are two events, and the first keeps its end date.
            RecurrenceEvent untilJune = WeeklyOnMondayAndWednesday();
            untilJune._Occurrences = 0;
            // With the count at zero, the end date bounds the series; it is read back below as
            // midnight of that day.
            untilJune._PatternEndDate = new DateTime(2027, 6, 1).ToString("G");
            helper.CreateRecurrentEvent(NewSeries(null, PrimaryId(user)), untilJune);
            helper.CreateRecurrentEvent(NewSeries(null, PrimaryId(user)), WeeklyOnMondayAndWednesday());

            GenericEvent[] events;
            helper.GetAllEvents("", out events);

            Assert.Equal(3, events.Length);
            Assert.Equal(new DateTime(2027, 6, 1), Convert.ToDateTime(events[1].Recurrence._PatternEndDate));
            GenericEvent read = events[0];
            Assert.True(read.IsRecurrence);
            Assert.Equal("OL-1", read.EventID);
            Assert.Equal(GCRecurrenceType.gcRecursWeekly, read.Recurrence._RecurrenceType);
            Assert.Equal(GCDaysOfWeek.MO | GCDaysOfWeek.WE, read.Recurrence._eDaysOfweekMaask);
            Assert.Equal(5, read.Recurrence._Occurrences);
            // The series' start and end are those of its first occurrence, and Duration is the
            // 90-minute span.
            Assert.Equal(new DateTime(2027, 3, 1, 10, 0, 0), Convert.ToDateTime(read.StartTime));
            Assert.Equal(new DateTime(2027, 3, 1, 11, 30, 0), Convert.ToDateTime(read.EndTime));
            Assert.Equal(90, read.Duration);
        }

        [Fact]
        public void AddRecurrentExpection_MovesAndCancelsOccurrences_ReadBackByGetRecurrentExEvents()
        {
            string user;
            GCalenderSyncHelper helper = SignIn(out user);
            helper.CreateRecurrentEvent(NewSeries("OL-1", PrimaryId(user)), WeeklyOnMondayAndWednesday());

            helper = SignInAgain(user);
            // The exception's EventID is the series' source id, an underscore and the occurrence's
            // day as yyyyMMdd. This one moves the Wednesday occurrence to 14:00 to 15:30 and
            // changes its location.
            GenericEvent moved = NewEvent("OL-1_20270303", "Standup moved", PrimaryId(user));
            moved.StartTime = new DateTime(2027, 3, 3, 14, 0, 0).ToString("G");
            moved.EndTime = new DateTime(2027, 3, 3, 15, 30, 0).ToString("G");
            // Only the day is given; OriginalStartTime is expected back below as that day at the
            // series' 10:00 start.
            moved.OriginalStartTime = new DateTime(2027, 3, 3).ToString("d");
            moved.EType = EventType.Updated;
            moved.Location = "Video call";
            moved.LastModificationTime = DateTime.Now.AddMinutes(1).ToString("G");
            helper.AddRecurrentExpection(moved);
            GenericEvent cancelled = NewEvent("OL-1_20270308", "Standup", PrimaryId(user));
            cancelled.StartTime = new DateTime(2027, 3, 8, 10, 0, 0).ToString("G");
            cancelled.EndTime = new DateTime(2027, 3, 8, 11, 30, 0).ToString("G");
            cancelled.OriginalStartTime = new DateTime(2027, 3, 8).ToString("d");
            // EType Deleted makes this exception cancel the following Monday's occurrence rather
            // than move it.
            cancelled.EType = EventType.Deleted;
            helper.AddRecurrentExpection(cancelled);

            GenericEvent[] exceptions;
            helper.GetRecurrentExEvents("", out exceptions);

            Assert.Equal(2, exceptions.Length);
            // The cancelled exception comes first, and its OriginalStartTime comes back as its day
            // at the series' 10:00 start.
            Assert.Equal(EventType.Deleted, exceptions[0].EType);
            Assert.Equal(new DateTime(2027, 3, 8, 10, 0, 0).ToString(), exceptions[0].OriginalStartTime);
            Assert.Equal("Standup moved", exceptions[1].Title);
            Assert.Equal("Video call", exceptions[1].Location);
            Assert.Equal(new DateTime(2027, 3, 3, 14, 0, 0), Convert.ToDateTime(exceptions[1].StartTime));
            Assert.Equal(new DateTime(2027, 3, 3, 15, 30, 0), Convert.ToDateTime(exceptions[1].EndTime));
            Assert.Equal(new DateTime(2027, 3, 3, 10, 0, 0).ToString(), exceptions[1].OriginalStartTime);
            // Read back under the series' source id, not under the day-suffixed id it was sent
            // with.
            Assert.Equal("OL-1", exceptions[1].EventID);
            GenericEvent[] events;
            helper.GetAllEvents("", out events);
            // Exceptions are not listed as events: only the series comes back.
            Assert.Equal("Standup", Assert.Single(events).Title);
        }

        [Fact]
        public void ComInterface_GivesEachMethodItsOwnDispatchId()
        {
            // GetCustomAttribute returns null for a method without DispId, so reading Value fails
            // and every method must carry one; Distinct then requires all the ids to differ.
            int[] ids = typeof(IGCalenderSync).GetMethods().Select(m => m.GetCustomAttribute<DispIdAttribute>().Value).ToArray();

            Assert.Equal(ids.Length, ids.Distinct().Count());
        }

        [Fact]
        public void LogWrite_AppendsTheMessageAsALine()
        {
            // A fresh Guid makes the line unique, so text left in the fixed log file by earlier
            // runs cannot pass the check. The check needs only a trailing \n, so a CRLF ending
            // passes too.
            string message = "sync finished " + Guid.NewGuid();

            LOG.Write(message);

            Assert.Contains(message + "\n", File.ReadAllText(@"C:\log.txt"));
        }
    }
}
