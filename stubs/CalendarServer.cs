// Stand-in for the online calendar server behind Google's GData calendar feeds, which is gone:
// one in-memory store shared by every CalendarService of the process. Data lives only as long as
// the process does.
using System;
using System.Collections.Generic;
using Google.GData.Client;

namespace Google.GData.Calendar
{
    internal static class CalendarServer
    {
        private const string CalendarIdPrefix = "http://www.google.com/calendar/feeds/default/allcalendars/full/";
        private const string Confirmed = "http://schemas.google.com/g/2005#event.confirmed";
        private const string Canceled = "http://schemas.google.com/g/2005#event.canceled";

        private class Account
        {
            public string Password;
            public List<StoredCalendar> Calendars = new List<StoredCalendar>();
        }

        private class StoredCalendar
        {
            public string Id;
            public string Title;
            public string Summary;
            public List<EventEntry> Events = new List<EventEntry>();
        }

        private static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();

        internal static void AddAccount(string userName, string password)
        {
            lock (accounts)
            {
                Account account = new Account { Password = password };
                account.Calendars.Add(new StoredCalendar { Id = userName.Replace("@", "%40"), Title = userName, Summary = "" });
                accounts[userName] = account;
            }
        }

        /// <summary>
        /// The account of the service's credentials; an unknown user or a wrong password throws.
        /// </summary>
        private static Account SignIn(CalendarService service)
        {
            Account account;
            GDataCredentials credentials = service.Credentials;
            if (credentials == null || !accounts.TryGetValue(credentials.Username, out account)
                || account.Password != credentials.Password)
            {
                throw new UnauthorizedAccessException("Invalid credentials");
            }
            return account;
        }

        /// <summary>
        /// Reads ".../feeds/{calendar id}/private/full[/{event id}]"; a calendar the account does
        /// not have throws.
        /// </summary>
        private static StoredCalendar FindCalendar(Account account, Uri feedUri, out string eventId)
        {
            string path = feedUri.OriginalString;
            string[] parts = path.Substring(path.IndexOf("/feeds/") + "/feeds/".Length).Split('/');
            eventId = parts.Length > 3 ? parts[3] : null;
            StoredCalendar calendar = account.Calendars.Find(c => c.Id == parts[0]);
            if (calendar == null)
            {
                throw new ArgumentException("No such calendar: " + parts[0]);
            }
            return calendar;
        }

        private static StoredCalendar FindCalendar(Account account, CalendarEntry entry)
        {
            string id = entry.Id.AbsoluteUri.Substring(CalendarIdPrefix.Length);
            return account.Calendars.Find(c => c.Id == id);
        }

        private static EventEntry FindEvent(Account account, string eventId, out StoredCalendar calendar)
        {
            foreach (StoredCalendar stored in account.Calendars)
            {
                calendar = stored;
                EventEntry found = stored.Events.Find(e => e.EventId == eventId);
                if (found != null)
                {
                    return found;
                }
            }
            calendar = null;
            return null;
        }

        private static CalendarEntry ToEntry(StoredCalendar calendar, CalendarService service)
        {
            CalendarEntry entry = new CalendarEntry { Service = service, Id = new AtomId(CalendarIdPrefix + calendar.Id) };
            entry.Title.Text = calendar.Title;
            entry.Summary.Text = calendar.Summary;
            return entry;
        }

        internal static CalendarFeed QueryCalendars(CalendarService service)
        {
            lock (accounts)
            {
                CalendarFeed feed = new CalendarFeed();
                foreach (StoredCalendar calendar in SignIn(service).Calendars)
                {
                    feed.Entries.Add(ToEntry(calendar, service));
                }
                return feed;
            }
        }

        /// <summary>
        /// One calendar's events, or the one event named in the address (which throws when the
        /// calendar lacks it). Cancelled events come only with "showdeleted=true".
        /// </summary>
        internal static EventFeed QueryEvents(CalendarService service, EventQuery query)
        {
            lock (accounts)
            {
                string eventId;
                StoredCalendar calendar = FindCalendar(SignIn(service), query.Uri, out eventId);
                EventFeed feed = new EventFeed();
                if (eventId != null)
                {
                    EventEntry found = calendar.Events.Find(e => e.EventId == eventId)
                        ?? throw new ArgumentException("No such event: " + eventId);
                    feed.Entries.Add(found.Copy());
                    return feed;
                }
                bool showDeleted = query.ExtraParameters != null && query.ExtraParameters.Contains("showdeleted=true");
                foreach (EventEntry stored in calendar.Events)
                {
                    if (showDeleted || stored.Status.Value != Canceled)
                    {
                        feed.Entries.Add(stored.Copy());
                    }
                }
                return feed;
            }
        }

        /// <summary>
        /// A CalendarEntry creates a calendar; an EventEntry is stored in the calendar of the feed
        /// address under a new id. Returns a copy of what was stored.
        /// </summary>
        internal static AtomEntry Insert(CalendarService service, Uri feedUri, AtomEntry entry)
        {
            lock (accounts)
            {
                Account account = SignIn(service);
                string newId = Guid.NewGuid().ToString("N");
                CalendarEntry calendarEntry = entry as CalendarEntry;
                if (calendarEntry != null)
                {
                    StoredCalendar created = new StoredCalendar { Id = newId, Title = entry.Title.Text, Summary = entry.Summary.Text };
                    account.Calendars.Add(created);
                    return ToEntry(created, service);
                }
                string eventId;
                StoredCalendar calendar = FindCalendar(account, feedUri, out eventId);
                EventEntry stored = (EventEntry)entry.Copy();
                stored.EventId = newId;
                stored.Published = stored.Updated = DateTime.Now;
                stored.Status = new EventEntry.EventStatus { Value = Confirmed };
                calendar.Events.Add(stored);
                return stored.Copy();
            }
        }

        /// <summary>
        /// Replaces the stored event of the same id and stamps it updated now.
        /// </summary>
        internal static EventEntry Update(CalendarService service, EventEntry entry)
        {
            lock (accounts)
            {
                StoredCalendar calendar;
                EventEntry stored = FindEvent(SignIn(service), entry.EventId, out calendar)
                    ?? throw new ArgumentException("No such event: " + entry.EventId);
                EventEntry updated = (EventEntry)entry.Copy();
                updated.Updated = DateTime.Now;
                calendar.Events[calendar.Events.IndexOf(stored)] = updated;
                return (EventEntry)updated.Copy();
            }
        }

        /// <summary>
        /// Marks the stored event cancelled; it stays readable with "showdeleted=true".
        /// </summary>
        internal static void Delete(CalendarService service, EventEntry entry)
        {
            lock (accounts)
            {
                StoredCalendar calendar;
                EventEntry stored = FindEvent(SignIn(service), entry.EventId, out calendar)
                    ?? throw new ArgumentException("No such event: " + entry.EventId);
                stored.Status = new EventEntry.EventStatus { Value = Canceled };
                stored.Updated = DateTime.Now;
            }
        }

        internal static void UpdateCalendar(CalendarService service, CalendarEntry entry)
        {
            lock (accounts)
            {
                StoredCalendar calendar = FindCalendar(SignIn(service), entry);
                calendar.Title = entry.Title.Text;
                calendar.Summary = entry.Summary.Text;
            }
        }

        /// <summary>
        /// Removes the calendar and its events.
        /// </summary>
        internal static void DeleteCalendar(CalendarService service, CalendarEntry entry)
        {
            lock (accounts)
            {
                Account account = SignIn(service);
                account.Calendars.Remove(FindCalendar(account, entry));
            }
        }
    }
}
