/*
 * Exposes a COM-visible facade for calendar sync, along with the value types it passes across COM.
 * GCalenderSyncHelper holds one SyncService, which SetCredentials builds, and forwards event and
 * calendar calls to it. SetCredentials must therefore run first: before that the field is null and
 * every forwarding call throws NullReferenceException. GenericEvent carries one event as marshaled
 * strings and flags, compares by title, contents, location and times, orders by start time, and
 * writes itself into a service EventEntry through CopyTo. Reminder holds a days, hours and minutes
 * offset plus a method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;


namespace GCalenderSync
{
    [ComVisible(true)]
    [Guid("c39c4709-167a-4495-b104-e2a4e5f88139")]
    [ClassInterface(ClassInterfaceType.None)]
    public class GCalenderSyncHelper : IGCalenderSync
    {
        /// <summary>
        /// Only SetCredentials assigns this, and each call there replaces the previous service with
        /// a new one for the given login.
        /// </summary>
        private SyncService _service;
        /// <summary>
        /// Filled by createCalendar from the calendars it has just fetched, and used only there for
        /// the id check.
        /// </summary>
        private string[] _gCalIds;

        public GCalenderSyncHelper() { }

        [ComVisible(true)]
        public void CreateEvent(GenericEvent genericEvent)
        {
            _service.CreateEvent(ref genericEvent);
        }
        [ComVisible(true)]
        public void EditEvent(GenericEvent entry)
        {
            _service.EditEvent(ref entry);
        }

        [ComVisible(true)]
        public void GetCalendarEvents(string lastSyncTime, out GenericEvent[] googleEvents, string calendarName)
        {
            // These are value parameters, so anything the service writes back into lastSyncTime or
            // calendarName stays here and never reaches the COM caller.
            _service.GetAllEvents(ref lastSyncTime, out googleEvents, ref calendarName);
        }
        [ComVisible(true)]
        public void GetAllEvents(string lastSyncTime, out GenericEvent[] googleEvents)
        {
            // The empty calendar name is the only difference between this call and
            // GetCalendarEvents; both reach the same service method.
            string initialString = "";
            _service.GetAllEvents(ref lastSyncTime, out googleEvents,ref initialString);
        }

        [ComVisible(true)]
        public void GetRecurrentExEvents(string lastSyncTime, out GenericEvent[] googleEvents)
        {
            _service.GetRecurrentExEvents(ref lastSyncTime, out googleEvents);
        }
        [ComVisible(true)]
        public void DeleteEvent(string eventID)
        {
            _service.DeleteEvent(ref eventID);
        }

        [ComVisible(true)]
        public void SetCredentials(string userName, string password, out int validUser)
        {
            // Each call creates a fresh service, so calling again with other credentials moves
            // every later call to that login. validUser is copied from the new service right after
            // it is constructed.
            _service = new SyncService(ref userName, ref password);
            validUser = _service.IsValidUser;
            

        }
        /// <summary>
        /// Runs when the assembly is registered for COM and only writes a console message;
        /// registrationLogic receives the registry key being registered.
        /// </summary>
        [ComRegisterFunction]
        [ComVisible(true)]
        public static void addExtraRegistrationLogic(string registrationLogic)
        {
            Console.WriteLine("Registration is occuring ...");
        }

        /// <summary>
        /// Runs on COM unregistration and, like its counterpart, only writes a console message.
        /// </summary>
        [ComUnregisterFunction]
        [ComVisible(true)]
        public static void removeExtraRegistrationLogic(string registrationLogic)
        {
            Console.WriteLine("Unregistration is occuring ...");
        }
        [ComVisible(true)]
        public void CreateRecurrentEvent(GenericEvent genericEvent,RecurrenceEvent newRecEvent)
        {
            // The recurrence is stored on this method's copy of the struct, so the caller's
            // GenericEvent is left unchanged. IsRecurrence is not set here and keeps whatever
            // value the caller passed.
            genericEvent.Recurrence = newRecEvent;
            _service.CreateEvent(ref genericEvent);

        }

        public void AddRecurrentExpection(GenericEvent googelExEvent)
        {
            _service.AddRecurrentExpection(ref googelExEvent);
        }

        public void getAllCalendars(out CalendarDetails[] calendars)
        {
            _service.getAllCalendars(out calendars);
        }


        /// <summary>
        /// Only calendars whose name does not match an existing calendar's name are created.
        /// </summary>
        public void createCalendars(CalendarDetails[] olCal)
        {
            CalendarDetails[] gCalendars;
            // The service's calendars are fetched on every call, so the filter reflects what
            // exists right now.
            _service.getAllCalendars(out gCalendars);
            List<CalendarDetails> newCalList = new List<CalendarDetails>();
            // Names are matched with plain string equality, which is exact and case-sensitive, so
            // an input calendar whose name differs from an existing one only in case is still
            // created.
            string[] gCalendarNames = gCalendars.Select(gCal => gCal.CalName).ToArray();

            foreach (CalendarDetails cal in olCal)
            {
                // Input calendars are not checked against each other, so two new calendars with
                // the same name are both passed on.
                if (!gCalendarNames.Contains(cal.CalName))
                {
                    newCalList.Add(cal);
                }
            }

                // The list is passed on even when it is empty, for example when every input name
                // already exists.
                _service.createCalendars(ref newCalList);

            



        }

        /// <summary>
        /// Returns the CalId of each calendar in input order; an empty array gives an empty result.
        /// </summary>
        private string[] getAllCalendarIds(ref CalendarDetails[] gCalendars)
        {
            List<string> calIds = new List<string>();
            foreach (CalendarDetails gCal in gCalendars)
            {
                calIds.Add(gCal.CalId);
            }
            return calIds.ToArray();
        }

        public void createCalendar(CalendarDetails olCal, out string feedString)
        {
            // Stays empty when the id already exists but no existing calendar has the same name.
            feedString = "";

            CalendarDetails[] gCalendars;
            _service.getAllCalendars(out gCalendars);
            
            _gCalIds = getAllCalendarIds(ref gCalendars);

            // Existence is decided by id, while the feed string in the else branch is chosen by
            // name. Example: if the id is present and two existing calendars share olCal's name,
            // the later one's CalId wins, because the loop does not stop at a match.
            if (!_gCalIds.Contains(olCal.CalId))
            {

                // For a calendar that does not exist yet, the service supplies the feed string.
                _service.createCalendar(ref olCal, out feedString);
            }
            else
            {
                foreach (CalendarDetails gcal in gCalendars)
                {
                    if (gcal.CalName == olCal.CalName)
                    {
                        feedString = gcal.CalId;
                    }
                }
                // The update runs whenever the id exists, whether or not a name matched.
                _service.updateCalendar(ref olCal);
            }
        }

        public void deleteCalendar(CalendarDetails calendar)
        {
            
            _service.deleteCalendar(ref calendar);
        }



    }


    /// <summary>
    /// As a struct it is copied on assignment and on by-value passing, so changes made through a
    /// non-ref parameter do not reach the caller.
    /// </summary>
    [ComVisible(true)]
    public struct GenericEvent : IEquatable<GenericEvent>,
                                 IComparable<GenericEvent>
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Title;

        [MarshalAs(UnmanagedType.BStr)]
        public string Contents;

        [MarshalAs(UnmanagedType.BStr)]
        public string Location;

        /// <summary>
        /// Times are kept as strings: the code here writes them in the general "G" format and reads
        /// them back with Convert.ToDateTime, both under the current culture.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string StartTime;

        [MarshalAs(UnmanagedType.BStr)]
        public string EndTime;

        [MarshalAs(UnmanagedType.BStr)]
        public string CreationTime;

        /// <summary>
        /// Holds the value of the entry's "olid" extended property; CopyTo writes it and the data
        /// source reads it back.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string EventID;

        /// <summary>
        /// The service's own id for the event, separate from EventID.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string GCalEventId;

        [MarshalAs(UnmanagedType.BStr)]
        public string LastModificationTime;

        /// <summary>
        /// Set only for exceptions to a recurring series; all-day events get a date-only string.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public String OriginalStartTime;

        [MarshalAs(UnmanagedType.BStr)]
        public string CalendarName;

        [MarshalAs(UnmanagedType.Bool)]
        public Boolean AllDay;

        
        /// <summary>
        /// Decides whether CopyTo writes Recurrence or empties an existing recurrence value.
        /// </summary>
        public Boolean IsRecurrence;

        /// <summary>
        /// Length in minutes. Both the data source and CopyTo treat 0 or 1440 (24 * 60) as an
        /// all-day event.
        /// </summary>
        public int Duration;

        public RecurrenceEvent Recurrence;

        public Reminder EventReminder;

        public EventType EType;

        [MarshalAs(UnmanagedType.BStr)]
        public string CalendarFeedString;

        public Boolean IsPrimaryCalendarEvent;


        #region Equals
        public bool Equals(GenericEvent other)
        {
            // Only these five fields take part, so two events with different ids, calendars or
            // recurrence still compare equal. List.Remove in the data source relies on this test.
            if (this.Title == other.Title
                && this.Contents == other.Contents
                && this.Location == other.Location
                && this.StartTime == other.StartTime
                && this.EndTime == other.EndTime
                    )
                return true;
            else
                return false;
        }
        #endregion

        #region ComPareTo
        public int CompareTo(GenericEvent other)
        {
            // Both start strings are parsed on every comparison. An unparseable string throws
            // FormatException, and a null one becomes DateTime.MinValue and sorts first.
            return Convert.ToDateTime(StartTime).CompareTo(Convert.ToDateTime(other.StartTime));
        }

        #endregion

        /// <summary>
        /// Writes this event into a service entry. The location and a set reminder replace the
        /// entry's own, and an "olid" property with this id is added only when the entry lacks one.
        /// </summary>
        internal void CopyTo(ref Google.GData.Calendar.EventEntry entry)
        {
            entry.Title.Text = this.Title;

            entry.Content.Content = this.Contents;

            // Existing locations are dropped, so the entry ends with exactly this one, even when
            // Location is null or empty.
            Google.GData.Extensions.Where newWhere = new Google.GData.Extensions.Where();
            newWhere.ValueString = this.Location;
            entry.Locations.Clear();
            entry.Locations.Add(newWhere);


            Google.GData.Extensions.ExtendedProperty googleEventElement = new Google.GData.Extensions.ExtendedProperty(this.EventID);
            googleEventElement.Name = "olid";
            // The check matches on both name and value, so an entry whose olid carries a different
            // value gets a second olid property.
            if (!entry.ExtensionElements.OfType<Google.GData.Extensions.ExtendedProperty>().Any(p => p.Name == "olid" && p.Value == googleEventElement.Value))
            {
                entry.ExtensionElements.Add(googleEventElement);
            }

                     

            // Throws FormatException if either time string cannot be parsed; the entry has already
            // been changed by the steps above by then.
            DateTime start = Convert.ToDateTime(this.StartTime);
            DateTime end = Convert.ToDateTime(this.EndTime);
            Google.GData.Extensions.When eventTime = new Google.GData.Extensions.When(start,end);
            // Example: Durations of 1440 and 0 are both flagged all-day, while 1439 is not.
            if (this.Duration == 24 * 60 || this.Duration == 0)
            {
                eventTime.AllDay = true;
            }

            entry.Times.Clear();
            entry.Times.Add(eventTime);

            if (this.Duration == 24 * 60 || this.Duration == 0)
            {
                entry.Times[0].AllDay = true;
            }

           
            // An unset reminder is the struct's default value, and then none is written.
            if (!this.EventReminder.Equals(default(Reminder)))
            {
              
                Google.GData.Extensions.Reminder rem = new Google.GData.Extensions.Reminder();
                // The method is always email, whatever EventReminder.Method holds.
                rem.Method = Google.GData.Extensions.Reminder.ReminderMethod.email;
                rem.Hours = this.EventReminder.Hours;
                rem.Days = this.EventReminder.Days;
                rem.Minutes = this.EventReminder.Minutes;
                // This single reminder replaces any earlier ones on the entry.
                entry.Reminder = rem;
                entry.Reminders.Clear();
                entry.Reminders.Add(entry.Reminder);

            }

            if (this.IsRecurrence)
            {
                entry.Recurrence = new Google.GData.Extensions.Recurrence();
                // The recurrence value is built immediately before it is read on the next line.
                this.Recurrence.ConstructValue();
                entry.Recurrence.Value = this.Recurrence._RecurrentValue;
            }
            else
            {
                // For a non-recurring event, an existing recurrence object is kept but its value
                // is emptied; an entry with none is left without one.
                if (entry.Recurrence != null)
                {
                    entry.Recurrence.Value = null;
                }
            }
        }

    }

    [ComVisible(true)]
    public struct Reminder
    {
        [MarshalAs(UnmanagedType.I4)]
        public int Days;

        [MarshalAs(UnmanagedType.I4)]
        public int Hours;
        [MarshalAs(UnmanagedType.I4)]
        public int Minutes;

        /// <summary>
        /// When reading from the service, the data source fills this with ReminderMethod.all, and
        /// CopyTo never reads it.
        /// </summary>
        public ReminderMethod Method;
        public Reminder(int days, int hours, int minutes, ReminderMethod method)
        {
            Days = days;
            Hours = hours;
            Minutes = minutes;
            Method = method;
        }

    }
}
