/*
 * Holds the DataLinePlot controls in an array indexed by each plot's PlotIndex and applies axis
 * limits, visibility, line setup, selection and layout to all of them at once. Every slot must
 * hold a plot before any of the loops run.
 */
using System;
using System.Windows.Forms;
using static HighSpeedDataAnalyzer.Utility;

namespace HighSpeedDataAnalyzer
{
    public class PlotCollection
    {
        public DataLinePlot[] plotCollection;


        public PlotCollection(int numOfPlots)
        {
            plotCollection = new DataLinePlot[numOfPlots];
        }

        public void Add(DataLinePlot plot)
        {
            // The slot is the plot's own index, so adding a plot with a repeated index replaces
            // the earlier one.
            plotCollection[plot.PlotIndex] = plot;
        }

        public void SetDefaultXaxisLiimits(double xMin, double xMax)
        {
            foreach(var i in plotCollection)
            {
                i.currentXMin = xMin;
                i.currentXMax = xMax;
                i.defaultXMin = xMin;
                i.defaultXMax = xMax;
            }
        }

        public void RestorePlotScale()
        {
            foreach(var i in plotCollection)
            {
                i.ResetPlotScale();
            }
        }

        public void SetPlotVisibility(bool isVisible)
        {
            foreach (DataLinePlot i in plotCollection)
            {
                
                // Visibility is set through Invoke so this can be called from a worker thread.
                i.Invoke(new Action(() =>
                {
                    i.Visible = isVisible;
                }));
            }
        }

        public void UpdateNumberOfLines(int numOfLines)
        {
            foreach(var i in plotCollection)
            {
                i.plt.Clear();
                // Each plot is cleared and re-initialised with the same shared list of line names.
                i.InitNumberOfLines(numOfLines, foAssignList);
            }
        }

        public void UpdateSelectionList(bool[] selection)
        {
            foreach(var i in plotCollection)
            {
                i.UpdatePlotList(selection);
            }
        }

        public void ScalePlotCollection(bool[] isShowing, int margin, int YLoc, int overallWidth, int graphHeight)
        {
            int tempY = YLoc;
            int counter = 0;
            foreach (var i in plotCollection)
            {
                // Each visible plot advances tempY by its height and a hidden one by 0. With YLoc
                // 10, height 200 and the middle of three plots hidden, the plots land at 10,
                // hidden, and 210. isShowing needs one entry per plot.
                tempY += i.ScaleGraph(isShowing[counter++], margin, tempY, overallWidth, graphHeight);
            }
        }

        public void UpdateRollingPlot(int plotIndex, uint lineNum, double[] xArr, double[] yArr, int numOfNewValues)
        {
            plotCollection[plotIndex].RequestRollingGraph(lineNum, xArr, yArr, numOfNewValues);
        }
    }
}
