using System;

namespace EvlaTor
{
    public class FileStamp
    {
        /// <summary>
        /// Example: "report.csv" at 3:04:05 PM becomes the short date with slashes removed, then
        /// "_30405PM_5_report.csv"; the exact form follows the current culture's date and time
        /// patterns.
        /// </summary>
        public static string FileRename(string fileName)
        {
            // The clock is read once, so the date, time and seconds parts agree.
            DateTime now = DateTime.Now;
            string newFileName = (now.ToShortDateString() + "_" + now.ToLongTimeString() + "_" + now.TimeOfDay.Seconds.ToString() + "_" + fileName).Replace("/", "").Replace(" ", "").Replace(":", "");

            return newFileName;
        }
    }
}
