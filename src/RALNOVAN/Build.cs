/*
 * Holds a fixed build timestamp as a public static field.
 */
using System;

namespace RALNOVAN
{
    public static class Build
    {
        public static DateTime Date = new DateTime(2026, 10, 30, 23, 36, 41);
    }
}
