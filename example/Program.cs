using System;
using GCalenderSync;
using Google.GData.Calendar;

/// <summary>
/// Does a COM caller's part: signs in, creates a calendar and an event in it, then reads the
/// events back. The account lives on the in-memory stand-in server of stubs/.
/// </summary>
public static class Program
{
    public static void Main()
    {
        CalendarService.AddAccount("someone@example.com", "secret");

        IGCalenderSync sync = new GCalenderSyncHelper();
        int validUser;
        sync.SetCredentials("someone@example.com", "secret", out validUser);
        Console.WriteLine("Signed in: " + validUser);

        CalendarDetails calendar = new CalendarDetails { CalName = "Work", CalDescription = "Office meetings", CalId = "" };
        string feedString;
        sync.createCalendar(calendar, out feedString);

        DateTime start = DateTime.Today.AddDays(1).AddHours(10);
        GenericEvent meeting = new GenericEvent
        {
            Title = "Team meeting",
            Contents = "Weekly planning",
            Location = "Room 4",
            StartTime = start.ToString("G"),
            EndTime = start.AddHours(1).ToString("G"),
            Duration = 60,
            EventID = "OL-0001",
            EventReminder = new Reminder(0, 0, 15, ReminderMethod.email),
            CalendarFeedString = feedString
        };
        sync.CreateEvent(meeting);

        sync.SetCredentials("someone@example.com", "secret", out validUser);
        GenericEvent[] events;
        sync.GetAllEvents("", out events);
        foreach (GenericEvent item in events)
        {
            Console.WriteLine("{0} | {1} | {2} | {3}", item.Title, item.StartTime, item.EndTime, item.EType);
        }
    }
}
