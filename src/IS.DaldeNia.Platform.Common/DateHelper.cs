/*
 * Extensions that widen a date to the first and last second of its day; the nullable overloads
 * pass null through unchanged.
 */
using System;

namespace IS.DaldeNia.Platform.Common
{
    public static class DateHelper
    {
        /// <summary>Дата начала учёта бланков</summary>
        public static readonly DateTime TaltatorBeginDate = new DateTime(2000, 1, 1);

        public static DateTime StartOfDay(this DateTime date) => date.Date;

        /// <summary>
        /// Midnight of the next day minus one second gives 23:59:59, not the last tick, so a time
        /// of 23:59:59.5 falls after it.
        /// </summary>
        public static DateTime EndOfDay(this DateTime date) => date.Date.AddDays(1).AddSeconds(-1);

        public static DateTime? StartOfDay(this DateTime? date) => date?.StartOfDay();

        public static DateTime? EndOfDay(this DateTime? date) => date?.EndOfDay();
    }
}
