/*
 * Reads and writes calendar events through a Google Data CalendarService and turns service entries
 * into GenericEvent values. The constructor logs in through CalendarHelper, sets IsValidUser, and
 * caches the events of the calendars CalendarHelper.GetAllEvents returns in _events; the edit,
 * delete and recurrence-exception calls hand that cache to CalendarHelper by ref. Reads go through
 * FillGoogleEventStruct, which converts each entry with CreateGenericEvent and fillOutlookEventId,
 * labels it against the last sync time, merges recurring entries that share an EventID, and
 * returns deleted events first. Calendar management calls go straight to CalendarHelper with the
 * same service.
 */
using System;
using System.Collections.Generic;

using Google.GData.Client;
using Google.GData.Calendar;
using Google.GData.Extensions;
using System.Globalization;
using System.Linq;

namespace GCalenderSync
{
    public class GoogleEventsSyncDataSource : ISyncDataSource
    {

        private CalendarService _service;
        /// <summary>
        /// Loaded once in the constructor and not refreshed by reads; it is passed by ref, so
        /// CalendarHelper may replace it.
        /// </summary>
        private IEnumerable<EventEntry> _events;

        public GoogleEventsSyncDataSource(ref string userName, ref string passowrd)
        {
          
            // Starts at 1 and drops to 0 only if setup throws. A null service without an exception
            // leaves it at 1 and _events unset.
            IsValidUser = 1;
            try
            {
                // Any exception from login or from the initial event fetch ends up in the catch
                // below.
                _service = CalendarHelper.GetService("Calender", userName, passowrd);
                if (_service != null)
                {
                    List<Calendar> gAllCal = CalendarHelper.GetAllEvents(_service, null, "");
                    List<EventEntry> AllCalendarsEventEntryList = new List<EventEntry>();
                    foreach (var calendar in gAllCal)
                    {
                        AllCalendarsEventEntryList.AddRange(calendar.events);
                    }
                    _events = AllCalendarsEventEntryList.AsEnumerable<EventEntry>();

                    
                }

            }
            catch (Exception)
            {
                IsValidUser = 0;
            }
        }
       
      

        public string Id
        {
            get { return "Google Calander Sync Data Source" ; }
        }

        public void GetAllEventItems(string lastSyncTime, out GenericEvent[] googleEventsArray,ref string calendarName)
        {
            

            // Both the sync time and the calendar name go to CalendarHelper, and the same sync
            // time is then used to classify each entry.
            List<Calendar> gAllCal = CalendarHelper.GetAllEvents(_service, lastSyncTime,calendarName);


            FillGoogleEventStruct(ref lastSyncTime, out googleEventsArray, ref gAllCal);

        }

       

        public void GetRecurrentExEvents(ref string lastSyncTime, out GenericEvent[] googleEventsArray)
        {
            // Exception events come from a separate helper query but are classified by the same
            // routine.
            List<Calendar> gAllCal = CalendarHelper.GetRecurrentExEvents(ref _service, ref lastSyncTime);

            FillGoogleEventStruct(ref lastSyncTime, out googleEventsArray, ref gAllCal);
        }

        #region FillGoogleEventStruct

