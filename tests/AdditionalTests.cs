/*
 * Drives the window's additional measurements through the same handlers a user triggers, then
 * reads the phase differences in degrees that each log line reports. Two tests compare runs at 5
 * kHz and at 10 kHz, one compares an FFT point count typed without Enter against its rounded
 * value, one moves the module's slot to make the second module fail to open, and one toggles the
 * internal commutation box and checks the saved settings file. Every test goes through Stand, so
 * all of them share one running window and its module and stand descriptors.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using metrologia;
using Xunit;

namespace metrologia.Tests
{
    public class AdditionalTests
    {
        /// <summary>
        /// Selects all ranges and all frequencies, then sets the additional type, the generator
        /// frequency and the FFT point count. It runs SwitchAdditional and returns one number per
        /// log line that the run added. Every added line must contain "= &lt;number&gt; град". A
        /// line without it leaves the group empty, and double.Parse then throws.
        /// </summary>
        private static double[] PhaseDifferences(int type, decimal frequency, decimal points = 8192)
        {
            Stand.Pick(0, null);
            Stand.OnWindow(() =>
            {
                Stand.Control<ComboBox>("comboBoxAdditionalType").SelectedIndex = type;
                Stand.Form.numericUpDownPhazeGenFreq.Value = frequency;
                Stand.Form.numericUpDownNumPhiriePsets.Value = points;
            });
            string[] log = Stand.LogOf(() => Stand.Call("SwitchAdditional"));
            // InvariantCulture parses the dot in the log's numbers whatever the machine's culture
            // is.
            return log.Select(line => double.Parse(Regex.Match(line, @"= (-?[0-9.]+) град").Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
        }

        private static void GrowInProportion(int type, int count)
        {
            // The same type is run twice, and the generator frequency is doubled between the runs.
            double[] single = PhaseDifferences(type, 5000);
            double[] twice = PhaseDifferences(type, 10000);
            Assert.Equal(count, single.Length);
            Assert.Equal(count, twice.Length);
            for (int i = 0; i < count; i++)
            {
                // Because each first-run magnitude is at least 1°, the ratio below never comes
                // from dividing by a value near zero.
                Assert.InRange(Math.Abs(single[i]), 1.0, 45.0);
                // Example: a phase of 10.0° at 5 kHz must become 19.5° to 20.5° at 10 kHz. A value
                // of -10.0° must become -19.5° to -20.5°, since the ratio keeps the sign.
                Assert.InRange(twice[i] / single[i], 1.95, 2.05);
            }
        }

        [Fact]
        public void PhasesOfTwoModulesDifferInProportionToFrequency()
        {
            // Type 0 logs four phase differences per run.
            GrowInProportion(0, 4);
        }

        [Fact]
        public void PhasesOfTheChannelsDifferInProportionToFrequency()
        {
            // Type 1 logs three phase differences per run.
            GrowInProportion(1, 3);
        }

        [Fact]
        public void PointsTypedWithoutEnterAreTransformedAsTheLowerPowerOfTwo()
        {
            // The value 50000 is assigned directly, so the Enter handler that rounds it never
            // runs. SwitchAdditional itself must treat it as 32768, and each phase must match an
            // explicit 32768 run within 0.03°.
            double[] typed = PhaseDifferences(0, 10000, 50000);
            double[] rounded = PhaseDifferences(0, 10000, 32768);
            Assert.Equal(4, typed.Length);
            for (int i = 0; i < 4; i++)
            {
                Assert.InRange(typed[i] - rounded[i], -0.03, 0.03);
            }
        }

        [Fact]
        public unsafe void MissingSecondModuleIsReportedAndTheNextComparisonRuns()
        {
            MainForm form = Stand.Form;
            // This is the ushort at byte 10 of the module descriptor. It is set to 16 and restored
            // in finally, so later tests open the module at its own slot again.
            ushort* slot = (ushort*)((byte*)MainForm.module + 10);
            ushort own = *slot;
            string[] log;
            Stand.OnWindow(() => Stand.Control<ComboBox>("comboBoxAdditionalType").SelectedIndex = 0);
            *slot = 16;  // the crate's last slot: no module next to it
            try
            {
                log = Stand.LogOf(() => Stand.Call("SwitchAdditional"));
            }
            finally
            {
                *slot = own;
            }
            // The failed open adds no log line, reports the error both in the status bar and in
            // Error.log next to the assembly, and releases RunProcess.
            Assert.Empty(log);
            Assert.Contains("Не открывается второй модуль", form.toolStripStatusLabel1.Text);
            string errors = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "Error.log");
            Assert.Contains("Ошибка: Не открывается второй модуль", File.ReadAllText(errors));
            Assert.False(form.RunProcess);
            // The next comparison still yields four lines, so the failure left nothing behind that
            // blocks a new run.
            Assert.Equal(4, PhaseDifferences(0, 10000).Length);
        }

        [Fact]
        public void FftPointsRoundDownToAPowerOfTwoOnEnter()
        {
            NumericUpDown points = Stand.Form.numericUpDownNumPhiriePsets;
            Stand.OnWindow(() => points.Value = 5000);
            // Only the Enter key rounds the value: 5000 becomes 4096, the largest power of two not
            // above it.
            Stand.Call("numericUpDownNumPhiriePsets_KeyPress", points, new KeyPressEventArgs('\r'));
            Assert.Equal(4096, points.Value);
        }

        [Fact]
        public unsafe void InternalCommutationBoxIsSavedAndTheTerminalsThenCarryTheReference()
        {
            CheckBox box = Stand.Control<CheckBox>("checkBoxUseInternalCommutation");
            string file = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "CalibrationSettings.xml");
            try
            {
                Stand.OnWindow(() => box.Checked = false);
                Stand.Call("checkBoxUseInternalCommutation_Click", box, EventArgs.Empty);
                // A click with the box cleared must write false to CalibrationSettings.xml next to
                // the assembly.
                Assert.Contains("<UseInternalConnectADC_DAC_TE01>false</UseInternalConnectADC_DAC_TE01>", File.ReadAllText(file));

                Module1.ConnectSlowDAC(MainForm.te01, false);
                Module1.SetSDAC_Value(MainForm.te01, 2000);
                // With the box cleared, the voltmeter must read the slow DAC's 2000 within ±1.
                Assert.InRange(Module1.GetUADC_Val(MainForm.te01, 10, true, 2000), 1999.0, 2001.0);
            }
            finally
            {
                // The box is checked and saved again in finally, so the settings file and
                // CalibrationSettingsThis end as true even if an assert above fails.
                Stand.OnWindow(() => box.Checked = true);
                Stand.Call("checkBoxUseInternalCommutation_Click", box, EventArgs.Empty);
            }
            Assert.True(CalibrationSettings.CalibrationSettingsThis.UseInternalConnectADC_DAC_TE01);
        }
    }
}
