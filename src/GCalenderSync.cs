/*
 * Converts iCalendar-style recurrence text (DTSTART, DTEND and RRULE lines) to and from the fields
 * of RecurrenceEvent, and declares the COM-visible structs, enums and interfaces of a calendar
 * sync component. The RecurrenceEvent constructor splits the text into lines and reads start and
 * end dates through GetDate and ConvertToDateFormat. It then breaks the RRULE line into parts that
 * set frequency, end, count, interval, month day and weekday flags, and GetInstance turns an
 * ordinal weekday such as 2TU into an instance number and an Nth recurrence type. ConstructValue
 * goes the other way, writing the fields back as rule text into _RecurrentValue. Dates pass
 * between the two directions as current-culture "G" text, so both must run under the same culture.
 */
using Google.GData.Calendar;
using Google.GData.Client;
using Google.GData.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace GCalenderSync
{
    /// <summary>
    /// Carries one recurrence pattern across the COM boundary with its strings marshaled as BSTRs;
    /// _RecurrentValue holds the rule text, either as given to the constructor or as written by
    /// ConstructValue.
    /// </summary>
    [ComVisible(true)]
    public struct RecurrenceEvent
    {
        [MarshalAs(UnmanagedType.BStr)]
        private const string BYMONTHDAY = "BYMONTHDAY=";
        [MarshalAs(UnmanagedType.BStr)]
        private const string dateStartString = "DATE:";

        [MarshalAs(UnmanagedType.BStr)]
        private const string DTSTART = "DTSTART";
        [MarshalAs(UnmanagedType.BStr)]
        private const string DTEND = "DTEND";
        [MarshalAs(UnmanagedType.BStr)]
        private const string RRULE = "RRULE";
        [MarshalAs(UnmanagedType.BStr)]
        private const string FREQ = "RRULE:FREQ=";
        [MarshalAs(UnmanagedType.BStr)]
        private const string WEEKLY = "WEEKLY";
        [MarshalAs(UnmanagedType.BStr)]
        private const string MONTHLY = "MONTHLY";
        [MarshalAs(UnmanagedType.BStr)]
        private const string DAILY = "DAILY";
        [MarshalAs(UnmanagedType.BStr)]
        private const string YEARLY = "YEARLY";
        [MarshalAs(UnmanagedType.BStr)]
        private const string UNTIL = "UNTIL=";
        [MarshalAs(UnmanagedType.BStr)]
        private const string COUNT = "COUNT=";
        [MarshalAs(UnmanagedType.BStr)]
        private const string BYDAY = "BYDAY=";
        [MarshalAs(UnmanagedType.BStr)]
        private const string BEGIN = "BEGIN:";
        [MarshalAs(UnmanagedType.BStr)]
        private const string INTERVAL = "INTERVAL=";

        /// <summary>
        /// Start and end lines are always written with this fixed zone id and VALUE=DATETIME, and
        /// ConstructValue puts the start and end times after them unconverted.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        private const string STARTTIMEZONE = "DTSTART;TZID=Asia/Calcutta;VALUE=DATETIME:";
        private const string ENDTIMEZONE = "DTEND;TZID=Asia/Calcutta;VALUE=DATETIME:";

        /// <summary>
        /// Start of the pattern as current-culture "G" text; the parser sets _StartTime to the same
        /// value.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string _PatternStartDate;

        /// <summary>
        /// Set from UNTIL when parsing; ConstructValue writes it as UNTIL only when _Occurrences is
        /// not positive.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string _PatternEndDate;

        /// <summary>
        /// _StartTime and _EndTime must be text Convert.ToDateTime can read, because ConstructValue
        /// converts both before building anything, and the empty default throws there.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string _StartTime;

        [MarshalAs(UnmanagedType.BStr)]
        public string _EndTime;

        /// <summary>
        /// Day codes as text, such as "TU" or "MO,WE"; ConstructValue rebuilds it from
        /// _eDaysOfweekMaask, so when writing the flags are what count.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string _DayOfWeekMask;

        [MarshalAs(UnmanagedType.BStr)]
        public string _RecurrentValue;

        /// <summary>
        /// Written as INTERVAL only when above 1; a non-numeric INTERVAL part parses to 0.
        /// </summary>
        public int _Interval;

        /// <summary>
        /// A positive value is written as COUNT and takes precedence over any pattern end date.
        /// </summary>
        public int _Occurrences;

        public GCRecurrenceType _RecurrenceType;

        /// <summary>
        /// Bit flags gathered from BYDAY; zero means no days were given.
        /// </summary>
        public GCDaysOfWeek _eDaysOfweekMaask;

        public int _DayOfMonth;

        /// <summary>
        /// Month (1 to 12) of the parsed DTSTART.
        /// </summary>
        public int _MonthOfYear;

        public int _RecurreneId;
        
        /// <summary>
        /// Ordinal from an entry like 2TU or -1SU, written in front of the day codes for the Nth
        /// types.
        /// </summary>
        public int _Instance;

        /// <summary>
        /// Starts true and becomes false only when UNTIL is parsed; a COUNT leaves it true, and
        /// ConstructValue does not read it.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool _NoEndDate;

        /// <summary>
        /// Builds CRLF-joined start, end and rule lines from the fields. For example, a weekly
        /// event starting 2024-01-15 09:30 with MO and WE flags, interval 2 and 10 occurrences
        /// gives a DTSTART line ending 20240115T093000, the DTEND line, and
        /// RRULE:FREQ=WEEKLY;COUNT=10;INTERVAL=2;BYDAY=MO,WE.
        /// </summary>
        public void ConstructValue()
        {
            DateTime startTimeInSameTimeZone = Convert.ToDateTime(_StartTime);
            DateTime endTimeInSameTimeZone = Convert.ToDateTime(_EndTime);

            // The "g" format of a flags value lists the set names joined by ", ", so MO|WE gives
            // "MO, WE" and then "MO,WE"; a zero value formats as "0".
            _DayOfWeekMask = Enum.Format(typeof(GCDaysOfWeek), _eDaysOfweekMaask, "g").Replace(" ", "");
            // The sortable "s" format gives 2024-01-15T09:30:00, and removing dashes and colons
            // leaves the compact 20240115T093000.
            string startTime = string.Format("{0:s}", startTimeInSameTimeZone).Replace("-", "").Replace(":", "");
            string endTime = string.Format("{0:s}", endTimeInSameTimeZone).Replace("-", "").Replace(":", "");

            StringBuilder builder = new StringBuilder();
            builder.Append(STARTTIMEZONE + startTime);
            builder.Append("\r\n" + ENDTIMEZONE + endTime);
            builder.Append("\r\n" + RRULE + ":" + "FREQ=");

            // DAILY is kept for any type the switch does not list.
            string recurrenceValue = DAILY;

            switch (_RecurrenceType)
            {
                case GCRecurrenceType.gcRecursDaily:
                    recurrenceValue = DAILY;
                    break;
                case GCRecurrenceType.gcRecursMonthly:
                    recurrenceValue = MONTHLY;
                    break;
                // Both Nth types share their base frequency; the ordinal goes into BYDAY further
                // down.
                case GCRecurrenceType.gcRecursMonthNth:
                    recurrenceValue = MONTHLY;
                    break;
                case GCRecurrenceType.gcRecursWeekly:
                    recurrenceValue = WEEKLY;
                    break;
                case GCRecurrenceType.olRecursYearly:
                    recurrenceValue = YEARLY;
                    break;
                case GCRecurrenceType.gcRecursYearNth:
                    recurrenceValue = YEARLY;
                    break;
                default:
                    break;
            }

            builder.Append(recurrenceValue);

            // COUNT is checked first, so when both are set only COUNT is written.
            if (_Occurrences > 0)
            {
                builder.Append(";" + COUNT + _Occurrences);
            }
            else if (string.IsNullOrEmpty(_PatternEndDate) == false)
            {
                // Written in the same compact form as the start and end times.
                string endDate = string.Format("{0:s}", Convert.ToDateTime(_PatternEndDate)).Replace("-", "").Replace(":", "");
                builder.Append(";" + UNTIL + endDate);
            }

            // An interval of 1 is the rule's default, so it is not written.
            if (_Interval > 1)
            {
                builder.Append(";" + INTERVAL + _Interval);
            }

            switch (_RecurrenceType)
            {
                case GCRecurrenceType.gcRecursMonthly:
                    builder.Append(";" + BYMONTHDAY + _DayOfMonth);
                    break;
                case GCRecurrenceType.gcRecursWeekly:
                    // With no days the rule repeats on the start's weekday, and BYDAY is left out.
                    if (_eDaysOfweekMaask != 0)
                    {
                        builder.Append(";" + BYDAY + _DayOfWeekMask);
                    }
                    break;
                case GCRecurrenceType.gcRecursMonthNth:
                    // The ordinal is put before the day codes, e.g. _Instance 2 and TU give
                    // BYDAY=2TU; with a list like MO,WE only the first day carries the number.
                    builder.Append(";" + BYDAY + _Instance + _DayOfWeekMask);
                    break;
                case GCRecurrenceType.gcRecursYearNth:
                    builder.Append(";" + BYDAY + _Instance + _DayOfWeekMask);
                    break;
                default:
                    break;
            }

            _RecurrentValue = builder.ToString();
        }

        /// <summary>
        /// Every field is assigned before ParseRecurrenceEvent because a struct constructor may not
        /// call an instance method until all fields are set. Null or empty text keeps the defaults:
        /// daily, interval 1, no count, no end date.
        /// </summary>
        public RecurrenceEvent(string eventDetails)
        {
            _PatternStartDate = "";
            _PatternEndDate = "";
            _StartTime = "";
            _EndTime = "";

            _DayOfWeekMask = null;
            _RecurrenceType = GCRecurrenceType.gcRecursDaily;
            _NoEndDate = true;
            _RecurrentValue = eventDetails;
            _Interval = 1;
            _Occurrences = 0;
            _eDaysOfweekMaask = 0;
            _DayOfMonth = 0;
            _MonthOfYear = 0;
            _RecurreneId = -1;
            _Instance = 0;
            if (string.IsNullOrEmpty(eventDetails) == false)
            {
                ParseRecurrenceEvent(ref eventDetails);
            }
        }

        /// <summary>
        /// Each line is matched by its prefix, DTSTART before DTEND before RRULE. Splitting on CR
        /// and LF separately leaves an empty entry for every CRLF pair, and those are skipped.
        /// </summary>
        private void ParseRecurrenceEvent(ref string eventDetails)
        {
            char[] delimiters = new char[] { '\n', '\r' };
            char[] semicolonChar = new[] { ';' };

            string recurrenceType = "";

            string[] eventLines = eventDetails.Split(delimiters);
            foreach (string eventLine in eventLines)
            {
                if (!string.IsNullOrEmpty(eventLine))
                {
                    // Parsing stops at the first BEGIN: line, so nothing from there on, such as a
                    // time zone block, is read.
                    if (eventLine.StartsWith(RecurrenceEvent.BEGIN))
                    {
                        return;
                    }

                    if (eventLine.StartsWith(RecurrenceEvent.DTSTART))
                    {
                        string startDateValue = GetDate(eventLine);
                        _PatternStartDate = ConvertToDateFormat(startDateValue);
                        _StartTime = _PatternStartDate;
                        // Reads the "G" text back with the current culture, the culture
                        // ConvertToDateFormat wrote it in.
                        _MonthOfYear = Convert.ToDateTime(_PatternStartDate).Month;
                    }
                    else if (eventLine.StartsWith(RecurrenceEvent.DTEND))
                    {
                        string endDate = GetDate(eventLine);
                        _EndTime = ConvertToDateFormat(endDate);
                    }
                    else if (eventLine.StartsWith(RecurrenceEvent.RRULE))
                    {
                        // The first part keeps the RRULE: prefix, which is why FREQ is matched as
                        // RRULE:FREQ=; the frequency is found only in the first part, and the
                        // other keys only in later parts.
                        string[] rruleValues = eventLine.Split(semicolonChar);

                        foreach (string rulePart in rruleValues)
                        {
                            if (rulePart.StartsWith(RecurrenceEvent.FREQ))
                            {
                                recurrenceType = GetValue(rulePart, RecurrenceEvent.FREQ);

                                // An unrecognised frequency leaves the type unchanged, daily by
                                // default.
                                if (recurrenceType.Equals(RecurrenceEvent.WEEKLY))
                                {
                                    _RecurrenceType = GCRecurrenceType.gcRecursWeekly;
                                }
                                else if (recurrenceType.Equals(RecurrenceEvent.MONTHLY))
                                {
                                    _RecurrenceType = GCRecurrenceType.gcRecursMonthly;
                                }
                                else if (recurrenceType.Equals(RecurrenceEvent.DAILY))
                                {
                                    _RecurrenceType = GCRecurrenceType.gcRecursDaily;
                                }
                                else if (recurrenceType.Equals(RecurrenceEvent.YEARLY))
                                {
                                    _RecurrenceType = GCRecurrenceType.olRecursYearly;
                                }
                            }
                            else if (rulePart.StartsWith(RecurrenceEvent.UNTIL))
                            {
                                _NoEndDate = false;
                                string endDate = GetValue(rulePart, RecurrenceEvent.UNTIL);
                                _PatternEndDate = ConvertToDateFormat(endDate);
                            }
                            else if (rulePart.StartsWith(RecurrenceEvent.COUNT))
                            {
                                string count = GetValue(rulePart, RecurrenceEvent.COUNT);
                                int occurences;
                                // A value that does not parse gives 0, which ConstructValue treats
                                // as no count.
                                Int32.TryParse(count, out occurences);
                                _Occurrences = occurences;
                            }
                            else if (rulePart.StartsWith(RecurrenceEvent.BYDAY))
                            {
                                //BYDAY=2TU
                                _DayOfWeekMask = GetValue(rulePart, RecurrenceEvent.BYDAY);
                                // Anything longer than one two-letter code goes to GetInstance.
                                // FREQ has already been read from the first part, so the type
                                // switch there sees the frequency.
                                if (_DayOfWeekMask.Length > 2)
                                {
                                    GetInstance(ref _DayOfWeekMask);
                                }
                                // Each code found adds its bit, e.g. MO,WE gives 0x2 | 0x8 = 0xA;
                                // bits from an earlier BYDAY part are kept.
                                if (_DayOfWeekMask.Contains("SU"))
                                {
                                    _eDaysOfweekMaask = _eDaysOfweekMaask | GCDaysOfWeek.SU;
                                }
                                if (_DayOfWeekMask.Contains("MO"))
                                {
                                    _eDaysOfweekMaask = _eDaysOfweekMaask | GCDaysOfWeek.MO;
                                }
                                if (_DayOfWeekMask.Contains("TU"))
                                {
                                    _eDaysOfweekMaask = _eDaysOfweekMaask | GCDaysOfWeek.TU;
                                }
                                if (_DayOfWeekMask.Contains("WE"))
                                {
                                    _eDaysOfweekMaask = _eDaysOfweekMaask | GCDaysOfWeek.WE;
                                }
                                if (_DayOfWeekMask.Contains("TH"))
                                {
                                    _eDaysOfweekMaask = _eDaysOfweekMaask | GCDaysOfWeek.TH;
                                }
                                if (_DayOfWeekMask.Contains("FR"))
                                {
                                    _eDaysOfweekMaask = _eDaysOfweekMaask | GCDaysOfWeek.FR;
                                }
                                if (_DayOfWeekMask.Contains("SA"))
                                {
                                    _eDaysOfweekMaask = _eDaysOfweekMaask | GCDaysOfWeek.SA;
                                }

                            }
                            else if (rulePart.StartsWith(RecurrenceEvent.INTERVAL))
                            {
                                string intervalValue = GetValue(rulePart, RecurrenceEvent.INTERVAL);
                                int interval;
                                // An unparseable interval gives 0, which ConstructValue leaves out
                                // just as it does 1.
                                Int32.TryParse(intervalValue, out interval);
                                _Interval = interval;
                            }
                            else if (rulePart.StartsWith(RecurrenceEvent.BYMONTHDAY))
                            {
                                string dayOfMonthValue = GetValue(rulePart, RecurrenceEvent.BYMONTHDAY);
                                int dayOfMonth;
                                Int32.TryParse(dayOfMonthValue, out dayOfMonth);
                                _DayOfMonth = dayOfMonth; 
                            }
                        }

                    }
                }
            }
        }


        /// <summary>
        /// The parameter has the field's name and the caller passes the field by ref, so the
        /// assignment below changes _DayOfWeekMask itself.
        /// </summary>
        private void GetInstance(ref string _DayOfWeekMask)
        {
            // A single entry like "2TU" or "-1SU" has no comma, so all but its last two characters
            // become _Instance (2 or -1) and the mask becomes the day ("TU" or "SU"). Lists such as
            // "MO,WE" are left whole and no instance is taken.
            if (_DayOfWeekMask.Length > 2 && _DayOfWeekMask.Contains(",") == false)
            {
                int instanceNumber;
                Int32.TryParse(_DayOfWeekMask.Substring(0, _DayOfWeekMask.Length - 2), out instanceNumber);
                _Instance = instanceNumber;
                _DayOfWeekMask = _DayOfWeekMask.Remove(0, _DayOfWeekMask.Length - 2);
                // Only monthly and yearly types have an Nth form: FREQ=MONTHLY;BYDAY=2TU becomes
                // gcRecursMonthNth, while weekly and daily keep their type with _Instance set.
                if (_RecurrenceType == GCRecurrenceType.gcRecursMonthly)
                {
                    _RecurrenceType = GCRecurrenceType.gcRecursMonthNth;
                }
                else if (_RecurrenceType == GCRecurrenceType.olRecursYearly)
                {
                    _RecurrenceType = GCRecurrenceType.gcRecursYearNth;
                }
            }
        }

        /// <summary>
        /// Returns everything after the last colon, so DTSTART;TZID=X:20240115T093000 gives
        /// 20240115T093000 and parameters before it are dropped; a line with no colon is returned
        /// whole.
        /// </summary>
        private string GetDate(string line)
        {
            int startIndex = line.LastIndexOf(":");
            string date = line.Substring(startIndex + 1, line.Length - startIndex - 1);
            return date;
        }

        /// <summary>
        /// Returns the text after the first occurrence of the key, e.g. COUNT=10 gives 10; each
        /// part was already split on semicolons, so the rest of the part is the value.
        /// </summary>
        private string GetValue(string line, string indexString)
        {
            int startIndex = line.IndexOf(indexString) + indexString.Length;
            int length = line.Length - startIndex;
            string value = line.Substring(startIndex, length);
            return value;
        }

        /// <summary>
        /// Expects "yyyyMMdd" optionally followed by "Thhmmss" and a trailing "Z". For example,
        /// "20240115T093000Z" becomes 01/15/2024 09:30:00, which the Z marks as UTC and which is
        /// turned into local time, and the result is formatted with "G". Input shorter than 8
        /// characters, or between 9 and 14 characters, throws from Substring.
        /// </summary>
        private string ConvertToDateFormat(string dateString)
        {
            string hours = "0";
            string minutes = "0";
            string seconds = "0";
            string dateText;
            string year;
            string month;
            string day;

            // Fixed positions: 0 to 3 year, 4 to 5 month, 6 to 7 day; index 8 is the T separator,
            // so the time starts at 9.
            year = dateString.Substring(0, 4);
            month = dateString.Substring(4, 2);
            day = dateString.Substring(6, 2);

            if (dateString.Length > 8)
            {
                hours = dateString.Substring(9, 2);
                minutes = dateString.Substring(11, 2);
                seconds = dateString.Substring(13, 2);
            }

            // A date-only value keeps the "0" defaults, so 20240115 becomes 01/15/2024 0:0:0,
            // midnight.
            dateText = string.Format("{0}/{1}/{2} {3}:{4}:{5}", month, day, year, hours, minutes, seconds);

            DateTime parsedDate;
            // The text is month first, so it is read with the invariant culture. If it cannot be
            // parsed, the result is DateTime.MinValue and no error is raised.
            DateTime.TryParse(dateText, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate);

            // A UTC value ("Z") is turned into local time.
            if (dateString.Contains("Z"))
            {
                parsedDate = DateTime.SpecifyKind(parsedDate, DateTimeKind.Utc).ToLocalTime();
            }
            // "G" uses the current culture, which is also the culture Convert.ToDateTime reads
            // with in the parser and in ConstructValue.
            dateText = string.Format("{0:G}", parsedDate);
         
            return dateText;
        }
    }

    /// <summary>
    /// Groups a calendar's name and feed string with its GData event entries; unlike the types
    /// around it, it is not marked for COM.
    /// </summary>
    public struct Calendar
    {
        public string calendarName;

        public List<EventEntry> events;

        public string calendarFeedString;
    }

    /// <summary>
    /// Calendar description passed through COM, with every field a BSTR and the modification time
    /// kept as text.
    /// </summary>
    [ComVisible(true)]
    public struct CalendarDetails
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string CalName;

        [MarshalAs(UnmanagedType.BStr)]
        public string CalDescription;

        [MarshalAs(UnmanagedType.BStr)]
        public string CalId;

        [MarshalAs(UnmanagedType.BStr)]
        public string CalLastModificationtime;
    }

    [ComVisible(true)]
    public enum EventType
    {
        New,
        Updated,
        Deleted
    }

    /// <summary>
    /// One bit per day, so several days combine in one value. The names are the RRULE two-letter
    /// day codes, which lets Enum.Format in ConstructValue produce BYDAY text directly.
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum GCDaysOfWeek
    {
        SU = 0x1,
        MO = 0x2,
        TU = 0x4,
        WE = 0x8,
        TH = 0x10,
        FR = 0x20,
        SA = 0x40
    }

    /// <summary>
    /// gcRecursDaily to gcRecursMonthNth take 0 to 3, and olRecursYearly is set to 5, so
    /// gcRecursYearNth is 6 and no member has 4.
    /// </summary>
    [ComVisible(true)]
    public enum GCRecurrenceType
    {
        gcRecursDaily,
        gcRecursWeekly,
        gcRecursMonthly,
        gcRecursMonthNth,
        olRecursYearly = 5,
        gcRecursYearNth
    }

    /// <summary>
    /// Dual COM interface, callable through its vtable and through IDispatch by the DispId values.
    /// Late-bound callers bind to those ids, so a changed id no longer matches what they use; the
    /// ids are not in declaration order.
    /// </summary>
    [ComVisible(true)]
    [Guid("c39c4709-167a-4495-b104-e2a4e5f88140")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IGCalenderSync
    {

        [DispId(100)]
        void CreateEvent(GenericEvent genericEvent);

        [DispId(101)]
        void DeleteEvent(string eventID);

        [DispId(102)]
        void GetCalendarEvents(string lastSyncTime, out GenericEvent[] googleEvents, string calendarName);

        [DispId(103)]
        void EditEvent(GenericEvent entry);

        [DispId(104)]
        void SetCredentials(string userName, string password, out int validUser);

        /// <summary>
        /// RecurrenceEvent is passed by value, so changes an implementation makes, such as
        /// ConstructValue setting _RecurrentValue, stay in its own copy.
        /// </summary>
        [DispId(105)]
        void CreateRecurrentEvent(GenericEvent genericEvent, RecurrenceEvent newRecEvent);

        [DispId(106)]
        void AddRecurrentExpection(GenericEvent googelExEvent ); 

        [DispId(107)]
        void GetRecurrentExEvents(string lastSyncTime, out GenericEvent[] googleEvents );

        [DispId(108)]
        void GetAllEvents(string lastSyncTime, out GenericEvent[] googleEvents);

        [DispId(111)]
        void getAllCalendars(out CalendarDetails[] calNames);

        [DispId(109)]
        void createCalendars(CalendarDetails[] olCal);

        [DispId(112)]
        void createCalendar(CalendarDetails olCal, out string feedString);

        [DispId(110)]
        void deleteCalendar(CalendarDetails calendar);

    }

    [ComVisible(true)]
    public interface ILogger
    {
        void Write(string message);
    }


    /// <summary>
    /// Mirrors most IGCalenderSync operations but is not COM-visible, and most inputs, the calendar
    /// name included, are passed by ref. createCalendars takes a List where the COM interface takes
    /// an array, and updateCalendar has no COM counterpart.
    /// </summary>
    public interface ISyncDataSource
    {
        string Id { get; }
        void GetAllEventItems(string lastSyncTime, out GenericEvent[] googleEvents,ref string calendarName);

        void WriteItems(GenericEvent item);

        void DeleteEvent(ref string eventID);

        void EditEvent(ref GenericEvent entry);

        void AddRecurrentExpection(ref GenericEvent googelExEvents);
        
        void GetRecurrentExEvents(ref string lastSyncTime, out GenericEvent[] googleEventsArray);

        /// <summary>
        /// An int rather than a bool, like the out int validUser of SetCredentials.
        /// </summary>
        int IsValidUser
        {
            get;
            set;
        }

        //AllCalendar
        void getAllCalendars(out CalendarDetails[] calendars);

        void createCalendars(ref List<CalendarDetails> olCals);

        void createCalendar(ref CalendarDetails olCal, out string feedString);

        void deleteCalendar(ref CalendarDetails calendar);

        void updateCalendar(ref CalendarDetails olCal);

    }

    /// <summary>
    /// Reminder kinds, numbered 0 to 5 in declaration order.
    /// </summary>
    [ComVisible(true)]
    public enum ReminderMethod
    {
        alert,
        all,
        email,
        none,
        sms,
        unspecified
    };
}
