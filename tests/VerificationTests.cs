/*
 * Runs each verification type from the main window and checks the log lines it adds, the status
 * panel's colour and Module1.VerificationResult. Number reads the value after a label in a log
 * line. PassesThenFailsWhenTightened runs a type with the settings as loaded, then again after
 * narrowing a limit, and reloads the settings from file in finally so later tests see the shipped
 * limits. The DC test resets coefficients in the module descriptor and autocalibrates without
 * writing before verifying again.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using metrologia;
using Xunit;

namespace metrologia.Tests
{
    public class VerificationTests
    {
        private static double Number(string line, string after)
        {
            // double.Parse uses the current culture here. If the label is missing, the group is
            // empty and Parse throws FormatException.
            return double.Parse(Regex.Match(line, Regex.Escape(after) + @" (-?[0-9.]+)").Groups[1].Value);
        }

        [Fact]
        public unsafe void DcVerificationFailsBeforeAndPassesAfterAutocalibration()
        {
            MainForm form = Stand.Form;
            Stand.Pick(3, "39062");
            for (int channel = 0; channel < 4; channel++)
            {
                // This uses the same block layout as AutoCalibrationTests.Block. Index 6 + 1 and
                // index 1 reset the scale and offset of range number 1 at frequency 22.
                float* block = (float*)((byte*)MainForm.module + 660 + channel * 2400 + 22 * 96);
                block[6 + 1] = 1;
                block[1] = 0;
            }

            string[] log = Stand.Verify(0);
            // Twelve lines, 3 × 4. At least one error above 0.1 must turn the panel red.
            Assert.Equal(3 * 4, log.Length);
            Assert.Contains(log, line => Math.Abs(Number(line, "погрешность")) > 0.1);
            Assert.Equal(Color.Red, Stand.Panel);

            Stand.OnWindow(() => Stand.Control<CheckBox>("checkBoxWriteCalibCoeffAfterAutoCalib").Checked = false);
            // With writing off, the new coefficients stay only in memory. The second verification
            // still uses them, and no flash write happens.
            Stand.Call("RunCalibrovka");
            log = Stand.Verify(0);
            Assert.All(log, line => Assert.InRange(Number(line, "погрешность"), -0.1, 0.1));
            // Each measured value must be within 0.3 of the "АЦП U" value logged on the same line.
            Assert.All(log, line => Assert.InRange(Number(line, "измерено") - Number(line, "АЦП U"), -0.3, 0.3));
            Assert.Equal(Color.Green, Stand.Panel);
            Assert.Equal(0, Module1.VerificationResult);
        }

        [Fact]
        public void OverflowShowsExactlyPastEachRangesLimit()
        {
            Stand.Pick(0, null);
            string[] log = Stand.Verify(6);
            // 6 × 4 × 4 = 96 lines. The two counts below add up to 96, so every line must show
            // overflow exactly where it was expected.
            Assert.Equal(6 * 4 * 4, log.Length);
            Assert.Equal(6 * 2 * 4, log.Count(line => line.EndsWith("переполнение есть, ожидалось есть")));
            Assert.Equal(6 * 2 * 4, log.Count(line => line.EndsWith("переполнение нет, ожидалось нет")));
            Assert.Equal(Color.Green, Stand.Panel);
        }

        /// <summary>
        /// Runs a verification type on the range "1 В" with the settings as shipped, then with one limit tightened
        /// </summary>
        private static string[] PassesThenFailsWhenTightened(int type, Action tighten)
        {
            Stand.Pick(4, null);
            CalibrationSettings.CalibrationSettingsStruct shipped = CalibrationSettings.CalibrationSettingsThis;
            string[] log = Stand.Verify(type);
            Assert.Equal(Color.Green, Stand.Panel);
            try
            {
                // tighten narrows a limit in CalibrationSettingsThis. The second verification must
                // then fail, turn the panel red and set VerificationResult to -1.
                tighten();
                Stand.Verify(type);
                Assert.Equal(Color.Red, Stand.Panel);
                Assert.Equal(-1, Module1.VerificationResult);
            }
            finally
            {
                // The settings are reloaded in finally, so a tightened limit never outlives the
                // test even when an assert fails.
                CalibrationSettings.CalibrationSettingsThis = Reload();
            }
            // Only the first, passing run's lines are returned for the caller's checks.
            return log;
        }

        private static CalibrationSettings.CalibrationSettingsStruct Reload()
        {
            // LoadCalibrationSettings is expected to fill the static CalibrationSettingsThis again
            // from the settings file.
            MainForm.CalibrationSettingsThis.LoadCalibrationSettings();
            return CalibrationSettings.CalibrationSettingsThis;
        }

        [Fact]
        public void AcAmplitudesMatchTheGeneratedOnes()
        {
            string[] log = PassesThenFailsWhenTightened(1, () =>
            {
                foreach (var g in CalibrationSettings.CalibrationSettingsThis.ACParameters[0].FrequencyGenerationParameters)
                {
                    // Index 3 is the one these tests tighten for the range that Pick(4) selects.
                    g.RangeParametersError[3].MaxError = 0.001;
                }
            });
            // 2 × 2 × 4 = 16 lines. Each measured amplitude must be within 2 % of the generated
            // one.
            Assert.Equal(2 * 2 * 4, log.Length);
            Assert.All(log, line => Assert.InRange(Number(line, "измерено") / Number(line, "амплитуда"), 0.98, 1.02));
        }

        [Fact]
        public void SignalToNoiseIsMeasuredFromTheSpectrum()
        {
            // A limit of 100 is above the 65–90 range the passing run must report, so the run
            // fails.
            string[] log = PassesThenFailsWhenTightened(2, () => CalibrationSettings.CalibrationSettingsThis.SNRParameters.RangeParameters[3].MaxError = 100);
            Assert.Equal(4, log.Length);
            Assert.All(log, line => Assert.InRange(Number(line, "сигнал/шум"), 65.0, 90.0));
        }

        [Fact]
        public void CommonModeRejectionIsMeasured()
        {
            // A limit of 120 is above the 70–90 range that the passing run's values must fall in.
            string[] log = PassesThenFailsWhenTightened(3, () => CalibrationSettings.CalibrationSettingsThis.SinFazParameters.RangeParameters[3].MaxError = 120);
            Assert.Equal(4, log.Length);
            Assert.All(log, line => Assert.InRange(Number(line, "подавление"), 70.0, 90.0));
        }

        [Theory]
        [InlineData(4)]
        [InlineData(5)]
        public void FrequencyResponseFillsOneRowPerGenerationFrequency(int type)
        {
            DataGridView grid = Stand.Control<DataGridView>("dataGridViewAFCData");
            string[] log = PassesThenFailsWhenTightened(type, () =>
            {
                CalibrationSettings.CalibrationSettingsThis.AFC_AC.RangeParameters[3].MaxError = 0.00001;
                CalibrationSettings.CalibrationSettingsThis.AFC_DC.RangeParameters[3].MaxError = 0.00001;
            });
            // One line for each of the five generation frequencies, plus one more.
            Assert.Equal(5 + 1, log.Length);
            // The grid can fill after the log lines appear, so the test waits 300 ms before
            // counting rows.
            Thread.Sleep(300);
            Assert.Equal(5, grid.Rows.Count);
            // The last of the five rows must show a frequency near 15000, and every channel's
            // value in the first row must be within ±0.1.
            Assert.InRange(double.Parse(grid.Rows[4].Cells[1].Value.ToString()), 14990.0, 15010.0);
            for (int channel = 0; channel < 4; channel++)
            {
                Assert.InRange(double.Parse(grid.Rows[0].Cells[3 + channel].Value.ToString()), -0.1, 0.1);
            }
        }
    }
}
