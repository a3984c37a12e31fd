/*
 * Gives the rest of the program one object for Google calendar sync. The constructor builds a
 * SyncManager, gives it a GoogleEventsSyncDataSource made from the user name and password, and
 * copies that source's IsValidUser. Every other method passes its arguments straight to that
 * manager, so all event and calendar work runs through it.
 */
namespace GCalenderSync
{
    using System.Collections.Generic;

    public class SyncService
    {
        
        /// <summary>
        /// Copied once in the constructor; later changes on the data source do not show up here.
        /// </summary>
        public int IsValidUser { get; set; }

        public void GetAllEvents(ref string lastsyncTime, out GenericEvent[] googleEvents, ref string calendarName)
        {
            eventManager.GetAllEvents(lastsyncTime, out googleEvents, ref calendarName);
        }

        public void GetRecurrentExEvents(ref string lastsyncTime, out GenericEvent[] googleEvents)
        {
            eventManager.GetRecurrentExEvents(ref lastsyncTime, out googleEvents);
        }

        #region Create Event
        /// <summary>
        /// Create a Google Event
        /// </summary>
        /// <param name="genericEvent"></param>
        public void CreateEvent(ref GenericEvent genericEvent)
        {
            eventManager.CreateEvent(ref genericEvent);
        }
        #endregion

        /// <summary>
        /// The field initializer runs before the constructor body, so eventManager already exists
        /// when the constructor sets its Name and Source1.
        /// </summary>
        SyncManager eventManager = new SyncManager();

        public SyncService(ref string userName, ref string passowrd)
        {
            eventManager.Name = "..Event Synchronizer";
            eventManager.Source1 = new GoogleEventsSyncDataSource(ref userName, ref passowrd);
            // Read only after Source1 is assigned on the line above, since the value comes from
            // that source.
            IsValidUser = eventManager.Source1.IsValidUser;
        }

        #region Delete Event
        /// <summary>
        /// Delete a Google Event
        /// </summary>
        /// <param name="eventID"></param>
        public void DeleteEvent(ref string eventID)
        {
            eventManager.DeleteEvent(ref eventID);
        }
        #endregion

        #region Edit Event
        /// <summary>
        /// Edit a Google Event
        /// </summary>
        /// <param name="entry"></param>
        public void EditEvent(ref GenericEvent entry)
        {
            eventManager.EditEvent(ref entry);
        }
        #endregion


        internal void AddRecurrentExpection(ref GenericEvent googelExEvent)
        {
            eventManager.AddRecurrentExpection(ref googelExEvent);
        }

        internal void getAllCalendars(out CalendarDetails[] calendars)
        {
            eventManager.getAllCalendars(out calendars);
        }

        internal void createCalendars(ref List<CalendarDetails> olCals)
        {
            // Passes the whole list in one call, unlike createCalendar, which handles one calendar
            // and returns its feed string.
            eventManager.createCalendars(ref olCals);
        }

        internal void createCalendar(ref CalendarDetails olCal,out string feedString)
        {
            eventManager.createCalendar(ref olCal, out feedString);
        }

        internal void deleteCalendar(ref CalendarDetails calendar)
        {
            eventManager.deleteCalendar(ref calendar);
        }

        internal void updateCalendar(ref CalendarDetails olCal)
        {
            eventManager.updateCalendar(ref olCal);
        }
    }
}
