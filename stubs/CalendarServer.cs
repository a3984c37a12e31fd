// Stand-in for the online calendar server behind Google's GData calendar feeds, which is gone:
// one in-memory store shared by every CalendarService of the process. Data lives only as long as
// the process does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Google.GData.Client;
using Google.GData.Extensions;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;

namespace Google.GData.Calendar
{
    internal static class CalendarServer
    {
        private const string CalendarIdPrefix = "http://www.google.com/calendar/feeds/default/allcalendars/full/";
        private const string Confirmed = "http://schemas.google.com/g/2005#event.confirmed";
        private const string Canceled = "http://schemas.google.com/g/2005#event.canceled";
        private const int MaxOccurrences = 500;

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
        /// calendar lacks it). Cancelled events come only with "showdeleted=true"; SingleEvents
        /// asks for the occurrences of repeating events in their place.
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
                foreach (EventEntry stored in query.SingleEvents ? SingleEvents(calendar) : calendar.Events)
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
        /// The calendar's events with each repeating one replaced by its occurrences, and an
        /// occurrence by the exception stored for it, if there is one.
        /// </summary>
        private static IEnumerable<EventEntry> SingleEvents(StoredCalendar calendar)
        {
            foreach (EventEntry stored in calendar.Events)
            {
                if (stored.Recurrence == null && stored.OriginalEvent == null)
                {
                    yield return stored;
                }
                else if (stored.Recurrence != null)
                {
                    foreach (EventEntry occurrence in Occurrences(stored))
                    {
                        yield return calendar.Events.Find(e => e.EventId == occurrence.EventId) ?? occurrence;
                    }
                }
            }
        }

        /// <summary>
        /// The series' occurrences as single events, evaluated by Ical.Net from the DTSTART,
        /// DTEND and RRULE lines of its recurrence; an open-ended series is cut at MaxOccurrences.
        /// </summary>
        private static IEnumerable<EventEntry> Occurrences(EventEntry series)
        {
            string[] lines = series.Recurrence.Value.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime start = LocalTime(lines, "DTSTART");
            TimeSpan length = LocalTime(lines, "DTEND") - start;
            CalendarEvent calendarEvent = new CalendarEvent
            {
                DtStart = new CalDateTime(start),
                RecurrenceRule = new RecurrencePattern(lines.First(l => l.StartsWith("RRULE:")).Substring("RRULE:".Length))
            };
            foreach (Occurrence occurrence in calendarEvent.GetOccurrences().Take(MaxOccurrences))
            {
                DateTime occurrenceStart = occurrence.Period.StartTime.Value;
                EventEntry single = (EventEntry)series.Copy();
                single.EventId = series.EventId + "_" + occurrenceStart.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
                single.OriginalEvent = new OriginalEvent { IdOriginal = series.EventId, OriginalStartTime = new When(occurrenceStart, occurrenceStart + length) };
                single.Times.Clear();
                single.Times.Add(new When(occurrenceStart, occurrenceStart + length));
                single.Recurrence = null;
                yield return single;
            }
        }

        /// <summary>
        /// Reads the local time after the last ':' of the named line: yyyyMMdd, optionally
        /// followed by Thhmmss.
        /// </summary>
        private static DateTime LocalTime(string[] lines, string name)
        {
            string line = lines.First(l => l.StartsWith(name));
            string value = line.Substring(line.LastIndexOf(':') + 1).TrimEnd('Z');
            return DateTime.ParseExact(value, new[] { "yyyyMMdd", "yyyyMMdd'T'HHmmss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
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
        /// Replaces the stored event of the same id and stamps it updated now. An occurrence of a
        /// repeating event that is not stored yet is stored as its exception, in the series'
        /// calendar. A recurrence with no value is dropped.
        /// </summary>
        internal static EventEntry Update(CalendarService service, EventEntry entry)
        {
            lock (accounts)
            {
                Account account = SignIn(service);
                StoredCalendar calendar;
                EventEntry stored = FindEvent(account, entry.EventId, out calendar);
                EventEntry updated = (EventEntry)entry.Copy();
                updated.Updated = DateTime.Now;
                if (updated.Recurrence != null && string.IsNullOrEmpty(updated.Recurrence.Value))
                {
                    updated.Recurrence = null;
                }
                if (stored != null)
                {
                    calendar.Events[calendar.Events.IndexOf(stored)] = updated;
                }
                else if (entry.OriginalEvent != null && FindEvent(account, entry.OriginalEvent.IdOriginal, out calendar) != null)
                {
                    calendar.Events.Add(updated);
                }
                else
                {
                    throw new ArgumentException("No such event: " + entry.EventId);
                }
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
