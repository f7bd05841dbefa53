using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using metrologia;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("metrologia.Tests.StartTestsFirst", "metrologia.Tests")]

namespace metrologia.Tests
{
    /// <summary>
    /// StartTests run first: they see the window as a fresh start shows it, before other jobs change the coefficients
    /// </summary>
    public class StartTestsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // Key 0 for StartTests and 1 for the rest; OrderBy is stable, so the other collections
            // keep their order.
            return testCollections.OrderBy(collection => collection.DisplayName.EndsWith(".StartTests") ? 0 : 1);
        }
    }

    public class StartTests
    {
        [Fact]
        public void MainWindowShowsTheModulesCoefficients()
        {
            MainForm form = Stand.Form;
            DataGridView grid = Stand.Control<DataGridView>("dataGridViewManualCoeff");

            Assert.Equal("Калибровки", form.Text);
            // Seven rows per frequency: one row per range, six in all, plus one more row.
            Assert.Equal(25 * 7, grid.Rows.Count);
            // The stand's module as it comes: scale 1, offset 0 for every frequency, range and channel
            for (int freqIndex = 0; freqIndex < 25; freqIndex++)
            {
                for (int range = 0; range < 6; range++)
                {
                    // For example, frequency 22 and range 3 give row 158.
                    DataGridViewRow row = grid.Rows[freqIndex * 7 + 1 + range];
                    for (int channel = 0; channel < 4; channel++)
                    {
                        // Channel c shows its scale in cell 2c + 1 and its offset in cell 2c + 2;
                        // channel 3 uses cells 7 and 8.
                        Assert.Equal("1.000000", row.Cells[channel * 2 + 1].Value);
                        Assert.Equal("0.000000", row.Cells[channel * 2 + 2].Value);
                    }
                }
            }
        }
    }
}
