/*
 * Exercises the manual coefficient grid on one row by editing its cells on the window thread and
 * calling the handlers that write, read, save and load the coefficients. The save and load
 * handlers open modal file dialogs. AnswerFileDialog starts them asynchronously, finds the dialog
 * among the open forms, types a path into it and clicks its button, then waits for the handler to
 * finish. Errors are checked through the status bar text, which shows the exception type.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using metrologia;
using Xunit;

namespace metrologia.Tests
{
    public class ManualCalibrationTests
    {
        // K1 and Z1 of the range "1 В" at the first sampling frequency
        private const int Row = 4;

        /// <summary>
        /// This row is read through reflection on each access, so it always reflects the grid's
        /// current rows.
        /// </summary>
        private static DataGridViewRow GridRow
        {
            get { return Stand.Control<DataGridView>("dataGridViewManualCoeff").Rows[Row]; }
        }

        private static string LastLogLine
        {
            get
            {
                ListBox log = Stand.Form.listBoxCalibrationStatus;
                // This assumes the log list has at least one item.
                return log.Items[log.Items.Count - 1].ToString();
            }
        }

        /// <summary>
        /// Presses a button that opens a file dialog and answers the dialog with the path
        /// </summary>
        private static void AnswerFileDialog(string handler, string path)
        {
            // BeginInvoke queues the handler on the window thread without waiting. The modal
            // dialog it shows would otherwise block the test thread.
            IAsyncResult pressed = Stand.Form.BeginInvoke(new Action(() => Stand.Call(handler, null, null)));
            Form dialog = null;
            // The loop polls up to 200 times at 50 ms, about 10 s, for any modal form other than
            // the main window.
            for (int wait = 0; dialog == null && wait < 200; wait++)
            {
                Thread.Sleep(50);
                dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Stand.Form && f.Modal);
            }
            Assert.NotNull(dialog);
            Stand.OnWindow(() =>
            {
                Control[] all = Descendants(dialog).ToArray();
                // The first drop-down combo box is taken as the dialog's file name box, and the
                // first button whose text contains "Save" or "Open" confirms it.
                all.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                all.OfType<Button>().First(b => b.Text.Contains("Save") || b.Text.Contains("Open")).PerformClick();
            });
            // EndInvoke waits until the handler has returned after the dialog closes.
            Stand.Form.EndInvoke(pressed);
        }

        /// <summary>
        /// Yields controls depth first, each parent before its children, because a dialog's file
        /// name box can be nested several levels deep.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in Descendants(child))
                {
                    yield return grandchild;
                }
            }
        }

        [Fact]
        public void WriteThenReadBringsBackTheWrittenCoefficients()
        {
            Stand.OnWindow(() => GridRow.Cells[1].Value = "1.012500");
            Stand.OnWindow(() => GridRow.Cells[2].Value = "-3.250000");
            Stand.Call("WriteBroaching");
            Assert.Equal("Калибровочные коэффициенты записаны в модуль", LastLogLine);

            // The cells are overwritten before reading, so only the values stored in the module
            // can bring back the written numbers.
            Stand.OnWindow(() => GridRow.Cells[1].Value = "2");
            Stand.OnWindow(() => GridRow.Cells[2].Value = "7");
            Stand.Call("buttonReadCalibCoeff_Click", null, null);
            Assert.Equal("1.012500", GridRow.Cells[1].Value);
            Assert.Equal("-3.250000", GridRow.Cells[2].Value);
        }

        [Fact]
        public void SavedCoefficientsLoadBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "coefficients-" + Guid.NewGuid().ToString("N") + ".txt");
            Stand.OnWindow(() => GridRow.Cells[1].Value = "");
            // With an empty cell, the handler reports a FormatException in the status bar. It must
            // do so before any dialog opens, since this call waits on the window thread with no
            // one to answer a dialog.
            Stand.OnWindow(() => Stand.Call("buttonSaveCalibCoeff_Click", null, null));
            Assert.Contains("FormatException", Stand.Form.toolStripStatusLabel1.Text);

            Stand.OnWindow(() => GridRow.Cells[1].Value = "0.987650");
            AnswerFileDialog("buttonSaveCalibCoeff_Click", path);

            // The saved file is read as UTF-16, the encoding the loader is expected to use.
            string[] lines = File.ReadAllLines(path, Encoding.Unicode);
            Assert.Equal("Модуль LTR - 22, серийный номер 2Q000101", lines[0]);
            // There is one "Канал " line per frequency, range and channel: 25 × 6 × 4 = 600.
            Assert.Equal(25 * 6 * 4, lines.Count(l => l.StartsWith("Канал ")));
            // 1 + 1 + 3 * 5 + 1 = 19 is the index of the line expected to hold channel 0 of the
            // edited row.
            Assert.Contains("Канал 0 scale = 0.987650", lines[1 + 1 + 3 * 5 + 1]);

            Stand.OnWindow(() => GridRow.Cells[1].Value = "3");
            AnswerFileDialog("buttonLoadCoeff_Click", path);
            Assert.Equal("0.987650", GridRow.Cells[1].Value);

            // Keeping only the first 40 lines makes the load fail. The handler must show a
            // NullReferenceException in the status bar instead of throwing.
            File.WriteAllLines(path, lines.Take(40).ToArray(), Encoding.Unicode);
            AnswerFileDialog("buttonLoadCoeff_Click", path);
            Assert.Contains("NullReferenceException", Stand.Form.toolStripStatusLabel1.Text);
            File.Delete(path);
        }
    }
}
