/*
 * Supplies the current local time, which is used to date history rows.
 */
using System;

namespace talnenia.Controller
{
    public static class Utils
    {
        public static DateTime DateTimeNow => DateTime.Now;
    }
}
