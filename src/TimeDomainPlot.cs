/*
 * Draws time-domain captures in two stacked ScottPlot charts: analog channel voltages on top and
 * crank and cam counter edges below, each given half the height by Resize. UpdateEntireGraph draws
 * a whole capture and UpdatePartialPlotContent only its first customPos seconds. Both run their
 * work on each control's thread through Invoke, clear and redraw the series, then put back the
 * user's view unless isFirstPlot calls for ResetPlotScale. The analog plot's context menu toggles
 * channels in lineSelectionList, which only the next redraw reads, and a double-click dialog sets
 * the axes by hand. Setting Visible to true re-arms the first-plot rescale.
 */
using ScottPlot;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using static HighSpeedDataAnalyzer.Utility;

namespace HighSpeedDataAnalyzer
{
    class TimeDomainPlot
    {
        /*ScottPlot Controls*/
        FormsPlot analogChannelPlot = new FormsPlot();
        FormsPlot digitalChannelPlot = new FormsPlot();

        private const int FONT_SIZE = 11;
        private const double LINE_WIDTH = 1.5;
        /// <summary>
        /// Set in the constructor and used for every series on both plots.
        /// </summary>
        private ScottPlot.MarkerShape markerShape;

        /// <summary>
        /// Series labels by channel index, so NUMBER_OF_ANALOG_INPUTS can be at most eight;
        /// digitalString likewise limits the counter inputs to two.
        /// </summary>
        private List<string> lineString = new List<string> { "CH1", "CH2", "CH3", "CH4", "CH5", "CH6", "CH7", "CH8" };
        private List<string> digitalString = new List<string> { "CRA", "CAM" };

        /*Flags*/
        private bool visible;
        /// <summary>
        /// While set, each redraw ends with ResetPlotScale instead of keeping the user's view; both
        /// update methods clear it after both plots are drawn.
        /// </summary>
        private bool isFirstPlot = true;

        /*Plotting*/
        private const String XLABEL = "Time (s)";
        /// <summary>
        /// XMin and XMax are the x range that ResetPlotScale forces after auto-scaling; XMin starts
        /// at 0.
        /// </summary>
        private double XMin;
        private double XMax = Oscilloscope.DEFAULT_DURATION;

        /// <summary>
        /// One flag per analog channel, all true at first to match the checked menu items.
        /// </summary>
        private bool[] lineSelectionList;

        /// <summary>
        /// Two zeros that give the digital plot two placeholder series before any data arrives; the
        /// first update's Clear removes them.
        /// </summary>
        private double[] initLineVale = new double[2];


        public TimeDomainPlot(Control parent)
        {
            analogChannelPlot.plt.XLabel(XLABEL, fontSize: FONT_SIZE, bold: true);
            digitalChannelPlot.plt.XLabel(XLABEL, fontSize: FONT_SIZE, bold: true);

            analogChannelPlot.plt.YLabel("Voltage", fontSize: FONT_SIZE, bold: true);
            digitalChannelPlot.plt.YLabel("Crank & Cam Falling Edge", fontSize: FONT_SIZE, bold: true);

            analogChannelPlot.plt.Frame(true, System.Drawing.Color.Black, true, true, true, true);
            digitalChannelPlot.plt.Frame(true, System.Drawing.Color.Black, true, true, true, true);

            analogChannelPlot.plt.Ticks(xTickLabelNumberFormat: "N2", yTickLabelNumberFormat: "N2");
            digitalChannelPlot.plt.Ticks(xTickLabelNumberFormat: "N2", yTickLabelNumberFormat: "N2");


            var shapeList = Enum.GetNames(typeof(ScottPlot.MarkerShape));
            // Parsing the first enum name gives the enum's first declared member.
            markerShape = (ScottPlot.MarkerShape)Enum.Parse(typeof(ScottPlot.MarkerShape), shapeList[0]);


            lineSelectionList = new bool[NUMBER_OF_ANALOG_INPUTS];
            for(int i = 0; i < NUMBER_OF_ANALOG_INPUTS; i++ )
            {
                lineSelectionList[i] = true;
            }

            CreateContextMenuStrip(analogChannelPlot);
            CreateContextMenuStrip(digitalChannelPlot);


            digitalChannelPlot.plt.PlotScatter(
                initLineVale, initLineVale, lineWidth: LINE_WIDTH, markerSize: 5, markerShape: markerShape);
            digitalChannelPlot.plt.PlotScatter(
                initLineVale, initLineVale, lineWidth: LINE_WIDTH, markerSize: 5, markerShape: markerShape);

            // Both plots stay hidden until Visible is set to true.
            analogChannelPlot.Visible = false;
            digitalChannelPlot.Visible = false;
            analogChannelPlot.MouseDoubleClick += CustomPlot_MouseDoubleClick;
            digitalChannelPlot.MouseDoubleClick += CustomPlot_MouseDoubleClick;
            analogChannelPlot.Configure(enablePopup: false);
            digitalChannelPlot.Configure(enablePopup: false);
            

            parent.Controls.AddRange(new Control[] { analogChannelPlot, digitalChannelPlot });
        }

