using System;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Date helpers for the period buttons.
    /// </summary>
    public static class MyTool
    {
        /// <summary>
        /// The first day of the week (from Monday) or of the month that holds time, at 00:00.
        /// </summary>
        public static DateTime GetTimeStartByType(DateTime time, string type)
        {
            DateTime day = time.Date;
            switch (type)
            {
                case "Week":
                    return day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
                case "Month":
                    return day.AddDays(1 - day.Day);
            }
            return day;
        }

        /// <summary>
        /// The last day of the week (Sunday) or of the month that holds time, at 00:00.
        /// </summary>
        public static DateTime GetTimeEndByType(DateTime time, string type)
        {
            DateTime start = GetTimeStartByType(time, type);
            switch (type)
            {
                case "Week":
                    return start.AddDays(6);
                case "Month":
                    return start.AddMonths(1).AddDays(-1);
            }
            return start;
        }
    }
}
