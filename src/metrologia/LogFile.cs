/*
 * Appends messages to a log file beside the executing assembly; the first LogFile constructed
 * picks the file name, and all instances share that static path and lock.
 */
using System.Text;
using System.IO;
using System.Reflection;

namespace metrologia
{
    public class LogFile
    {
        private static bool FirstLaunch = true;
        private static string LogFilePath = "";
        private static object SyncObject = new object();

        public void AddLogMessage(string Message)
        {
            // The shared lock serializes writes from all instances, and each message reopens the
            // file in append mode with UTF-16 encoding.
            lock (LogFile.SyncObject)
            {
                using (StreamWriter logger = new StreamWriter(LogFile.LogFilePath, true, System.Text.Encoding.Unicode))
                {
                    logger.WriteLine(Message);
                }
            }
        }

        public LogFile()
        {
            if (LogFile.FirstLaunch)
            {
                LogFile.LogFilePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/Application";

                // Выбрать первое свободное имя лог файла

                for (int i = 0; i < 100; i++)
                {
                    // If Application0.log exists but Application1.log does not, the path becomes
                    // Application1.log; if all hundred exist, the path stays the base path with no
                    // number or extension.
                    if (!System.IO.File.Exists(LogFile.LogFilePath + i.ToString() + ".log"))
                    {
                        LogFile.LogFilePath = LogFile.LogFilePath + i.ToString() + ".log";
                        break;
                    }
                }

                LogFile.FirstLaunch = false;
            }
        }
    }
}
