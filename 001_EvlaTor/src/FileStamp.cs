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
            // DateTime.Now is read three times, so the parts can disagree if the clock crosses a
            // second boundary between reads.
            string newFileName = (DateTime.Now.ToShortDateString().ToString() + "_" + DateTime.Now.ToLongTimeString().ToString() + "_" + DateTime.Now.TimeOfDay.Seconds.ToString() + "_" + fileName).Replace("/", "").Replace(" ", "").Replace(":", "");

            return newFileName;
        }
    }
}
