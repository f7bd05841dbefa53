using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using metrologia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace metrologia.Tests
{
    /// <summary>
    /// The program started as Main starts it, on its own thread, with the stand-in devices
    /// </summary>
    internal static class Stand
    {
        private static readonly object Sync = new object();

        public static MainForm Form
        {
            get
            {
                lock (Sync)
                {
                    if (ClassMain.ThisMainForm == null)
                    {
                        Thread program = new Thread(ClassMain.Main);
                        program.SetApartmentState(ApartmentState.STA);
                        program.IsBackground = true;
                        program.Start();
                        while (ClassMain.ThisMainForm == null || !ClassMain.ThisMainForm.IsHandleCreated)
                        {
                            Thread.Sleep(50);
                        }
                    }
                    return ClassMain.ThisMainForm;
                }
            }
        }

        public static object Call(string method, params object[] arguments)
        {
            try
            {
                return typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(Form, arguments);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static T Control<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>
        /// Runs an action on the window's thread, as a user's click does
        /// </summary>
        public static void OnWindow(Action action)
        {
            Form.Invoke(action);
        }
    }
}
