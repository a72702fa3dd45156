/*
 * Builds plot controls directly on a 1200 by 900 window that each test creates and Dispose closes,
 * with no main form, and checks their axis dialogs, placement, selection boxes and the valve lift
 * profiles. EditAxes opens a plot's axis dialog through its private double-click handler and
 * answers it, so the axis text is parsed as if typed. Parsing that could depend on the decimal
 * separator is checked by running steps under de-DE.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HighSpeedDataAnalyzer;
using ScottPlot;
using Xunit;

namespace ECHO.Tests
{
    /// <summary>
    /// The plots and their selection boxes, on a window of the test's own, and the valve profiles
    /// that the valve plot draws.
    /// </summary>
    public class PlotTests : IDisposable
    {
        private readonly Form host = Ui.Run(() =>
        {
            var form = new Form { Size = new Size(1200, 900) };
            form.Show();
            return form;
        });

        public void Dispose() => Ui.Close(host);

        /// <summary>
        /// Double-clicks the plot and types text into its axis dialog, as a user would.
        /// </summary>
        private static void EditAxes(object plot, string text)
        {
            Func<string> dialog = Ui.AnswerDialog("OK", text);
            Ui.Run(() => plot.GetType().GetMethod("CustomPlot_MouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(plot, new object[] { plot, new MouseEventArgs(MouseButtons.Left, 2, 100, 100, 0) }));
            Assert.Contains("Axis Adjustment", dialog());
        }

        [Fact]
        public void AxisDialogsTakePointDecimalsAndLeaveTheAxesOnOtherText()
        {
            TimeDomainPlot scope = Ui.Run(() => new TimeDomainPlot(host));
            FormsPlot analog = Ui.Get<FormsPlot>(scope, "analogChannelPlot");
            double[] before = Ui.Run(() => analog.plt.Axis());
            // "x" is not a number, so the whole entry is dropped and the axes stay as they were.
            EditAxes(scope, "x,0.5,-5,5");
            Assert.Equal(before, Ui.Run(() => analog.plt.Axis()));
            using (Ui.Culture("de-DE"))
            {
                // Under de-DE, where the comma is the decimal separator, -0.1 and 0.5 must still
                // be read with their points as decimals.
                EditAxes(scope, "-0.1,0.5,-5,1500");
            }
            Assert.Equal(new[] { -0.1, 0.5, -5, 1500 }, Ui.Run(() => analog.plt.Axis()));

            DataLinePlot crank = Ui.Run(() => new DataLinePlot(host, 0, 1440, "Crank Angle (deg)", "Pressure (bar)", 4, limits => { }, () => { }));
            before = Ui.Run(() => crank.plt.Axis());
            // An empty third field leaves all four limits unchanged, not just the y minimum.
            EditAxes(crank, "-100,100,,60");
            Assert.Equal(before, Ui.Run(() => crank.plt.Axis()));
        }

        [Fact]
        public void CrankPlotsArePlacedAtTheGivenPosition()
        {
            CrankDomainPlot plots = Ui.Run(() => new CrankDomainPlot(host, 10));
            // The last two arguments must become the pressure plot's location.
            Ui.Run(() => plots.UpdatePlotArea(800, 600, 300, 50));
            Assert.Equal(new Point(300, 50), Ui.Run(() => Ui.Get<DataLinePlot>(plots, "presPlot").Location));
        }

        [Fact]
        public void DiagnosticsSelectionBoxesDoNotOverlapWithAWideMargin()
        {
            DiagnosticsPlot plots = Ui.Run(() => new DiagnosticsPlot(host, 20));
            Rectangle[] boxes = Ui.Run(() => Ui.Get<GroupBox>(plots, "checkBoxGroup").Controls.OfType<CheckBox>().Select(box => box.Bounds).ToArray());
            Assert.Equal(10, boxes.Length);
            // Each check box is compared with every other one, and no two may intersect.
            Assert.DoesNotContain(boxes, box => boxes.Any(other => other != box && other.IntersectsWith(box)));
        }

        [Fact]
        public void LiftProfilesReadPointDecimalsAndTakeReferencesFromQualifyingSamplesOnly()
        {
            LiftProfile profile = new LiftProfile();
            using (Ui.Culture("de-DE"))
            {
                // The profile read under de-DE must equal the one read under the current culture.
                Assert.Equal(profile.intakeValveProfile, new LiftProfile().intakeValveProfile);
            }

            // Only the samples at 30 and 40 deg lie in the lift window, both above the mean angle.
            MethodInfo find = typeof(LiftProfile).GetMethod("findReferenceAnglesAndPivotIndex", BindingFlags.NonPublic | BindingFlags.Instance);
            var references = ((double, double, int))find.Invoke(profile, new object[] { new double[] { 0, 10, 20, 30, 40 }, new[] { 0, 0.2, 0.5, 0.95, 0.95 }, 5, true });
            // The result holds the two reference angles, 30 and 40, and index 3, where 30 deg sits
            // in the angle array.
            Assert.Equal((30.0, 40.0, 3), references);
        }
    }
}
