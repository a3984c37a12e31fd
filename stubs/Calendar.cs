// Stand-in for the Google.GData.Calendar namespace of Google's GData .NET client library: only the
// members that GCalenderSync calls, written from its callers. Every CalendarService talks to the
// one in-memory server in CalendarServer.cs.
using System;
using System.Collections.Generic;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Calendar
{
    /// <summary>
    /// The client: keeps the credentials and hands each call to the in-memory server, which
    /// checks them.
    /// </summary>
    public class CalendarService
    {
        public CalendarService(string applicationName)
        {
        }

        public GDataCredentials Credentials { get; private set; }

        /// <summary>
        /// Opens an account on the in-memory server, with its primary calendar; the only way one
        /// is made.
        /// </summary>
        public static void AddAccount(string userName, string password)
        {
            CalendarServer.AddAccount(userName, password);
        }

        public void setUserCredentials(string username, string password)
        {
            Credentials = new GDataCredentials(username, password);
        }

        public CalendarFeed Query(CalendarQuery query)
        {
            return CalendarServer.QueryCalendars(this);
        }

        public EventFeed Query(EventQuery query)
        {
            return CalendarServer.QueryEvents(this, query);
        }

        public TEntry Insert<TEntry>(Uri feedUri, TEntry entry) where TEntry : AtomEntry
        {
            return (TEntry)CalendarServer.Insert(this, feedUri, entry);
        }

        public EventEntry Update(EventEntry entry)
        {
            return CalendarServer.Update(this, entry);
        }

        public void Delete(EventEntry entry)
        {
            CalendarServer.Delete(this, entry);
        }
    }

    public class CalendarQuery : FeedQuery
    {
    }

    public class EventQuery : FeedQuery
    {
        /// <summary>
        /// Asks for each occurrence of a repeating event in place of the series.
        /// </summary>
        public bool SingleEvents { get; set; }
    }

    public class CalendarFeed : AtomFeed
    {
    }

    public class EventFeed : AtomFeed
    {
    }

    /// <summary>
    /// One calendar of the signed-in account; Update and Delete go to the service that read it.
    /// </summary>
    public class CalendarEntry : AtomEntry
    {
        internal CalendarService Service { get; set; }

        public void Update()
        {
            CalendarServer.UpdateCalendar(Service, this);
        }

        public void Delete()
        {
            CalendarServer.DeleteCalendar(Service, this);
        }
    }

    public class EventEntry : AtomEntry
    {
        public class EventStatus
        {
            public string Value { get; set; }
        }

        public string EventId { get; internal set; }
        public EventStatus Status { get; set; }
        public List<Where> Locations { get; private set; } = new List<Where>();
        public List<When> Times { get; private set; } = new List<When>();
        public Reminder Reminder { get; set; }
        public List<Reminder> Reminders { get; private set; } = new List<Reminder>();
        public Recurrence Recurrence { get; set; }
        public OriginalEvent OriginalEvent { get; set; }

        internal override AtomEntry Copy()
        {
            EventEntry copy = (EventEntry)base.Copy();
            copy.Status = Status == null ? null : new EventStatus { Value = Status.Value };
            copy.Locations = Locations.ConvertAll(where => (Where)where.Copy());
            copy.Times = Times.ConvertAll(when => (When)when.Copy());
            copy.Reminder = Reminder == null ? null : (Reminder)Reminder.Copy();
            copy.Reminders = Reminders.ConvertAll(reminder => (Reminder)reminder.Copy());
            copy.Recurrence = Recurrence == null ? null : (Recurrence)Recurrence.Copy();
            copy.OriginalEvent = OriginalEvent == null ? null : (OriginalEvent)OriginalEvent.Copy();
            return copy;
        }
    }
}