        private void CreateContextMenuStrip(FormsPlot plot)
        {
            var cms = plot.ContextMenuStrip;
            var itemToRemove = new List<ToolStripItem>();
            // Items are collected first and removed in a second loop, because the collection
            // cannot change while it is being enumerated; only Copy Image survives.
            foreach (ToolStripItem item in cms.Items)
            {
                if (item.Text.Equals("Copy Image"))
                {

                }
                else
                {
                    itemToRemove.Add(item);
                }
            }

            foreach (var itemR in itemToRemove)
            {
                cms.Items.Remove(itemR);
            }

            // Reset Scale is added to both plots and calls ResetPlotScale, which rescales both
            // plots at once.
            cms.Items.Add(new ToolStripMenuItem("Reset Scale", null, ResetPlotScale_ToolStrip));


            if (plot == analogChannelPlot)
            {
                for (int i = 0; i < NUMBER_OF_ANALOG_INPUTS; i++)
                {
                    // Item text is CH plus the one-based channel number, which
                    // UpdateAnalogChannelSelection reads back from its last character.
                    var checkBox = new ToolStripMenuItem("CH" + (i + 1).ToString(), null, UpdateAnalogChannelSelection);
                    checkBox.Checked = true;
                    cms.Items.Add(checkBox);
                }
            }


            plot.ContextMenuStrip = cms;
        }

        private void UpdateAnalogChannelSelection(object sender, EventArgs e)
        {
            // Finds the clicked item by comparing texts, flips its check mark by hand and copies
            // the new state into lineSelectionList; the plot itself changes only on the next
            // update.
            foreach (ToolStripMenuItem box in analogChannelPlot.ContextMenuStrip.Items)
            {
                if (box.Text == sender.ToString())
                {
                    box.Checked = !box.Checked;
                    // For example, CH3 ends in 3 and gives index 2.
                    int index = Convert.ToInt32(box.Text.Last().ToString()) - 1;
                    lineSelectionList[index] = box.Checked;
                }
            }
        }

        private void CustomPlot_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The dialog opens on the analog plot's current axes in the order xMin, xMax, yMin,
            // yMax, whichever plot was clicked.
            // The numbers are written and read with a decimal point and no group separators, so
            // that the comma only separates the four fields.
            var axis = new PlotAxisLimits(0, analogChannelPlot.plt.Axis());
            // xMin is shown rounded to a whole number and the other three limits with two
            // decimals.
            var message = axis.limits[0].ToString("F0", CultureInfo.InvariantCulture) + ",";
            message += axis.limits[1].ToString("F2", CultureInfo.InvariantCulture) + ",";
            message += axis.limits[2].ToString("F2", CultureInfo.InvariantCulture) + ",";
            message += axis.limits[3].ToString("F2", CultureInfo.InvariantCulture);

            if (DataLinePlot.ShowInputDialog(ref message) != DialogResult.OK)
            {
                return;
            }

            // Anything other than exactly four comma-separated numbers leaves the axes as they are.
            string[] texts = message.Split(',');

            if (4 != texts.Length || !texts.All(text => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
            {
                return;
            }

            double tempXMin = Convert.ToDouble(texts[0], CultureInfo.InvariantCulture);
            // Each limit is moved to the other side of zero if needed, so zero stays inside both
            // ranges: entering 0.5,2,1,5 sets x from -0.1 to 2 and y from -0.1 to 5.
            if (tempXMin > 0)
            {
                tempXMin = -0.1;
            }

            double tempXMax = Convert.ToDouble(texts[1], CultureInfo.InvariantCulture);
            if (tempXMax < 0)
            {
                tempXMax = 0.1;
            }

            double tempYMin = Convert.ToDouble(texts[2], CultureInfo.InvariantCulture);
            if (tempYMin > 0)
            {
                tempYMin = -0.1;
            }

            double tempYMax = Convert.ToDouble(texts[3], CultureInfo.InvariantCulture);
            if (tempYMax < 0)
            {
                tempYMax = 0.1;
            }

            analogChannelPlot.plt.Axis(tempXMin, tempXMax, tempYMin, tempYMax);
            // The digital plot takes only the x range; its y range is left unchanged.
            digitalChannelPlot.plt.Axis(tempXMin, tempXMax);
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                // Each visibility change runs through Invoke on the control's own thread.
                if (value == true)
                {
                    visible = true;
                    // Showing the plots again makes the next update auto-scale.
                    isFirstPlot = true;

                    analogChannelPlot.Invoke(new Action(() =>
                    {
                        analogChannelPlot.Visible = true;
                    }));
                    digitalChannelPlot.Invoke(new Action(() =>
                    {
                        digitalChannelPlot.Visible = true;
                    }));
                }
                else
                {
                    visible = false;
                    analogChannelPlot.Invoke(new Action(() =>
                    {
                        analogChannelPlot.Visible = false;
                    }));

                    digitalChannelPlot.Invoke(new Action(() =>
                       {
                            digitalChannelPlot.Visible = false;
                       }));
                }
            }
        }

