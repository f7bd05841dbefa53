/*
 * Tests the TE01 stand dialog: each test instance opens it through the main window's "Запуск TE01"
 * handler and closes it when disposed. Helpers reach the dialog's private controls and handlers
 * through reflection and run them on the window thread. Readings polls the voltmeter box for a
 * given number of non-empty values. The tests set DAC levels or start a sine on the fast DAC, then
 * check the voltmeter readings.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using metrologia;
using Xunit;

namespace metrologia.Tests
{
    public class TE01FormTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own dialog from the
        /// constructor.
        /// </summary>
        private readonly TE01Form dialog;
        private readonly IAsyncResult shown;

        /// <summary>
        /// "Запуск TE01" opens the dialog, as a user opens it; each test closes it, the next opens it again
        /// </summary>
        public TE01FormTests()
        {
            // BeginInvoke keeps the test thread free while the handler shows the dialog. shown is
            // kept so Dispose can wait for the handler to return.
            shown = Stand.Form.BeginInvoke(new Action(() => Stand.Call("buttonStartTE01_Click", null, null)));
            // The loop polls up to 200 times at 50 ms, about 10 s, for a visible TE01Form.
            for (int wait = 0; dialog == null && wait < 200; wait++)
            {
                Thread.Sleep(50);
                dialog = Application.OpenForms.OfType<TE01Form>().FirstOrDefault(f => f.Visible);
            }
            Assert.NotNull(dialog);
        }

        public void Dispose()
        {
            Stand.OnWindow(() => dialog.Close());
            // Closing the dialog lets the handler return, and EndInvoke then waits for it.
            Stand.Form.EndInvoke(shown);
        }

        private T Control<T>(string name)
        {
            // Only non-public instance fields are searched here, unlike Stand.Control.
            return (T)typeof(TE01Form).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
        }

        private void Handler(string name, EventArgs e)
        {
            // Handlers are called with a null sender, so they must not depend on it.
            Stand.OnWindow(() => typeof(TE01Form).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, e }));
        }

        private void Type(string box, string text)
        {
            Stand.OnWindow(() => Control<TextBox>(box).Text = text);
            // The text is set first, then Enter is sent to the box's KeyPress handler, as a user
            // confirms a value.
            Handler(box + "_KeyPress", new KeyPressEventArgs('\r'));
        }

        private void Source(int index)
        {
            Stand.OnWindow(() => Control<ComboBox>("comboBoxUADC_Source").SelectedIndex = index);
        }

        private double[] Readings(int count)
        {
            // The box is empty until the first reading
            double[] values = new double[count];
            // Each pass waits 25 ms and reads the box on the window thread, and empty text is
            // skipped. tries is checked before it grows, so count 5 allows up to 50 passes.
            for (int i = 0, tries = 0; i < count; tries++)
            {
                Thread.Sleep(25);
                string text = "";
                Stand.OnWindow(() => text = Control<TextBox>("textBoxADC_U_Value").Text);
                if (text != "")
                {
                    values[i++] = double.Parse(text);
                }
                Assert.True(tries < 10 * count);
            }
            return values;
        }

        [Fact]
        public void DacLevelsAreReadBackByTheVoltmeter()
        {
            Type("textBoxSlowDAC", "1500");
            Source(3);
            Assert.InRange(Readings(5).Last(), 1497.0, 1503.0);

            Type("textBoxDDAC_Value", "-2500");
            Source(2);
            Assert.InRange(Readings(5).Last(), -2501.0, -2499.0);
            // The track bar must follow the typed value and show 7500.
            Assert.Equal(7500, Control<TrackBar>("trackBarFastDAC").Value);

            // Text that is not a number must show a FormatException in the status bar and leave
            // the DAC at -2500, as the reading below shows.
            Type("textBoxDDAC_Value", "минус");
            Assert.Contains("FormatException", Stand.Form.toolStripStatusLabel1.Text);
            Assert.InRange(Readings(5).Last(), -2501.0, -2499.0);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public unsafe void SineOfTheFastDacSwingsOverItsAmplitude(bool eeprom)
        {
            ushort[] zeros = new ushort[20000];
            fixed (ushort* data = zeros)
            {
                // 20000 words of TE01 memory are zeroed from address 0, so a sine seen later does
                // not come from earlier memory contents.
                Module1.TE01WriteMemoryRandom(MainForm.te01, 0, 20000, data, 0);
            }
            Source(2);
            Stand.OnWindow(() =>
            {
                Control<NumericUpDown>("numericUpDownFDACFreqSin").Value = 1000;
                Control<NumericUpDown>("numericUpDownFDACAMPSin").Value = 1000;
                // The theory runs once with the EEPROM option off and once with it on.
                Control<CheckBox>("checkBoxUseEEPROMGeFDAC").Checked = eeprom;
            });
            Handler("buttonStartGenerationFDAC_Click", EventArgs.Empty);

            double[] values = Readings(60);
            // With amplitude 1000, 60 readings must reach between 900 and 1001 at the top and
            // between -1001 and -900 at the bottom.
            Assert.InRange(values.Max(), 900.0, 1001.0);
            Assert.InRange(values.Min(), -1001.0, -900.0);
        }
    }
}
