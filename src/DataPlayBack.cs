/*
 * Builds a playback panel that loads a recorded CSV file, parses it into either per-cycle cylinder
 * data or sampled time series, and replays it frame by frame into grid and plot views. The
 * constructor creates a one-row file-info DataSet first, because the info grid binds to it. It
 * then lays out the load and playback controls and both sets of views, with only one mode's views
 * shown at a time. Loading reads a seven-row header that picks the mode, then parses the body.
 * Play starts a worker thread that advances currentPosition and writes the position cell and
 * trackbar through Invoke; scrolling seeks only while playback is stopped. Show and Resize place
 * controls from MARGIN and the OverallWidth and OverallHeight values, so the host should set those
 * first.
 */
using System;
using System.Data;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;

namespace HighSpeedDataAnalyzer
{
    /// <summary>
    /// The host reaches this class only through the constructor, Show, Hide, Resize and the three
    /// properties at the end; every other control it creates lives inside Main_Panel.
    /// </summary>
    class DataPlayBack
    {
        private Panel Main_Panel, panelLoadFile;
        private ToolTip toolTip;
        private Assembly myAssembly;
        /// <summary>
        /// MARGIN is the layout unit, and nearly every position and size below is a multiple of it.
        /// overallWidth and overallHeight hold the host area given through the properties and drive
        /// Resize.
        /// </summary>
        private int MARGIN, overallWidth, overallHeight;

        /// <summary>
        /// UI_UPDATE_PERIOD is the sleep in milliseconds between playback frames.
        /// </summary>
        private const int UI_UPDATE_PERIOD = 10, FONT_SIZE = 8;

        private Action<string> UpdateStatusCallBack;

        // playback_datasSet structure
        private const int NUMBER_OF_FILE_HEADER_ROWS= 7;
        /// <summary>
        /// Time-domain body column layout: column 0 holds time and analog inputs start at this
        /// column.
        /// </summary>
        private const int COL_START_OFFSET = 1;
        /// <summary>
        /// First analysis-result row, counted in fileLines, which excludes the seven header rows.
        /// </summary>
        private const int CA50_ROW_INDEX = 4;
        /// <summary>
        /// Columns per cylinder inside one cycle's block of the crank-domain body.
        /// </summary>
        private const int NUM_OF_ANALYSIS_ARRAY = 4;
        /// <summary>
        /// Rows at the top of the time-domain body that come before the first sample.
        /// </summary>
        private const int TD_ROW_OFFSET = 3;

        private const string TIME_DOMAIN_FILE = "Time Domain File";
        private const string CRANK_DOMAIN_FILE = "Crank Domain File";
        private const string FILE_INFO_TABLE_ID = "FILE_INFO_TABLE";
        private const string FILE_INFO_TABLE_COL1 = "File Type";
        private const string FILE_INFO_TABLE_COL2 = "Record Date | Time";
        private const string FILE_INFO_TABLE_COL3 = "Total Duration";
        private const string FILE_INFO_TABLE_COL4 = "Current Postion";
        /// <summary>
        /// Holds one table with a single row. Every status update writes Rows[0], and dgvFileInfo
        /// shows that row through data binding.
        /// </summary>
        private DataSet playback_datasSet;

        // data load action
        private PlainButton buttonLoadFile;
        private Label lableFileName;
        private InfoDataGridView dgvFileInfo;
        /// <summary>
        /// Set from header row 0 to one of the two file-type strings or "Unrecognized"; it picks
        /// the branch taken in loading, seeking and playback.
        /// </summary>
        private String fileType;
        /// <summary>
        /// Header row 3 value: the cycle count for crank files and seconds for time-domain files.
        /// It is also the wrap-around length for currentPosition.
        /// </summary>
        private double totalDuration;

        // playback action
        private GroupBox groupBoxPlayback;
        private CustomButton buttonPlay;
        private CustomButton buttonPause;
        private LabelAndComboBox comboBoxSpeedSelect;
        private TrackBar trackbarCurrentPosition;
        private readonly List<string> speedSelectionList = new List<string>() { "Normal", "10%", "25%", "50%", "75%", "125%", "150%", "200%", "300%" };
        /// <summary>
        /// Paired with speedSelectionList by index: item 3, "50%", gives factor 0.5, and item 0,
        /// "Normal", gives 1.
        /// </summary>
        private readonly List<double> speedFactorList = new List<double>() { 1, 0.1, 0.25, 0.5, 0.75, 1.25, 1.5, 2.0, 3.0 };
        /// <summary>
        /// True only after a file parses completely; Play and trackbar seeking are gated on it.
        /// </summary>
        private bool isDataAvailable;
        private bool isPlayBackRunning;
        /// <summary>
        /// Incremented on each Play click. A worker keeps looping only while its captured number
        /// still matches, so a new run retires the previous thread.
        /// </summary>
        private int playbackRun;
        private double playBackSpeedFacotor = 1;
        /// <summary>
        /// Holds a fractional cycle index in crank mode and seconds in time mode. The modulo in
        /// playback keeps it below totalDuration; scrolling writes it only in crank mode.
        /// </summary>
        private double currentPosition;

