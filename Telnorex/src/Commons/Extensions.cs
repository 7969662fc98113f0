namespace Telnorex.Commons
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Extension methods shared by the services, view models and pages.
    /// </summary>
    public static class Extensions
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// Null or empty input returns an empty string. Otherwise only the first character
        /// changes.
        /// </summary>
        public static string FirstCharToUpper(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;
            return char.ToUpper(input[0]).ToString() + input.Substring(1);
        }

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = Random.Next(i + 1);
                var item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}

namespace Telnorex.Commons.Helpers
{
    using System;

    public static class DateTimeExtensions
    {
        /// <summary>
        /// Midnight of the last day, on or before this date, that is the given day of the week.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime date, DayOfWeek startOfWeek)
        {
            var diff = (7 + (date.DayOfWeek - startOfWeek)) % 7;
            return date.AddDays(-diff).Date;
        }
    }
}
