/*
 * Shows a diagnostics window with two single-row grids bound to one DataSet, a divider, and a plot
 * below them. The constructor builds the DataSet first, then the grids that bind to its tables,
 * then the divider and plot, so the layout code finds every control it positions. Each status
 * message overwrites row 0 of both tables on the UI thread, after which both grids are told to
 * redraw. Analysis results and the line and curve settings pass straight to the plot. Layout is
 * recomputed on Shown and on every Resize, stacking grids, divider and plot from top to bottom.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace HighSpeedDataAnalyzer
{
    class DiagnosticsForm : Form
    {
        private InfoDataGridView statusGridView;
        /// <summary>
        /// Holds both tables; each grid binds to this one DataSet and picks its own table through
        /// DataMember.
        /// </summary>
        private DataSet statusDataSet;

        /// <summary>
        /// Table names serve both as DataMember for the grids and as keys into
        /// statusDataSet.Tables, so each use must match.
        /// </summary>
        private const string VSE_TABLE_ID= "Vse";
        private InfoDataGridView analyticsDataGridView;
        private const string ANALYTICS_TABLE_ID = "Analytics_Table";

        /// <summary>
        /// Column names are the grid headers and also the keys used when rows are written, so
        /// renaming one must be done here only.
        /// </summary>
        private const string SERIAL_NUM = "Serial Number";
        private const string FIRMWARE_VER = "Firmware Version";
        private const string STATE = "State";
        private const string LAST_FAULT_CODE = "Last Fault";
        private const string NUM_SYNC_ATTEMPTS = "Sync Attempts";
        private const string NUM_SYNC_FAILURES = "Sync Failures";
        private const string NUM_CAN_SENT = "CAN Sent";
        private const string NUM_CAN_FAILED = "CAN Failed";

        private const string ENGINE_RPM = "Engine RPM";
        private const string RA_TIME = "Real-time Analysis Time (µs)";
        private const string PA_TIME = "Post Analysis Time (µs)";

        private Label divider;
        /// <summary>
        /// One percent of the primary screen height in pixels; all spacing and the minimum size are
        /// multiples of it.
        /// </summary>
        private int margin;

        private DiagnosticsPlot diagPlot;

        public DiagnosticsForm()
        {
            Text = "Diagnostics";
            Rectangle resolution = Screen.PrimaryScreen.Bounds;
            // The cast truncates, so a 1080-pixel-high screen gives 10.8, stored as 10.
            margin = (int)(resolution.Height*0.01);        

            // On a 1920x1080 screen the form opens at 768x648.
            Size = new Size((int)(0.4*resolution.Width), (int)(0.6*resolution.Height));
            // With a margin of 10 this is 200x200.
            MinimumSize = new Size(20*margin, 20*margin);
            BackColor = Color.Honeydew;
            FormClosing += new FormClosingEventHandler(DiagForm_FormClosing);
            Shown += new EventHandler(DiagForm_Shown);
            // The Resize handler is attached only after Size and MinimumSize are set, so setting
            // them does not run a layout before the controls exist.
            Resize += new EventHandler(DiagForm_Resize);
            
            // Order matters: both grids bind to statusDataSet, and Resize_Components reads the
            // grids, divider and plot.
            CreateDataSet();
            CreateStatusDataGridView();
            CreateInfoDataGridView();
            CreateDivider();
            diagPlot = new DiagnosticsPlot(this, margin);
            // Stop and ProcessNewStatusEvent write the rows through Invoke, which needs a window
            // handle, so the form gets its own here, on the UI thread, before it is first shown.
            IntPtr handle = Handle;
        }

        private void CreateStatusDataGridView()
        {
                statusGridView = new InfoDataGridView();
                statusGridView.Parent = this;
                statusGridView.DataSource = statusDataSet;
                statusGridView.DataMember = VSE_TABLE_ID;
                statusGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
                statusGridView.disableColumnSort();

                Controls.Add(statusGridView);
        }

        private void CreateInfoDataGridView()
        {
            analyticsDataGridView = new InfoDataGridView();
            analyticsDataGridView.Parent = this;
            analyticsDataGridView.DataSource = statusDataSet;
            analyticsDataGridView.DataMember = ANALYTICS_TABLE_ID;
            analyticsDataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            analyticsDataGridView.disableColumnSort();

            Controls.Add(analyticsDataGridView);
        }
        private void CreateDataSet()
        {
            statusDataSet = new DataSet();
            addVseTableToDataSet();
            addAnalyticsTableToDataSet();
        }

        private void addVseTableToDataSet()
        {
            DataTable VseTable = new DataTable(VSE_TABLE_ID);

            Utility.addColumnToDataSet(VseTable, typeof(string), SERIAL_NUM);
            Utility.addColumnToDataSet(VseTable, typeof(string), FIRMWARE_VER);
            Utility.addColumnToDataSet(VseTable, typeof(VseMessage.HsdaState), STATE);
            Utility.addColumnToDataSet(VseTable, typeof(VseMessage.HsdaFaultCode), LAST_FAULT_CODE);
            Utility.addColumnToDataSet(VseTable, typeof(UInt32), NUM_SYNC_ATTEMPTS);
            Utility.addColumnToDataSet(VseTable, typeof(UInt32), NUM_SYNC_FAILURES);
            Utility.addColumnToDataSet(VseTable, typeof(UInt32), NUM_CAN_SENT);
            Utility.addColumnToDataSet(VseTable, typeof(UInt32), NUM_CAN_FAILED);

            // A row is added up front because every update writes Rows[0] and never adds rows. The
            // counter columns stay unset until the first status message.
            DataRow firstRow = VseTable.NewRow();
            firstRow[SERIAL_NUM] = "N/A";
            firstRow[FIRMWARE_VER] = "N/A";
            firstRow[STATE] = 0;
            firstRow[LAST_FAULT_CODE] = 0;
            VseTable.Rows.Add(firstRow);
            
            statusDataSet.Tables.Add(VseTable);
        }

        private void addAnalyticsTableToDataSet()
        {
            DataTable AnalyticsTable = new DataTable(ANALYTICS_TABLE_ID);

            Utility.addColumnToDataSet(AnalyticsTable, typeof(Double), ENGINE_RPM);
            Utility.addColumnToDataSet(AnalyticsTable, typeof(Double), RA_TIME);
            Utility.addColumnToDataSet(AnalyticsTable, typeof(Double), PA_TIME);

            // All three values start at zero, so the grid shows numbers before any message
            // arrives.
            DataRow firstRow = AnalyticsTable.NewRow();
            firstRow[ENGINE_RPM] = 0;
            firstRow[RA_TIME] = 0;
            firstRow[PA_TIME] = 0;
            AnalyticsTable.Rows.Add(firstRow);

            statusDataSet.Tables.Add(AnalyticsTable);
        }

        private void CreateDivider()
        {
            // A 2-pixel-high 3D-bordered label serves as a horizontal rule. Its starting location
            // is replaced by the first layout pass.
            divider = new Label()
            {
                Parent = this,
                Location = new Point(margin, margin*15),
                Height = 2,
                AutoSize = false,
                BorderStyle = BorderStyle.Fixed3D
            };
        }

        /// <summary>
        /// The first pass sizes the grids to the client width. Then the grids are placed and
        /// fitted, and a second pass recomputes sizes and positions from the fitted grids.
        /// </summary>
        private void DiagForm_Shown(object sender, EventArgs e)
        {
            Resize_Components();
            statusGridView.Location = new Point(margin, margin);
            analyticsDataGridView.Location = new Point(statusGridView.Left, statusGridView.Bottom+margin);
            statusGridView.FitContentToSize();
            analyticsDataGridView.FitContentToSize();
            Resize_Components();
        }

        private void DiagForm_Resize(object sender, EventArgs e)
        {
            Resize_Components();
        }

        private void Resize_Components()
        {
            // For a client width of 760 and a margin of 10, everything is 740 pixels wide.
            int widthOfAllContent = ClientSize.Width - 2*margin;
            statusGridView.Size = new Size(widthOfAllContent, statusGridView.GetContentHeight());
            // The analytics grid is moved on every pass because the status grid's height follows
            // its content.
            analyticsDataGridView.Location = new Point(statusGridView.Left, statusGridView.Bottom+margin);
            analyticsDataGridView.Size = new Size(widthOfAllContent, analyticsDataGridView.GetContentHeight());

            divider.Width = widthOfAllContent;
            divider.Location = new Point(margin, analyticsDataGridView.Bottom+margin);

            diagPlot.PositionCheckBoxGroup(margin, divider.Bottom, 10*margin);
            // The plot takes the full content width and all height below the divider. For example,
            // a client height of 600 with the divider ending at 250 leaves 350.
            diagPlot.UpdatePlotArea(widthOfAllContent, ClientSize.Height-divider.Bottom, divider.Left, divider.Bottom);
        }

        // Needed to prevent form from closing due to "X" button being clicked
        private void DiagForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close by the user is cancelled. Other reasons, such as Windows shutting down
            // or an application exit call, close the form normally.
            if(e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        public void Stop()
        {
            // Only the state is changed here. The other fields keep their last received values
            // until a new status message overwrites them.
            // The row is written on the UI thread, because its grid repaints when it changes.
            statusGridView.Invoke(new Action(() => statusDataSet.Tables[VSE_TABLE_ID].Rows[0][STATE] = VseMessage.HsdaState.STOPPED));
        }

        /// <summary>
        /// A null message is ignored. Any exception from Invoke or the writes is caught and
        /// dropped, so an update may leave earlier values, or only some of the new ones, in the
        /// row.
        /// </summary>
        public void ProcessNewStatusEvent(VseMessage statusMessage)
        {
            if(statusMessage != null)
            {
                try
                {
                    // The rows are written on the UI thread, because their grids repaint when they
                    // change.
                    statusGridView.Invoke(new Action(() =>
                    {
                        DataRow statusRow = statusDataSet.Tables[VSE_TABLE_ID].Rows[0];
                        statusRow[SERIAL_NUM] = statusMessage.serialNumber;
                        statusRow[FIRMWARE_VER] = statusMessage.firmwareVersion;
                        statusRow[STATE] = statusMessage.state;
                        statusRow[LAST_FAULT_CODE] = statusMessage.lastFaultCode;
                        statusRow[NUM_SYNC_ATTEMPTS] = statusMessage.numberOfSyncAttempts;
                        statusRow[NUM_SYNC_FAILURES] = statusMessage.numberOfSyncFailures;
                        statusRow[NUM_CAN_SENT] = statusMessage.numberOfCanSent;
                        statusRow[NUM_CAN_FAILED] = statusMessage.numberOfCanFailed;

                        DataRow analyticsRow = statusDataSet.Tables[ANALYTICS_TABLE_ID].Rows[0];
                        // Values are rounded to whole numbers: 1234.6 rpm shows as 1235.
                        // Math.Round's default rounds halves to even, so 2.5 shows as 2.
                        analyticsRow[ENGINE_RPM] = Math.Round(statusMessage.engineRPM, 0);
                        analyticsRow[RA_TIME] = Math.Round(statusMessage.realtimeAnalysisTime, 0);
                        analyticsRow[PA_TIME] = Math.Round(statusMessage.postAnalysisTime, 0);
                    }));

                    // Invoke is synchronous, so both rows are already written when the redraws are
                    // requested.
                    statusGridView.InvokeRedraw();
                    analyticsDataGridView.InvokeRedraw();
                }
                catch(Exception) {}
            }
        }

        /// <summary>
        /// The buffer goes to the plot unchanged; this method adds no checks of its own.
        /// </summary>
        public void ProcessAnalysisResult(AnalysisResult[] analysisResultBuffer)
        {
                diagPlot.UpdatePlotContent(analysisResultBuffer);
        }

        /// <summary>
        /// Forwards the per-line selection flags to the plot, which decides which curves to draw.
        /// </summary>
        public void UpdateLineList(bool[] lineSelectionList)
        {
            diagPlot.UpdateSelectionList(lineSelectionList);
        }

        /// <summary>
        /// Forwards the curve count to the plot without checking its value.
        /// </summary>
        public void UpdateNumberOfCurves(int num)
        {
            diagPlot.UpdateNumberOfCurves(num);
        }
    }
}