        private void ResetPlotScale_ToolStrip(object sender, EventArgs e)
        {
            ResetPlotScale();
        }

        public void ResetPlotScale()
        {
            try
            {
                // Auto-scales both axes with margins and then overrides x with XMin to XMax, so y
                // fits the data while x shows the whole stored span.
                analogChannelPlot.plt.AxisAuto(horizontalMargin: 0.05, verticalMargin: 0.1, tight: false, y2: false);
                analogChannelPlot.plt.Axis(XMin, XMax);
                digitalChannelPlot.plt.AxisAuto(horizontalMargin: 0.05, verticalMargin: 0.1, tight: false, y2: false);
                digitalChannelPlot.plt.Axis(XMin, XMax);
            }
            catch (Exception)
            {
            }
            
        }

        public void SetXLimits(double xMin, double xMax)
        {
            // Stored so that later ResetPlotScale calls keep this range.
            XMin = xMin;
            XMax = xMax;

            analogChannelPlot.plt.Axis(x1: XMin, x2: XMax);
            digitalChannelPlot.plt.Axis(x1: XMin, x2: XMax);
        }

        public void Resize(int xLoc, int yLoc, int width, int height)
        {
            analogChannelPlot.Location = new System.Drawing.Point(xLoc, yLoc);
            analogChannelPlot.Size = new System.Drawing.Size(width, height / 2);
            // The digital plot starts at the analog plot's bottom; with height 601 each plot gets
            // 300 pixels, because integer division drops the odd pixel.
            digitalChannelPlot.Location = new System.Drawing.Point(xLoc, analogChannelPlot.Bottom);
            digitalChannelPlot.Size = new System.Drawing.Size(width, height / 2);
        }

        public void UpdateEntireGraph(TimeDomainData timeDomainData)
        {
            // Assumes 50000 samples per second: 10000 points give 0.2 s. XMax is set before
            // either plot is rescaled to it.
            XMax = timeDomainData.time.Length / SAMPLING_FREQUENCY;

            analogChannelPlot.Invoke(new Action(() =>
            {
                // The current view is saved before Clear and reapplied after the new series are
                // added, so a redraw keeps the user's zoom and pan.
                var userViewCoords = analogChannelPlot.plt.Axis();
                analogChannelPlot.plt.Clear();

                for (int i = 0; i < NUMBER_OF_ANALOG_INPUTS; i++)
                {
                    // Unselected channels are not drawn at all, so they also drop out of the
                    // legend.
                    if (lineSelectionList[i])
                    {
                        analogChannelPlot.plt.PlotScatter(
                            timeDomainData.time, timeDomainData.analogChannels[i], lineWidth: LINE_WIDTH, markerSize: 5, label: lineString[i], markerShape: markerShape);
                    }
                }

                analogChannelPlot.plt.Legend(location:legendLocation.upperRight,fontSize:9);
                analogChannelPlot.plt.Axis(userViewCoords);

                // ResetPlotScale touches both plots, and isFirstPlot stays set until after the
                // digital block, so that block rescales too.
                if (isFirstPlot)
                {
                    ResetPlotScale();
                }

                analogChannelPlot.Render(true);
            }));
            

            digitalChannelPlot.Invoke(new Action(() =>
            {
                var userViewCoords = digitalChannelPlot.plt.Axis();
                digitalChannelPlot.plt.Clear();

                int numPtsAvailable = timeDomainData.time.Length;

                double[][] digitalChannelReading = new double[NUMBER_OF_COUNTER_INPUTS][];
                for (int i = 0; i < NUMBER_OF_COUNTER_INPUTS; i++)
                {
                    digitalChannelReading[i] = new double[numPtsAvailable];
                }

                // Turns each counter's running count into pulses: sample j is i + 1 when the count
                // rose since sample j - 1 and 0 otherwise, so crank pulses reach 1 and cam pulses
                // 2. Counts 5,5,6,6 on channel 0 give 0,0,1,0, and sample 0 always stays 0.
                for (int j = 1; j < numPtsAvailable; j++)
                {
                    for (int i = 0; i < NUMBER_OF_COUNTER_INPUTS; i++)
                    {
                        double counterValCur = timeDomainData.counterChannels[i][j];
                        double counterValPrev = timeDomainData.counterChannels[i][j - 1];
                        int diff = counterValCur > counterValPrev ? i + 1 : 0;
                        digitalChannelReading[i][j] = diff;
                    }
                }

                for (int i = 0; i < NUMBER_OF_COUNTER_INPUTS; i++)
                {
                    digitalChannelPlot.plt.PlotScatter(timeDomainData.time, digitalChannelReading[i], lineWidth: LINE_WIDTH, markerSize: 5, label: digitalString[i], markerShape: markerShape);
                }

                digitalChannelPlot.plt.Legend(location: legendLocation.upperRight, fontSize: 9);
                digitalChannelPlot.plt.Axis(userViewCoords);

                if (isFirstPlot)
                {
                    ResetPlotScale();
                }

                digitalChannelPlot.Render(true);

            }));
            // Cleared only after both plots are drawn, so later updates keep the user's view.
            this.isFirstPlot = false;
        }

