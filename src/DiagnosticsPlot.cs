/*
 * Shows ten rolling plots of per-cycle analysis results, one line per cylinder, under a group of
 * check boxes that picks which plots are visible. The constructor builds one DataLinePlot per
 * result and a matching check box, in two rows of five. Ticking a box calls ResizePlotArea, which
 * splits the height evenly among the ticked plots. UpdateNumberOfCurves must run before
 * UpdatePlotContent, because it allocates the per-cylinder buffers that UpdatePlotContent fills by
 * firing order and then pushes into the plot collection. While isFirstPlot is set, x-axis changes
 * on one plot are not copied to the others; the next content update rescales all plots and clears
 * the flag.
 */
using ScottPlot;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace HighSpeedDataAnalyzer
{
    class DiagnosticsPlot
    {
        /// <summary>
        /// Sets the number of plots, check boxes and selection flags; the two-row check box layout
        /// and the ten UpdateRollingPlot calls per cylinder also assume exactly ten results.
        /// </summary>
        private const int NUMBER_OF_ANALYSIS_RESULT_PLOTS = 10;

        /// <summary>
        /// Holds the check boxes by plot index; each slot ends up holding the instance
        /// CreateCheckBox builds, not the one first stored in it.
        /// </summary>
        private CheckBox[] checkBoxArray;
        private GroupBox checkBoxGroup = new();

        /*ScottPlots Controls*/
        private PlotCollection plotCollection;
        /// <summary>
        /// Unit for the check box sizes set in CreateCheckBox; it is kept because that method takes
        /// no margin parameter.
        /// </summary>
        private int MARGIN;

        /*Status Flags*/
        private bool isFirstPlot = true;
        /// <summary>
        /// Number of lines per plot; UpdatePlotContent moves to the next cycle slot when it sees
        /// the result whose firingOrder is this value minus one.
        /// </summary>
        private int numOfCylindersToPlot = 4;


        /*Plotting*/
        private int XLoc, YLoc, overallWidth, overallHeight;
        /// <summary>
        /// Stays null until UpdateNumberOfCurves runs, so UpdatePlotContent cannot be called before
        /// it.
        /// </summary>
        private AnalysisResultArray[] analysisResultCollection;
        /// <summary>
        /// The same two-element array is passed with every UpdateRollingPlot call.
        /// </summary>
        private double[] arrayPlaceHolder = new double[2];

        public DiagnosticsPlot(Control parent, int margin)
        {
            MARGIN = margin;
            // Until UpdatePlotArea is called, the plot position and size all equal the margin.
            XLoc = margin;
            YLoc = margin;
            overallWidth = margin;
            overallHeight = margin;

            checkBoxGroup.Parent = parent;
            checkBoxGroup.Location = new Point(margin, margin);
            // The width starts at two margins and is widened once the boxes are placed.
            checkBoxGroup.Size = new Size(2 * margin, 6 * margin);
            checkBoxGroup.Text = "Plot Selection";
            checkBoxGroup.Font = new Font(parent.Font.FontFamily, 8);
            checkBoxGroup.Visible = true;
            checkBoxArray = new CheckBox[NUMBER_OF_ANALYSIS_RESULT_PLOTS];

            plotCollection = new PlotCollection(NUMBER_OF_ANALYSIS_RESULT_PLOTS);

            // Running x positions for the two rows; each box moves the next one right by its width
            // plus a margin, so margin 10 puts the boxes at 10, 120, 230 and so on.
            int firstRowXLoc = margin, secondRowXLoc = margin;
            for (int i = 0; i < NUMBER_OF_ANALYSIS_RESULT_PLOTS; i++)
            {
                // Plot i shows entry i of Utility.analysisResultList and reports its axis changes
                // and first-plot resets back through the two handlers.
                var plt = new DataLinePlot(parent, i, Utility.MAX_NUM_OF_ROLLING_POINTS, "Cycles", Utility.analysisResultList[i],
                                            numOfCylindersToPlot, AxisChanged_EventHandler, IsFirstPlot_EventHanlder);

                plotCollection.Add(plt);

                // A placeholder is needed because CreateCheckBox reads this instance's font family
                // before replacing it; a null slot would throw there.
                checkBoxArray[i] = new CheckBox();
                // Boxes 0 to 4 form the top row at 2 * margin, and of these only boxes 1, 2 and 3
                // start checked.
                if (i < 1)
                {
                    CreateCheckBox(ref checkBoxArray[i], checkBoxGroup, firstRowXLoc, 2 * margin, Utility.analysisResultList[i], false);
                    firstRowXLoc += checkBoxArray[i].Width + margin;
                }
                else if (i < 5)
                {
                    CreateCheckBox(ref checkBoxArray[i], checkBoxGroup, firstRowXLoc, 2 * margin, Utility.analysisResultList[i], i < 4);
                    firstRowXLoc += checkBoxArray[i].Width + margin;
                }
                else if (i < 6)
                {
                    // The second row sits at 4 * margin.
                    CreateCheckBox(ref checkBoxArray[i], checkBoxGroup, secondRowXLoc, 4 * margin, Utility.analysisResultList[i], false);
                    secondRowXLoc += checkBoxArray[i].Width + margin;
                }
                else
                {
                    // Boxes 6 to 9 continue the second row after box 5, all unchecked.
                    CreateCheckBox(ref checkBoxArray[i], checkBoxGroup, secondRowXLoc, 4 * margin, Utility.analysisResultList[i], false);
                    secondRowXLoc += checkBoxArray[i].Width + margin;
                }
            }

            // Fits five boxes per row: with margin 10 the group grows from 20 to 20 + 5 * 110 =
            // 570 pixels wide.
            checkBoxGroup.Width += 5 * (checkBoxArray[0].Width + margin);
            // Every plot starts with an x range from 1 to 50.
            plotCollection.SetDefaultXaxisLiimits(xMin: 1, xMax: 50);
            parent.Controls.Add(checkBoxGroup);

        }

        /// <summary>
        /// The checkbox passed in is replaced by a new instance, which the array slot then holds;
        /// ResizePlotArea reads state from the group's controls.
        /// </summary>
        private void CreateCheckBox(ref CheckBox checkBox, GroupBox groupBox, int xLoc, int yLoc, string text, bool isChecked)
        {
            // Inside the initializer, checkBox still names the old instance, so the font family
            // comes from it; the ref slot is assigned only after the initializer finishes.
            checkBox = new CheckBox
            {
                Parent = groupBox,
                Height = 2 * MARGIN,
                Width = 10 * MARGIN,
                BackColor = Color.Transparent,
                Location = new Point(xLoc, yLoc),
                Text = text,
                Font = new Font(checkBox.Font.FontFamily, 7),
                Checked = isChecked,
                Visible = true,
            };
            // Every box, checked or not, triggers a full re-layout when clicked.
            checkBox.Click += PlotCheckBox_ClickEventHanlder;
            groupBox.Controls.Add(checkBox);
        }

        private void PlotCheckBox_ClickEventHanlder(object clickSender, EventArgs eventArgs)
        {
            ResizePlotArea();
        }

        public void UpdatePlotArea(int overallWidth, int overallHeight, int xLoc, int yLoc)
        {
            this.overallWidth = overallWidth;
            // The group sits above the plots, so its height is taken off the available height and
            // the plots start at its bottom edge.
            this.overallHeight = overallHeight - checkBoxGroup.Height;
            this.XLoc = xLoc;
            this.YLoc = checkBoxGroup.Bottom;
            ResizePlotArea();
        }

        private void ResizePlotArea()
        {
            // This is a lazy query, so it re-reads the current Checked states each time it is
            // enumerated below.
            var checkedPlotList = checkBoxGroup.Controls.OfType<CheckBox>().Where(c => c.Checked);

            bool[] plotIsChecked = new bool[NUMBER_OF_ANALYSIS_RESULT_PLOTS];
            int i = 0;
            // Maps check boxes to plot indexes by their position in the group's Controls
            // collection, so the boxes must be added in plot order and nothing else may be added
            // to the group.
            foreach (Control ctrl in checkBoxGroup.Controls)
            {
                foreach (CheckBox cb in checkedPlotList)
                {
                    if (ctrl == cb)
                    {
                        plotIsChecked[i] = true;
                    }
                }
                i++;
            }

            // With nothing checked the count is held at 1, so the division below is never by zero.
            int plotCount = checkedPlotList.Count() < 1 ? 1 : checkedPlotList.Count();

            // For example, 600 pixels shared by three checked plots gives each plot 200 pixels.
            int plotHeight = overallHeight / plotCount;

            plotCollection.ScalePlotCollection(plotIsChecked, XLoc, YLoc, overallWidth, plotHeight);
        }

        private void AxisChanged_EventHandler(PlotAxisLimits pltlimits)
        {
            /*extract used axis data*/
            int plotIndex = pltlimits.plotIndex;
            // Indexes 0 and 1 hold the lower and upper x limits of the plot that changed.
            double xLowerLimit = pltlimits.limits[0];
            double xUpperLimit = pltlimits.limits[1];

            // While isFirstPlot is set, and until RestorePlotScale clears it, axis changes are not
            // copied to the other plots.
            if (isFirstPlot)
            {
                return;
            }

            /*Update the selcted old plots*/
            for (int i = 0; i < NUMBER_OF_ANALYSIS_RESULT_PLOTS; i++)
            {
                // Empty slots in the collection are skipped.
                if (plotCollection.plotCollection[i] == null)
                    continue;
                // Every other plot takes the same x range, so panning or zooming one keeps all
                // plots aligned along x; the y ranges are left alone.
                if (plotCollection.plotCollection[i].PlotIndex != plotIndex)
                {
                    plotCollection.plotCollection[i].AdjustXLimits(xLowerLimit, xUpperLimit);
                }
            }
        }

        private void IsFirstPlot_EventHanlder()
        {
            // Handed to each DataLinePlot in the constructor; setting the flag makes the next
            // drawn update rescale all plots and stops axis syncing until then.
            isFirstPlot = true;
        }

        private void RestorePlotScale()
        {
            // Runs after the first drawn update; clearing the flag afterwards turns axis syncing
            // back on.
            plotCollection.RestorePlotScale();
            isFirstPlot = false;
        }

        public void PositionCheckBoxGroup(int xLoc, int yLoc, int height)
        {
            // Only the location changes; the group keeps its size.
            checkBoxGroup.Location = new Point(xLoc, yLoc);
        }

        public void UpdateNumberOfCurves(int numOfLines)
        {
            numOfCylindersToPlot = numOfLines;
            plotCollection.UpdateNumberOfLines(numOfLines);

            /*Analysis result would be cleared after adjusting the number of lines so we have to resize it*/
            this.analysisResultCollection = new AnalysisResultArray[numOfLines];
            for (int i = 0; i < numOfLines; i++)
            {
                // One rolling buffer per line, each MAX_NUM_OF_ROLLING_POINTS long; the
                // firingOrder values passed to later updates must be below numOfLines.
                this.analysisResultCollection[i] = new AnalysisResultArray(Utility.MAX_NUM_OF_ROLLING_POINTS);
            }
            // The next update that draws data rescales every plot.
            isFirstPlot = true;
        }

        public void UpdatePlotContent(AnalysisResult[] analysisResultBuffer)
        {
            // The write position restarts at 0 on each call, so every buffer is written from its
            // first slot and only the first index slots are drawn.
            int index = 0;
            foreach (AnalysisResult analysisResult in analysisResultBuffer)
            {
                // Each result goes into its own cylinder's buffers, at the current cycle slot.
                analysisResultCollection[analysisResult.firingOrder].engineSpeed[index] = analysisResult.engineSpeed;
                analysisResultCollection[analysisResult.firingOrder].crankAngle50[index] = analysisResult.crankAngle50;
                analysisResultCollection[analysisResult.firingOrder].grossImep[index] = analysisResult.grossImep;
                analysisResultCollection[analysisResult.firingOrder].netImep[index] = analysisResult.netImep;
                analysisResultCollection[analysisResult.firingOrder].pumpingLoss[index] = analysisResult.pumpingLoss;
                analysisResultCollection[analysisResult.firingOrder].maxPressure[index] = analysisResult.maxPressure;
                analysisResultCollection[analysisResult.firingOrder].maxPressureAngle[index] = analysisResult.maxPressureAngle;
                analysisResultCollection[analysisResult.firingOrder].maxPressureRiseRate[index] = analysisResult.maxPressureRiseRate;
                analysisResultCollection[analysisResult.firingOrder].heatRelease50[index] = analysisResult.heatRelease50;
                analysisResultCollection[analysisResult.firingOrder].maxRingingIntensity[index] = analysisResult.maxRingingIntensity;

                /*3 4 0 0 0 1 1 1 2 2 2 3 3 3*/
                if (analysisResult.firingOrder == numOfCylindersToPlot - 1)
                {
                    // The slot advances after the last cylinder's result: with four cylinders,
                    // firing orders 0,1,2,3,0,1,2,3 leave index at 2, with slots 0 and 1 filled
                    // for each cylinder.
                    index += 1;

                    // Wraps back to the first slot when the buffers are full.
                    if (index >= Utility.MAX_NUM_OF_ROLLING_POINTS)
                    {
                        index = 0;
                    }
                }
            }

            /*No change in the plot*/
            if (index == 0)
            {
                // Also reached when the buffer held no complete cycle, or when the count wrapped
                // back to exactly zero.
                return;
            }

            // Plot p gets series i for cylinder i, drawn from the first index slots of that
            // buffer; plot numbers 0 to 9 follow the order of the fields copied above.
            for (int i = 0; i < numOfCylindersToPlot; i++)
            {
                /*Update each collection of rolling plot data*/
                plotCollection.UpdateRollingPlot(0, (uint)i, arrayPlaceHolder, analysisResultCollection[i].engineSpeed, index);
                plotCollection.UpdateRollingPlot(1, (uint)i, arrayPlaceHolder, analysisResultCollection[i].crankAngle50, index);
                plotCollection.UpdateRollingPlot(2, (uint)i, arrayPlaceHolder, analysisResultCollection[i].grossImep, index);
                plotCollection.UpdateRollingPlot(3, (uint)i, arrayPlaceHolder, analysisResultCollection[i].netImep, index);
                plotCollection.UpdateRollingPlot(4, (uint)i, arrayPlaceHolder, analysisResultCollection[i].pumpingLoss, index);
                plotCollection.UpdateRollingPlot(5, (uint)i, arrayPlaceHolder, analysisResultCollection[i].maxPressure, index);
                plotCollection.UpdateRollingPlot(6, (uint)i, arrayPlaceHolder, analysisResultCollection[i].maxPressureAngle, index);
                plotCollection.UpdateRollingPlot(7, (uint)i, arrayPlaceHolder, analysisResultCollection[i].maxPressureRiseRate, index);
                plotCollection.UpdateRollingPlot(8, (uint)i, arrayPlaceHolder, analysisResultCollection[i].heatRelease50, index);
                plotCollection.UpdateRollingPlot(9, (uint)i, arrayPlaceHolder, analysisResultCollection[i].maxRingingIntensity, index);
            }

            if (isFirstPlot == true)
            {
                // The first drawn update after a reset rescales all plots and turns x-axis syncing
                // back on.
                RestorePlotScale();
            }
        }

        public void UpdateSelectionList(bool[] selection)
        {
            // Passed straight to the plot collection; the check boxes are not changed.
            plotCollection.UpdateSelectionList(selection);
        }

    }
}
