/*
 * Appends exception reports to an Error.log file in the executing assembly's folder, deleting the
 * previous run's log the first time an instance is constructed. The path and flags are static, so
 * every instance shares one file, and ErrorProcess writes each entry as UTF-16 text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;


namespace metrologia
{
  public class ErrorDataWork
  {
    static bool FirstLaunch = true;
    static string ErrorFilePath = "";
    static object SyncObject = new object();

    /// <summary>
    /// При первом создании удаляет журнал ошибок предыдущего запуска
    /// </summary>
    public ErrorDataWork()
    {
      ErrorFilePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/Error.log";
      if (FirstLaunch)
      {
        File.Delete(ErrorFilePath);
        FirstLaunch = false;
      }
    }

    /// <summary>
    /// Записывает время, текст ошибки и стек в журнал ошибок
    /// </summary>
    public void ErrorProcess(Exception ex)
    {
      // The lock covers opening the file as well as writing, so concurrent callers never hold two
      // append writers on the log at once.
      lock (SyncObject)
      using (StreamWriter logWriter = new StreamWriter(ErrorFilePath, true, Encoding.Unicode))
      {
        DateTime now = DateTime.Now;
        logWriter.WriteLine("Время: " + now.ToString("G"));
        if (ex.Message != null)
          logWriter.WriteLine("Ошибка: " + ex.Message);
        if (ex.StackTrace != null)
          logWriter.WriteLine("Стек: " + ex.StackTrace);
        logWriter.WriteLine();
      }
    }
  }
}
