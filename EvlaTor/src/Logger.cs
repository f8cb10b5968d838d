using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EvlaTor
{
    public class Logger : InitSettings
    {
        /// <summary>
        /// Formats type, message and stack trace into one block, then appends it to the shared log
        /// file.
        /// </summary>
        public static void Log(Exception ex)
        {
            StringBuilder errorMessage = new StringBuilder();
            errorMessage.Append("Exception Type" +
             Environment.NewLine);
            errorMessage.Append(ex.GetType().Name);
            errorMessage.Append(Environment.NewLine +
               Environment.NewLine);
            errorMessage.Append("Message" +
              Environment.NewLine);
            errorMessage.Append(ex.Message +
               Environment.NewLine +
               Environment.NewLine);
            errorMessage.Append("Stack Trace" +
              Environment.NewLine);
            errorMessage.Append(ex.StackTrace +
               Environment.NewLine +
               Environment.NewLine);
            WriteToLog(errorMessage.ToString());
        }

        /// <summary>
        /// The path is Drive + Logs + "log.txt", so Logs must end with a directory separator. Any
        /// failure, such as a missing folder or a null setting, is swallowed so logging never
        /// throws to the caller; the file is closed either way.
        /// </summary>
        internal static void WriteToLog(string errorMessage)
        {
            string drive = InitSettings.Drive;
            string dir = InitSettings.Logs;
            string logFile = drive + dir + "log.txt";

            try
            {
                // Opened in append mode; a new file is created if none exists.
                using (StreamWriter log = new StreamWriter(logFile, true))
                {
                    log.WriteLine
              ("********************************************************************************************");
                    log.WriteLine(DateTime.Today.ToLongDateString());
                    log.WriteLine(DateTime.Now.TimeOfDay.ToString());
                    log.WriteLine(errorMessage);
                }
            }
            catch 
            {
            }
        }
    }
}
