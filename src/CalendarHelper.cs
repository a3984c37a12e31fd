/*
 * Wraps the Google Calendar data API calls that sync needs: opening an authenticated service,
 * listing calendars and their events, and adding, editing and deleting events and calendars. Every
 * method is static and takes the CalendarService made by GetService, so that service must be
 * obtained first. Most methods first read the allcalendars feed. For each calendar entry they keep
 * the text after the first 63 characters of its id URI as a feed string and splice that into the
 * per-calendar event feed URL. Events are found again through an extended property named olid that
 * holds the GenericEvent's EventID; AddEvent writes it, and DeleteEvent, EditEvent and
 * AddRecurrentExpection compare property values against it.
 */
namespace GCalenderSync
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    //used to access google.com api
    using Google.GData.Calendar;
    using Google.GData.Client;
    using Google.GData.Extensions;
    using System.Linq;
    public class CalendarHelper
    {
        public string ApplicationName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Builds a service for the given application name and sets the user name and password as
        /// its credentials; every other method here takes the service returned from this.
        /// </summary>
        public static CalendarService GetService(string applicationName, string userName, string password)
        {
            CalendarService service = new CalendarService(applicationName);
            service.setUserCredentials(userName, password);
            return service;
        }

        /// <summary>
        /// Returns a list of all the events
        /// </summary>
        /// <param name="service"></param>
        /// <param name="startDate"></param>
        /// <returns>a List of Calendar</returns>
        public static List<Calendar> GetAllEvents(CalendarService service, string startDate, string calendarName)
        {
            // Builds one Calendar for each calendar that passes the title filters below, holding
            // its title, feed string and filtered events; a calendar left with no events is not
            // added.
            List<Calendar> calenderList = new List<Calendar>();
            CalendarQuery query = new CalendarQuery();
            query.Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full");
            CalendarFeed resultFeed = service.Query(query);
           
            // i tracks the position of entry in resultFeed.Entries, so Entries[i] is the same
            // entry as the loop variable. It is incremented on every pass, skipped calendars
            // included, so the two stay in step.
            int i = 0;
            //Since every Entry is a calendar we can iterate over it
            foreach (CalendarEntry entry in resultFeed.Entries)
            {
                Calendar calendar;

                string strEntryId = resultFeed.Entries[i].Id.AbsoluteUri;
                // Everything after the first 63 characters of the id is kept as the feed string;
                // it goes into the event feed URL and is stored with the calendar for later
                // comparisons.
                string calFeedString = strEntryId.Substring(63);
                calendar.calendarName = resultFeed.Entries[i].Title.Text;
                // The comparison is case-sensitive, so only the exact title "Indian Holidays" is
                // skipped.
                if (string.Compare(calendar.calendarName, "Indian Holidays", false) != 0)
                {
                    // Case-sensitive title match; a null or empty calendarName lets every
                    // remaining calendar through.
                    if (string.Compare(calendar.calendarName, calendarName, false) == 0 || string.IsNullOrEmpty(calendarName))
                    {
                        //Now we have to query the events per calendar
                        EventQuery eventquery = new EventQuery();

                        //build the eventUri
                        eventquery.Uri = new Uri("https://www.google.com/calendar/feeds/" + calFeedString + "/private/full");

                        // Deleted events are requested too, so canceled entries appear in the
                        // returned lists and are included in ClearAll's deletions.
                        eventquery.ExtraParameters = "showdeleted=true";

                        //Ask the Servic to get the Events
                        EventFeed eventFeed = service.Query(eventquery);

                        //Following Linq expression extracts all original events
                        var eventList = (from e in eventFeed.Entries.Cast<EventEntry>()
                                         where e.OriginalEvent == null
                                         select e).ToList();

                        calendar.events = eventList;
                        calendar.calendarFeedString = calFeedString;
                        // Only non-exception entries are counted, so a calendar holding nothing
                        // but recurrence exceptions is left out.
                        if (eventList.Count > 0)
                        {
                            calenderList.Add(calendar);
                        }
                    }
                }
                i++;
            }
            return calenderList;
        }
        /// <summary>
        /// Add a new Event to your calendar
        /// </summary>
        /// <param name="service"></param>
        /// <param name="eventEntry"></param>
        public static void AddEvent(CalendarService service, GenericEvent eventEntry)
        {
            //Create a new Entry for the Event
            EventEntry entry = new EventEntry();
            
            //Set the title and content of the entry
            entry.Title.Text = eventEntry.Title;
            // Title and content are copied as given, with no null or empty checks.
            entry.Content.Content = eventEntry.Contents;

            //Define where the event should take place
            Where eventLocation = new Where();
            eventLocation.ValueString = eventEntry.Location;
            entry.Locations.Add(eventLocation);

            //Set a date and time range for the event
            When eventTime = new When(Convert.ToDateTime(eventEntry.StartTime), Convert.ToDateTime(eventEntry.EndTime));
            // StartTime and EndTime strings are parsed by Convert.ToDateTime in the current
            // culture. A Duration of 1440 or 0, or a set AllDay flag, makes the event all-day; for
            // example, Duration 60 with AllDay false stays a timed event from StartTime to
            // EndTime.
            if (eventEntry.Duration == 1440 || eventEntry.Duration == 0 || eventEntry.AllDay)
            {
                eventTime.AllDay = true;
            }
            else
            {
                eventTime.AllDay = false;
            }

            entry.Times.Add(eventTime);
            // An unset reminder is the struct's default value, and then none is written.
            if (!eventEntry.EventReminder.Equals(default(Reminder)))
            {
                Google.GData.Extensions.Reminder reminder = new Google.GData.Extensions.Reminder();
                // The reminder uses every delivery method, with Minutes, Hours and Days copied
                // unchanged from the GenericEvent's reminder.
                reminder.Method = Google.GData.Extensions.Reminder.ReminderMethod.all;
                reminder.Minutes = eventEntry.EventReminder.Minutes;
                reminder.Hours = eventEntry.EventReminder.Hours;
                reminder.Days = eventEntry.EventReminder.Days;
                entry.Reminder = reminder;
                // The same reminder object is assigned to entry.Reminder and also added to the
                // Reminders collection.
                entry.Reminders.Add(entry.Reminder);
            }
            // DeleteEvent, EditEvent and AddRecurrentExpection later match entries by comparing
            // extended property values with this ID.
            ExtendedProperty property = new ExtendedProperty(eventEntry.EventID); //Add OL eventID to google event
            property.Name = "olid";
            entry.ExtensionElements.Add(property);

            // Runs for every event, recurring or not, and before the calendar lookup;
            // _RecurrentValue is only read further down when IsRecurrence is set.
            eventEntry.Recurrence.ConstructValue();

            {
                CalendarQuery query = new CalendarQuery();
                query.Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full");
                CalendarFeed resultFeed = service.Query(query);
                int i = 0;
                String calFeedString;
                // The event goes only into the calendar whose feed string equals
                // eventEntry.CalendarFeedString (case-sensitive). If no calendar matches, nothing
                // is sent and no error is raised.
                foreach (CalendarEntry calEntry in resultFeed.Entries)
                {
                    string strEntryId = resultFeed.Entries[i].Id.AbsoluteUri;
                    calFeedString = strEntryId.Substring(63);

                    if (string.Compare(eventEntry.CalendarFeedString, calFeedString, false) == 0)
                    {

                        Uri feedUri = new Uri("https://www.google.com/calendar/feeds/" + calFeedString + "/private/full");
                        // Insert returns the stored entry. For a recurring event, the recurrence
                        // is attached to that returned entry and sent as a second request, not as
                        // part of the insert.
                        EventEntry insertedEntry = service.Insert<EventEntry>(feedUri, entry);

                        if (eventEntry.IsRecurrence)
                        {
                            Recurrence recurrence = new Recurrence();
                            recurrence.Value = eventEntry.Recurrence._RecurrentValue;
                            insertedEntry.Recurrence = recurrence;
                            service.Update(insertedEntry);
                        }
                        // Stops at the first matching calendar, so at most one insert happens per
                        // call.
                        break;//not considering other google cal events -- conflict scenarios should be resolved as per requirement
                    }
                    i++;
                }

            }
        }

        /// <summary>
        /// Delete all events
        /// </summary>
        /// <param name="service"></param>
        public static void ClearAll(CalendarService service)
        {
            // Null for the name removes the title filter, so non-exception events in every
            // calendar except "Indian Holidays" are deleted, one request per event. Recurrence
            // exceptions are not in these lists.
            List<Calendar> calendars = CalendarHelper.GetAllEvents(service, null, null);
            //We get a list where every entry consists of one calendar and its eventlist
            foreach (Calendar item in calendars)
            {
                //we need to iterate over the Eventlist to delete every entry
                foreach (EventEntry entry in item.events)
                {
                    service.Delete(entry);
                }
            }
        }

        /// <summary>
        /// Delete an Event
        /// </summary>
        /// <param name="service"></param>
        /// <param name="events"></param>
        public static void DeleteEvent(CalendarService service, string eventID, ref IEnumerable<EventEntry> events)
        {
            // Each entry that has any extended property, of any name, whose value equals eventID
            // ignoring case is deleted. The inner break only ends the search within that entry, so
            // several entries sharing the ID are all removed.
            foreach (EventEntry entry in events)
            {
                foreach (IExtensionElementFactory xmlNode in entry.ExtensionElements)
                {
                    ExtendedProperty property = xmlNode as ExtendedProperty;
                    if (property != null && property.Value.Equals(eventID, StringComparison.OrdinalIgnoreCase))
                    {
                        service.Delete(entry);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Edit an Event
        /// </summary>
        /// <param name="service"></param>
        /// <param name="events"></param>
        public static void EditEvent(CalendarService service, GenericEvent eventEntry, ref IEnumerable<EventEntry> events)
        {
            // Set once an entry has been matched in a way that should end the search; it is
            // checked at the start of each outer pass.
            bool isGGeneratedInstance = false;
            foreach (EventEntry googleEvent in events)
            {
                if (isGGeneratedInstance)
                { break; }
                foreach (IExtensionElementFactory xmlNode in googleEvent.ExtensionElements)
                {
                    ExtendedProperty property = xmlNode as ExtendedProperty;
                    if (property != null)
                    {
                        string eventIDValue = property.Value;
                        // The local ID is cut at its first underscore and compared
                        // case-sensitively; for example, EventID "abc_7" matches a property value
                        // "abc".
                        if (eventIDValue.Equals(eventEntry.EventID.Split('_')[0]))
                        {
                            // When the local copy was last modified before the Google entry's
                            // Updated time, this entry is left unchanged. The flag stays false, so
                            // the GCalEventId check below still runs and the search continues to
                            // later entries.
                            if (Convert.ToDateTime(eventEntry.LastModificationTime) < googleEvent.Updated)
                            { break; } //NOT Latest; dated overriding - break loop
                            isGGeneratedInstance = true; //condition to stop inner looop

                            EventEntry entry = googleEvent;

                            // entry and googleEvent are the same object: CopyTo writes the local
                            // fields into it, then Update sends it.
                            eventEntry.CopyTo(ref entry);
                            service.Update(entry);
                            break;
                        }
                    }
                }

                // Fallback match on the Google event ID, also cut at the first underscore; it runs
                // only if no extended property match has already updated an entry.
                if (eventEntry.GCalEventId == googleEvent.EventId.Split('_')[0] && !isGGeneratedInstance)
                {
                    // Both outcomes below leave the outer loop, whether or not the entry is
                    // updated, so this path changes at most one entry.
                    isGGeneratedInstance = true;

                    if (Convert.ToDateTime(eventEntry.LastModificationTime) < googleEvent.Updated)
                    { break; } //NOT Latest changes; overriding - break loop

                    EventEntry entry = googleEvent;
                    eventEntry.CopyTo(ref entry);
                    service.Update(entry);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns a list of all the recurrence exception events
        /// </summary>
        /// <param name="service"></param>
        /// <param name="startDate"></param>
        /// <returns>a List of Calendar</returns>
        public static List<Calendar> GetRecurrentExEvents(ref CalendarService service, ref string startDate)
        {
            // Same calendar walk as GetAllEvents, but there is no title filter and no "Indian
            // Holidays" skip. Only entries that carry an OriginalEvent, the recurrence exceptions,
            // are kept, and calendars without any are dropped.
            List<Calendar> calenderList = new List<Calendar>();
            CalendarQuery query = new CalendarQuery();
            query.Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full");
            CalendarFeed resultFeed = service.Query(query);
            int i = 0;
            //Since every Entry is a calendar we can iterate over it
            foreach (CalendarEntry entry in resultFeed.Entries)
            {
                Calendar calendar;

                string strEntryId = resultFeed.Entries[i].Id.AbsoluteUri;
                string calFeedString = strEntryId.Substring(63);
                calendar.calendarName = resultFeed.Entries[i].Title.Text;
                //Now we have to query the events per calendar
                EventQuery eventquery = new EventQuery();

                //build the eventUri
                eventquery.Uri = new Uri("https://www.google.com/calendar/feeds/" + calFeedString + "/private/full");
                eventquery.ExtraParameters = "showdeleted=true";
                //Ask the Servic to get the Events
                EventFeed eventFeed = service.Query(eventquery);

                //Following Linq expression extracts all exception events
                var eventList = (from e in eventFeed.Entries.Cast<EventEntry>()
                                 where e.OriginalEvent != null
                                 select e).ToList();

                calendar.events = eventList;
                calendar.calendarFeedString = calFeedString;

                // Here i is advanced before the add; no path skips it, so it stays in step with
                // entry.
                i++;
                //Add it to the List
                if (eventList.Count > 0)
                {
                    calenderList.Add(calendar);
                }
            }
            return calenderList;
        }

        public static EventEntry getGoogleEntry(ref CalendarService service, string eventid)
        {
            // Stays null unless some calendar returns the event, so a null result means no
            // calendar had it.
            EventEntry tmpEntry = null;
            CalendarQuery query = new CalendarQuery();
            query.Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full");
            CalendarFeed resultFeed = service.Query(query);
            int i = 0;
            //Since every Entry is a calendar we can iterate over it
            foreach (CalendarEntry entry in resultFeed.Entries)
            {
                string strEntryId = resultFeed.Entries[i].Id.AbsoluteUri;
                string calFeedString = strEntryId.Substring(63);

                //Now we have to query the events per calendar
                EventQuery eventquery = new EventQuery();
                // The event id is appended to each calendar's event feed URL in turn, and the
                // search stops at the first calendar that yields an entry.
                eventquery.Uri = new Uri("https://www.google.com/calendar/feeds/" + calFeedString + "/private/full/" + eventid);
                // Any failure is taken to mean the event is not in this calendar, including a
                // query error or an empty feed making eventList[0] throw, and the loop moves on.
                try
                {
                    //Ask the Servic to get the Events
                    EventFeed eventFeed = service.Query(eventquery);
                    var eventList = eventFeed.Entries.Cast<EventEntry>().ToList();
                    tmpEntry = eventList[0];
                }
                catch (Exception)
                {
                    //the event is not in this calendar
                }
                // tmpEntry keeps its value across passes, so once it is set the loop ends.
                if (tmpEntry != null)
                {
                    break;
                }
                i++;
            }
            return tmpEntry;
        }

        public static void AddRecurrentExpection(ref CalendarService service, ref GenericEvent googelExEvent, ref IEnumerable<EventEntry> events)
        {
            // Looks in every calendar's expanded instances for the one that carries the
            // exception's ID and original start date, copies the exception into it and saves it.
            CalendarQuery query = new CalendarQuery();
            query.Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full");
            CalendarFeed resultFeed = service.Query(query);
            int i = 0;
            string calendarEntry = string.Empty;
            //Since every Entry is a calendar we can iterate over it
            foreach (CalendarEntry calEntry in resultFeed.Entries)
            {
                string strEntryId = resultFeed.Entries[i++].Id.AbsoluteUri;
                string calFeedString = strEntryId.Substring(63);
                calendarEntry = @"https://www.google.com/calendar/feeds/" + calFeedString + "/private/full";

                //Now we have to query the events per calendar
                EventQuery eventquery = new EventQuery();

                //build the eventUri
                eventquery.Uri = new Uri(calendarEntry);
                // Expands recurring series into separate instance entries, so a single occurrence
                // can be matched and updated on its own.
                eventquery.SingleEvents = true; //get all exception within recc event list
                                                //Ask the Servic to get the Events
                EventFeed eventFeed = service.Query(eventquery);
                var eventList = (from e in eventFeed.Entries.Cast<EventEntry>()
                                 select e);
                // Reset for each calendar, so a match in one calendar does not stop the search in
                // the others.
                bool isFound = false;
                foreach (EventEntry eventDetails in eventList)
                {
                    if (isFound)
                        break;
                    foreach (IExtensionElementFactory xmlNode in eventDetails.ExtensionElements)
                    {
                        ExtendedProperty property = xmlNode as ExtendedProperty;
                        if (property != null)
                        {
                            string eventIDValue = property.Value;
                            // Same underscore-cut, case-sensitive ID match as in EditEvent.
                            if (eventIDValue.Equals(googelExEvent.EventID.Split('_')[0]))
                            {
                                // The check goes ahead when the exception's EType is anything
                                // other than Updated. An Updated exception goes ahead only when
                                // its LastModificationTime is after the instance's Updated time;
                                // otherwise the next property is tried.
                                if (!(Convert.ToDateTime(googelExEvent.LastModificationTime) > eventDetails.Updated || googelExEvent.EType != EventType.Updated))
                                { continue; }
                                // The instance's original start is formatted as a short date in
                                // the current culture. googelExEvent.OriginalStartTime must use
                                // that same format to match; the comparison ignores case.
                                string calExDate = string.Format("{0:d}", eventDetails.OriginalEvent.OriginalStartTime.StartTime);
                                if (string.Compare(googelExEvent.OriginalStartTime, calExDate, true) == 0)
                                {
                                    isFound = true;
                                    EventEntry entry = eventDetails;
                                    googelExEvent.CopyTo(ref entry);
                                    if (googelExEvent.EType == EventType.Deleted)
                                    {
                                        // A Deleted exception is saved as a canceled instance,
                                        // after its fields are copied, rather than removed with a
                                        // delete request.
                                        entry.Status = new EventEntry.EventStatus();
                                        entry.Status.Value = @"http://schemas.google.com/g/2005#event.canceled"; //event.canceled
                                    }
                                    entry.Recurrence = null; // to avoid exception on change of exception cal title
                                    try
                                    {
                                        service.Update(entry);
                                        // This break only leaves the property loop; isFound then
                                        // ends the event loop for this calendar on its next pass.
                                        break;
                                    }
                                    catch (Exception ex)
                                    { throw ex; }
                                }
                            }
                        }
                    }
                }
            }           
        }

        public static void createCalendar(ref CalendarService service, CalendarDetails olCal, out string feedString)
        {
            // Creates a calendar in the user's owncalendars feed with the given name and
            // description. The new id, cut after 63 characters, is returned through feedString in
            // the same form the other methods compare against.
            CalendarEntry calendar = new CalendarEntry();
            calendar.Title.Text = olCal.CalName;
            calendar.Summary.Text = olCal.CalDescription;
            // Create the request and send the response
            Uri postUri = new Uri("https://www.google.com/calendar/feeds/default/owncalendars/full");
            
            CalendarEntry createdCalendar = service.Insert(postUri, calendar);
            feedString = createdCalendar.Id.AbsoluteUri.Substring(63);
        }

        public static void updateCalendar(ref CalendarService service, ref CalendarDetails olCal)
        {
            // Changes the title and description of the first calendar whose feed string equals
            // olCal.CalId; if none matches, nothing is sent.
            CalendarQuery query = new CalendarQuery();
            query.Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full");
            CalendarFeed resultFeed = service.Query(query);
            int i = 0;
            foreach (CalendarEntry entry in resultFeed.Entries)
            {
                string strEntryId = resultFeed.Entries[i].Id.AbsoluteUri;
                string calFeedString = strEntryId.Substring(63);
                if (olCal.CalId == calFeedString)
                {
                    entry.Summary.Text = olCal.CalDescription;
                    entry.Title.Text = olCal.CalName;
                    entry.Update();
                    break;
                }
                i++;
            }
        }
            
        public static void deleteCalendar(ref CalendarService service, CalendarDetails calendar)
        {
            CalendarQuery query = new CalendarQuery();
            query.Uri = new Uri("https://www.google.com/calendar/feeds/default/owncalendars/full");

            // The query carries an extq parameter holding CalId. Each returned entry's feed string
            // is still compared with CalId, and every exact match is deleted, so there may be
            // several.
            query.ExtraParameters = "extq=[olcalid:" + calendar.CalId + "]";
            CalendarFeed resultFeed = service.Query(query);
            foreach (CalendarEntry entry in resultFeed.Entries)
            {
                if (entry.Id.AbsoluteUri.Substring(63) == calendar.CalId)
                {
                    entry.Delete();
                }
            }
        }

        internal static void getAllCalendars(ref CalendarService service, out CalendarDetails[] calNames)
        {
            // Returns every calendar in the allcalendars feed, in feed order, as a CalendarDetails
            // holding its title, summary and feed string as CalId. Unlike GetAllEvents, no
            // calendar is skipped.
            List<CalendarDetails> calendars = new List<CalendarDetails>();
            CalendarQuery query = new CalendarQuery();
            query.Uri = new Uri("https://www.google.com/calendar/feeds/default/allcalendars/full");//here default is google account username
            CalendarFeed resultFeed = service.Query(query);
            int i = 0;
            //Since every Entry is a calendar we can iterate over it
            foreach (CalendarEntry entry in resultFeed.Entries)
            {
                CalendarDetails calendar = new CalendarDetails();
                string strEntryId = resultFeed.Entries[i].Id.AbsoluteUri;
                string calFeedString = strEntryId.Substring(63);
                string calTitle = resultFeed.Entries[i].Title.Text;

                calendar.CalName = calTitle;
                calendar.CalDescription = resultFeed.Entries[i].Summary.Text;
                calendar.CalId = calFeedString;
                //Add it to the List;
                calendars.Add(calendar);
                i++;
            }
            calNames = calendars.ToArray();
        }
    }
}
