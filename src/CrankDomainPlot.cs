/*
 * Lays out five crank-angle line plots (pressure, heat release rate, pressure rise rate, shared
 * analog channels and ringing intensity) in a parent control, next to a group of check boxes that
 * choose which plots get space and data. Clicking a check box or calling UpdatePlotArea runs
 * ResizeCrankDomainPlots, which splits the stored height evenly among the checked plots. Cylinder
 * data arrives through UpdatePlotContent and shared analog data through UpdateSharedAnalogPlot,
 * and each is sent only to plots whose box is checked. The isFirstPlot flag links the layout, data
 * and axis handlers: layout, visibility and line-count changes set it, and the next data update
 * resets every scale and clears it. Only after that are x-axis changes on one plot copied to all
 * the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace HighSpeedDataAnalyzer
{
    class CrankDomainPlot
    {
        /// <summary>
        /// Sizes both the plotToDisplay array in ResizeCrankDomainPlots and the plot collection,
        /// and is the loop bound in AxisChanged_EventHandler, so it must match the five plots and
        /// the five check boxes placed in the group box.
        /// </summary>
        private const int NUMBER_OF_AVAILABLE_ANALYSIS_PLOTS = 5;

        private readonly List<string> crankPlotXLabelList = new List<string> { "Crank Angle (deg)", "Crank Angle | Non-combustion TDC (deg)" };
        private readonly List<string> crankPlotYLabelList = new List<string> { "Pressure (bar)", "Heat Release Rate (J/deg)", "Pressure Rise Rate (bar/deg)", 
                                                                               "Volt * Gain", "Ringing Intensity (MW/m2)", "Lift (mm)"};
        /// <summary>
        /// Legend names handed to the four cylinder plots in UpdateNumberOfCurves; the shared
        /// analog plot takes its legend from the caller instead.
        /// </summary>
        private readonly List<string> foAssignList = new List<string> { "FO#1", "FO#2", "FO#3", "FO#4", "FO#5", "FO#6", "FO#7", "FO#8", "Shared", "N/A" };

        // Define Crank-Domain plot GUI elements
        private GroupBox crankDomainPlotOptionGroup = new GroupBox();
        private DataLinePlot presPlot, hrrPlot, prrPlot, riPlot, sharedAnalogPlot;
        private PlotCollection crankDomainPlotCollection;
        private CheckBox presCheckBox = new CheckBox();
        private CheckBox hrrCheckbox = new CheckBox();
        private CheckBox prrCheckBox = new CheckBox();
        private CheckBox sharedAnalogCheckBox = new CheckBox();
        private CheckBox riCheckBox = new CheckBox();
        private CheckBox valveCheckBox = new CheckBox();

        // Define attributes
        private bool isFirstPlot = true;
        /// <summary>
        /// Line count given to every plot at construction; UpdateNumberOfCurves replaces it later.
        /// </summary>
        private int numOfCylindersToPlot = 4;

        private bool isVisible;
        private int MARGIN;
        private int XLoc;
        private int YLoc;
        /// <summary>
        /// The width and height that ResizeCrankDomainPlots divides among the plots; they equal the
        /// margin until UpdatePlotArea sets real values.
        /// </summary>
        private int overallWidth;
        private int overallHeight;

        public CrankDomainPlot(Control parent, int margin)
        {
            MARGIN = margin;
            XLoc = margin;
            YLoc = margin;
            overallWidth = margin;
            overallHeight = margin;

            crankDomainPlotOptionGroup.Parent = parent;
            crankDomainPlotOptionGroup.Location = new Point(margin, margin);
            // The group box is sized in multiples of the margin, so a margin of 10 gives a 120 by
            // 140 box.
            crankDomainPlotOptionGroup.Size = new Size(12 * margin, 14 * margin);
            crankDomainPlotOptionGroup.Text = "Plot Selection";
            crankDomainPlotOptionGroup.Font = new Font(parent.Font.FontFamily, 8.0f);
            crankDomainPlotOptionGroup.Visible = true;

            // Each box is placed at the Bottom of the one before it, and this creation order fixes
            // each box's position in the group's Controls, which ResizeCrankDomainPlots maps to
            // plot indices 0 to 4. Only Pressure and Heat Release start checked.
            CreateCheckBox(presCheckBox, crankDomainPlotOptionGroup, MARGIN, MARGIN + MARGIN / 2, "Pressure", true);
            CreateCheckBox(hrrCheckbox, crankDomainPlotOptionGroup, MARGIN, presCheckBox.Bottom, "Heat Release", true);
            CreateCheckBox(prrCheckBox, crankDomainPlotOptionGroup, MARGIN, hrrCheckbox.Bottom, "Pressure Rise Rate", false);
            CreateCheckBox(sharedAnalogCheckBox, crankDomainPlotOptionGroup, MARGIN, prrCheckBox.Bottom, "Non-CylP", false);
            CreateCheckBox(riCheckBox, crankDomainPlotOptionGroup, MARGIN, sharedAnalogCheckBox.Bottom, "Ringing Intensity", false);

            // Create each Crank-Domain plot object
            presPlot = new DataLinePlot(parent, 0, 1440, crankPlotXLabelList[0], crankPlotYLabelList[0], numOfCylindersToPlot,
                                        new Action<PlotAxisLimits>(AxisChanged_EventHandler), new Action(IsFirstPlot_EventHanlder));
            // The second argument (0 to 4) is the plot's index, which AxisChanged_EventHandler
            // compares with PlotIndex to skip the plot that raised the change, so no two plots may
            // share one.
            hrrPlot = new DataLinePlot(parent, 1, 720, crankPlotXLabelList[0], crankPlotYLabelList[1], numOfCylindersToPlot,
                                        new Action<PlotAxisLimits>(AxisChanged_EventHandler), new Action(IsFirstPlot_EventHanlder));
            prrPlot = new DataLinePlot(parent, 2, 720, crankPlotXLabelList[0], crankPlotYLabelList[2], numOfCylindersToPlot,
                                        new Action<PlotAxisLimits>(AxisChanged_EventHandler), new Action(IsFirstPlot_EventHanlder));
            sharedAnalogPlot = new DataLinePlot(parent, 3, 1440, crankPlotXLabelList[0], crankPlotYLabelList[3], numOfCylindersToPlot,
                                        new Action<PlotAxisLimits>(AxisChanged_EventHandler), new Action(IsFirstPlot_EventHanlder));
            riPlot = new DataLinePlot(parent, 4, 720, crankPlotXLabelList[0], crankPlotYLabelList[4], numOfCylindersToPlot,
                                        new Action<PlotAxisLimits>(AxisChanged_EventHandler), new Action(IsFirstPlot_EventHanlder));
            
            // Holds the five plots so AxisChanged_EventHandler can loop over them by position.
            crankDomainPlotCollection = new PlotCollection(NUMBER_OF_AVAILABLE_ANALYSIS_PLOTS);
            crankDomainPlotCollection.Add(presPlot);
            parent.Controls.Add(presPlot);
            crankDomainPlotCollection.Add(hrrPlot);
            parent.Controls.Add(hrrPlot);
            crankDomainPlotCollection.Add(prrPlot);
            parent.Controls.Add(prrPlot);
            crankDomainPlotCollection.Add(sharedAnalogPlot);
            parent.Controls.Add(sharedAnalogPlot);
            crankDomainPlotCollection.Add(riPlot);
            parent.Controls.Add(riPlot);

            parent.Controls.AddRange(new Control[] { crankDomainPlotOptionGroup, presPlot, hrrPlot, prrPlot, sharedAnalogPlot, riPlot});
        }

        /// <summary>Create a check box to show/hide a line in Crank-domain plot</summary>
        /// <param name="checkBox">Checkbox Object which is passed by reference</param>
        /// <param name="groupBox">Group box on which checkbox resides</param>
        /// <param name="xLoc">Top-left X position</param>
        /// <param name="yLoc">Top-left Y position</param>
        /// <param name="text">Check box title</param>
        /// <param name="isChecked">Whether or not the control is checked</param>
        private void CreateCheckBox(CheckBox checkBox, GroupBox groupBox, int xLoc, int yLoc, string text, bool isChecked)
        {
            checkBox.Parent = groupBox;
            // The height is two margins, so each following box, placed at this one's Bottom, sits
            // two margins lower.
            checkBox.Height = 2 * MARGIN;
            checkBox.Width = 10 * MARGIN;
            checkBox.Location = new Point(xLoc, yLoc);
            checkBox.Text = text;
            checkBox.Font = new Font(checkBox.Font.FontFamily, 7.0f);
            checkBox.Checked = isChecked;
            // All five boxes share this handler, so checking or unchecking any of them lays out
            // the whole plot area again.
            checkBox.Click += new EventHandler(CrankPlotCheckBox_ClickEventHanlder);
            checkBox.Visible = true;
            groupBox.Controls.Add(checkBox);
        }

        /// <summary>Event handler when check button is clicked, reconfigure crank-domain plot</summary>
        /// <param name="clickSender"></param>
        /// <param name="eventArgs"></param>
        private void CrankPlotCheckBox_ClickEventHanlder(object clickSender, EventArgs eventArgs)
        {
            ResizeCrankDomainPlots();
        }

        private void ResizeCrankDomainPlots()
        {
            // The query is deferred, so it reads the current Checked states each time it is
            // enumerated, once per control in the loop below and again for each Count call.
            var checkedButtonList = from c in crankDomainPlotOptionGroup.Controls.OfType<CheckBox>() where c.Checked select c;

            bool[] plotToDisplay = new bool[NUMBER_OF_AVAILABLE_ANALYSIS_PLOTS];

            // In which order the plots are appear is the order entered in "Controls" collection
            int plotIndex = 0;
            // plotIndex advances for every control in the group, so plotToDisplay[k] is true when
            // the k-th control is checked; k matches the order of the ScaleGraph calls below
            // (pressure, heat release, pressure rise, shared analog, ringing).
            foreach (Control control in crankDomainPlotOptionGroup.Controls)
            {
                foreach (CheckBox checkBox in checkedButtonList)
                {
                    if (control == checkBox)
                    {
                        plotToDisplay[plotIndex] = true;
                    }
                }
                plotIndex++;
            }

            int availablePlotNumber;
            // With no box checked the divisor falls back to 1, which avoids a division by zero.
            if (checkedButtonList.Count() < 1)
            {
                availablePlotNumber = 1;
            }
            else
            {
                availablePlotNumber = checkedButtonList.Count();
            }      

            // Integer division: an overall height of 700 with three checked plots gives 233 pixels
            // each.
            var heightEach = overallHeight / availablePlotNumber;
            int currentYLoc = YLoc;

            // The value each ScaleGraph returns is added to currentYLoc, so the next plot is
            // placed below it.
            currentYLoc += presPlot.ScaleGraph(plotToDisplay[0], XLoc, currentYLoc, overallWidth, heightEach);
            currentYLoc += hrrPlot.ScaleGraph(plotToDisplay[1], XLoc, currentYLoc, overallWidth, heightEach);
            currentYLoc += prrPlot.ScaleGraph(plotToDisplay[2], XLoc, currentYLoc, overallWidth, heightEach);
            currentYLoc += sharedAnalogPlot.ScaleGraph(plotToDisplay[3], XLoc, currentYLoc, overallWidth, heightEach);
            currentYLoc += riPlot.ScaleGraph(plotToDisplay[4], XLoc, currentYLoc, overallWidth, heightEach);

            // Makes the next data update reset every plot's scale before x-axis syncing resumes.
            isFirstPlot = true;
        }

        /// <summary>Event handler for cursor movements on one of curve plot</summary>
        /// <param name="pltlimits">Plot limit array and plot index array</param>
        private void AxisChanged_EventHandler(PlotAxisLimits pltlimits)
        {
            int movedPlotIndex = pltlimits.plotIndex;
            double xLower = pltlimits.limits[0];
            double xHigher = pltlimits.limits[1];

            // Enable auto-sync
            if (isFirstPlot)
            {
                // While isFirstPlot is true, axis changes are not copied to the other plots;
                // RestoreCrankPlotScale clears the flag.
                return;
            }

            // Copies the moved plot's x limits to every other non-null plot, so all of them show
            // the same crank-angle window.
            for (int i = 0; i < NUMBER_OF_AVAILABLE_ANALYSIS_PLOTS; i++)
            {
                if (crankDomainPlotCollection.plotCollection[i] != null)
                {
                    if (crankDomainPlotCollection.plotCollection[i].PlotIndex != movedPlotIndex)
                    {
                        crankDomainPlotCollection.plotCollection[i].AdjustXLimits(xLower, xHigher);
                    }
                }
            }  
        }

        /// <summary>
        /// Passed to every plot as a callback; it suspends x-axis syncing until the next
        /// RestoreCrankPlotScale.
        /// </summary>
        private void IsFirstPlot_EventHanlder()
        {
            isFirstPlot = true;
        }

        /// <summary>
        /// Resets all five plot scales, then clears isFirstPlot so later axis changes are synced.
        /// </summary>
        private void RestoreCrankPlotScale()
        {
            presPlot.ResetPlotScale();
            hrrPlot.ResetPlotScale();
            prrPlot.ResetPlotScale();
            sharedAnalogPlot.ResetPlotScale();
            riPlot.ResetPlotScale();
            isFirstPlot = false;
        }

        /// <summary>
        /// Stores the new plot area and lays the plots out again at once using the current
        /// check-box states.
        /// </summary>
        public void UpdatePlotArea(int overallWidth, int overallHeight, int xLoc, int yLoc)
        {
            this.overallWidth = overallWidth;
            this.overallHeight = overallHeight;
            this.XLoc = xLoc;
            this.YLoc = yLoc;
            ResizeCrankDomainPlots();
        }

        /// <summary>
        /// Moves and resizes only the check-box group; the plots keep their positions.
        /// </summary>
        public void UpdatePlotOptionSize(int xLoc, int yLoc, int height)
        {
            crankDomainPlotOptionGroup.Location = new Point(xLoc, yLoc);
            crankDomainPlotOptionGroup.Height = height;
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }

            set
            {
                isVisible = value;
                // Visibility is applied as soon as the value is set.
                SetCrankDomainPlotVisibility(IsVisible);
            }
        }

        private void SetCrankDomainPlotVisibility(bool isVisible)
        {
            // Control.Invoke runs each assignment on the thread that owns the control and waits
            // for it, so the property can be set from a non-UI thread.
            presPlot.Invoke(new Action(() => presPlot.Visible = isVisible));
            hrrPlot.Invoke(new Action(() => hrrPlot.Visible = isVisible));
            prrPlot.Invoke(new Action(() => prrPlot.Visible = isVisible));
            sharedAnalogPlot.Invoke(new Action(() => sharedAnalogPlot.Visible = isVisible));
            riPlot.Invoke(new Action(() => riPlot.Visible = isVisible));
            crankDomainPlotOptionGroup.Invoke(new Action(() => crankDomainPlotOptionGroup.Visible = isVisible));

            isFirstPlot = true;
        }

        /// <summary>
        /// Every plot is cleared before its lines are set up again, and isFirstPlot is set so the
        /// next data update resets the scales.
        /// </summary>
        public void UpdateNumberOfCurves(int numOfCylindersToPlot, int numberSharedAnalogs, List<string> sharedAnalogLegend)
        {
            // Reset graphs
            presPlot.plt.Clear();
            hrrPlot.plt.Clear();
            prrPlot.plt.Clear();
            sharedAnalogPlot.plt.Clear();
            riPlot.plt.Clear();

            this.numOfCylindersToPlot = numOfCylindersToPlot;
            presPlot.InitNumberOfLines(numOfCylindersToPlot, foAssignList);
            hrrPlot.InitNumberOfLines(numOfCylindersToPlot, foAssignList);
            prrPlot.InitNumberOfLines(numOfCylindersToPlot, foAssignList);
            riPlot.InitNumberOfLines(numOfCylindersToPlot, foAssignList);
            // The shared analog plot gets its own line count and legend instead of the cylinder
            // count and firing-order names.
            sharedAnalogPlot.InitNumberOfLines(numberSharedAnalogs, sharedAnalogLegend);

            isFirstPlot = true;
        }

        // Update plot setup, x-axis sync and update graph
        public void UpdatePlotContent(uint firingOrder, CylinderData cylinderData)
        { 
            // Unchecked plots get no data. Pressure is plotted against crankAngleArray, while heat
            // release, pressure rise and ringing use crankAngleArray180.
            if (presCheckBox.Checked == true)
            {
                presPlot.RequestUpdateGraph(firingOrder, cylinderData.crankAngleArray, cylinderData.pressureArray);
            }
            if (hrrCheckbox.Checked == true)
            {
                hrrPlot.RequestUpdateGraph(firingOrder, cylinderData.crankAngleArray180, cylinderData.heatReleaseRateArray);
            }
            if (prrCheckBox.Checked == true)
            {
                prrPlot.RequestUpdateGraph(firingOrder, cylinderData.crankAngleArray180, cylinderData.pressureRiseRateArray);
            }
            if (riCheckBox.Checked == true)
            {
                riPlot.RequestUpdateGraph(firingOrder, cylinderData.crankAngleArray180, cylinderData.ringingIntensityArray);
            }

            // When the shared analog box is checked, this method leaves the scale reset to
            // UpdateSharedAnalogPlot, so it runs after the shared analog data has also arrived.
            if (isFirstPlot == true && sharedAnalogCheckBox.Checked == false)
            {
                RestoreCrankPlotScale();
            }
        }

        /// <summary>Plot shared analog data</summary>
        public void UpdateSharedAnalogPlot(int numOfSharedAnalog, double[] crankAngleArray, double[][] sharedAnalogDataArray)
        {
            // Update Shared analog plot
            if (sharedAnalogCheckBox.Checked == true)
            {
                // The channel index serves as the line index; null channels are skipped, and
                // numOfSharedAnalog must not exceed the length of sharedAnalogDataArray.
                for (uint i = 0; i < numOfSharedAnalog; i++)
                {
                    if (sharedAnalogDataArray[i] != null)
                    {
                        sharedAnalogPlot.RequestUpdateGraph(i, crankAngleArray, sharedAnalogDataArray[i]);
                    }
                }
            }

            // Runs whether or not the shared analog box is checked.
            if (isFirstPlot == true)
            {
                RestoreCrankPlotScale();
            }
            
        }

        /// <summary>
        /// The shared analog plot is left out because its lines are analog channels rather than
        /// cylinders.
        /// </summary>
        public void UpdateSelectionList(bool[] selection)
        {
            presPlot.UpdatePlotList(selection);
            hrrPlot.UpdatePlotList(selection);
            prrPlot.UpdatePlotList(selection);
            riPlot.UpdatePlotList(selection);
        }

        /// <summary>
        /// Lets callers suspend or resume x-axis syncing directly.
        /// </summary>
        public bool IsFirstPlot
        {
            get
            {
                return isFirstPlot;
            }

            set
            {
                isFirstPlot = value;
            }
        }
    }
}
