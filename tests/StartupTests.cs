/*
 * Checks on the shared UI thread that the main window starts on the measurement controls with
 * "Ready." as the newest status, that the About handler opens a single three-tab window, and that
 * both grids are large enough to show their first two columns and at least half a row. Forms are
 * closed in finally blocks, so a failed assertion still closes the window.
 */
using System.Linq;
using System.Windows.Forms;
using HighSpeedDataAnalyzer;
using Xunit;

namespace ECHO.Tests
{
    public class StartupTests
    {
        [Fact]
        public void MainFormOpensOnMeasurePageAndInfoOpensAbout()
        {
            EchoForm form = Ui.ShowMainForm();
            try
            {
                Assert.True(Ui.Run(() => Ui.Get<GroupBox>(form, "measureControlBox").Visible && !Ui.Get<GroupBox>(form, "engineConfigureBox").Visible));
                // Only the text after the last two-space gap is compared, so a status line such as
                // "x  Ready." passes.
                Assert.Equal("Ready.", Ui.LastStatus(form).Split(new[] { "  " }, System.StringSplitOptions.None).Last());

                Ui.Click(form, "ButtonAbout_ClickEventHandler");
                // Single throws if no About window or more than one is open, and that throws
                // inside the test.
                AboutForm about = Ui.Run(() => Application.OpenForms.OfType<AboutForm>().Single());
                Assert.Equal(3, Ui.Run(() => about.Controls.OfType<TabControl>().Single().TabCount));
                Ui.Close(about);
            }
            finally
            {
                Ui.Close(form);
            }
        }

        [Fact]
        public void GridsAreSizedToTheirRowsAndColumns()
        {
            EchoForm form = Ui.ShowMainForm();
            try
            {
                foreach (string name in new[] { "resultsGridView", "recordSettingGridView" })
                {
                    DataGridView grid = Ui.Get<DataGridView>(form, name);
                    Assert.True(Ui.Run(() => grid.Width >= grid.Columns[0].Width + grid.Columns[1].Width), name);
                    // Integer division halves the row height, so a 23-pixel row needs the grid to
                    // be more than the header height plus 11.
                    Assert.True(Ui.Run(() => grid.Height > grid.ColumnHeadersHeight + grid.Rows[0].Height / 2), name);
                }
            }
            finally
            {
                Ui.Close(form);
            }
        }
    }
}
