/*
 * Appends an exception and its chain of inner exceptions to a text file in an ErrorLog folder
 * under the folder returned by ApplicationData.GetApplicationDataAndToolFolder. LogError creates
 * any missing folders through CreateDirectoryIfNotExist and names the file from GetTimestamp. It
 * then writes a separator, the current time, and the type, message and stack trace of each
 * exception.
 */
using System;
using System.IO;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Utilities.ErrorLogUtils
{
    public class ErrorLogger
    {
        public static void LogError(Exception ex)
        {
            string errorLog = ApplicationData.GetApplicationDataAndToolFolder() + @"\ErrorLog";

            CreateDirectoryIfNotExist(errorLog);
            // The timestamp runs from the four-digit year to ten-thousandths of a second. Calls
            // that produce the same timestamp write to the same file, and because the file is
            // opened for appending, the later entry follows the earlier one.
            var path = errorLog + @"\Date-" + GetTimestamp(DateTime.Now) + ".txt";
            using (File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
            }

            using (StreamWriter sw = File.AppendText(path))
            {
                sw.WriteLine("-----------------------------------------------------------------------------");
                sw.WriteLine("Date : " + DateTime.Now.ToString());
                sw.WriteLine();
                // Follows InnerException until null, so nested exceptions are written outermost
                // first.
                while (ex != null)
                {
                    sw.WriteLine(ex.GetType().FullName);
                    sw.WriteLine("Message : " + ex.Message);
                    sw.WriteLine("StackTrace : " + ex.StackTrace);
                    ex = ex.InnerException;
                }                
            }
        }

        public static string GetTimestamp(DateTime value)
        {
            return value.ToString("yyyyMMddHHmmssffff");
        }

        private static void CreateDirectoryIfNotExist(string folder)
        {
            if (!Directory.Exists(folder))
            {
                // Builds each prefix of the path in turn and creates the missing ones. For C:\A\B
                // it checks C:\, C:\A\ and C:\A\B\.
                string[] folderNames = folder.Split('\\');
                string actDir = string.Empty;
                foreach (string name in folderNames)
                {
                    actDir = actDir + name + @"\";
                    if (!Directory.Exists(actDir))
                    {
                        Directory.CreateDirectory(actDir);
                    }
                }
            }
        }
    }
}