        private void FillGoogleEventStruct(ref string lastSyncTime, out GenericEvent[] googleEventsArray, ref List<Calendar> gAllCal)
        {

            //Get array of Generic Event
            List<GenericEvent> googleGenericArrayList = new List<GenericEvent>();
            

            foreach (Calendar cal in gAllCal)
            {
                #region Iterate through all events

                //Get event list for this calendar
                IEnumerable<EventEntry> gEventList = cal.events;

                // With no sync time, initialDate stays DateTime.MinValue; a non-empty value is
                // parsed under the current culture and throws if it cannot be read.
                DateTime initialDate = DateTime.MinValue;
                if (!string.IsNullOrEmpty(lastSyncTime))
                {
                    initialDate = Convert.ToDateTime(lastSyncTime);
                }

                foreach (EventEntry gEvent in gEventList)
                {
                    GenericEvent genericEvent = new GenericEvent();

                    //Fill common fields
                    CreateGenericEvent(ref genericEvent, gEvent);

                    //Calendar information
                    string calendarName = cal.calendarName;

                    genericEvent.CalendarFeedString = cal.calendarFeedString;
                    genericEvent.CalendarName = calendarName;
                    genericEvent.IsPrimaryCalendarEvent =
                    isPrimaryCalendar(ref genericEvent.CalendarFeedString, _service.Credentials.Username);

                    //Google Event type
                    bool addEvent = false;
                    // The checks run in order: cancellation wins, then a missing EventID or
                    // missing sync time makes the event New, and only after that is Updated
                    // decided by time. Example: with a sync time of 10:00 and an EventID present,
                    // an entry updated at 10:00 is Updated, while one updated at 09:59 is left
                    // out.
                    if (gEvent.Status.Value.Contains("http://schemas.google.com/g/2005#event.canceled"))
                    {
                        genericEvent.EType = EventType.Deleted;
                        addEvent = true;
                    }
                    else if (string.IsNullOrEmpty(genericEvent.EventID) || string.IsNullOrEmpty(lastSyncTime))
                    {
                        genericEvent.EType = EventType.New;
                        addEvent = true;
                    }
                    else if (!string.IsNullOrEmpty(lastSyncTime) && (initialDate <= gEvent.Updated))
                    {
                        genericEvent.EType = EventType.Updated;
                        addEvent = true;
                    }


                    // Looks only at events already collected from this and earlier calendars, and
                    // skips those with no EventID, so entries without one never merge.
                    IEnumerable<GenericEvent> genericEventLookUp = googleGenericArrayList.Where(
                        e => !string.IsNullOrEmpty(e.EventID) && e.EventID == genericEvent.EventID
                    );

                    //Modify recurrence
                    if (genericEventLookUp.Count() > 0)
                    {
                        // If several match, the most recently added one is used.
                        GenericEvent genericEventRecurrence = genericEventLookUp.ElementAt(genericEventLookUp.Count() - 1);

                        if (genericEvent.IsRecurrence)
                        {

                            // List.Remove uses GenericEvent.Equals, so it drops the first list
                            // item equal to this one in title, contents, location, start and end.
                            googleGenericArrayList.Remove(genericEventRecurrence);

                            DateTime startPrev = Convert.ToDateTime(genericEventRecurrence.Recurrence._PatternStartDate);
                            DateTime startCur = Convert.ToDateTime(genericEvent.Recurrence._PatternStartDate);
                            // Both pattern end dates are moved one hour earlier before the
                            // previous event is re-added.
                            getNewEndDate(ref genericEvent);
                            getNewEndDate(ref genericEventRecurrence);
                            // Whichever pattern starts later is marked New, unless it is already
                            // Deleted. Example: if the previous event starts at 09:00 and the
                            // current one at 08:00, the previous one becomes New; with equal
                            // starts, the current one becomes New.
                            if (startPrev > startCur)
                            {
                                if (genericEventRecurrence.EType != EventType.Deleted)
                                {
                                    genericEventRecurrence.EType = EventType.New;
                                }
                            }
                            else
                            {
                                if (genericEvent.EType != EventType.Deleted)
                                {
                                    genericEvent.EType = EventType.New;
                                }
                            }

                            // The previous event goes back at the end of the list; the current one
                            // is appended after it only if addEvent is set.
                            googleGenericArrayList.Add(genericEventRecurrence);
                        }
                    }

                    // If addEvent is false, the changes the merge made to this local copy are
                    // discarded with it.
                    if (addEvent)
                    {
                        googleGenericArrayList.Add(genericEvent);
                    }

                }
                #endregion
            }


            // Result order: all Deleted events first, then the rest, each group keeping its list
            // order.
            List<GenericEvent> deletedEvents =
            googleGenericArrayList.Where(
                     e => e.EType == EventType.Deleted).ToList();


            IEnumerable<GenericEvent> otherEvents =
                googleGenericArrayList.Where(
                        e => e.EType != EventType.Deleted);

            deletedEvents.AddRange(otherEvents);
            googleEventsArray = deletedEvents.ToArray();

        }

