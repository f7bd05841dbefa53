/*
 * Checks automatic calibration on the range "1 В" at 39062 Hz by changing the module descriptor's
 * coefficient floats directly in memory. Block finds those floats, CalibratedError measures how
 * far the channels' readings stray from the voltmeter, and Flash reads the module's stored copy of
 * the coefficients. One test resets the coefficients, runs the calibration with writing enabled
 * and checks the log, the accuracy, the grid and the flash. The other stops a run halfway and
 * checks that the flash is unchanged and that a second start was refused.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using metrologia;
using Xunit;

namespace metrologia.Tests
{
    public class AutoCalibrationTests
    {
        private const int FrequencyIndex = 22;  // 39062 Hz
        private const int RangeOne = 0;         // range number of "1 В"

        /// <summary>
        /// Largest error, % of the range "1 В", of the channels' calibrated readings of 500 mV against the voltmeter
        /// </summary>
        private static unsafe double CalibratedError()
        {
            // The frequency and the 1000 range are set before reading, so the measurement uses the
            // coefficients that Block(channel) addresses.
            CalibrationSettings.SetFrequency(MainForm.module, 39062);
            Module1.SetModuleRange(MainForm.module, 1000, false);
            Module1.ConnectSlowDAC(MainForm.te01, false);
            Module1.SetSDAC_Value(MainForm.te01, 500);
            double reference = Module1.GetUADC_Val(MainForm.te01, 10, true, 500);
            double[][] data = Module1.ReadChannels(MainForm.module, 1024, 1000, true);
            // The error is the largest difference between a channel's mean and the voltmeter, as a
            // percentage of 1000. Example: a mean of 503 against 500 gives 3 / 1000 * 100 = 0.3.
            return data.Max(channel => Math.Abs(channel.Average() - reference)) / 1000 * 100;
        }

        private static unsafe float* Block(int channel)
        {
            // Each channel takes 2400 bytes, which is 25 frequency blocks of 96 bytes (24 floats
            // each). Index 6 + range is the float that the grid shows in the channel's scale
            // column, and index range is the float compared with the flash.
            return (float*)((byte*)MainForm.module + 660 + channel * 2400 + FrequencyIndex * 96);
        }

        private static unsafe byte[] Flash()
        {
            // The 9600 bytes are four channel areas of 2400 bytes, with the same layout that Block
            // uses in memory.
            byte[] flash = new byte[9600];
            fixed (byte* data = flash)
            {
                Assert.Equal(0, Module1.LTR22_ReadAVRBroaching(MainForm.module, data, 9600, 0, 1000));
            }
            return flash;
        }

        [Fact]
        public unsafe void AutocalibratedRangeReadsTheVoltmetersVoltageAndIsWritten()
        {
            MainForm form = Stand.Form;
            for (int channel = 0; channel < 4; channel++)
            {
                // Scale 1 and offset 0 for every channel. The assert below needs the readings to
                // be off by more than 0.3 % with these values.
                Block(channel)[6 + RangeOne] = 1;
                Block(channel)[RangeOne] = 0;
            }
            Assert.True(CalibratedError() > 0.3);

            Stand.Pick(4, "39062");
            Stand.OnWindow(() => Stand.Control<CheckBox>("checkBoxWriteCalibCoeffAfterAutoCalib").Checked = true);
            int first = form.listBoxCalibrationStatus.Items.Count;
            string[] log = Stand.LogOf(() =>
            {
                Stand.Call("RunCalibrovka");
                // The loop polls up to 100 times at 100 ms, about 10 s, for the write line among
                // the lines added since first. The log is taken only after that line appears or
                // the wait runs out.
                for (int wait = 0; wait < 100 && !form.listBoxCalibrationStatus.Items.Cast<object>().Skip(first).Contains("Калибровочные коэффициенты записаны в модуль"); wait++)
                {
                    Thread.Sleep(100);
                }
            });
            Assert.Equal("Автокалибровка: частота 39062 Гц, диапазон 1 В", log[0]);
            Assert.Equal(4, log.Count(line => line.StartsWith("  канал ")));
            Assert.Equal("Калибровочные коэффициенты записаны в модуль", log.Last());

            Assert.True(CalibratedError() < 0.02);
            // The grid has 7 rows per frequency, so this row is one inside frequency 22's group.
            // The row must show the new scale formatted with six decimals.
            DataGridViewRow row = Stand.Control<DataGridView>("dataGridViewManualCoeff").Rows[FrequencyIndex * 7 + 4];
            for (int channel = 0; channel < 4; channel++)
            {
                Assert.NotEqual(1f, Block(channel)[6 + RangeOne]);
                Assert.Equal(Block(channel)[6 + RangeOne].ToString("f6"), row.Cells[channel * 2 + 1].Value);
                // The flash offset repeats Block's arithmetic with 4 bytes per float, so the
                // stored offset must equal the one in memory.
                Assert.Equal(Block(channel)[RangeOne], BitConverter.ToSingle(Flash(), channel * 2400 + FrequencyIndex * 96 + RangeOne * 4));
            }
        }

        [Fact]
        public void StopEndsTheRunWithoutWritingAndStartIsRefusedMeanwhile()
        {
            MainForm form = Stand.Form;
            Stand.Pick(0, "39062");
            Stand.OnWindow(() => Stand.Control<CheckBox>("checkBoxWriteCalibCoeffAfterAutoCalib").Checked = true);
            byte[] before = Flash();

            string[] log = Stand.LogOf(() =>
            {
                // RunCalibrovka runs on a separate thread. The test thread stays free to press
                // start and stop while the run goes on.
                Thread run = new Thread(() => Stand.Call("RunCalibrovka"));
                run.Start();
                // The loop waits until the run has set RunProcess and logged its first line, so
                // the calls below land inside the run.
                while (!form.RunProcess || form.listBoxCalibrationStatus.Items.Count == 0)
                {
                    Thread.Sleep(20);
                }
                Stand.Call("RunCalibrovka");
                Assert.Contains("Идет сеанс связи с модулем, нельзя запускать два одновременно", form.toolStripStatusLabel1.Text);
                Stand.Call("buttonStopAutoCalibration_Click", null, null);
                // Stop must end the run within 15 s. The extra 500 ms lets lines posted late reach
                // the list before LogOf reads it.
                Assert.True(run.Join(15000));
                Thread.Sleep(500);
            });
            Assert.Single(log, line => line.StartsWith("Автокалибровка"));
            Assert.DoesNotContain("Калибровочные коэффициенты записаны в модуль", log);
            // The flash must be byte for byte the same as before the run, so nothing was written.
            Assert.Equal(before, Flash());
        }
    }
}