        // crank domain data mode
        private CrankDomainDGV crankDomainDataGridView;
        private CrankDomainPlot crankDomainPlot;
        /// <summary>
        /// One CycleData per cycle; the index is the displayed cycle number minus one.
        /// </summary>
        private CycleData[] cycleDataArray;
        private int numberOfCylinders;
        /// <summary>
        /// Header total channel count minus the cylinder count.
        /// </summary>
        private int numberOfSharedAnalogCh;
        /// <summary>
        /// One 1440-sample buffer per shared channel, refilled for each cycle before being passed
        /// to that cycle's CycleData.
        /// </summary>
        private double[][] sharedAnalogArray;
        /// <summary>
        /// Channel labels, filled once from the label row of the first cycle.
        /// </summary>
        private List<string> sharedAnalogArrayLegend;

        // time domain data mode
        private TimeDomainDGV timeDomainDataGridView;
        private TimeDomainPlot timeDomainPlot;
        private TimeDomainData timeDomainData;

        /// <summary>
        /// Create_DataSet runs first because Create_LoadFileControls binds dgvFileInfo to
        /// playback_datasSet. Main_Panel is created before the control builders, since they parent
        /// to it and copy its Font. Its size stays empty until Resize applies OverallWidth and
        /// OverallHeight.
        /// </summary>
        public DataPlayBack(Control parent, Assembly assembly, Action<string> UpdateStatusCallBack, int xLocRef, int yLocRef, int margin)
        {
            myAssembly = assembly;
            toolTip = new ToolTip();
            MARGIN = margin;
            this.UpdateStatusCallBack = UpdateStatusCallBack;
            Create_DataSet();

            Main_Panel = new Panel()
            {
                Parent = parent,
                Location = new Point(xLocRef, yLocRef + margin + 3),
                Size = new Size()
            };

            Create_LoadFileControls();
            Create_PlaybackControls();

            // Crank-domain views are the default, and the grid reports line selections back
            // through LineSelectionEventHandler.
            crankDomainDataGridView = new CrankDomainDGV(Main_Panel, LineSelectionEventHandler);
            crankDomainPlot = new CrankDomainPlot(Main_Panel, margin);
            timeDomainDataGridView = new TimeDomainDGV(Main_Panel, 1);
            timeDomainPlot = new TimeDomainPlot(Main_Panel);
            // The time-domain grid starts hidden; loading a file decides which mode's views are
            // visible.
            timeDomainDataGridView.Visible = false;

            Main_Panel.Controls.AddRange(new Control[] { panelLoadFile, groupBoxPlayback, crankDomainDataGridView, timeDomainDataGridView });
            parent.Controls.Add(Main_Panel);
        }

