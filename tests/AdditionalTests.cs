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
        private static double[] PhaseDifferences(int type, decimal frequency)
        {
            Stand.Pick(0, null);
            Stand.OnWindow(() =>
            {
                Stand.Control<ComboBox>("comboBoxAdditionalType").SelectedIndex = type;
                Stand.Form.numericUpDownPhazeGenFreq.Value = frequency;
                Stand.Form.numericUpDownNumPhiriePsets.Value = 8192;
            });
            string[] log = Stand.LogOf(() => Stand.Call("SwitchAdditional"));
            return log.Select(line => double.Parse(Regex.Match(line, @"= (-?[0-9.]+) град").Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
        }

        private static void GrowInProportion(int type, int count)
        {
            double[] single = PhaseDifferences(type, 5000);
            double[] twice = PhaseDifferences(type, 10000);
            Assert.Equal(count, single.Length);
            Assert.Equal(count, twice.Length);
            for (int i = 0; i < count; i++)
            {
                Assert.InRange(Math.Abs(single[i]), 1.0, 45.0);
                Assert.InRange(twice[i] / single[i], 1.95, 2.05);
            }
        }

        [Fact]
        public void PhasesOfTwoModulesDifferInProportionToFrequency()
        {
            GrowInProportion(0, 4);
        }

        [Fact]
        public void PhasesOfTheChannelsDifferInProportionToFrequency()
        {
            GrowInProportion(1, 3);
        }

        [Fact]
        public void FftPointsRoundDownToAPowerOfTwoOnEnter()
        {
            NumericUpDown points = Stand.Form.numericUpDownNumPhiriePsets;
            Stand.OnWindow(() => points.Value = 5000);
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
                Assert.Contains("<UseInternalConnectADC_DAC_TE01>false</UseInternalConnectADC_DAC_TE01>", File.ReadAllText(file));

                Module1.ConnectSlowDAC(MainForm.te01, false);
                Module1.SetSDAC_Value(MainForm.te01, 2000);
                Assert.InRange(Module1.GetUADC_Val(MainForm.te01, 10, true, 2000), 1999.0, 2001.0);
            }
            finally
            {
                Stand.OnWindow(() => box.Checked = true);
                Stand.Call("checkBoxUseInternalCommutation_Click", box, EventArgs.Empty);
            }
            Assert.True(CalibrationSettings.CalibrationSettingsThis.UseInternalConnectADC_DAC_TE01);
        }
    }
}
