// Stand-in for the Google.GData.Extensions namespace of Google's GData .NET client library: only
// the members that GCalenderSync calls, written from its callers.
using System;
using Google.GData.Client;

namespace Google.GData.Extensions
{
    /// <summary>
    /// An event's start and end; AllDay marks a whole-day event.
    /// </summary>
    public class When : ExtensionElement
    {
        public When(DateTime start, DateTime end)
        {
            StartTime = start;
            EndTime = end;
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool AllDay { get; set; }
    }

    public class Where : ExtensionElement
    {
        public string ValueString { get; set; }
    }

    public class Reminder : ExtensionElement
    {
        public enum ReminderMethod
        {
            all,
            email
        }

        public ReminderMethod Method { get; set; }
        public int Days { get; set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
    }

    /// <summary>
    /// A named value kept with an event.
    /// </summary>
    public class ExtendedProperty : ExtensionElement
    {
        public ExtendedProperty(string value)
        {
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The iCalendar lines (DTSTART, DTEND, RRULE) of a repeating event.
    /// </summary>
    public class Recurrence : ExtensionElement
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// Set on one occurrence of a repeating event: the series' id and the occurrence's original
    /// times.
    /// </summary>
    public class OriginalEvent : ExtensionElement
    {
        public string IdOriginal { get; set; }
        public When OriginalStartTime { get; set; }

        internal override ExtensionElement Copy()
        {
            OriginalEvent copy = (OriginalEvent)base.Copy();
            copy.OriginalStartTime = (When)OriginalStartTime.Copy();
            return copy;
        }
    }
}
