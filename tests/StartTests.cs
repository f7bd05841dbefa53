using System.Windows.Forms;
using metrologia;
using Xunit;

namespace metrologia.Tests
{
    public class StartTests
    {
        [Fact]
        public unsafe void MainWindowShowsTheModulesCoefficients()
        {
            MainForm form = Stand.Form;
            DataGridView grid = Stand.Control<DataGridView>("dataGridViewManualCoeff");

            Assert.Equal("Калибровки", form.Text);
            Assert.Equal(25 * 7, grid.Rows.Count);
            for (int freqIndex = 0; freqIndex < 25; freqIndex++)
            {
                for (int range = 0; range < 6; range++)
                {
                    DataGridViewRow row = grid.Rows[freqIndex * 7 + 1 + range];
                    for (int channel = 0; channel < 4; channel++)
                    {
                        float* block = (float*)((byte*)MainForm.module + 660 + channel * 2400 + freqIndex * 96);
                        int number = CalibrationSettings.RangesByOrder[range];
                        Assert.Equal(block[6 + number].ToString("f6"), row.Cells[channel * 2 + 1].Value);
                        Assert.Equal(block[number].ToString("f6"), row.Cells[channel * 2 + 2].Value);
                    }
                }
            }
        }
    }
}
