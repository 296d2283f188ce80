using System;

namespace GALREVAN.BaseCalendar.Business.Model
{
    /// <summary>
    /// Recurrence settings as entered in the form; the RepeatType value decides which of the
    /// RepeateOn fields apply, and RepeateEndType decides whether ValueOfRepeatTypeOn or
    /// ValueOfRepeatTypeAfter ends the series.
    /// </summary>
    public class CustomRecurrenceModel
    {
        public string RepeatType { get; set; } // Repeated (none, daily, weekly, monthly, yearly, fiscal year)
        public int NumberOfOccurrences { get; set; } // Occurrences
        public string RepeateOnOfWeek { get; set; } // Repeat on of Week (ex: MON, TUE, WED,)
        public string RepeateOnOfMonthType { get; set; } // Repeat on of Day of Month (Date, Day)
        public string RepeateOnOfMonthByDay { get; set; } // Repeat on of Day of Month (ex: 1MO, -1TU,)
        public string RepeateOnOfMonthByDate { get; set; } // Repeat on of Day of Month (ex: 1,2,3,4,10,18)
        public DateTime RepeateOnOfYear { get; set; } // Repeat on of Year (ex: June 06, July 19)
        public string RepeateEndType { get; set; } // Ending (Occurrences, Day, Week, Month)
        public DateTime ValueOfRepeatTypeOn { get; set; } // Ending On value (ex: 29/12/2022)
        public int ValueOfRepeatTypeAfter { get; set; } // Ending After value (ex: 3)

    }
}
