/*
 * A ScottPlot Windows Forms control that draws numbered lift-profile lines from a LiftProfile and
 * reports its axis changes to the owner through a callback. The constructor sets the labels and
 * frame, cuts the context menu down to Copy Image plus a Reset Scale item, stores the callbacks
 * and adds the control to its parent. InitNumberOfLinesVVA draws the first set of lines.
 * UpdateGraph later clears and redraws them on the UI thread with new angle and pressure arrays,
 * keeping the current axis limits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace HighSpeedDataAnalyzer
{
    class ValveVisPlot : ScottPlot.FormsPlot
    {
        private const int FONT_SIZE = 11;
        private const double LINE_WIDTH = 1.5;

        public int PlotIndex => plotIndex;

        /// <summary>
        /// These are the outer x bounds that AdjustXLimits clamps to, and they match the x range
        /// that ResetPlotScale restores.
        /// </summary>
        double XMin = -360, XMax = 360;

        private int plotIndex;
        private int totalNumberOfLines;
        List<string> lineString;
        ScottPlot.MarkerShape markerShape;

        Action<PlotAxisLimits> AxisChangedCallback;
        Action IsFirstPlotCallback;

        public ValveVisPlot(Control parent, int plotIdx, string xLabel, string yLabel, int numOfLines, LiftProfile liftProfile, List<string> lineList, Action<PlotAxisLimits> axisChangedCallback, Action isFirstPlotCallback)
        {
            this.plotIndex = plotIdx;

            plt.XLabel(xLabel, fontSize: FONT_SIZE, bold: true);
            plt.YLabel(yLabel, fontSize: FONT_SIZE, bold: true);
            plt.Frame(true, Color.Black, true, true, true, true);

            this.totalNumberOfLines = numOfLines;
            this.lineString = lineList;

            // Enum.GetNames returns names ordered by underlying value, so this picks the
            // MarkerShape member with the lowest value. Both drawing methods use it for their
            // lines.
            string[] tmpMarkerNames = Enum.GetNames(typeof(ScottPlot.MarkerShape));
            string markerValue = tmpMarkerNames[0];
            this.markerShape = (ScottPlot.MarkerShape)Enum.Parse(typeof(ScottPlot.MarkerShape), markerValue);


            // Remove the unwanted elements from the context menu
            ContextMenuStrip cms = this.ContextMenuStrip;
            // Matching items are gathered first and removed in a second loop, because removing
            // from cms.Items while enumerating it would invalidate the enumerator.
            List<ToolStripItem> itemsToRemove = new List<ToolStripItem>();
            foreach (ToolStripItem item in cms.Items)
            {
                if(item.Text.Equals("Copy Image") == false)
                {
                    itemsToRemove.Add(item); 
                }
            }
            foreach(ToolStripItem item in itemsToRemove)
            {
                cms.Items.Remove(item);
            }

            // Add in the plot scaling button to return back to the oringal scaling
            cms.Items.Add(new ToolStripMenuItem("Reset Scale", null, ResetPlotScale_ToolStrip));
            this.ContextMenuStrip = cms;

            this.IsFirstPlotCallback = isFirstPlotCallback;

            this.AxisChangedCallback = axisChangedCallback;
            this.AxesChanged += AxesChanged_EventHanlder;

            // Always the last thing done because others need to use it
            parent.Controls.Add(this);
        }

        private void AxesChanged_EventHanlder(object sender, EventArgs e)
        {
            // The plot index goes with the limits so the receiver can tell which plot's axes
            // moved.
            AxisChangedCallback(new PlotAxisLimits(plotIndex, plt.Axis()));
        }

        public void AdjustXLimits(double xMin, double xMax)
        {
            // Prevents users from zooming out past the axis of the plot.
            if (XMin > xMin) { xMin = XMin; }
            // Only the x range is clamped and y is left as it is. For example, a request for
            // (-400, 200) becomes (-360, 200).
            if (XMax < xMax) { xMax = XMax; }

            plt.Axis(x1: xMin, x2: xMax);
        }

        /// <summary>
        /// Invoke runs the render on the control's UI thread and blocks until it finishes, so this
        /// can be called from a worker thread.
        /// </summary>
        public void Render()
        {
            // Updates the graphs when necessary. 
            Invoke(new Action(() =>
            {
                Render(lowQuality: true);
            }));
        }

        private void ResetPlotScale_ToolStrip(object sender, EventArgs e)
        {
            // The owner's callback runs before this plot resets its own scale.
            IsFirstPlotCallback();
            ResetPlotScale();
        }

        public void ResetPlotScale()
        {
            // Resets to the full -360 to 360 x range and a fixed -15 to 15 y range.
            RestoreSpecificScale(-360, 360, -15, 15);
        }

        public int ScaleGraph(bool isChecked, int xLoc, int yLoc, int width, int height)
        {
            if (isChecked)
            {
                Location = new Point(xLoc, yLoc);
                Size = new Size(width, height);
            }
            else
            {
                // The plot is hidden by shrinking it to zero size. The returned Height is then 0,
                // so the caller can use the return value to place the next plot.
                Size = new Size(0, 0);
            }

            return this.Height;
        }


        public void RestoreSpecificScale(int xMin, int xMax, int yMin, int yMax)
        {
            plt.Axis(x1: xMin, x2: xMax, y1: yMin, y2: yMax);
        }

        public void InitNumberOfLinesVVA(LiftProfile liftProfile)
        {
            // lineString needs at least totalNumberOfLines entries, and liftProfile must supply a
            // pair for each index.
            for (int index = 0; index < totalNumberOfLines; index++)
            {
                (double[] x, double[] y) = liftProfile.GetProfilePairs(index);

                var lines = plt.PlotScatter(x, y, markerSize: 5, label: lineString[index], markerShape: markerShape);

                if (index == 1 || index == 3)
                {
                    lines.lineStyle = ScottPlot.LineStyle.Dash;
                }
            }

            plt.Legend(fontSize: FONT_SIZE, location: ScottPlot.legendLocation.lowerRight);


            // Updates the graphs when necessary. 
            Render(lowQuality: true);
        }

        public void UpdateGraph(double[] newIntakeAngles, double[] newExhaustAngles, double[] newPressures, LiftProfile liftProfile)
        {
            Invoke(new Action(() =>
            {
                // The current limits are saved before Clear and restored after the redraw, so a
                // user's zoom or pan survives each update.
                var axis = plt.Axis();
                plt.Clear();

                double[] xValues, yValues;
                for (int lineIndex = 0; lineIndex < totalNumberOfLines; lineIndex++)
                {
                    switch(lineIndex)
                    {
                        case 0:
                            (_, yValues) = liftProfile.GetProfilePairs(lineIndex);
                            xValues = newExhaustAngles;
                            break;
                        case 2:
                            (_, yValues) = liftProfile.GetProfilePairs(lineIndex);
                            xValues = newIntakeAngles;
                            break;
                        case 4:
                            (xValues, _) = liftProfile.GetProfilePairs(lineIndex);
                            yValues = newPressures;
                            break;
                        default:
                            (xValues, yValues) = liftProfile.GetProfilePairs(lineIndex);
                            break;
                    }
                    

                    var lines = plt.PlotScatter(xValues, yValues, lineWidth: LINE_WIDTH, markerSize: 5, label: lineString[lineIndex], markerShape: markerShape);

                    if (lineIndex == 1 || lineIndex == 3)
                    {
                        lines.lineStyle = ScottPlot.LineStyle.Dash;
                    }
                }

                // The legend font here is 8, smaller than the FONT_SIZE that InitNumberOfLinesVVA
                // uses.
                plt.Legend(location: ScottPlot.legendLocation.lowerRight, fontSize:8);
                plt.Axis(axis);


                // Updates the graphs when necessary. 
                Render(lowQuality: true);
            }));
        }
    }
}
