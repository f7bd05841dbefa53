/*
 * Starts the program once, the way Main starts it, on its own STA thread, and gives tests access
 * to its main window. Reflection reaches private handlers and controls by name. OnWindow runs
 * changes on the window thread, and LogOf collects the log lines a job adds. Every test class
 * shares this one window, with its module and stand descriptors and its settings, so the assembly
 * attribute turns off parallel test runs to keep tests from overlapping on that state.
 */
using System;
using System.Drawing;
using System.Linq;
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
        /// <summary>
        /// Sync makes the check and the start one step, so two threads asking at once start only
        /// one program.
        /// </summary>
        private static readonly object Sync = new object();

        public static MainForm Form
        {
            get
            {
                lock (Sync)
                {
                    if (ClassMain.ThisMainForm == null)
                    {
                        // WinForms needs an STA thread. IsBackground lets the test process exit
                        // while the window's message loop still runs.
                        Thread program = new Thread(ClassMain.Main);
                        program.SetApartmentState(ApartmentState.STA);
                        program.IsBackground = true;
                        program.Start();
                        // The loop waits until the handle exists, because Invoke and BeginInvoke
                        // on the form fail without one.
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
                // The first instance method with this name is looked up, whether public or not. An
                // unknown name leaves GetMethod returning null, so Invoke throws
                // NullReferenceException.
                return typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(Form, arguments);
            }
            catch (TargetInvocationException ex)
            {
                // The handler's own exception is rethrown, so tests can match its type instead of
                // the reflection wrapper.
                throw ex.InnerException;
            }
        }

        public static T Control<T>(string name)
        {
            // The control is read from the form's field of that name and cast to T. A wrong T
            // throws InvalidCastException.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>
        /// Picks a range ("Все диапазоны" = 0, then 0,03 ... 10 В) and a sampling frequency ("Все частоты" = null)
        /// </summary>
        public static void Pick(int range, string frequency)
        {
            OnWindow(() =>
            {
                Control<ComboBox>("comboBoxAutogenerationRanges").SelectedIndex = range;
                ComboBox frequencies = Control<ComboBox>("comboBoxVerificationFreq");
                if (frequency == null)
                {
                    frequencies.SelectedIndex = 0;
                }
                else
                {
                    // The item is selected by its text. If no item matches, the selection is left
                    // unchanged.
                    frequencies.SelectedItem = frequency;
                }
            });
        }

        /// <summary>
        /// The log lines that a job adds
        /// </summary>
        public static string[] LogOf(Action job)
        {
            ListBox log = Form.listBoxCalibrationStatus;
            // Only items past the count taken before the job are returned. A job that finishes
            // before its lines are posted returns fewer lines.
            int first = log.Items.Count;
            job();
            return log.Items.Cast<object>().Skip(first).Select(item => item.ToString()).ToArray();
        }

        public static string[] Verify(int type)
        {
            // The type is set on the window thread, and RunVerification is called on the test
            // thread.
            OnWindow(() => Control<ComboBox>("comboBoxVerificationType").SelectedIndex = type);
            return LogOf(() => Call("RunVerification"));
        }

        public static Color Panel
        {
            get { return Control<Panel>("panelShowVerifyStatus").BackColor; }
        }

        /// <summary>
        /// Runs an action on the window's thread, as a user's click does
        /// </summary>
        public static void OnWindow(Action action)
        {
            // Invoke blocks until the action has run on the window thread and passes its
            // exceptions back to the caller.
            Form.Invoke(action);
        }
    }
}