        private void getNewEndDate(ref GenericEvent gEvent)
        {
            // Works through ref, so the caller sees the change. Example: a pattern end of 18:00
            // becomes 17:00 and is rewritten in the "G" format; a null or empty end is left
            // unchanged.
            if (!string.IsNullOrEmpty(gEvent.Recurrence._PatternEndDate))
            {
                DateTime endDate = Convert.ToDateTime(gEvent.Recurrence._PatternEndDate);
                TimeSpan deltaTime = new TimeSpan(1, 0, 0);
                endDate = endDate.Subtract(deltaTime);
                gEvent.Recurrence._PatternEndDate = string.Format("{0:G}", endDate);
            }

        }
        private bool isPrimaryCalendar(ref string calendarFeedString,string username)
        {
            // Example: name@domain becomes name%40domain, which must equal the whole feed string
            // in a case-sensitive comparison.
            string gmailUserName =  username.Replace("@", "%40");
            if (string.Compare(gmailUserName, calendarFeedString, false) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void CreateGenericEvent(ref GenericEvent genericEvent, EventEntry googleEvent)
        {

            genericEvent.Title = googleEvent.Title.Text;

            genericEvent.Contents = googleEvent.Content.Content;

            // First throws InvalidOperationException when the entry has no location, so every
            // entry read here must carry at least one.
            genericEvent.Location = googleEvent.Locations.First().ValueString;

            genericEvent.CreationTime = googleEvent.Published.ToString();

            //google event id
            genericEvent.GCalEventId = googleEvent.EventId;

            genericEvent.LastModificationTime = string.Format("{0:G}", googleEvent.Updated);

            //outlook event id
            fillOutlookEventId(ref genericEvent, googleEvent);



            //Some events don't show any times
            if (googleEvent.Times.Count > 0)
            {
                // Only the first time span is used. Example: 09:00 to 10:30 gives a Duration of
                // 90; Duration() makes the span positive even if the end precedes the start.
                genericEvent.StartTime = string.Format("{0:G}", googleEvent.Times.First().StartTime);
                genericEvent.EndTime = string.Format("{0:G}", googleEvent.Times.First().EndTime);
                TimeSpan duration = googleEvent.Times.First().EndTime - googleEvent.Times.First().StartTime;
                TimeSpan diffTime = duration.Duration();
                genericEvent.Duration = Convert.ToInt32(diffTime.TotalMinutes);
            }

            // A recurring entry takes its start, end and duration from the parsed recurrence
            // instead, overriding the values set above.
            if (googleEvent.Recurrence != null)
            {
                genericEvent.Recurrence = new RecurrenceEvent(googleEvent.Recurrence.Value);
                genericEvent.StartTime = genericEvent.Recurrence._StartTime;
                genericEvent.EndTime = genericEvent.Recurrence._EndTime;
                genericEvent.IsRecurrence = true;

                TimeSpan diff = Convert.ToDateTime(genericEvent.EndTime) - Convert.ToDateTime(genericEvent.StartTime);
                TimeSpan duration = diff.Duration();
                genericEvent.Duration = Convert.ToInt32(duration.TotalMinutes);

            }



            if (googleEvent.Reminder != null)
            {
                genericEvent.EventReminder = new Reminder(googleEvent.Reminder.Days,
                                                     googleEvent.Reminder.Hours,
                                                     googleEvent.Reminder.Minutes,
                                                     ReminderMethod.all);
            }

            // An entry with no times and no recurrence keeps Duration 0 and is marked all-day,
            // unless fillOutlookEventId found a When extension.
            if (genericEvent.Duration == 24 * 60 || genericEvent.Duration == 0)
            {
                genericEvent.AllDay = true;

            }

           



            // OriginalEvent marks an exception to a recurring series. Its EventID is taken from
            // the series' original entry; if that lookup fails for any reason, the event keeps the
            // id read from itself.
            if (googleEvent.OriginalEvent != null)
            {

                try
                {
                    EventEntry gEntry = CalendarHelper.getGoogleEntry(ref _service,
                                                                      googleEvent.OriginalEvent.IdOriginal);
                    // This also rewrites Duration if the original entry has a When extension, but
                    // AllDay has already been decided above.
                    fillOutlookEventId(ref genericEvent, gEntry);
                }
                catch (Exception)
                {

                }

                // Uses the AllDay flag set above, so all-day exceptions get a date-only string.
                if (genericEvent.AllDay)
                {
                    genericEvent.OriginalStartTime = string.Format("{0:d}", googleEvent.OriginalEvent.OriginalStartTime.StartTime);
                }
                else
                {
                    genericEvent.OriginalStartTime = googleEvent.OriginalEvent.OriginalStartTime.StartTime.ToString();
                }



            }


        }

        private void fillOutlookEventId(ref GenericEvent genericEvent,
                                         EventEntry googleEvent)
        {
            // Scans the extension elements in order. Each When seen before the first extended
            // property updates Duration, and the first extended property of any name supplies
            // EventID and ends the scan. An entry without one leaves EventID as it was.
            foreach (IExtensionElementFactory element in googleEvent.ExtensionElements)
            {

                var node = element as Google.GData.Extensions.ExtendedProperty;

                var time = element as When;

                if (time != null)
                {
                    TimeSpan diff = time.EndTime - time.StartTime;
                    TimeSpan duration = diff.Duration();
                    genericEvent.Duration = Convert.ToInt32(duration.TotalMinutes);
                }

                if (node != null)
                {
                    //outlook event id 
                    genericEvent.EventID = node.Value;
                    break;
                }
            }
        }

        #endregion 

        public void WriteItems(GenericEvent item)
        {
            CalendarHelper.AddEvent(_service, item);
        }

        public void DeleteEvent(ref string eventID)
        {
            CalendarHelper.DeleteEvent(_service, eventID, ref _events);
        }

        public void EditEvent(ref GenericEvent entry)
        {
            CalendarHelper.EditEvent(_service, entry, ref _events);
        }

        public void AddRecurrentExpection(ref GenericEvent googelExEvent)
        {
            CalendarHelper.AddRecurrentExpection(ref _service, ref googelExEvent, ref _events);

        }


        /// <summary>
        /// 1 when the constructor finished or got a null service, 0 when it threw.
        /// </summary>
        public int IsValidUser { get; set; }


        public void getAllCalendars(out CalendarDetails[] calNames)
        {
            CalendarHelper.getAllCalendars(ref _service, out calNames);
        }


        public void createCalendars(ref List<CalendarDetails> olCals)
        {
            string feedString;
            // Each calendar is created on its own and its feed string is discarded; an exception
            // stops the loop and leaves the later calendars unprocessed.
            foreach (CalendarDetails cal in olCals)
            {
                CalendarHelper.createCalendar(ref _service, cal, out feedString);
            }


        }

        public void createCalendar(ref CalendarDetails olCal, out string feedString)
        {
            CalendarHelper.createCalendar(ref _service, olCal, out feedString);
        }

        public void deleteCalendar(ref CalendarDetails calendar)
        {
            CalendarHelper.deleteCalendar(ref _service, calendar);
        }


        public void updateCalendar(ref CalendarDetails olCal)
        {
            CalendarHelper.updateCalendar(ref _service, ref olCal);
        }
    }
}
