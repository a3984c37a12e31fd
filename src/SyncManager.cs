/*
 * Routes event and calendar operations to the single data source held in Source1, which must be
 * set before any call. The class adds no logic of its own, apart from catching and rethrowing
 * errors from the two read calls.
 */
using System;
using System.Collections.Generic;

namespace GCalenderSync
{
    /// <summary>
    /// Performs syncing of an "entity" between two ISyncDataSource instances.
    /// </summary>
    public class SyncManager
    {
        /// <summary>
        /// Name - just for identification
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Null until it is set, and every method dereferences it.
        /// </summary>
        public ISyncDataSource Source1 { get; set; }

        public void GetAllEvents(string lastSyncTime, out GenericEvent[] googleEvents, ref string calendarName)
        {
            try
            {
                // The caught exception is thrown again, so callers see the data source's own
                // exception type; googleEvents is assigned only when the call returns normally.
                Source1.GetAllEventItems(lastSyncTime,out googleEvents,ref calendarName);
            }
            catch (Exception ex)
            {
               
                    throw ex;
            }

            

        }
      

        public void GetRecurrentExEvents(ref string lastSyncTime, out GenericEvent[] googleEvents)
        {
            try
            {
                Source1.GetRecurrentExEvents(ref lastSyncTime, out googleEvents);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public void CreateEvent(ref GenericEvent genericEvent)
        {
            // WriteItems receives a value copy of the event, so nothing the source changes reaches
            // the caller's ref argument.
            Source1.WriteItems(genericEvent);
        }

        public void DeleteEvent(ref string eventID)
        {
            Source1.DeleteEvent(ref eventID);
        }

        public void EditEvent(ref GenericEvent entry)
        {
            Source1.EditEvent(ref entry);
        }

        internal void AddRecurrentExpection(ref GenericEvent googelExEvents)
        {
            Source1.AddRecurrentExpection(ref googelExEvents);
        }

        internal void getAllCalendars(out CalendarDetails[] calendars)
        {
            Source1.getAllCalendars(out calendars);
        }

        internal void createCalendars(ref List<CalendarDetails> olCals)
        {
            Source1.createCalendars(ref olCals);
        }

        internal void createCalendar(ref CalendarDetails olCal, out string feedString)
        {
            Source1.createCalendar(ref olCal, out feedString);
        }



        internal void deleteCalendar(ref CalendarDetails calendar)
        {
            Source1.deleteCalendar(ref calendar);
        }



        internal void updateCalendar(ref CalendarDetails olCal)
        {
            Source1.updateCalendar(ref  olCal);
        }
    }
}