        /// <summary>
        /// Places the file-name label and the info grid relative to the load button, so moving the
        /// button moves both.
        /// </summary>
        private void Create_LoadFileControls()
        {
            // file load/status display controls
            panelLoadFile = new Panel()
            {
                Parent = Main_Panel,
                Location = new Point(0, MARGIN),
                Size = new Size(MARGIN * 60, MARGIN * 40)
            };

            // button to select .csv file
            buttonLoadFile = new PlainButton(panelLoadFile, toolTip, "Load Data File", 10 * MARGIN, 2 * MARGIN + 3, ButtonLoadFile_ClickEventHandler);

            // label to display current file path and name
            lableFileName = new Label()
            {
                Parent = panelLoadFile,
                Text = "No file selected yet.",
                Location = new Point(buttonLoadFile.Right + MARGIN, buttonLoadFile.Top),
                Size = new Size(80 * MARGIN, buttonLoadFile.Height),
                Font = new Font(Main_Panel.Font.FontFamily, FONT_SIZE),
                TextAlign = ContentAlignment.MiddleLeft
            };

            // dataview grid for file info
            dgvFileInfo = new InfoDataGridView()
            {
                Parent = panelLoadFile,
                Location = new Point(buttonLoadFile.Left, buttonLoadFile.Bottom + MARGIN),
                Size = new Size(71 * MARGIN, MARGIN),
                BorderStyle = BorderStyle.FixedSingle,
                DataSource = playback_datasSet,
                DataMember = FILE_INFO_TABLE_ID,
            };
            dgvFileInfo.ColumnHeadersDefaultCellStyle.Font = new Font(Main_Panel.Font.FontFamily, FONT_SIZE, FontStyle.Bold);
            dgvFileInfo.Font = new Font(Main_Panel.Font.FontFamily, FONT_SIZE);
            // Every info column gets N2 formatting and no sorting. The load handler later
            // overrides only the last column's format to suit the file type.
            for (int c = 0; c < dgvFileInfo.ColumnCount; c++)
            {
                dgvFileInfo.Columns[c].DefaultCellStyle.Format = "N2";
                dgvFileInfo.Columns[c].SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            panelLoadFile.Controls.AddRange(new Control[] { lableFileName, dgvFileInfo });

        }

        /// <summary>
        /// Play and Pause share the group box, and the click handlers keep exactly one of them
        /// visible. Final positions of the trackbar and the speed box are set later in Show.
        /// </summary>
        private void Create_PlaybackControls()
        {
            groupBoxPlayback = new GroupBox()
            {
                Parent = Main_Panel,
                Text = "Playback Controls",
                Font = new Font(Main_Panel.Font.FontFamily, FONT_SIZE),
                Size = new Size(MARGIN * 24, MARGIN * 10)
            };

            // button to play data
            buttonPlay = new CustomButton(groupBoxPlayback, myAssembly, toolTip, "Play back data", MARGIN, ButtonPlay_ClickEventHandler, "Play");
            // button to pause data
            buttonPause = new CustomButton(groupBoxPlayback, myAssembly, toolTip, "Pause play back", MARGIN, ButtonPause_ClickEventHandler, "Pause");

            // dropdown list to select speed
            Point loc = new Point(MARGIN, MARGIN);
            // Label and combo box share this size: 6 MARGIN wide and MARGIN plus MARGIN/3 tall by
            // integer division, so MARGIN 10 gives 13.
            Size size = new Size(6 * MARGIN, MARGIN + MARGIN / 3);
            comboBoxSpeedSelect = new LabelAndComboBox(groupBoxPlayback, "Speed:", loc, size, MARGIN, size, speedSelectionList, SpeedSelect_EventHandler);
            comboBoxSpeedSelect.inputLabel.Font = new Font(groupBoxPlayback.Font.FontFamily, FONT_SIZE);
            comboBoxSpeedSelect.inputLabel.TextAlign = ContentAlignment.BottomCenter;
            comboBoxSpeedSelect.comboBox.Font = new Font(groupBoxPlayback.Font.FontFamily, FONT_SIZE);
            comboBoxSpeedSelect.comboBox.SelectionLength = 0;

            // trackbar to indicate absolute postion in .csv
            trackbarCurrentPosition = new TrackBar()
            {
                Parent = groupBoxPlayback,
                Size = new Size(14 * MARGIN, 2 * MARGIN),
                TickStyle = TickStyle.BottomRight,
                TickFrequency = 100,
                LargeChange = 1,
                SmallChange = 1,
                Maximum = 1000
            };
            trackbarCurrentPosition.Scroll += TrackbarCurrentPosition_Scroll_EventHanlder;
        }

        /// <summary>
        /// First clears isPlayBackRunning so any running worker exits, then parses the chosen CSV.
        /// Any exception while reading or converting lands in the catch, which reports failure and
        /// leaves isDataAvailable false, so Play and seeking stay disabled.
        /// </summary>
        private void ButtonLoadFile_ClickEventHandler(Object sender, EventArgs e)
        {
            isPlayBackRunning = false;
            OpenFileDialog fileSelector = new OpenFileDialog()
            {
                Filter = "CSV Files (*.csv)|*.csv",
                FilterIndex = 0,
                Title = "Select data file",
                RestoreDirectory = true
            };

            if (fileSelector.ShowDialog() == DialogResult.OK)
            {
                String message = "Loading data from " + fileSelector.FileName;
                UpdateStatusCallBack(message);

                lableFileName.Text = "File Source: " + fileSelector.FileName;


                try
                {
                    // Cleared before parsing so a failure midway leaves playback disabled. The
                    // legend list is recreated so labels from an earlier file do not carry over.
                    isDataAvailable = false;
                    currentPosition = 0;
                    sharedAnalogArrayLegend = new List<string>();
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(fileSelector.FileName))
                    {
                        int numOfRows = 0, idx;
                        String[] rowData;
                        // Column 1 of each header row holds its value. The rows hold: 0 file type,
                        // 2 date and time joined by an underscore, 3 total duration, 4 cylinder
                        // count, 5 total channel count. Rows 1 and 6 are read but not used, and
                        // numOfRows equals idx throughout this loop.
                        for (idx = 0; idx < NUMBER_OF_FILE_HEADER_ROWS; idx++)
                        {
                            rowData = sr.ReadLine().Split(',');
                            string content = rowData[1];
                            if (idx == 0)
                            {
                                if (content == TIME_DOMAIN_FILE)
                                {
                                    fileType = TIME_DOMAIN_FILE;
                                }
                                else if (content == CRANK_DOMAIN_FILE)
                                {
                                    fileType = CRANK_DOMAIN_FILE;
                                }
                                else
                                {
                                    fileType = "Unrecognized";
                                    UpdateStatusCallBack("Warning: Unrecognized header (file type).");
                                }
                                playback_datasSet.Tables[FILE_INFO_TABLE_ID].Rows[0][FILE_INFO_TABLE_COL1] = fileType;
                            }
                            else if (idx == 2)
                            {
                                DataRow row = playback_datasSet.Tables[FILE_INFO_TABLE_ID].Rows[0];
                                String[] dateTime = content.Split('_');
                                // Shows the first two underscore-separated parts joined by " | ",
                                // so "A_B" becomes "A | B".
                                row[FILE_INFO_TABLE_COL2] = dateTime[0] + " | " + dateTime[1];
                            }
                            else if (idx == 3)
                            {
                                // Relies on row 0 having already set fileType; anything other than
                                // a time file is labelled in cycles.
                                String unit = (fileType == TIME_DOMAIN_FILE) ? " (sec)" : " (cycle)";
                                playback_datasSet.Tables[FILE_INFO_TABLE_ID].Rows[0][FILE_INFO_TABLE_COL3] = content + unit;
                                // InvariantCulture makes '.' the decimal separator whatever the
                                // machine locale.
                                totalDuration = Convert.ToDouble(content, CultureInfo.InvariantCulture);
                            }
                            else if (numOfRows == 4)
                            {
                                numberOfCylinders = Convert.ToInt32(rowData[1]);
                            }
                            else if (numOfRows == 5)
                            {
                                // Row 5 counts all channels, so subtracting cylinders leaves the
                                // shared ones: 6 total with 4 cylinders gives 2.
                                numberOfSharedAnalogCh = Convert.ToInt32(rowData[1]) - numberOfCylinders;
                                sharedAnalogArray = new double[numberOfSharedAnalogCh][];
                                for (int c = 0; c < numberOfSharedAnalogCh; c++)
                                {
                                    // 1440 matches the raw-trace length read for every cycle
                                    // below.
                                    sharedAnalogArray[c] = new double[1440];
                                }
                            }
                            numOfRows++;
                        }

                        // The remaining lines are kept split. Index 0 of fileLines is the first
                        // line after the header, which is what CA50_ROW_INDEX and TD_ROW_OFFSET
                        // count from. numOfRows ends as the total line count, header included.
                        List<String[]> fileLines = new List<string[]>();
                        while (!sr.EndOfStream)
                        {
                            rowData = sr.ReadLine().Split(',');

                            numOfRows++;
                            fileLines.Add(rowData);
                        }

                        if (fileType == CRANK_DOMAIN_FILE)
                        {
                            cycleDataArray = new CycleData[(int)totalDuration];
                            for (int cycleDataIdx = 0; cycleDataIdx < totalDuration; cycleDataIdx++)
                            {
                                if (cycleDataArray[cycleDataIdx] == null)
                                {
                                    cycleDataArray[cycleDataIdx] = new CycleData(numberOfCylinders, numberOfSharedAnalogCh);
                                }

                                // iterate through all cyliners
                                int currentColOffset = 1 + cycleDataIdx * (NUM_OF_ANALYSIS_ARRAY * numberOfCylinders + numberOfSharedAnalogCh);
                                // A cycle block has 4 columns per cylinder plus one per shared
                                // channel, after one leading column. With 4 cylinders and 2 shared
                                // channels the stride is 18, so cycle 1 starts at column 19 and
                                // its cylinder 2 at 19 + 2*4 = 27.
                                for (int cylInd = 0; cylInd < numberOfCylinders; cylInd++)
                                {
                                    // get analysis results
                                    int initCol = cylInd * NUM_OF_ANALYSIS_ARRAY + currentColOffset;
                                    // Twelve analysis values sit in consecutive rows of the
                                    // cylinder's first column, starting at row 4; after the
                                    // initializer initRow is 16.
                                    int initRow = CA50_ROW_INDEX;
                                    // Member initializers run in written order, so each initRow++
                                    // steps one row down. Reordering these lines would pair values
                                    // with the wrong fields.
                                    AnalysisResult analysisResult = new AnalysisResult()
                                    {
                                        crankAngle50 = Convert.ToDouble(fileLines[initRow++][initCol], CultureInfo.InvariantCulture),
                                        grossImep = Convert.ToDouble(fileLines[initRow++][initCol], CultureInfo.InvariantCulture),
                                        netImep = Convert.ToDouble(fileLines[initRow++][initCol], CultureInfo.InvariantCulture),
                                        pumpingLoss = Convert.ToDouble(fileLines[initRow++][initCol], CultureInfo.InvariantCulture),
                                        maxPressure = Convert.ToDouble(fileLines[initRow++][initCol], CultureInfo.InvariantCulture),
                                        maxPressureAngle = Convert.ToDouble(fileLines[initRow++][initCol], CultureInfo.InvariantCulture),
                                        maxPressureRiseRate = Convert.ToDouble(fileLines[initRow++][initCol], CultureInfo.InvariantCulture),
                                        heatRelease50 = Convert.ToDouble(fileLines[initRow++][initCol], CultureInfo.InvariantCulture),
                                        engineSpeed = Convert.ToDouble(fileLines[initRow++][initCol], CultureInfo.InvariantCulture),
                                        pressureManifold = Convert.ToDouble(fileLines[initRow++][initCol], CultureInfo.InvariantCulture),
                                        pressureShift = Convert.ToDouble(fileLines[initRow++][initCol], CultureInfo.InvariantCulture),
                                        maxRingingIntensity = Convert.ToDouble(fileLines[initRow++][initCol], CultureInfo.InvariantCulture)
                                    };

                                    // get raw data
                                    double segAngle = -360;
                                    // Raw trace: 1440 samples at 0.5-degree steps, from -360 to
                                    // 359.5.
                                    double[] crankAngleArray = new double[1440];
                                    double[] pressureTraceArray = new double[1440];
                                    // Moves from row 16 to 18, so the trace covers rows 18 to
                                    // 1457. Row 17 holds the column labels that become the
                                    // shared-analog legend.
                                    initRow += 2;

                                    for (int i = 0; i < 1440; i++)
                                    {
                                        crankAngleArray[i] = segAngle;
                                        pressureTraceArray[i] = Convert.ToDouble(fileLines[i + initRow][initCol], CultureInfo.InvariantCulture);
                                        // getting shared analog, no matter how many, they all come after the last cylinder
                                        if (cylInd == numberOfCylinders - 1)
                                        {
                                            // Shared channels sit right after the last cylinder's
                                            // four columns, at initCol + 4 + saIdx. Reading them
                                            // only on the last cylinder fills each channel once
                                            // per cycle.
                                            for (int saIdx = 0; saIdx < numberOfSharedAnalogCh; saIdx++)
                                            {
                                                // make sure we are initializing things right
                                                if (sharedAnalogArrayLegend.Count < numberOfSharedAnalogCh)
                                                {
                                                    // The Count check adds labels only until every
                                                    // channel is named, which happens during the first
                                                    // cycle; later cycles skip it.
                                                    sharedAnalogArrayLegend.Add(fileLines[initRow - 1][initCol + saIdx + NUM_OF_ANALYSIS_ARRAY]);
                                                }
                                                // Overwrites the shared buffer in place with this
                                                // cycle's samples.
                                                sharedAnalogArray[saIdx][i] = Convert.ToDouble(fileLines[i + initRow][initCol + saIdx + NUM_OF_ANALYSIS_ARRAY], CultureInfo.InvariantCulture);
                                            }
                                        }
                                        segAngle += 0.5;
                                    }

                                    // Derived traces: 720 samples at 0.5 degrees, from -180 to
                                    // 179.5.
                                    segAngle = -180;
                                    double[] cycleAngleArray = new double[720];
                                    double[] heatReleaseRateArray = new double[720];
                                    double[] pressureRiseRateArray = new double[720];
                                    double[] ringingIntensityArray = new double[720];

                                    // Row 18 becomes 378, so samples come from rows 378 to 1097.
                                    // Row 378 lines up with -180 in the raw trace, because 18 maps
                                    // to -360 and 360 half-degree rows later is -180.
                                    initRow += 360;
                                    for (int i = 0; i < 720; i++)
                                    {
                                        cycleAngleArray[i] = segAngle;
                                        // Offsets within the cylinder's group: +1 is pressure rise
                                        // rate, +2 heat release rate, +3 ringing intensity, and +0
                                        // is the pressure trace read above.
                                        ringingIntensityArray[i] = Convert.ToDouble(fileLines[i + initRow][initCol + 3], CultureInfo.InvariantCulture);
                                        pressureRiseRateArray[i] = Convert.ToDouble(fileLines[i + initRow][initCol + 1], CultureInfo.InvariantCulture);
                                        heatReleaseRateArray[i] = Convert.ToDouble(fileLines[i + initRow][initCol + 2], CultureInfo.InvariantCulture);
                                        segAngle += 0.5;
                                    }
                                    CylinderData cylData = new CylinderData((uint)cycleDataIdx, (uint)cylInd, analysisResult, crankAngleArray, pressureTraceArray,
                                    cycleAngleArray, heatReleaseRateArray, pressureRiseRateArray, ringingIntensityArray);

                                    cycleDataArray[cycleDataIdx].addCylinder(cylData);
                                    if(cylInd == numberOfCylinders - 1)
                                    {
                                        // Attached only after the last cylinder, once the shared
                                        // buffer holds this cycle's values.
                                        cycleDataArray[cycleDataIdx].addSharedAnalog(sharedAnalogArray, numberOfSharedAnalogCh);
                                    }

                                }
                            }
                            // call function to update number of curves
                            crankDomainPlot.UpdateNumberOfCurves(numberOfCylinders, numberOfSharedAnalogCh, sharedAnalogArrayLegend);
                            // Shows the crank views and hides the time ones, so only the loaded
                            // mode is visible.
                            crankDomainDataGridView.UpdateNumberOfRows(numberOfCylinders);
                            crankDomainDataGridView.Visible = true;
                            crankDomainPlot.IsVisible = true;
                            timeDomainDataGridView.Visible = false;
                            timeDomainPlot.Visible = false;

                            // The position column shows whole cycle numbers in crank mode.
                            dgvFileInfo.Columns[dgvFileInfo.ColumnCount - 1].DefaultCellStyle.Format = "N0";
                            // One trackbar step per cycle: 50 cycles gives Maximum 50, with a tick
                            // on each.
                            trackbarCurrentPosition.Maximum = (int)totalDuration;
                            trackbarCurrentPosition.TickFrequency = 1;
                            crankDomainPlot.IsFirstPlot = true;
                            // Lays the views out again now that visibility has changed.
                            Resize();
                        }
                        else if (fileType == TIME_DOMAIN_FILE)
                        {
                            int extraRows = TD_ROW_OFFSET;
                            // Subtracts the header and the body's leading rows from the total line
                            // count: 1010 lines give 1010 - 7 - 3 = 1000 samples.
                            int num_of_rows = numOfRows - NUMBER_OF_FILE_HEADER_ROWS - extraRows;
                            double[] timePointArray = new double[num_of_rows];
                            double[][] analogOrDigitalArray = new double[Utility.NUMBER_OF_ANALOG_INPUTS][];
                            double[][] extraChannelArray = new double[Utility.NUMBER_OF_COUNTER_INPUTS][];
                            for (int i = 0; i < Utility.NUMBER_OF_ANALOG_INPUTS; i++)
                            {
                                analogOrDigitalArray[i] = new double[num_of_rows];
                                // Counter arrays are created only for indices below the analog
                                // count, which is also the only range the copy loop writes.
                                if (i < Utility.NUMBER_OF_COUNTER_INPUTS)
                                {
                                    extraChannelArray[i] = new double[num_of_rows];
                                }
                            }
                            for (idx = 0; idx < num_of_rows; idx++)
                            {
                                // Column 0 is time, analog inputs follow from column 1, and
                                // counter inputs come right after all the analog columns. With 8
                                // analog inputs, the first counter is column 9.
                                timePointArray[idx] = Convert.ToDouble(fileLines[idx + extraRows][COL_START_OFFSET - 1], CultureInfo.InvariantCulture);
                                for (int i = 0; i < Utility.NUMBER_OF_ANALOG_INPUTS; i++)
                                {
                                    analogOrDigitalArray[i][idx] = Convert.ToDouble(fileLines[idx + extraRows][i + COL_START_OFFSET], CultureInfo.InvariantCulture);
                                    if (i < Utility.NUMBER_OF_COUNTER_INPUTS)
                                    {
                                        extraChannelArray[i][idx] = Convert.ToDouble(fileLines[idx + extraRows][i + COL_START_OFFSET + Utility.NUMBER_OF_ANALOG_INPUTS], CultureInfo.InvariantCulture);
                                    }
                                }
                            }

                            timeDomainData = new TimeDomainData(timePointArray, analogOrDigitalArray, extraChannelArray);

                            crankDomainDataGridView.Visible = false;
                            crankDomainPlot.IsVisible = false;
                            timeDomainDataGridView.Visible = true;
                            timeDomainPlot.Visible = true;
                            timeDomainPlot.SetXLimits(0, timeDomainData.time.Length / Utility.SAMPLING_FREQUENCY);
                            // The position column shows seconds to three decimals in time mode.
                            dgvFileInfo.Columns[dgvFileInfo.ColumnCount - 1].DefaultCellStyle.Format = "N3";
                            // On the fixed 0 to 1000 scale, each step is totalDuration/1000
                            // seconds, so 2 s gives 2 ms per step.
                            trackbarCurrentPosition.Maximum = 1000;
                            trackbarCurrentPosition.TickFrequency = 100;
                            Resize();
                        }
                        else
                        {
                            // Returns from inside the using block, so the reader is disposed but
                            // isDataAvailable stays false.
                            UpdateStatusCallBack("Unrecognized file.");
                            return;
                        }

                    }
                    // Reached only after one of the two known-type branches finishes without an
                    // exception.
                    isDataAvailable = true;
                    UpdateStatusCallBack("File loaded.");

                }
                catch (Exception)
                {
                    UpdateStatusCallBack("Failed to read file. Please make sure the file is in the original format and not used by another application.");
                    /* ignore read error */
                }
            }
            else
            {
                UpdateStatusCallBack("Loading data file cancelled.");
            }
        }

