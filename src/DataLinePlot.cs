/*
 * A WinForms ScottPlot control that draws several data lines over one shared x-array, fed from
 * other threads through Invoke. It has two feeding modes: UpdateGraphMethod copies whole arrays,
 * and RollingGraphMethod writes each line into its own circular buffer. Both store every incoming
 * line but redraw only when line index totalNumberOfLines - 1 arrives, so callers send a frame's
 * lines ending with the last one. InitNumberOfLines must run before either Request method, since
 * it creates the y buffers, line names and delegates. Axis changes from mouse pan or zoom, the
 * double-click dialog and Reset Scale are all reported through AxisChangedCallback with this
 * plot's index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ScottPlot;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;

using static HighSpeedDataAnalyzer.Utility;

namespace HighSpeedDataAnalyzer
{
    public class DataLinePlot : FormsPlot
    {
        /// <summary>
        /// Signatures used with Control.Invoke so data arriving on a worker thread is stored and
        /// drawn on the UI thread.
        /// </summary>
        private delegate void UpdateGraphDelegate(uint fo, double[] xArray, double[] yArray);
        private delegate void RollingGraphDelegate(uint fo, double[] xArray, double[] yArray, int numOfNewValues);
        private UpdateGraphDelegate renderDelegate;
        private RollingGraphDelegate rollingGraphDelegate;

        /// <summary>
        /// Length of every stored x and y buffer, fixed at construction.
        /// </summary>
        int arraySize;
        int plotIndex;
        
        private const int FONT_SIZE = 11;
        private const double LINE_WIDTH = 1.5;


        /// <summary>
        /// One x buffer shared by all lines; every series is plotted against it.
        /// </summary>
        private double[] storedXArray;
        /// <summary>
        /// One y buffer per line, created in InitNumberOfLines; null until then.
        /// </summary>
        private double[][] storedYArray;

        /// <summary>
        /// Starting x range used for both the default and the current limits until
        /// SetDefaultXaxisLiimits or the user changes them.
        /// </summary>
        private static double[] ca360_xLimits = { -360, 360};

        public double defaultXMin;
        public double defaultXMax;
        /// <summary>
        /// Tracked so the rolling plot knows how many recent points fit the visible x range.
        /// </summary>
        public double currentXMin;
        public double currentXMax;

        /// <summary>
        /// Per line, the next slot the rolling buffer will write.
        /// </summary>
        private int[] rollingIndexArray;
        private int totalNumberOfLines;
        private List<string> lineList;
        /// <summary>
        /// Per line, whether it is drawn; unselected lines keep receiving data but are skipped at
        /// redraw.
        /// </summary>
        private bool[] lineSelectionList;

        MarkerShape markerShape;

        Action<PlotAxisLimits> AxisChangedCallback;
        Action IsFirstPlotCallback;


//--------------------------------Constructor-------------------------
        public DataLinePlot(Control parent, int plotIdx, int arraySize, string xLabel, string yLabel, int numOfLines, Action<PlotAxisLimits> axisChangedCallback, Action isFirstPlotCallback)
        {
            plotIndex = plotIdx;
            this.arraySize = arraySize;

            plt.XLabel(xLabel, fontSize: FONT_SIZE);
            plt.YLabel(yLabel, fontSize: FONT_SIZE);
            plt.Frame(true);
            storedXArray = new double[arraySize];
            totalNumberOfLines = numOfLines;
            lineSelectionList = new bool[numOfLines];

            defaultXMin = ca360_xLimits[0];
            defaultXMax = ca360_xLimits[1];
            currentXMin = ca360_xLimits[0]; ;
            currentXMax = ca360_xLimits[1]; ;
            string[] markerStrings = Enum.GetNames(typeof(MarkerShape));
            // Takes the first name Enum.GetNames returns and parses it back to the enum value.
            markerShape = (MarkerShape)Enum.Parse(typeof(MarkerShape), markerStrings[0]);


            //Removing all items from default context menu except "copy image"
            var menu = ContextMenuStrip;
            var toRemove = new List<ToolStripItem>();
            // Items are collected first and removed in a second loop because removing from
            // menu.Items inside its own foreach throws.
            foreach (ToolStripItem menuItem in menu.Items)
            {
                // Exact, case-sensitive text match; every other default item is removed.
                if (!menuItem.Text.Equals("Copy Image"))
                {
                    toRemove.Add(menuItem);
                }
            }
            foreach (var item in toRemove)
            {
                menu.Items.Remove(item);
            }
            //Add Additional context menu items
            menu.Items.Add(new ToolStripMenuItem("Help", null, PlotTips_ToolStrip));
            menu.Items.Add(new ToolStripMenuItem("Reset Scale", null, ResetPlotScale_ToolStrip));
            ContextMenuStrip = menu;

            IsFirstPlotCallback = isFirstPlotCallback;
            AxisChangedCallback = axisChangedCallback;
            AxesChanged += AxesChanged_EventHanlder;
            MouseDoubleClick += CustomPlot_MouseDoubleClick;

            // Leaves horizontal pan and zoom unlocked.
            Configure(lockHorizontal: false);
            // The control adds itself to the parent, so callers need not.
            parent.Controls.Add(this);
        }
//---------------Plot tips ------------------------------------------
        private void PlotTips_ToolStrip(object sender, EventArgs e)
        {
            var rect = Screen.PrimaryScreen.Bounds;
            // The help window is 20% of the primary screen's width and 30% of its height, e.g. 384
            // x 324 on a 1920 x 1080 screen.
            Size customSize = new Size((int)(0.2 * rect.Width), (int)(0.3 * rect.Height));
            Form form = new Form 
            { 
                Text = "Plot Viewing Tips",
                Size = customSize,
                BackColor = Color.Honeydew,
                FormBorderStyle = FormBorderStyle.Sizable
            };
            var textBox = new TextBox()
            {
                Parent = form,
                Location = new Point(0,0),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                Size = form.Size,
                Font = new Font("Times New Romon", 10),
                Text = @"
Basics ------------------------------------------------ 
Ajust limits  :  Double-Click and input desired values 
Pan               :  Left-click-drag 
Zoom           :  Right-click-drag 
Zoom Region    :  ALT+Left-click-drag 
Zoom to cursor  :  Scroll wheel 
--------------------------------------------------------

Advanced Pan -------------------------------------
Pan horizontally  : CTRL+Left-click-drag  
Pan vertically       : SHIFT +Left-click-drag 
----------------------------------------------------------

Advanced Zoom ----------------------------------- 
Zoom Region       :  Middle-click-drag 
Zoom Horizontally : CTRL+Right-click-drag  
Zoom Vertically     : SHIFT+Right-click-drag 
Zoom Evenly          : CTRL+SHIFT+Right-click-drag 
--------------------------------------------------------

"
            };

            form.Show();
            // Clears the selection the text box would otherwise show on open.
            textBox.DeselectAll();
        }

//----------------Plot axis input box------------------------------------------
        private void CustomPlot_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // plt.Axis() returns the limits as xMin, xMax, yMin, yMax, which is the order the
            // dialog text uses.
            PlotAxisLimits limitCollection = new PlotAxisLimits(plotIndex, plt.Axis());
            // Up to three decimals with a decimal point and no group separators, so fractional
            // limits survive and the comma only separates the four fields.
            string xMin = limitCollection.limits[0].ToString("0.###", CultureInfo.InvariantCulture);
            string xMax = limitCollection.limits[1].ToString("0.###", CultureInfo.InvariantCulture);
            string yMin = limitCollection.limits[2].ToString("0.###", CultureInfo.InvariantCulture);
            string yMax = limitCollection.limits[3].ToString("0.###", CultureInfo.InvariantCulture);

            // Builds text such as "-360,360,-1.5,12" for the user to edit.
            string txt = xMin + ",";
            txt += xMax + ",";
            txt += yMin + ",";
            txt += yMax;
            // Cancel or closing the dialog leaves the axes unchanged.
            if (ShowInputDialog(ref txt) != DialogResult.OK) { return; }

            string[] strArr = txt.Split(',');
            // Anything other than exactly four numbers leaves the axes unchanged.
            if(strArr.Length != 4 || !strArr.All(text => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))) { return; }
            // These conversions cannot fail, since TryParse has already accepted all four fields
            // with the same culture.
            double xMin1 = Convert.ToDouble(strArr[0], CultureInfo.InvariantCulture);
            double xMax1 = Convert.ToDouble(strArr[1], CultureInfo.InvariantCulture);
            double yMin1 = Convert.ToDouble(strArr[2], CultureInfo.InvariantCulture);
            double yMax1 = Convert.ToDouble(strArr[3], CultureInfo.InvariantCulture);

            plt.Axis(xMin1, xMax1, yMin1, yMax1);
            // Current x limits are kept in step so the rolling plot's window matches what was
            // typed.
            currentXMin = xMin1;
            currentXMax = xMax1;
            AxisChangedCallback(new PlotAxisLimits(plotIndex, plt.Axis()));
        }


        /// <summary>
        /// Modal dialog whose text box starts with input and writes the edited text back through
        /// the same ref parameter. Layout scales with 1% of the primary screen height: on a
        /// 1080-pixel screen margin is 10, so the client area is 250 x 80.
        /// </summary>
        public static DialogResult ShowInputDialog(ref string input)
        {
            var rect = Screen.PrimaryScreen.Bounds;
            int margin = (int)(rect.Height*0.01);
            Size size = new Size(margin*25, margin*8);
            Form inputBox = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedDialog,
                ClientSize = size,
                Text = "Axis Adjustment",
            };

            int verMarign = margin / 2;
            Label instruction = new Label()
            {
                Size = new Size(size.Width - (2 * margin), margin * 2),
                Location = new Point(verMarign, verMarign),
                Text = "Format: x-min, x-max, y-min, y-max"
            };
            inputBox.Controls.Add(instruction);

            TextBox textBox = new TextBox
            {
                Size = new Size(size.Width - (2 * margin), margin * 2),
                Location = new Point(instruction.Left, instruction.Bottom + verMarign),
                Text = input
            };

            inputBox.Controls.Add(textBox);

            Button cancelButton = new Button { DialogResult = DialogResult.Cancel, Name = "cancelButton", Size = new Size(margin * 6, margin * 2), Text = "&Cancel" };
            // Cancel sits at the bottom-right corner, with OK to its left separated by half a
            // margin.
            cancelButton.Location = new Point(size.Width - cancelButton.Width, size.Height - cancelButton.Height - verMarign);
            inputBox.Controls.Add(cancelButton);

            Button okButton = new Button { DialogResult = DialogResult.OK, Name = "okButton", Size = cancelButton.Size, Text = "&OK" };
            okButton.Location = new Point(cancelButton.Left - okButton.Width - verMarign, cancelButton.Top);
            inputBox.Controls.Add(okButton);

            // Enter presses OK and Escape presses Cancel.
            inputBox.AcceptButton = okButton;
            inputBox.CancelButton = cancelButton;


            DialogResult result = inputBox.ShowDialog();
            // The text is read back whatever button closed the dialog; callers check the result.
            input = textBox.Text;
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // after its text is read.
            inputBox.Dispose();
            return result;
        }


        //----------Checks if axis has been changed. If changed, publish to all other graphs---------------
        private void AxesChanged_EventHanlder(object sender, EventArgs e)
        {
            // Runs after interactive pan or zoom; the x limits are recorded before the new limits
            // are published to the callback.
            currentXMin = plt.Axis()[0];
            currentXMax = plt.Axis()[1];

            AxisChangedCallback(new PlotAxisLimits(plotIndex, plt.Axis()));
        }

        /// <summary>
        /// Applies x limits from outside without calling AxisChangedCallback or rendering, so the
        /// change shows on the next redraw.
        /// </summary>
        public void AdjustXLimits(double xMin, double xMax)
        {
            currentXMax = xMax;
            currentXMin = xMin;
            plt.Axis(xMin, xMax);

        }


        //______________TCP GRAPH______________

        public void InitNumberOfLines(int num, List<string> lineList)
        {
            // lineList must have at least num entries; every buffer, index and selection array is
            // rebuilt, discarding earlier data.
            totalNumberOfLines = num;
            this.lineList = lineList;
            rollingIndexArray = new int[num];
            storedYArray = new double[num][];
            lineSelectionList = new bool[num];

            for (int i = 0; i < num; i++)
            {
                rollingIndexArray[i] = 0;
                lineSelectionList[i] = true;
                storedYArray[i] = new double[arraySize];
                // Each line starts as a series over all-zero buffers so the legend lists every
                // line before data arrives.
                plt.PlotScatter(storedXArray, storedYArray[i], lineWidth: LINE_WIDTH, markerSize: 5, label: lineList[i], markerShape: markerShape);
            }

            plt.Legend(fontSize: 9);
            // The delegates are assigned here, which is why this must precede RequestUpdateGraph
            // and RequestRollingGraph.
            renderDelegate = UpdateGraphMethod;
            rollingGraphDelegate = RollingGraphMethod;
        }


        //_______________TCP render methnods_________________
        private void UpdateGraphMethod(uint lineNum, double[] xArray, double[] yArray )
        {
            //Store data  in local arrays
            for (int i = 0; i < xArray.Length; i++)
            {
                storedXArray[i] = xArray[i];
                storedYArray[lineNum][i] = yArray[i];
            }

            //render plot only when all the lines have been received (i.e last line has come in)
            if (lineNum == totalNumberOfLines - 1)
            {
                // Limits are saved before clearing and restored after re-adding series so the
                // user's zoom and pan survive every redraw.
                double[] tempLim = plt.Axis();
                plt.Clear();
                for (int i = 0; i < totalNumberOfLines; i++)
                {
                    if (lineSelectionList[i])
                    {
                        plt.PlotScatter(storedXArray, storedYArray[i], lineWidth: LINE_WIDTH, markerSize: 5, label: lineList[i], markerShape: markerShape);
                    }
                }
                plt.Legend(fontSize: 9);
                plt.Axis(tempLim);
                // Low-quality rendering keeps frequent redraws fast.
                Render(lowQuality: true);
            }
        }
        public void RequestUpdateGraph(uint lineNum, double[] xArray, double[] yArray)
        {
            // Invoke blocks the calling thread until the UI thread has stored, and possibly drawn,
            // the line.
            Invoke(renderDelegate,  lineNum, xArray, yArray);
        }

        private void RollingGraphMethod(uint lineNum, double[] xArray, double[] yArray, int numOfNewValues)
        {

            // A local copy is advanced so the stored index changes only once the whole chunk is
            // written.
            int tempRollingIndex = rollingIndexArray[lineNum];
            //Store data  in local arrays
            for (int i = 0; i < numOfNewValues; i++)
            {
                // The x value of each slot is its own index. Slots wrap at
                // MAX_NUM_OF_ROLLING_POINTS, so arraySize must be at least that. With N slots,
                // index N-2 and five new values write slots N-2, N-1, 0, 1 and 2, leaving the
                // index at 3.
                storedXArray[tempRollingIndex] = tempRollingIndex;
                storedYArray[lineNum][tempRollingIndex] = yArray[i];
                tempRollingIndex++;
                if (tempRollingIndex >= MAX_NUM_OF_ROLLING_POINTS)
                {
                    tempRollingIndex = 0;
                }
            }
            //Update Rolling index only after entire chunk of data has been stored 
            rollingIndexArray[lineNum] = tempRollingIndex;
           



            // redraw graph only when all the lines have been received (i.e last line has come in)
            if (lineNum == (totalNumberOfLines - 1))
            {
                double[] tempLim = plt.Axis();
                plt.Clear();
                for (int i = 0; i < totalNumberOfLines; i++)
                {
                    if (lineSelectionList[i])
                    {
                        // Shows up to currentXMax points, ending at the newest sample. With
                        // currentXMax 360 and write index 1000, length is 360.
                        int length = Math.Min((int)currentXMax, rollingIndexArray[i]);
                        // With length 360 and write index 1000, indexShift is 640; when that would
                        // go negative, drawing starts at slot 0.
                        int indexShift = rollingIndexArray[i] - length;
                        if(indexShift < 0) { indexShift = 0; }
                        
                        // x values come from slots 1 to length, which hold 1 to length once
                        // written, while y runs from indexShift up to the newest sample, so the
                        // newest point is drawn at x = length.
                        plt.PlotScatter(storedXArray.Skip(1).Take(length).ToArray(),
                                        storedYArray[i].Skip(indexShift).Take(length).ToArray(),
                                        lineWidth: LINE_WIDTH, markerSize: 5, label: lineList[i],
                                        markerShape: markerShape);
                    }
                }
                plt.Legend(fontSize: 9);
                plt.Axis(tempLim);
                // tempRollingIndex is the last line's index here, so the render is skipped only
                // when that line has just wrapped exactly to slot 0.
                if (tempRollingIndex != 0)
                {
                    Render(lowQuality: true);
                }
            }
        }
        public void RequestRollingGraph(uint lineNum, double[] xArray, double[] yArray, int numOfNewValues)
        {
            // Blocks the caller like RequestUpdateGraph, with the same requirement that
            // InitNumberOfLines ran first.
            Invoke(rollingGraphDelegate, lineNum, xArray, yArray, numOfNewValues);
        }

//-------------------Plot Scale Reset methods----------------------------
        private void ResetPlotScale_ToolStrip(object sender, EventArgs e)
        {
            // The callback supplied at construction runs before this plot resets.
            IsFirstPlotCallback();
            ResetPlotScale();
        }
        public void ResetPlotScale()
        {
            // Auto-fit is used only for its y range; x is replaced by the default limits below.
            plt.AxisAuto(0.05, 0.1, false, false, true);
            double bottom = plt.Axis()[2];
            double top = plt.Axis()[3];
            // A y span under 10 is widened by 1 below and 2 above, e.g. 0 to 4 becomes -1 to 6.
            if ((top-bottom) < 10)
            {
                bottom--;
                top = top + 2;
            }
            currentXMax = defaultXMax;
            currentXMin = defaultXMin;

            plt.Axis(defaultXMin, defaultXMax, bottom, top);
            // Reset limits are published like any other axis change.
            AxisChangedCallback(new PlotAxisLimits(plotIndex, plt.Axis()));
        }

//---------------------Sacle AMC  and TCP plots------------------ 
        public int ScaleGraph(bool isChecked, int xLoc, int yLoc, int width, int height)
        {
            // A hidden plot is shrunk to zero size rather than made invisible; its Height of 0 is
            // returned so the caller stacks the next plot in its place.
            if (isChecked)
            {
                Location = new Point(xLoc, yLoc);
                Size = new Size(width, height);
            }
            else
            {
                Size = new Size(0, 0);
            }
            return Height;
        }


        //-------------------Constrcitor accessor --------------------
        public int PlotIndex
        {
            get
            {
                return plotIndex;
            }
        }

        /// <summary>
        /// plotList needs at least as many entries as there are lines; the new selection takes
        /// effect at the next redraw.
        /// </summary>
        public void UpdatePlotList(bool[] plotList)
        {
            for (int i =0; i < lineSelectionList.Length; i++)
            {
                lineSelectionList[i] = plotList[i];
            }
        }
    }


}