        public void UpdatePartialPlotContent(double customPos, TimeDomainData timeDomainData)
        {
            // customPos is a time in seconds converted to a sample count and truncated toward
            // zero; it must not exceed the capture length, because the counter loop below indexes
            // up to that count.
            int numPointsAvailable = (int)(customPos * SAMPLING_FREQUENCY);

            analogChannelPlot.Invoke(new Action(() =>
            {
                var userViewCoords = analogChannelPlot.plt.Axis();
                analogChannelPlot.plt.Clear();

                // Only the channels selected in the menu are drawn.
                for (int i = 0; i < NUMBER_OF_ANALOG_INPUTS; i++)
                {
                    if (lineSelectionList[i])
                        analogChannelPlot.plt.PlotScatter(
                            timeDomainData.time.Take(numPointsAvailable).ToArray(), timeDomainData.analogChannels[i].Take(numPointsAvailable).ToArray(),
                            lineWidth: LINE_WIDTH, markerSize: 5, label: lineString[i], markerShape: markerShape);
                }

                analogChannelPlot.plt.Legend(location: legendLocation.upperRight, fontSize: 9);
                analogChannelPlot.plt.Axis(userViewCoords);

                if (isFirstPlot)
                {
                    ResetPlotScale();
                }

                analogChannelPlot.Render(lowQuality: false);
            }));

            digitalChannelPlot.Invoke(new Action(() =>
            {
                var userViewCoords = digitalChannelPlot.plt.Axis();
                digitalChannelPlot.plt.Clear();

                double[][] digitalChannelReading = new double[NUMBER_OF_COUNTER_INPUTS][];
                for (int i = 0; i < NUMBER_OF_COUNTER_INPUTS; i++)
                {
                    // Sized to the same count as the time values taken below, so the x and y
                    // arrays have equal length.
                    digitalChannelReading[i] = new double[numPointsAvailable];
                }

                for (int j = 1; j < numPointsAvailable; j++)
                {
                    for (int i = 0; i < NUMBER_OF_COUNTER_INPUTS; i++)
                    {
                        double counterValCur = timeDomainData.counterChannels[i][j];
                        double counterValPrev = timeDomainData.counterChannels[i][j - 1];
                        int diff = counterValCur > counterValPrev ? i + 1 : 0;
                        digitalChannelReading[i][j] = diff;
                    }
                }

                for (int i = 0; i < NUMBER_OF_COUNTER_INPUTS; i++)
                {
                    digitalChannelPlot.plt.PlotScatter(
                        timeDomainData.time.Take(numPointsAvailable).ToArray(), digitalChannelReading[i],
                        lineWidth: LINE_WIDTH, markerSize: 5, label: digitalString[i], markerShape: markerShape);
                }

                digitalChannelPlot.plt.Legend(location: legendLocation.upperRight, fontSize: 9);
                digitalChannelPlot.plt.Axis(userViewCoords);

                if (isFirstPlot)
                {
                    ResetPlotScale();
                }

                digitalChannelPlot.Render(lowQuality: false);
            }));

            // Unlike UpdateEntireGraph, this leaves XMax unchanged, so a reset shows the range
            // from the last full update or SetXLimits call.
            isFirstPlot = false;
        }
    }
}