        private void ButtonPlay_ClickEventHandler(Object sender, EventArgs e)
        {
            // Without data it warns instead; with data it swaps Play for Pause and starts a
            // worker.
            if (isDataAvailable)
            {
                buttonPlay.Visible = false;
                buttonPause.Visible = true;
                isPlayBackRunning = true;
                // Each Play click starts a new thread. The thread runs until isPlayBackRunning is
                // cleared or a later Play click starts another.
                int run = ++playbackRun;
                // run is a local, so each worker compares its own number against playbackRun.
                Thread t = new Thread(() => UpdatePlaybackUI(run));
                t.Start();
            }
            else
            {
                MessageBox.Show("Please load a data file.", "Warning", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// The worker sees the cleared flag at its next loop check and exits. currentPosition is
        /// kept, so the next Play resumes from there.
        /// </summary>
        private void ButtonPause_ClickEventHandler(Object sender, EventArgs e)
        {
            buttonPlay.Visible = true;
            buttonPause.Visible = false;
            isPlayBackRunning = false;
        }

        /// <summary>
        /// Seeks only while stopped and loaded, so it never competes with a worker writing the
        /// trackbar Value. Both operands are bools, so &amp; gives the same result as &amp;&amp;.
        /// </summary>
        private void TrackbarCurrentPosition_Scroll_EventHanlder(Object sender, EventArgs e)
        {
            if(!isPlayBackRunning & isDataAvailable)
            {
                if(fileType == CRANK_DOMAIN_FILE)
                {
                    // Scales the trackbar fraction to a cycle index: value 25 of Maximum 50 with
                    // 50 cycles gives index 25.
                    int newCurrentPosition = (int)((double)trackbarCurrentPosition.Value / trackbarCurrentPosition.Maximum * totalDuration);
                    // A value equal to Maximum maps to totalDuration, one past the last index, so
                    // it is clamped to the last cycle.
                    if (newCurrentPosition >= totalDuration)
                    {
                        newCurrentPosition = (int)totalDuration - 1;
                    }
                    
                    // call function to update UI
                    CycleData newCycleData = cycleDataArray[newCurrentPosition];
                    foreach (var cylinder in newCycleData.getCylinders())
                    {
                        // The cylinder's firingOrder value picks its grid row and plot curve. The
                        // one with value 0 also redraws the shared channels, using its crank-angle
                        // axis.
                        uint cylInd = cylinder.firingOrder;
                        crankDomainDataGridView.RequestUpdateData(cylInd, cylinder.analysisResult);
                        crankDomainPlot.UpdatePlotContent(cylInd, cylinder);
                        if (cylInd == 0)
                        {
                            crankDomainPlot.UpdateSharedAnalogPlot(numberOfSharedAnalogCh, cylinder.crankAngleArray, newCycleData.GetSharedAnalog());
                        }
                    }

                    currentPosition = newCurrentPosition;
                    // The displayed cycle is 1-based, so index 49 shows as 50.
                    int newCycle = ((int)currentPosition) + 1;
                    if(newCycle > totalDuration)
                    {
                        newCycle = 1;
                    }
                    playback_datasSet.Tables[FILE_INFO_TABLE_ID].Rows[0][FILE_INFO_TABLE_COL4] = newCycle;
                }
                else if (fileType == TIME_DOMAIN_FILE)
                {
                    // Value 500 of Maximum 1000 with a 2.0 s file gives 1.0 s.
                    double newTimePos = ((double)trackbarCurrentPosition.Value / trackbarCurrentPosition.Maximum * totalDuration);
                    if (newTimePos >= totalDuration)
                    {
                        // Pulls the position just under totalDuration when the trackbar is at its
                        // end.
                        newTimePos -= 0.000020;
                    }
                    // Only the views and the info row change here; currentPosition is not written
                    // in this mode.
                    timeDomainDataGridView.UpdateFirstRowContent(newTimePos, timeDomainData);
                    timeDomainPlot.UpdatePartialPlotContent(newTimePos, timeDomainData);
                    playback_datasSet.Tables[FILE_INFO_TABLE_ID].Rows[0][FILE_INFO_TABLE_COL4] = newTimePos;
                }
            }
        }

        private void SpeedSelect_EventHandler(Object sender, EventArgs e)
        {
            // The combo box is filled from speedSelectionList, so its index lines up with
            // speedFactorList.
            int idx = comboBoxSpeedSelect.comboBox.SelectedIndex;
            playBackSpeedFacotor = speedFactorList[idx];
        }

        /// <summary>
        /// Worker loop: draws the frame at currentPosition, advances it, publishes it, then sleeps
        /// UI_UPDATE_PERIOD ms. It repeats until Pause, a file load or the IsPlayBackRunning setter
        /// clears the flag, or a newer Play changes playbackRun.
        /// </summary>
        private void UpdatePlaybackUI(int run)
        {
            try
            {
                while (isPlayBackRunning && run == playbackRun)
                {
                    if(fileType == CRANK_DOMAIN_FILE)
                    {
                        // call function to update UI
                        CycleData cycleData = cycleDataArray[(int)currentPosition];
                        // The cast to int truncates the fractional position, so at 0.25 speed the
                        // same cycle is drawn for four frames.
                        foreach (var cylinder in cycleData.getCylinders())
                        {
                            uint cylInd = cylinder.firingOrder;
                            crankDomainDataGridView.RequestUpdateData(cylInd, cylinder.analysisResult);
                            crankDomainPlot.UpdatePlotContent(cylInd, cylinder);
                            if (cylInd == 0)
                            {
                                crankDomainPlot.UpdateSharedAnalogPlot(numberOfSharedAnalogCh, cylinder.crankAngleArray, cycleData.GetSharedAnalog());
                            }
                        }

                        // Advances by the speed factor in cycles and wraps: at 3.0 speed with 50
                        // cycles, 48 becomes 51 % 50 = 1.
                        currentPosition = (currentPosition + 1.0 * playBackSpeedFacotor) % totalDuration;

                        // Converts the index to the 1-based cycle number shown in the info grid.
                        int newCycle = ((int)currentPosition) + 1;
                        if (newCycle > totalDuration)
                        {
                            newCycle = 1;
                        }
                        // The table is bound to the file info grid, so it is written on the UI
                        // thread.
                        trackbarCurrentPosition.Invoke(new Action(() => playback_datasSet.Tables[FILE_INFO_TABLE_ID].Rows[0][FILE_INFO_TABLE_COL4] = newCycle));
                    }
                    else if(fileType == TIME_DOMAIN_FILE)
                    {
                        timeDomainDataGridView.UpdateFirstRowContent(currentPosition, timeDomainData);
                        timeDomainPlot.UpdatePartialPlotContent(currentPosition, timeDomainData);
                        // Advances 0.001 s of data per frame times the factor, wrapping at
                        // totalDuration. At 2.0 speed, 500 frames cover 1 s of data.
                        currentPosition = (currentPosition + 0.001 * playBackSpeedFacotor) % totalDuration;
                        trackbarCurrentPosition.Invoke(new Action(() => playback_datasSet.Tables[FILE_INFO_TABLE_ID].Rows[0][FILE_INFO_TABLE_COL4] = currentPosition));
                    }

                    trackbarCurrentPosition.Invoke(new Action(() =>
                    {
                        // Value is the position's fraction of the range: crank position 25 of 50
                        // with Maximum 50 gives 25, and time 1.0 of 2.0 s with Maximum 1000 gives
                        // 500.
                        trackbarCurrentPosition.Value = (int)(currentPosition / totalDuration * trackbarCurrentPosition.Maximum);
                    }));
                    // Sets the frame pacing; frame drawing time adds to this delay.
                    Thread.Sleep(UI_UPDATE_PERIOD);
                }
                return;
            }
            catch(Exception)
            {
                // On any exception, the worker waits one second and then starts a fresh thread for
                // the same run, but only if that run is still current and not paused. The failing
                // thread ends either way.
                Thread.Sleep(1000);
                if (isPlayBackRunning && run == playbackRun)
                {
                    // call function to update UI
                    Thread t = new Thread(() => UpdatePlaybackUI(run));
                    t.Start();
                }
                return;
            }
        }

        /// <summary>
        /// Four columns, the last typed double so it can hold both cycle numbers and seconds. The
        /// single row starts at N/A and 0 and is reused for every file.
        /// </summary>
        private void Create_DataSet()
        {
            playback_datasSet = new DataSet();
            DataTable table = new DataTable(FILE_INFO_TABLE_ID);
            addColumnToTable(table, typeof(string), FILE_INFO_TABLE_COL1);
            addColumnToTable(table, typeof(string), FILE_INFO_TABLE_COL2);
            addColumnToTable(table, typeof(string), FILE_INFO_TABLE_COL3);
            addColumnToTable(table, typeof(double), FILE_INFO_TABLE_COL4);
            DataRow row = table.NewRow();
            row[FILE_INFO_TABLE_COL1] = "N/A";
            row[FILE_INFO_TABLE_COL2] = "N/A";
            row[FILE_INFO_TABLE_COL3] = "N/A";
            row[FILE_INFO_TABLE_COL4] = 0;
            table.Rows.Add(row);

            playback_datasSet.Tables.Add(table);
        }

        /// <summary>
        /// Adds one typed column with the given name; the name is the key every status write uses.
        /// </summary>
        private void addColumnToTable(DataTable table, Type type, String columnName)
        {
            DataColumn column = new DataColumn();
            column.DataType = type;
            column.ColumnName = columnName;
            table.Columns.Add(column);
        }

        /// <summary>
        /// Visibility is set through Invoke, which runs it on the UI thread. The layout steps after
        /// it touch the controls directly.
        /// </summary>
        public void Show()
        {
            Main_Panel.Invoke(new Action(() =>
            {
                Main_Panel.Visible = true;
            }));

            // for data load and status display
            dgvFileInfo.FitContentToSize();
            // Shrinks the load panel to the grid's width and to the height from the load button's
            // top to the grid's bottom.
            panelLoadFile.Size = new Size(dgvFileInfo.Width, dgvFileInfo.Bottom - buttonLoadFile.Top);

            // for data playback
            groupBoxPlayback.Location = new Point(panelLoadFile.Right + MARGIN, panelLoadFile.Top);
            groupBoxPlayback.Height = panelLoadFile.Height;

            // Puts the trackbar and the speed box beside the Pause button, which shares Play's
            // position in the box.
            trackbarCurrentPosition.Location = new Point(buttonPause.Right + MARGIN, buttonPause.Top);
            comboBoxSpeedSelect.Relocate(buttonPause.Right + MARGIN, buttonPause.Bottom - MARGIN * 2);

            // Both grids sit at the same spot under the load panel, since only one of them is
            // visible at a time.
            crankDomainDataGridView.Location = new Point(0, panelLoadFile.Bottom + MARGIN);
            crankDomainDataGridView.FitContentToSize();
            crankDomainDataGridView.ResizeDGV(overallWidth, MARGIN);

            timeDomainDataGridView.Location = new Point(0, panelLoadFile.Bottom + MARGIN);
            timeDomainDataGridView.FitContentToSize();
            timeDomainDataGridView.Size = new Size(panelLoadFile.Right + MARGIN*6, 10 * MARGIN);


        }
        
        public void Hide()
        {
            // Runs through Invoke, like Show, so the visibility change happens on the UI thread.
            Main_Panel.Invoke(new Action(() =>
            {
                Main_Panel.Visible = false;
            }));
        }

        /// <summary>
        /// Lays out the views of both modes whether visible or not, so switching modes needs no
        /// extra layout. Each plot fills the height below its grid: with overallHeight 800, grid
        /// bottom 300 and MARGIN 10, it gets 490.
        /// </summary>
        public void Resize()
        {
            Main_Panel.Size = new Size(overallWidth, overallHeight);

            int min_h = overallHeight - crankDomainDataGridView.Bottom - MARGIN;
            crankDomainDataGridView.ResizeDGV(overallWidth, MARGIN);

            crankDomainPlot.UpdatePlotOptionSize(crankDomainDataGridView.Right + MARGIN, crankDomainDataGridView.Top, crankDomainDataGridView.Height);
            crankDomainPlot.UpdatePlotArea(overallWidth, min_h, MARGIN, crankDomainDataGridView.Bottom + MARGIN);

            int h = overallHeight - timeDomainDataGridView.Bottom - MARGIN;
            timeDomainDataGridView.ResizeBasedOnWidth(overallWidth);
            timeDomainPlot.Resize(0, timeDomainDataGridView.Bottom + MARGIN, overallWidth, h);
        }

        /// <summary>
        /// Setter only. Writing false stops the worker at its next loop check but leaves the Play
        /// and Pause buttons as they are.
        /// </summary>
        public bool IsPlayBackRunning
        {
            set { isPlayBackRunning = value; }
        }

        /// <summary>
        /// Read by Resize and Show; set it before calling either.
        /// </summary>
        public int OverallWidth
        {
            get { return overallWidth; }
            set { overallWidth = value; }
        }
        public int OverallHeight
        {
            get { return overallHeight; }
            set { overallHeight = value; }
        }

        /// <summary>
        /// Passed to the crank grid in the constructor, and forwards its per-line selection flags
        /// to the crank plot.
        /// </summary>
        private void LineSelectionEventHandler(bool[] selection)
        {
            crankDomainPlot.UpdateSelectionList(selection);
        }
    }
}
