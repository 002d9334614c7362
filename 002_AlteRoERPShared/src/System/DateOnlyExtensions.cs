/*
 * Converts a nullable DateOnly to a nullable DateTime at midnight, keeping null as null.
 */
using System;

namespace System
{
    public static class DateOnlyExtensions
    {
        public static DateTime? ToDateTime(this DateOnly? src)
        {
            if (src.HasValue)
            {
                return src.Value.ToDateTime(TimeOnly.MinValue);
            }
            return null;
        }
    }
}
