/*
 * Builds the main window of a data acquisition client and owns its shared DataSet of settings,
 * calibration and engine tables. The constructor creates the page controls once, sized from the
 * primary screen, and the three page methods switch which of them are visible among Setup, Measure
 * and Analyze. A network client object reports connection, status, calibration arrival and
 * recording completion through callbacks. Calibration arrival rebuilds the tables, resets the
 * plots and starts UpdateUI on a worker thread, which polls that client and pushes crank-domain or
 * time-domain data into grids and plots until isRunning or isFormAlive goes false. Recorded data
 * is written to CSV files under a folder the user picks.
 */
namespace HighSpeedDataAnalyzer
{
    using Renci.SshNet;
    using Renci.SshNet.Common;
    using ScottPlot;
    using ScottPlot.Plottable;
    using ScottPlot.Renderable;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Media;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary> Represents software's main form, the contaioner of all 
    /// user interface elements. Responsible for data ownership.
    /// </summary>
    public class EchoForm : Form
    {
        //software version.
        public const string SOFTWARE_VERSION = "4.7.6";
        /// <summary>
        /// Shown as the window title in the constructor.
        /// </summary>
        private const string NAME ="ENGINE CONTROLLER HIGH SPEED OVERSIGHT - CyteMex";

        /// <summary>
        /// Pause between passes of the UpdateUI polling loop on the Measure page; at 50 ms the loop
        /// checks the client for new data about twenty times a second, not counting the time each
        /// pass spends drawing.
        /// </summary>
        private const int UI_UPDATE_PERIOD_MS = 50;

        // key dataset tables
        private const string SETTINGS_TABLE_ID = "Settings";
        /// <summary>
        /// These IDs are both the DataTable names and the DataMember strings the grids bind to.
        /// CalArrivedEventHandler and the engine-config loader remove and re-add tables by these
        /// names, so each table must keep exactly this name for the bindings and lookups to find
        /// it.
        /// </summary>
        private const string ANALYSIS_CAL_TABLE_ID = "Calibrations";
        private const string ENGINE_CONFIG_TABLE_ID = "EngineParm";

        /// <summary>
        /// Layout units filled in the constructor from the primary screen height; positions and
        /// sizes across the form are multiples of MARGIN or of the button size, so the layout
        /// scales with the screen. On a 1080-pixel-tall screen MARGIN is 10 and both button
        /// dimensions are 54.
        /// </summary>
        private int MARGIN;
        private int BUTTON_WIDTH;
        private int BUTTON_HEIGHT;

        // dataset table and key column names
        private const string ENGINE_CONFIG_COL1_HEADER = "Parameters                                                         ";
        /// <summary>
        /// The header strings double as DataColumn names and cell lookup keys, so their trailing
        /// spaces are part of the key. The grids auto-size columns to content, so the padding also
        /// sets a minimum visible column width. Changing a string here changes every lookup that
        /// uses the constant.
        /// </summary>
        private const string ENGINE_CONFIG_COL2_HEADER = "Value           ";
        private const string ANALYSIS_COL1_HEADER = "Calibration                                          ";
        private const string ANALYSIS_COL2_HEADER = "Value   ";
        /// <summary>
        /// Row labels for the engine table built in AddEngineConfigToDataSet. Once the device sends
        /// its own configuration, the row names come from the device instead, so these labels only
        /// describe the startup defaults.
        /// </summary>
        private const string NUMBER_OF_CYLINDERS = "Number of Cylinders";
        private const string ENGINE_BORE = "Engine Bore (mm)";
        private const string ENGINE_STROKE = "Engine Stroke (mm)";
        private const string R_RATIO = "R ratio(L/ a)";
        private const string COMP_RATIO = "Compression Ratio";
        private const string NUMBER_OF_CRANK_TOOTH = "Numebr of Crank Tooth";
        private const string MISSTING_TEETH_POSITION = "Missing Tooth Position";
        /// <summary>
        /// Format for the timestamp appended to recorded CSV file names; it contains no colon or
        /// slash, so the name built from it stays usable as a single path segment.
        /// </summary>
        private const string LOG_FILE_TIME_FORMAT = "yyyy-MM-dd_HH-mm-ss";
        private const string FILENAME = "File Name                                     ";
        private const string NUMBER_OF_CYCLES = "Record Cycles";
        /// <summary>
        /// Column names of the one-row Settings table. NUMBER_OF_CYCLES is a uint column and
        /// TIME_DOMAIN_RANGE_SEC a double column, and readers cast the cells with (uint) and
        /// (double) directly, so the column types must stay as created.
        /// </summary>
        private const string TIME_DOMAIN_RANGE_SEC = "Time (sec)";

        // default values for configuration
        private const int DEFAULT_NUMBFER_OF_CYCLES_TO_RECORD = 200;

        // UI Page
        private enum CurrentUIPage { Setup, Measure, Analyze }

        // components on each page
        private Label bannerDivider = new Label();
        private GroupBox bannerControlBox = new GroupBox();
        private Button buttonSetup = new Button();
        private Button buttonMeasure = new Button();
        private Button buttonAnalyze = new Button();
        private Button buttonDiagnostics = new Button();
        private Button buttonInfo = new Button();

        //Setup UI Components
        private GroupBox softwareUpdateBox = new GroupBox();
        private Button buttonUpdate = new Button();
        private Button buttonAlgorithm = new Button();

        private Button buttonSavePath = new Button();
        private GroupBox savePathGroup = new GroupBox();
        private Label labelSavePath = new Label();
        private DataGridView recordSettingGridView;

        private GroupBox engineConfigureBox = new GroupBox();
        private PlainButton buttonUpdateEngineConfig;
        private PlainButton buttonLoadEngineConfig;
        private GroupBox channelConfigBox = new GroupBox();
        private PlainButton buttonUpdateChannelConfig;
        /// <summary>
        /// Order matters: index 0 is the cylinder-pressure type that must carry a firing order, and
        /// indices 1 and 2 are the types counted as shared, non-cylinder analogs in
        /// UpdateChannelSettingGridView. IndexOf on this list turns a combo box string back into
        /// its type index.
        /// </summary>
        readonly List<string> sensorTypeList = new List<string> { "Cylinder Pressure", "Manifold Pressure", "Current Probe", "Not Used" };
        readonly List<string> channelList = new List<string> { "CH1", "CH2", "CH3", "CH4", "CH5", "CH6", "CH7", "CH8" };
        /// <summary>
        /// Device code for each entry of Utility.foAssignList, matched by position: entries 0 to 7
        /// send 0 to 7, entry 8 sends -10 and entry 9 sends -100. UpdateChannelSettingGridView
        /// performs the reverse mapping, so both lists must keep the same length and order.
        /// </summary>
        readonly List<int> foAssignCode = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, -10, -100 };
        private DataGridView engineConfigGridView;
        private DataGridView channelConfigGridView;

        //Measure UI Components
        private GroupBox measureControlBox = new GroupBox();
        private Button buttonRun = new Button();
        private Button buttonRecord = new Button();
        private Button buttonStop = new Button();
        private Button buttonShowCal = new Button();
        private TextBox averageCycleInput = new TextBox();
        private Label averageCycleLabel = new Label();
        private CrankDomainDGV resultsGridView;
        /// <summary>
        /// Size of the checkbox-to-plot flag array and of the plot collection; index i in each
        /// refers to the same plot, from 0 for pressure to 5 for the valve plot.
        /// </summary>
        const int NUMBER_OF_AVAILABLE_ANALYSIS_PLOTS = 6;

        //Note: Assuming there are 4 cylinders in an engine cylinder
        private int numOfCylindersToPlot = 4;

        /// <summary>
        /// The checkboxes below are read in two ways: UpdateUI reads each Checked flag to decide
        /// which plots receive data, and ResizeCrankDomainPlots reads them by their position in
        /// this group's control collection to decide which plots get screen space.
        /// </summary>
        GroupBox crankDomainPlotOptionGroup = new GroupBox();
        CheckBox presCheckBox = new CheckBox();
        CheckBox hrrCheckbox = new CheckBox();
        CheckBox prrCheckBox = new CheckBox();
        CheckBox sharedAnalogCheckBox = new CheckBox();
        CheckBox riCheckBox = new CheckBox();
        CheckBox valveCheckBox = new CheckBox();
        readonly List<string> crankPlotXLabelList = new List<string> {
            "Crank Angle (deg)",
            "Crank Angle | Non-combustion TDC (deg)"
        };
        /// <summary>
        /// Y-axis labels indexed by the plot index passed to each plot in Create_Graph, from 0 for
        /// pressure to 5 for valve lift, so a label's position must follow that index.
        /// </summary>
        readonly List<string> crankPlotYLabelList = new List<string> {
            "Pressure (bar)",
            "Heat Release Rate (J/deg)",
            "Pressure Rise Rate (bar/deg)",
            "Volt * Gain",
            "Ringing Intensity (MW/m2)",
            "Lift (mm)"
        };
        /// <summary>
        /// Legend entries for the valve plot; Create_Graph takes that plot's line count from this
        /// list's Count, so adding an entry adds a line.
        /// </summary>
        readonly List<string> valveLegendList = new List<string> {
            "Exhaust",
            "Exh Baseline",
            "Intake",
            "Int Baseline",
            "Piston",
            "FO#1 Cyl-P (Scaled)"
        };        

        DataLinePlot presPlot;
        DataLinePlot hrrPlot;
        DataLinePlot prrPlot;
        DataLinePlot riPlot;
        DataLinePlot sharedAnalogPlot;
        ValveVisPlot vvaPlot;
        PlotCollection crankDomainPlotCollection;

        private TimeDomainDGV timeDomainDataGridView;
        private TimeDomainPlot timeDomainPlot;
        GroupBox timeDomainPlotOptionGroup;
        LabelAndComboBox triggerModeInput;
        LabelAndComboBox triggerEdgeInput;
        LabelAndComboBox triggerChannelInput;
        LabelAndTextBox triggerLevelInput;

        /// <summary>
        /// Legend text for each shared analog line, rebuilt on every calibration arrival before
        /// InitCrankGraphCurves uses it. Its length equals the shared analog count sent to the
        /// client, and the CSV logger receives the same list.
        /// </summary>
        List<string> sharedAnalogLegend = new List<string>();

        //File Management
        CsvDataLogger csvDataLogger;

        // internal data
        Flash flash;
        /// <summary>
        /// Page now on screen. UpdateUI only reads and plots acquisition data while it is Measure,
        /// and ResizeComponents lays out only the controls of this page.
        /// </summary>
        private CurrentUIPage currentPage;
        /// <summary>
        /// Cleared once in FormClosing and never set again; the polling loop and the client
        /// callbacks test it so they stop touching controls after the form starts closing.
        /// </summary>
        private bool isFormAlive = true;
        /// <summary>
        /// Holds the Settings, Calibrations and EngineParm tables. The Calibrations and EngineParm
        /// tables are replaced by new instances at run time, so a reference to one of them goes
        /// stale after a calibration arrival or a config file load.
        /// </summary>
        public DataSet dataSet = null;
        /// <summary>
        /// True when the crank plots need their scale reset on the next cycle; while it is true
        /// AxisChanged_EventHandler does not copy x-limits between plots. RestoreCrankPlotScale
        /// clears it, and the plots' callback and a new time range set it again.
        /// </summary>
        private bool isFirstPlot = true;
        /// <summary>
        /// Controls the UpdateUI loop: set true when calibration arrives or Run restarts, set false
        /// by EchoForm_Stop, which lets the running loop exit at the top of its next pass.
        /// </summary>
        private bool isRunning = false;
        /// <summary>
        /// Decides what Run does: false means Run opens a new connection, true means it only
        /// restarts the polling thread. A status-change callback clears it so the next Run
        /// reconnects.
        /// </summary>
        bool isConnected = false;
        /// <summary>
        /// Which data the Measure page last received: true after a crank-angle cycle, false after
        /// time-domain data. Page switching uses it to choose which grid and plots to show, and
        /// recording passes its negation to the client.
        /// </summary>
        bool isCrankDomain = true;
        /// <summary>
        /// Running sum of the banner width, the five banner buttons with their gaps and the status
        /// list box width, accumulated while those controls are created; the constructor turns it
        /// into the form's minimum width.
        /// </summary>
        int minWindth = 0;
        TcpClient tcpClient = null;
        ToolTip toolTip;
        Assembly myAssembly;
        private string savePath = null;
        LiftProfile liftProfile;
        DataPlayBack dataplayback;

        private PictureBox echoBanner;
        private ListBox statusListBox;
        private PictureBox setupPageIndicator;
        private PictureBox measurePageIndicator;
        private PictureBox analyzePageIndicator;
        /// <summary>
        /// Created hidden; the Calibrate button toggles it, and while it is hidden ResizeComponents
        /// gives it zero width so the results grid takes the space.
        /// </summary>
        private DataGridView calGridView = null;
        /// <summary>
        /// Separate window that receives status messages and analysis results from UpdateUI only
        /// while it is visible; the diagnostics button recreates it when showing or hiding it
        /// throws.
        /// </summary>
        private DiagnosticsForm diagnosticForm;

        /// <summary>
        /// Builds the whole form once; many steps below place a control from the bounds of one
        /// created earlier, so the call order is part of the layout.
        /// </summary>
        public EchoForm()
        {
            // The form opens on the Measure page; EchoForm_Shown reads this value to decide which
            // page to display first.
            this.currentPage = CurrentUIPage.Measure;

            // get screen dimensions
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            // Worked example for a 1920 by 1080 screen: the window is 1267 by 972, MARGIN is 10
            // and both button dimensions are 54, because each cast truncates (1920 * 0.66 =
            // 1267.2, 1080 * 0.01 = 10.8).
            this.Size = new Size((int) (bounds.Width * 0.66), (int) (bounds.Height * 0.9));
            this.MARGIN = (int)(bounds.Height * 0.01);
            this.BUTTON_WIDTH = (int)(bounds.Height * 0.05);
            this.BUTTON_HEIGHT = (int)(bounds.Height * 0.05);

            this.Text = NAME;
            this.BackColor = Color.Honeydew;
            this.FormClosing += EchoForm_FormClosing;
            this.Shown += EchoForm_Shown;
            this.Resize += EchoForm_Resize;
            
            // initializations
            this.toolTip = new ToolTip();
            this.myAssembly = Assembly.GetExecutingAssembly();

            // internal data
            CreateDataSet();
            // CreateDataSet ran first because the grid views created below bind to its tables by
            // name when they are made; liftProfile must exist before Create_Graph hands it to the
            // valve plot.
            liftProfile = new LiftProfile();

            // UI components
            Create_EchoBanner();
            // Creation order carries the layout: the indicators and banner buttons are placed from
            // echoBanner's bounds, the status list box from the banner box and divider, and the
            // trigger settings from measureControlBox. Banner pieces add to minWindth before
            // MinimumSize is set below.
            Create_PageIndicator();
            Create_BannerControl();
            Create_SetupPage();
            Create_MeasurePage();
            Create_StatusListBox();
            Create_CalDataGridView();
            Create_CrankPlotOptions();
            // The results grid reports its row selection through LineSelectionEventHandler, which
            // forwards it to the per-cylinder plots and the diagnostics window.
            resultsGridView = new CrankDomainDGV(this, LineSelectionEventHandler);
            Create_TimeDomainPlotSettings();
            timeDomainDataGridView = new TimeDomainDGV(this, 4);
            Create_Graph();
            // Only the width is held at the banner row's total; the minimum height is just ten
            // margins.
            this.MinimumSize = new Size(minWindth, 10 * MARGIN);
            diagnosticForm = new DiagnosticsForm();

            // others.
            tcpClient = new TcpClient (DeviceConnectionEventHandler, StatusChangedEventHandler, CalArrivedEventHandler, RecordingDoneEventHandler, RecordingDoneEventHandlerTD);
            // The network client created above reports through five callbacks: the connection flag
            // update, status change, calibration arrival and the crank and time-domain
            // recording-done handlers.
            csvDataLogger = new CsvDataLogger();
            flash = new Flash();
            // The playback view receives the banner's left edge and bottom as its origin plus the
            // same margin, so it lines up under the banner on the Analyze page.
            dataplayback = new DataPlayBack(this, myAssembly, DataPlayBackStatusUpdate, echoBanner.Left, echoBanner.Bottom, MARGIN);
        }

        /// <summary>
        /// Creates the echo banner which displays formal "ECHO" logo
        /// </summary>
        private void Create_EchoBanner()
        {
            // Logo size in margins: with MARGIN 10 it is 162 by 73 pixels, and its Right and
            // Bottom anchor the indicators, banner buttons, setup boxes and playback view.
            int logo_x_length = 16;
            int logo_y_length = 7;

            //Logo Configuration
            echoBanner = new PictureBox()
            {
                Parent = this,
                Image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream
                ("ECHO.icons.echo-banner.png")),
                Location = new Point(MARGIN, MARGIN),
                Size = new Size(logo_x_length * MARGIN + 2, logo_y_length * MARGIN + 3),
                SizeMode = PictureBoxSizeMode.StretchImage,
            };
            echoBanner.Click += EchoBanner_ClickEventHandler;
            this.minWindth += echoBanner.Width + MARGIN;

            //Divider below logo
            bannerDivider.Parent = this;
            // The divider sits one margin under the logo; ResizeComponents sets its width, its Top
            // bounds the status list box height, and its Bottom is where the Analyze page's height
            // is measured from.
            bannerDivider.Location = new Point(MARGIN, echoBanner.Bottom + MARGIN);
            bannerDivider.Height = 2;
            bannerDivider.AutoSize = false;
            bannerDivider.BorderStyle = BorderStyle.Fixed3D;
        }

        /// <summary>
        /// Event handler for Echo Banner: When a user click the echo banner,
        /// a user will be directed to LEARN MORE Page
        /// </summary>
        private void EchoBanner_ClickEventHandler(object sender, EventArgs e) {
            try{
                string url = "https://www.vendor-site.example/echo";
                // cmd treats an unescaped ampersand as a command separator, so each one is
                // caret-escaped before the address is passed to start; any failure to launch is
                // caught and ignored.
                url = url.Replace("&", "^&");
                Process.Start(new ProcessStartInfo("cmd", $"/c start {url}") { CreateNoWindow = true });
            }
            catch (Exception e2) {
            }
        }

        /// <summary>
        /// Creates the page indicator which is part of the banner. Indicates
        /// which page a user is currently using
        /// </summary>
        private void Create_PageIndicator()
        {
            // With MARGIN 10 and a banner right edge of 172, left is 227 and top is 5. Each later
            // indicator is BUTTON_WIDTH + 2 * MARGIN further right, the same step as between the
            // left edges of the banner buttons, which are BUTTON_WIDTH + MARGIN wide with a MARGIN
            // gap.
            int left = echoBanner.Right + 5 * MARGIN + MARGIN / 2;
            int top = MARGIN - MARGIN / 2;
            int size = MARGIN;

            setupPageIndicator = new PictureBox()
            {
                Parent = this,
                Image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream
                ("ECHO.icons.indicator.png")),
                Location = new Point(left, top),
                Size = new Size(size, size),
                SizeMode = PictureBoxSizeMode.StretchImage,
                Visible = true,
            };
            // All three indicators start visible; each page show method hides the two that do not
            // match the current page.
            this.Controls.Add(setupPageIndicator);

            measurePageIndicator = new PictureBox()
            {
                Parent = this,
                Image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream
                ("ECHO.icons.indicator.png")),
                Location = new Point(left + BUTTON_WIDTH + 2 * MARGIN, top),
                Size = new Size(size, size),
                SizeMode = PictureBoxSizeMode.StretchImage,
                Visible = true,
            };
            this.Controls.Add(measurePageIndicator);

            analyzePageIndicator = new PictureBox()
            {
                Parent = this,
                Image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream
                ("ECHO.icons.indicator.png")),
                Location = new Point(left + 2*BUTTON_WIDTH + 4 * MARGIN, top),
                Size = new Size(size, size),
                SizeMode = PictureBoxSizeMode.StretchImage,
                Visible = true,
            };
            this.Controls.Add(analyzePageIndicator);
        }

        /// <summary>
        /// Creates Banner (Top) Btutton Control: Setup, Measure, Analyze,
        /// Diagnostics and Info
        /// </summary>
        private void Create_BannerControl()
        {

            // create
            bannerControlBox.Parent = this;
            bannerControlBox.Location = new Point(echoBanner.Right + 2 * MARGIN, MARGIN);
            // Starts one margin wide; each CreateButton call widens it by one margin plus the
            // button width, so five banner buttons of 64 pixels give 10 + 5 * 74 = 380 pixels with
            // MARGIN 10.
            bannerControlBox.Size = new Size(MARGIN, BUTTON_HEIGHT + 2 * MARGIN);

            CreateButton(bannerControlBox,
                             buttonSetup,
                             "Setup",
                             MARGIN,
                             ButtonSetup_ClickEventHandler,
                             "Setup",
                             true
                        );

            // Each button's x position is the previous button's Right plus a margin, which is only
            // correct after the previous CreateButton has set that button's location and size, so
            // these calls must stay in this order.
            CreateButton(bannerControlBox,
                             buttonMeasure,
                             "Measure",
                             buttonSetup.Right + MARGIN,
                             ButtonMeasure_ClickEventHandler,
                             "Measure",
                             true
                        );

            CreateButton(bannerControlBox,
                             buttonAnalyze,
                             "Analyze",
                             buttonMeasure.Right + MARGIN,
                             ButtonAnalyze_ClickEventHandler,
                             "Analyze",
                             true
                        );

            CreateButton(bannerControlBox,
                             buttonDiagnostics,
                             "Show Diagnostics",
                             buttonAnalyze.Right + MARGIN,
                             ButtonDiagnostics_ClickEventHandler,
                             "Diagnostics",
                             true
                        );

            CreateButton(bannerControlBox,
                             buttonInfo,
                             "Info",
                             buttonDiagnostics.Right + MARGIN,
                             ButtonAbout_ClickEventHandler,
                             "Info",
                             true
                        );

            // add button box to this form.
            this.Controls.Add(bannerControlBox);
        }

        /// <summary>
        /// Creates Event Listbox inside Banner: Indicates all "event" during
        /// the software operation. e.g. When the software start recording,
        /// 'Start Recording' will be displayed. Timestamp is also included. 
        /// </summary>
        private void Create_StatusListBox()
        {
            // calculate sizes
            int clientWidth = ClientSize.Width - (2 * MARGIN);

            // create list box
            statusListBox = new ListBox();
            statusListBox.Parent = this;
            statusListBox.Location = new Point(0, 0);
            // This size uses a third of the client width and the height above the divider, but
            // ResizeComponents sets the location and width again on every resize.
            statusListBox.Size = new Size(clientWidth / 3, bannerDivider.Top - MARGIN);

            statusListBox.Location = new Point(bannerControlBox.Right + 11 * MARGIN, MARGIN);
            statusListBox.BorderStyle = BorderStyle.FixedSingle;
            statusListBox.Font = new Font(statusListBox.Font.FontFamily, 7);
            statusListBox.HorizontalScrollbar = true;
            // The first entry is stamped with the local time in the same form UpdateStatusListBox
            // uses for later entries.
            statusListBox.Items.Add(DateTime.Now.ToString() + "  Ready.");
            // minWindth takes the list box width from this initial third of the client width, not
            // from its later resized width.
            this.minWindth += statusListBox.Width;
        }

        /// <summary>
        /// Creates SETUP page UI components.
        /// </summary>
        private void Create_SetupPage()
        {

            // Software Update --------------------------------
            {
                // control box
                softwareUpdateBox.Parent = this;
                softwareUpdateBox.Location = new Point(2 * MARGIN, echoBanner.Bottom + 2 * MARGIN);
                // Starts one margin wide and grows with each CreateButton call; the height leaves
                // room for one button under the group caption.
                softwareUpdateBox.Size = new Size(MARGIN, BUTTON_HEIGHT + 3 * MARGIN);
                softwareUpdateBox.Text = "Software Update";
                softwareUpdateBox.Font = new Font(softwareUpdateBox.Font.FontFamily, 10);

                // buttons
                CreateButton(softwareUpdateBox,
                             buttonUpdate,
                             "Update Firmware",
                             MARGIN,
                             ButtonUpdate_ClickEventHandler,
                             "Firmware",
                             true
                        );

                CreateButton(softwareUpdateBox,
                             buttonAlgorithm,
                             "Update Algorithm",
                             buttonUpdate.Right + MARGIN,
                             ButtonAlgorithm_ClickEventHandler,
                             "Algorithm",
                             true
                        );

                // add the group box to the main form.
                this.Controls.Add(softwareUpdateBox);
            }

            // Engine Configuration --------------------------
            {
                // create group
                engineConfigureBox.Parent = this;
                // The size is a seed: ResizeEngineConfigGroup adds the grid's width and height to
                // it once the form is shown, which is why the grid is created inside the group
                // before any sizing.
                engineConfigureBox.Size = new Size(2 * MARGIN, 5 * MARGIN);
                engineConfigureBox.Text = "Engine Configuration";
                engineConfigureBox.Font = new Font(engineConfigureBox.Font.FontFamily, 10);

                // These button offsets are provisional; ResizeEngineConfigGroup relocates both
                // buttons under the grid once its size is known.
                buttonLoadEngineConfig = new
                    PlainButton(engineConfigureBox,
                                toolTip,
                                "Load Config File",
                                11 * MARGIN,
                                2 * MARGIN + 3,
                                ButtonLoadEngineConfig_ClickEventHandler
                                );
                buttonUpdateEngineConfig = new
                    PlainButton( engineConfigureBox,
                                 toolTip,
                                 "Update Engine Configuration",
                                 17 * MARGIN,
                                 2 * MARGIN + 3,
                                 ButtonUpdateEngineConfig_ClickEventHandler
                                );
                CreateEngineParmDataGridView();   // create before resizing group

                // add the group box to the main form
                this.Controls.Add(engineConfigureBox);
            }

            // Channel Configuration ----------------------
            {
                // create group
                channelConfigBox.Parent = this;
                channelConfigBox.Size = new Size(2 * MARGIN, 6 * MARGIN);
                channelConfigBox.Text = "Channel Settings";
                channelConfigBox.Font = new Font(channelConfigBox.Font.FontFamily, 10);

                CreateChannelConfigDataGridView();       // create before reize group

                // add the group box to the main form
                this.Controls.Add(channelConfigBox);

                // Like the engine buttons, this one is moved under its grid in
                // ResizeChannelConfigGroup.
                buttonUpdateChannelConfig = new
                    PlainButton(channelConfigBox,
                                toolTip,
                                "Update Channel Settings",
                                16 * MARGIN,
                                2 * MARGIN + 3,
                                ButtonUpdateChannelConfig_ClickEventHandler
                                );
            }
        }

        /// <summary>
        /// Creates MEASURE page UI components
        /// </summary>
        private void Create_MeasurePage()
        {
            // Page Elements ---------------------------
            {
                // control box
                measureControlBox.Parent = this;
                // The measure controls sit just under the banner; the results grid, time-domain
                // grid and plots are all placed from this box's Bottom in ResizeComponents.
                measureControlBox.Location = new Point(MARGIN, echoBanner.Bottom + MARGIN + 3);
                measureControlBox.Size = new Size(MARGIN, BUTTON_HEIGHT + 2 * MARGIN);

                // buttons
                CreateButton(measureControlBox,
                             buttonRun,
                             "Run",
                             MARGIN,
                             ButtonRun_ClickEventHandler,
                             "Run",
                             true
                        );

                // Record and Stop start disabled; a run start, from the Run click or from
                // calibration arrival, enables them and EchoForm_Stop disables them again.
                CreateButton(measureControlBox,
                             buttonRecord,
                             "Record",
                             buttonRun.Right + MARGIN,
                             ButtonRecord_ClickEventHandler,
                             "Record",
                             false
                        );

                CreateButton(measureControlBox,
                             buttonStop,
                             "Stop",
                             buttonRecord.Right + MARGIN,
                             ButtonStop_ClickEventHandler,
                             "Stop",
                             false
                        );

                CreateButton(measureControlBox,
                             buttonShowCal,
                             "Calibrate",
                             buttonStop.Right + MARGIN,
                             ButtonShowCal_ClickEventHandler,
                             "Calibrate",
                             true
                        );
                // Hidden until EchoForm_Shown shows the current page.
                measureControlBox.Visible = false;

                // add the group box to the main form.
                this.Controls.Add(measureControlBox);
            }

            // Loggging ------------------------------------
            {
                // logging controls
                savePathGroup.Parent = this;
                // The save-path group sits to the right of the measure box with the same top and
                // height; it starts one margin wide and grows by the button and label widths.
                savePathGroup.Location = new Point(measureControlBox.Right + MARGIN, measureControlBox.Top);
                savePathGroup.Size = new Size(MARGIN, measureControlBox.Height);
                CreateButton(savePathGroup,
                             buttonSavePath,
                             "Set Data Folder",
                             MARGIN,
                             ButtonSavePath_ClickEventHandler,
                             "Save To",
                             true
                        );
                // The label must exist before the settings grid is sized, because
                // ResizeSettingGridView places the grid under the label's left edge and bottom.
                CreateLabelSavePath();
                CreateSettingsDataGridView();

                // add this control to the main page.
                this.Controls.Add(savePathGroup);
            }
        }

        /// <summary>
        /// Creates Button
        /// </summary>
        /// <param name="groupBox">Group Box Component (Setup, Measure, Analyze, savePath)</param>
        /// <param name="button">Button Name, e.g. buttonSetup</param>
        /// <param name="toolTipText">text for abbreviations</param>
        /// <param name="xLocation">from the bottom of group box</param>
        /// <param name="eventHandler">what event happens when clicked</param>
        /// <param name="imageName">icon file name</param>
        /// <param name="enabled">is this button enabled?</param>
        private void CreateButton(
            GroupBox groupBox,
            Button button,
            string toolTipText,
            int xLocation,
            EventHandler eventHandler,
            string imageName,
            bool enabled
            )
        {
            // button component parent as Control type
            button.Parent = groupBox;
            // The handler is added rather than replaced, so each button must go through this
            // method only once or its click would run the handler twice.
            button.Click += new EventHandler(eventHandler);
            button.Enabled = enabled;
            button.Visible = true;

            // tool tip
            toolTip.SetToolTip(button, toolTipText);

            //button image
            Image myImage = Image.FromStream(myAssembly.GetManifestResourceStream
                                ("ECHO.icons." + imageName + ".png"));

            // The icon is a manifest resource named from imageName, which is also the caption.
            // Banner buttons are one margin wider and a third of a margin taller than page
            // buttons, and only they count toward minWindth.
            if (groupBox == bannerControlBox)
            {
                button.Location = new Point(xLocation, MARGIN);
                button.Size = new Size(BUTTON_WIDTH + MARGIN, BUTTON_HEIGHT + MARGIN / 3);
                // The Bitmap constructor scales the icon: with MARGIN 10 it is 36 pixels square on
                // banner buttons and 30 on page buttons.
                button.Image = new Bitmap(myImage, new Size(4 * MARGIN - 4, 4 * MARGIN - 4));
                button.Text = imageName;
                button.Font = new Font(button.Font.FontFamily, 7);

                this.minWindth += button.Width + MARGIN;
            }
            else
            {
                button.Image = new Bitmap(myImage, new Size(3 * MARGIN, 3 * MARGIN));
                button.Text = imageName;
                button.Font = new Font(button.Font.FontFamily, 7);

                // Measure and save-path buttons sit just over one margin down at the plain button
                // size; Setup page buttons sit two margins down and are one margin wider.
                if (groupBox == measureControlBox || groupBox == savePathGroup){
                         button.Location = new Point(xLocation, MARGIN / 6 + MARGIN);
                         button.Size = new Size(BUTTON_WIDTH, BUTTON_HEIGHT);
                }
                else
                {
                    button.Location = new System.Drawing.Point(xLocation, 2 * MARGIN);
                    button.Size = new System.Drawing.Size(BUTTON_WIDTH + MARGIN, BUTTON_HEIGHT);
                }

            }

            // Image above and caption below with no border. After this the parent group box grows
            // by one margin plus this button's width, so each group's width depends on how many
            // buttons were created in it.
            button.ImageAlign = ContentAlignment.TopCenter;
            button.TextAlign = ContentAlignment.BottomCenter;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;

            // adjust group box width
            groupBox.Width += MARGIN + button.Width;
        }

        /// <summary>
        /// Create Label - Save Path - will display the folder path in the setup tab. 
        /// </summary>
        private void CreateLabelSavePath()
        {
            // The label is 35 margins wide, and the save-path group grows by that plus one margin
            // to hold it.
            int labelWidth = MARGIN * 35;

            labelSavePath.Parent = savePathGroup;
            labelSavePath.Text = "No path selected yet";
            labelSavePath.Location = new Point(buttonSavePath.Right + MARGIN, MARGIN);
            labelSavePath.Size = new Size(labelWidth, MARGIN + 4);
            labelSavePath.BorderStyle = BorderStyle.None;
            labelSavePath.Font = new Font(labelSavePath.Font.FontFamily, 8);
            labelSavePath.TextAlign = ContentAlignment.MiddleLeft;

            // adjust savePathBox Width
            savePathGroup.Width += labelWidth + MARGIN;
        }

        /// <summary>
        /// Update status listBox at the top with eventhandler
        /// </summary>
        /// <param name="status">update status message</param>
        private void UpdateStatusListBox(string status) 
        {
            // Invoke runs the update on the list box's UI thread and waits for it, so worker
            // threads and client callbacks can log through this method as well as button handlers.
            statusListBox.Invoke(new Action(() =>
            {
                DateTime time = DateTime.Now;
                String timeString = time.ToString();
                statusListBox.Items.Add(timeString + "  " + status);
                // Selecting the newest item scrolls it into view; clearing the selection right
                // after leaves no highlighted row.
                statusListBox.SelectedIndex = statusListBox.Items.Count - 1;
                statusListBox.SelectedIndex = -1;
                return;
            }));

        }

        /// <summary>
        /// Create Calibrations (Analysis) datagrid view:
        /// VVA plot,  Point Count, Analog State, etc..
        /// </summary>
        private void Create_CalDataGridView()
        {
            // Bound to the Calibrations table of the data set here, and later pointed straight at
            // each new table built in CalArrivedEventHandler.
            calGridView = new DataGridView();
            this.Controls.Add(calGridView);
            calGridView.Visible = false;
            // Read-only until a run starts; calibration arrival and Run make it editable and
            // EchoForm_Stop locks it again, so calibration edits are only sent while a run is
            // active.
            calGridView.ReadOnly = true;
            calGridView.ColumnHeadersDefaultCellStyle.BackColor = Color.Black;
            calGridView.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            calGridView.ColumnHeadersDefaultCellStyle.Font = new Font(calGridView.Font, FontStyle.Bold);
            calGridView.DefaultCellStyle.SelectionBackColor = Color.Gray;
            calGridView.DefaultCellStyle.SelectionForeColor = Color.White;
            calGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            calGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            calGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            calGridView.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            calGridView.GridColor = Color.Black;
            calGridView.RowHeadersVisible = false;
            calGridView.AllowUserToAddRows = false;
            calGridView.AutoGenerateColumns = true;
            calGridView.DataError += Utility.dataGridView_DataError;
            // Every committed edit goes through CalGridView_CellValueChanged, which clamps some
            // values and sends the change to the device.
            calGridView.CellValueChanged += CalGridView_CellValueChanged;
            calGridView.DataSource = dataSet;
            calGridView.DataMember = ANALYSIS_CAL_TABLE_ID;
        }

        /// <summary>
        /// Create SettingGridView datagrid view: Displays current file name, 
        /// record cycle and time-domain range. 
        /// </summary>
        private void CreateSettingsDataGridView()
        {
            // Editable grid over the single Settings row; with scrollbars off and fixed rows it
            // shows all three cells, sized to its content in ResizeSettingGridView.
            this.recordSettingGridView = new DataGridView()
            {
                Parent = this.savePathGroup,
                ReadOnly = false,
                RowHeadersVisible = false,
                AllowUserToAddRows = false,
                AutoGenerateColumns = true,
                Font = new Font(this.Font.FontFamily, 8),
                AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single,
                CellBorderStyle = DataGridViewCellBorderStyle.Single,
                GridColor = Color.Black,
                ScrollBars = ScrollBars.None,
                AllowUserToResizeRows = false
            };
            this.recordSettingGridView.ColumnHeadersDefaultCellStyle.Font = new Font(this.Font.FontFamily, 9, FontStyle.Bold);
            this.recordSettingGridView.ColumnHeadersDefaultCellStyle.BackColor = Color.Black;
            this.recordSettingGridView.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            this.recordSettingGridView.DefaultCellStyle.SelectionBackColor = Color.White;
            this.recordSettingGridView.DefaultCellStyle.SelectionForeColor = Color.Black;
            this.recordSettingGridView.DataError += Utility.dataGridView_DataError;
            this.recordSettingGridView.CellValueChanged += SettingsGridView_CellValueChanged;
            this.recordSettingGridView.DataSource = dataSet;
            this.recordSettingGridView.DataMember = SETTINGS_TABLE_ID;

            foreach (DataGridViewColumn col in recordSettingGridView.Columns)
            {
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            this.savePathGroup.Controls.Add(this.recordSettingGridView);
        }

        /// <summary>
        /// Create Configrations (Setup) datagrid view: Displays Engine 
        /// Configurations based on user's input using ECHO Companion 
        /// Application 
        /// </summary>
        private void CreateEngineParmDataGridView()
        {
            // Grid for the engine parameter rows: the first column holds names and is made
            // read-only later, the second holds the double values the user edits.
            this.engineConfigGridView = new DataGridView();
            this.engineConfigureBox.Controls.Add(this.engineConfigGridView);

            engineConfigGridView.Parent = engineConfigureBox;
            engineConfigGridView.Visible = true;
            engineConfigGridView.ColumnHeadersDefaultCellStyle.BackColor = Color.Black;
            engineConfigGridView.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            engineConfigGridView.ColumnHeadersDefaultCellStyle.Font = new Font(engineConfigGridView.Font.FontFamily, 9, FontStyle.Bold);
            engineConfigGridView.Font = new Font(engineConfigGridView.Font.FontFamily, 9);
            engineConfigGridView.DefaultCellStyle.SelectionBackColor = Color.White;
            engineConfigGridView.DefaultCellStyle.SelectionForeColor = Color.Black;
            engineConfigGridView.BorderStyle = BorderStyle.Fixed3D;
            engineConfigGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            engineConfigGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            engineConfigGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            engineConfigGridView.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            engineConfigGridView.GridColor = Color.Black;
            engineConfigGridView.RowHeadersVisible = false;
            engineConfigGridView.AllowUserToAddRows = false;
            engineConfigGridView.AutoGenerateColumns = true;
            engineConfigGridView.DataError += Utility.dataGridView_DataError;
            engineConfigGridView.DataSource = dataSet;
            engineConfigGridView.DataMember = ENGINE_CONFIG_TABLE_ID;
            // No scrollbars: the group is sized to show every row, and the KeyUp handler scrolls
            // back to the first row if keyboard movement shifts it.
            engineConfigGridView.ScrollBars = ScrollBars.None;
            engineConfigGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;

            engineConfigGridView.KeyUp += new KeyEventHandler(EngineConfigGridView_KeyUpEventHandler);

            foreach (DataGridViewColumn col in engineConfigGridView.Columns)
            {
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        /// <summary>
        /// Create ChannelSettingGridView datagrvidview: Dispaly Channel 
        /// Settings based on user's input using ECHO Companion Application 
        /// </summary>
        private void CreateChannelConfigDataGridView()
        {
            // create grid view
            this.channelConfigGridView = new DataGridView();                // analog channel config. 
            this.channelConfigBox.Controls.Add(this.channelConfigGridView);

            // setup
            channelConfigGridView.Parent = channelConfigBox;
            channelConfigGridView.Visible = true;
            channelConfigGridView.ColumnHeadersDefaultCellStyle.BackColor = Color.Black;
            channelConfigGridView.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            channelConfigGridView.ColumnHeadersDefaultCellStyle.Font = new Font(channelConfigGridView.Font.FontFamily, 9, FontStyle.Bold);
            channelConfigGridView.Font = new Font(channelConfigGridView.Font.FontFamily, 9);
            channelConfigGridView.DefaultCellStyle.SelectionBackColor = Color.White;
            channelConfigGridView.DefaultCellStyle.SelectionForeColor = Color.Black;
            channelConfigGridView.BorderStyle = BorderStyle.Fixed3D;
            channelConfigGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            channelConfigGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            channelConfigGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            channelConfigGridView.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            channelConfigGridView.GridColor = Color.Black;
            channelConfigGridView.RowHeadersVisible = false;
            channelConfigGridView.AllowUserToAddRows = false;
            channelConfigGridView.AutoGenerateColumns = true;
            channelConfigGridView.DataError += Utility.dataGridView_DataError;
            channelConfigGridView.ScrollBars = ScrollBars.None;
            channelConfigGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            channelConfigGridView.RowsDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // columns
            channelConfigGridView.ColumnCount = 1;
            // Unlike the other grids this one is unbound: one text column of channel labels with
            // rows added here, then combo and text columns appended, so column indices 0 to 4 mean
            // channel, sensor type, assignment, gain and offset throughout the file.
            channelConfigGridView.Columns[0].Name = " Channel Number ";
            // One row per channel slot the client defines, labelled #1, #2 and so on;
            // UpdateChannelSettingGridView and the send handler read and fill these rows by
            // position.
            for (int ch = 0; ch < TcpClient.NUMBER_OF_CHANNEL_CAL; ch++)
            {
                string[] tmpRow = { string.Format("#{0}",(ch + 1))};
                channelConfigGridView.Rows.Add(tmpRow);
            }

            // Its DataSource is sensorTypeList, so a cell value must be one of those strings; a
            // value outside the list raises DataError, handled by Utility.dataGridView_DataError.
            DataGridViewComboBoxColumn sensor_cbox = new DataGridViewComboBoxColumn();
            sensor_cbox.DataSource = sensorTypeList;
            sensor_cbox.Name = "Sensor Type";
            sensor_cbox.HeaderText = "          Sensor Type          ";
            sensor_cbox.FlatStyle = FlatStyle.Flat;
            channelConfigGridView.Columns.Add(sensor_cbox);

            // Assignment choices come from Utility.foAssignList; the send handler turns the chosen
            // string back into a device code through foAssignCode by index.
            DataGridViewComboBoxColumn fo_cbox = new DataGridViewComboBoxColumn();
            fo_cbox.DataSource = Utility.foAssignList;
            fo_cbox.Name = "Select Assignment";
            fo_cbox.HeaderText = "      Assignment      ";
            fo_cbox.FlatStyle = FlatStyle.Flat;
            channelConfigGridView.Columns.Add(fo_cbox);

            channelConfigGridView.Columns.Add("Gain", "    Gain (bar / volt)    ");
            channelConfigGridView.Columns.Add("Offset", "    Offset (volt)    ");

            channelConfigGridView.KeyUp += new KeyEventHandler(ChannelConfigGridView_KeyUpEventHandler);

            // tooltip and sort
            foreach (DataGridViewColumn col in channelConfigGridView.Columns)
            {
                switch (col.Index)
                {
                    case 0:
                        col.ToolTipText = "Available Analog Number";
                        break;
                    case 1:
                        col.ToolTipText = "Assign sensor type - sensor with firing order is synced with crank angle";
                        break;
                    case 2:
                        col.ToolTipText = "Assign usage - sync with firing order or shared";
                        break;
                    case 3:
                        col.ToolTipText = "Analog Sensor Gain";
                        break;
                    case 4:
                        col.ToolTipText = "Reading = (Volt + Offset) * Gain";
                        break;        
                }
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            // Per-cell tooltips for the first three columns, numbered from one to match the row
            // labels.
            for (int col = 0; col < 3; col++)
            {
                for (int row = 0; row < TcpClient.NUMBER_OF_CHANNEL_CAL; row++)
                {
                    DataGridViewCell cell = channelConfigGridView.Rows[row].Cells[col];
                    switch (col)
                    {
                        case 0:
                            cell.ToolTipText = "Channel number" + string.Format("#{0}", (row + 1));
                            break;
                        case 1:
                            cell.ToolTipText = "Assign a sensor type for CH" + string.Format("#{0}", (row + 1));
                            break;
                        case 2:
                            cell.ToolTipText = "Assign a firing order for CH" + string.Format("#{0}", (row + 1));
                            break;
                        case 3:
                            cell.ToolTipText = "Analog sensor gain for CH" + string.Format("#{0}", (row + 1));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creastes all three tables inside of Echo Dataset
        /// </summary>
        private void CreateDataSet()
        {
            // A fresh DataSet with the three tables; it runs before any grid is created because
            // each grid binds to a table by name.
            dataSet = new DataSet();

            AddSettingsTableToDataSet();
            AddCalTableToDataSet();
            AddEngineConfigToDataSet();
        }

        /// <summary>
        /// Table: Calibrations (Analysis)
        /// </summary>
        private void AddCalTableToDataSet()
        {
            // Starts with columns only; rows arrive from the device in CalArrivedEventHandler,
            // which replaces this table.
            DataTable table = new DataTable(ANALYSIS_CAL_TABLE_ID);
            Utility.addColumnToDataSet(table, typeof(string), ANALYSIS_COL1_HEADER);
            Utility.addColumnToDataSet(table, typeof(double), ANALYSIS_COL2_HEADER);
            dataSet.Tables.Add(table);
        }

        /// <summary>
        /// Table: Settings (Measure), (Record Info.)
        /// </summary>
        private void AddSettingsTableToDataSet()
        {
            DataTable table = new DataTable(SETTINGS_TABLE_ID);
            Utility.addColumnToDataSet(table, typeof(string), FILENAME);
            Utility.addColumnToDataSet(table, typeof(uint), NUMBER_OF_CYCLES);
            Utility.addColumnToDataSet(table, typeof(double), TIME_DOMAIN_RANGE_SEC);
            // The table always holds exactly this one row, and every reader uses Rows[0].
            DataRow row = table.NewRow();
            row[FILENAME] = "DataFile";
            row[NUMBER_OF_CYCLES] = DEFAULT_NUMBFER_OF_CYCLES_TO_RECORD;
            // The duration is assigned in its string form, which the DataRow converts to the
            // double column type, so later readers can cast the cell straight to double.
            row[TIME_DOMAIN_RANGE_SEC] = Oscilloscope.DEFAULT_DURATION.ToString();
            table.Rows.Add(row);
            dataSet.Tables.Add(table);
        }

        /// <summary>
        /// Engine Configuration (Setup)
        /// </summary>
        private void AddEngineConfigToDataSet()
        {
            DataTable table = new DataTable(ENGINE_CONFIG_TABLE_ID);
            Utility.addColumnToDataSet(table, typeof(string), ENGINE_CONFIG_COL1_HEADER);
            Utility.addColumnToDataSet(table, typeof(double), ENGINE_CONFIG_COL2_HEADER);
            // Startup defaults shown before the device sends its own. Row 0 must be the cylinder
            // count, because calibration arrival reads row 0 of the engine grid as the number of
            // cylinders and the update handler range-checks row 0.
            Utility.addTableRow(table, NUMBER_OF_CYLINDERS, 4);
            Utility.addTableRow(table, ENGINE_BORE, 85.4);
            Utility.addTableRow(table, ENGINE_STROKE, 96);
            Utility.addTableRow(table, COMP_RATIO, 17.3);
            Utility.addTableRow(table, R_RATIO, 3.35);
            Utility.addTableRow(table, MISSTING_TEETH_POSITION, 272);
            Utility.addTableRow(table, NUMBER_OF_CRANK_TOOTH, 57);
            Utility.addTableRow(table, "Number of Missing Crank Tooth", 3);
            Utility.addTableRow(table, "Siginificant CAM Tooth Position (deg)", 72);
            dataSet.Tables.Add(table);
        }

        /// <summary>
        /// Updates current page when ECHO is running
        /// </summary>
        private void EchoForm_Stop()
        {
            // Clearing isRunning ends the UpdateUI loop at the top of its next pass; the thread is
            // not joined, so a pass already under way finishes first.
            isRunning = false;
            // Each control change goes through Invoke so this can run from a client callback as
            // well as from a button click.
            buttonStop.Invoke((Action)(() =>
            {
                buttonStop.Enabled = false;
            }));
            buttonRecord.Invoke((Action)(() =>
            {
                buttonRecord.Enabled = false;
                return;
            }));
            buttonRun.Invoke((Action)(() =>
            {
                buttonRun.Enabled = true;
            }));
            calGridView.Invoke((Action)(() =>
            {
                calGridView.ReadOnly = true;
                return;
            }));

            diagnosticForm.Stop();
        }

        /// <summary>
        /// "Update UI; 
        /// Constantly accept new data when ECHO is connected.
        /// </summary>
        private void UpdateUI() {

            // throw exception and restart a thread when exception happens 
            try {
                // Each pass forwards status to the diagnostics window, then on the Measure page
                // handles either a new crank-domain cycle or new time-domain data, never both in
                // the same pass.
                while (isRunning && isFormAlive)
                {
                    //Diag Control
                    VseMessage status = tcpClient.getVseMessage();
                    // A null message means nothing new; status and analysis results are only
                    // handed on while the diagnostics window is visible.
                    if (status != null)
                    {
                        if (diagnosticForm.Visible)
                        {
                            diagnosticForm.ProcessNewStatusEvent(status);
                            if (tcpClient.IsAnalysisResultAvailable)
                            {
                                diagnosticForm.ProcessAnalysisResult(tcpClient.GetAnalysisResultBuffer());
                            }
                        }
                    }

                    // On other pages the loop keeps handling status but does not read cycle or
                    // time-domain data.
                    if (currentPage == CurrentUIPage.Measure)
                    {
                        // New Cycle is available
                        if (tcpClient.IsAngularDomainDataAvailable)
                        {
                            // Crank-domain data switches the Measure page into crank mode; the
                            // four visibility changes run only on that switch, detected by the
                            // results grid being hidden.
                            this.isCrankDomain = true;
                            if (resultsGridView.Visible == false)
                            {
                                resultsGridView.Invoke((Action)(() =>
                                {
                                    resultsGridView.Visible = true;
                                    return;
                                }));

                                timeDomainDataGridView.Invoke((Action)(() =>
                                {
                                    timeDomainDataGridView.Visible = false;
                                    return;
                                }));

                                crankDomainPlotOptionGroup.Invoke((Action)(() =>
                                {
                                    crankDomainPlotOptionGroup.Visible = true;
                                    return;
                                }));

                                this.timeDomainPlotOptionGroup.Invoke((Action)(() =>
                                {
                                    this.timeDomainPlotOptionGroup.Visible = false;
                                    return;
                                }));
                            }
                            // iterating over number of cylinders
                            foreach (CylinderData cylinder in tcpClient.getLastCycleData().getCylinders())
                            {
                                // Null slots are skipped; each present cylinder is routed by its
                                // firing order, which selects its results row and its plot line.
                                if (cylinder != null)
                                {
                                    uint fo = cylinder.firingOrder;

                                    // display results table
                                    AnalysisResult results = cylinder.analysisResult;
                                    resultsGridView.RequestUpdateData(fo, results);

                                    //Update cylinder's Pressure Array with our approximate model 
                                    double IVOduration = results.intakeValveDuration;
                                    // When the intake duration is positive, the block below uses
                                    // the valve timing from the analysis to overwrite part of this
                                    // cylinder's pressure array before any plot draws it, so the
                                    // pressure plot and the valve plot both show the changed
                                    // array.
                                    double IVOshift = results.intakeValveShift;
                                    double EVOduration = results.exhaustValveDuration;
                                    double EVOshift = results.exhaustValveShift;
                                    
                                    //Calculates (Exhasut)
                                    if (IVOduration > 0)
                                    {
                                        // These arrays are placeholders; both are replaced by the
                                        // profile angles returned from getActualProfileAngles.
                                        double[] intakeProfileAngles = new double[liftProfile.intakeProfileSize];
                                        double[] exhaustProfileAngles = new double[liftProfile.exhaustProfileSize];
                                        var angles = liftProfile.getActualProfileAngles(
                                            IVOduration,
                                            IVOshift,
                                            EVOduration,
                                            EVOshift);
                                        intakeProfileAngles = angles.Item1;
                                        exhaustProfileAngles = angles.Item2;
                                        double EVC = angles.Item3;
                                        // An angle in degrees becomes a sample index at two
                                        // samples per degree, wrapped into 0..1439: -10 deg gives
                                        // (-20 + 1440) % 1440 = 1420, and 130 deg gives 1700 %
                                        // 1440 = 260. The cast truncates toward zero, so -10.3 deg
                                        // also gives -20.
                                        int EVO_i = ((int)(angles.Item4 * 2.0) + 1440) % 1440;
                                        int EVC_i = ((int)(EVC * 2.0) + 1440) % 1440;

                                        // Pressure and volume at the EVO index anchor the curve:
                                        // each rewritten sample is P_EVO times (V_EVO / V) to the
                                        // power 1.40, with 1.01325 added to the anchor pressure
                                        // and subtracted from the result, so a sample whose volume
                                        // equals V_EVO gets the original EVO pressure back.
                                        double P_EVO = cylinder.pressureArray[EVO_i] + 1.01325;
                                        double V_EVO = liftProfile.cylinderVolume[EVO_i];

                                        // The window covers 360 consecutive samples from index
                                        // 1259, wrapping: 1259..1439 (181 samples) then 0..178
                                        // (179 samples). Inside it only samples after EVO_i or
                                        // before EVC_i + 30 change; with EVO_i 1300 and EVC_i 20,
                                        // indices 1301..1439 and 0..49 are rewritten.
                                        int start_index = 1259;
                                        for (int i = 0; i < 360; i++)
                                        {
                                            if ((start_index > EVO_i) || (start_index < EVC_i + 30))
                                            {
                                                cylinder.pressureArray[start_index] =
                                                    P_EVO * Math.Pow(V_EVO / liftProfile.cylinderVolume[start_index], 1.40) - 1.01325;
                                            }

                                            start_index++;
                                            if (start_index >= 1440)
                                            {
                                                start_index = 0;
                                            }
                                        }

                                        //Visualize Valve Profile
                                        if ((fo == 0) && (valveCheckBox.Checked == true)) { 
                                            //Comparison between Cyil-P (scaled) | Lift Profile
                                            double[] pressureArrayForVVA = new double[1440];
                                            // Rotates the 1440-sample cycle by half so the valve
                                            // plot can be drawn against an axis centred on zero
                                            // (-360..360 deg). Source samples 720..1439 fill the
                                            // first half and 0..719 fill the second half.
                                            Array.Copy(cylinder.pressureArray, 720, pressureArrayForVVA, 0, 720);
                                            Array.Copy(cylinder.pressureArray, 0, pressureArrayForVVA, 720, 720);
                                            pressureArrayForVVA = pressureArrayForVVA.Select(d => d / 5.0).ToArray(); //scaled (all 200 psi)
                                            // Only firing order 0 feeds the valve plot, and only
                                            // while its checkbox is checked; the pressure copy is
                                            // divided by 5 so it fits the lift axis.
                                            vvaPlot.UpdateGraph(intakeProfileAngles, exhaustProfileAngles, pressureArrayForVVA, liftProfile);
                                        }
                                    }

                                    // Update Cylinder Pressure
                                    if (presCheckBox.Checked)
                                    {
                                        // Each plot update is keyed by firing order, so a cylinder
                                        // always lands on the same line; plots whose checkbox is
                                        // off receive no data in this pass.
                                        this.presPlot.RequestUpdateGraph(fo, cylinder.crankAngleArray, cylinder.pressureArray);
                                    }

                                    // Update Heat Release Rate
                                    if (hrrCheckbox.Checked)
                                    {
                                        // Heat release, rise rate and ringing use
                                        // crankAngleArray180 as x values, while pressure and
                                        // shared analogs use the full crankAngleArray.
                                        this.hrrPlot.RequestUpdateGraph(fo, cylinder.crankAngleArray180, cylinder.heatReleaseRateArray);
                                    }             

                                    // Update Pressure Rise Rate
                                    if (prrCheckBox.Checked)
                                    {
                                        this.prrPlot.RequestUpdateGraph(fo, cylinder.crankAngleArray180, cylinder.pressureRiseRateArray);
                                    }

                                    // Ringing Intensity 
                                    if (riCheckBox.Checked)
                                    {
                                        this.riPlot.RequestUpdateGraph(fo, cylinder.crankAngleArray180,
                                        cylinder.ringingIntensityArray);
                                    }

                                    // Shared Variable (i.e. Non Cyl P. Sensors)
                                    if (sharedAnalogCheckBox.Checked && fo == 0)
                                    {
                                        // Shared analog traces belong to the cycle, not to one
                                        // cylinder, so they are sent once per cycle on the
                                        // firing-order-0 cylinder and drawn against its angle
                                        // array; channels with no data are skipped.
                                        double[][] shareAnalogDataArray = tcpClient.GetSharedAnalogdata();
                                        for (uint channel = 0; channel < tcpClient.NumberOfSharedAnalogs; channel++)
                                        {
                                            if (shareAnalogDataArray[channel] != null)
                                            {
                                                sharedAnalogPlot.RequestUpdateGraph(
                                                    channel,
                                                    cylinder.crankAngleArray,
                                                    shareAnalogDataArray[channel]);
                                            }
                                        }
                                    }
                                }
                            } // End of for loop iterating over number of cylinders

                            // The first cycle after a scale reset request rescales every crank
                            // plot, which also clears isFirstPlot.
                            if (this.isFirstPlot)
                            {
                                RestoreCrankPlotScale();
                            }

                            // Shows the crank plots when they were hidden, for example after
                            // time-domain data, and hides the time-domain plot in the same step.
                            if (presPlot.Visible == false && currentPage == CurrentUIPage.Measure)
                            {
                                SetCrankDomainPlotVisibility(true);
                                RestoreCrankPlotScale();
                                timeDomainPlot.Visible = false;
                            }
                        }
                        else  //New Cycle is not avaiable: TIME DOMAIN DATA IS AVAILABLE 
                        {
                            double timeDomainRangeSec = (double)dataSet.Tables[SETTINGS_TABLE_ID].Rows[0][TIME_DOMAIN_RANGE_SEC];

                            // Time-domain data is only checked when no crank cycle was available
                            // in this pass, so a crank cycle always takes priority.
                            if (tcpClient.IsNewDataAvaible)
                            {
                                this.isCrankDomain = false;
                                if (resultsGridView.Visible == true)
                                {
                                    resultsGridView.Invoke((Action)(() =>
                                    {
                                        resultsGridView.Visible = false;
                                        return;
                                    }));
                                    timeDomainDataGridView.Invoke((Action)(() =>
                                    {
                                        timeDomainDataGridView.Visible = true;
                                        return;
                                    }));
                                    crankDomainPlotOptionGroup.Invoke((Action)(() =>
                                    {
                                        crankDomainPlotOptionGroup.Visible = false;
                                        return;
                                    }));
                                    this.timeDomainPlotOptionGroup.Invoke((Action)(() =>
                                    {
                                        this.timeDomainPlotOptionGroup.Visible = true;
                                        return;
                                    }));
                                }

                                // The whole trace is replaced each time, and the grid receives the
                                // statistics array computed by the client.
                                TimeDomainData timeDomainData = tcpClient.GetTimeDomainData();
                                this.timeDomainPlot.UpdateEntireGraph(timeDomainData);

                                TimeDomainStats[] timeDomainStats = tcpClient.GetTimeDomainStats();
                                this.timeDomainDataGridView.UpdateTableContent(timeDomainStats);


                                if (timeDomainPlot.Visible == false && currentPage == CurrentUIPage.Measure)
                                {
                                    SetCrankDomainPlotVisibility(false);
                                    timeDomainPlot.Visible = true;
                                }
                            }
                        }

                        // time to sleep
                        Thread.Sleep(UI_UPDATE_PERIOD_MS);
                    }
                }
            }
            // restart a thread
            catch (Exception e) {
                // Any exception ends this thread; after one second a replacement thread is started
                // if the run is still active, so one failing pass does not stop the updates.
                Thread.Sleep(1000);
                if (isRunning && isFormAlive)
                {
                    Thread updateUIThread = new Thread(UpdateUI);
                    updateUIThread.Start();
                }
                
                return;
            }            
            finally {
            }
        }

        /// <summary>
        /// Event Handler that opens the window first and then gets executed:
        /// Initializing Echo Software. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EchoForm_Shown(object sender, EventArgs e)
        {
            // These sizes are read from the grids' columns and rows after the form has been shown.
            // The order matters because the engine group is placed under savePathGroup and the
            // channel group to the right of the engine group.
            ResizeSettingGridView();
            ResizeEngineConfigGroup();
            ResizeChannelConfigGroup();

            // Mono runs Invoke on the calling thread while a control has no window handle, so the
            // hidden controls that the reader and UI-update threads invoke get theirs here, on the
            // UI thread; the time-domain plots get theirs by being shown until the page shown below
            // hides them again.
            IntPtr calGridHandle = calGridView.Handle, triggerSettingsHandle = timeDomainPlotOptionGroup.Handle;
            this.timeDomainPlot.Visible = true;

            // Showing the crank options and results grid first gives the results grid its real
            // size, which the time-domain grid then copies before both time-domain controls are
            // hidden again.
            crankDomainPlotOptionGroup.Visible = true;
            resultsGridView.Visible = true;
            resultsGridView.ResizeDGV(this.ClientRectangle.Width, MARGIN);
            
            // The time-domain grid takes the results grid's place under the measure box and its
            // size, so switching between modes does not move the layout.
            this.timeDomainDataGridView.Location = new Point(MARGIN, this.measureControlBox.Bottom + MARGIN);
            this.timeDomainDataGridView.FitContentToSize();
            this.timeDomainDataGridView.Size = this.resultsGridView.Size;
            this.timeDomainDataGridView.Visible = false;
            this.timeDomainPlotOptionGroup.Visible = false;

            // show current ui page
            if (this.currentPage == CurrentUIPage.Setup)
            {
                ShowSetupPageUI();
            }
            else if (this.currentPage == CurrentUIPage.Measure)
            {
                ShowMeasurePageUI();
            }
            else if (this.currentPage == CurrentUIPage.Analyze)
            {
                ShownAnalyzePageUI();
            }
            // A final layout pass for whichever page was just shown.
            ResizeComponents();
        }

        /// <summary>
        /// Event Handler that is triggered when the form is closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EchoForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Clearing isFormAlive first lets callbacks that arrive during shutdown return without
            // touching controls; then the connection, scope and playback are stopped.
            this.isFormAlive = false;
            tcpClient.TCP_Stop();
            tcpClient.CloseScope();
            dataplayback.IsPlayBackRunning = false;
        }

        /// <summary>
        /// Handles event trigger when the form is resized.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EchoForm_Resize(object sender, EventArgs e)
        {
            ResizeComponents();
        }

        /// <summary>
        /// Resize the component based on the current window size.
        /// </summary>
        private void ResizeComponents()
        {
            // retrieve client size
            int clientWidth = ClientSize.Width - 2 * MARGIN;
            // clientWidth leaves one margin on each side and clientHeight is the space under the
            // divider; only the Analyze page uses the height directly.
            int clientHeight = ClientSize.Height - bannerDivider.Bottom - MARGIN;
            bannerDivider.Width = clientWidth;
            // The status list box fills the banner row to the right of the page buttons, starting
            // six margins past them.
            statusListBox.Width = clientWidth - this.bannerControlBox.Right - 5 * MARGIN;
            statusListBox.Location = new Point(bannerControlBox.Right + 6 * MARGIN, MARGIN);

            // The Setup page keeps the sizes set in EchoForm_Shown, so nothing on it depends on
            // window size.
            if (currentPage == CurrentUIPage.Setup)
            {
            }
            else if (currentPage == CurrentUIPage.Measure)
            {
                // Resizing calGridView
                int calGridDVGWidth = this.calGridView.Columns.Cast<DataGridViewColumn>().Sum(column => column.Width) + MARGIN * 2;
                int calBridWidthPlotWidthFinal = calGridView.Visible ? calGridDVGWidth : 0;
                this.calGridView.Location = new Point(clientWidth - calBridWidthPlotWidthFinal, measureControlBox.Top + MARGIN);
                this.calGridView.Width = calBridWidthPlotWidthFinal;

                // Resizing Result Grid View
                this.resultsGridView.Location = new Point(MARGIN, this.measureControlBox.Bottom + MARGIN);
                resultsGridView.ResizeDGV(clientWidth - calBridWidthPlotWidthFinal - (3 * MARGIN) - crankDomainPlotOptionGroup.Width, MARGIN);
                this.crankDomainPlotOptionGroup.Location = new Point(this.resultsGridView.Right + MARGIN, this.resultsGridView.Top);
                this.crankDomainPlotOptionGroup.Height = this.resultsGridView.Height;
                // The calibration grid runs from just under the measure box top down to the bottom
                // of the results grid, so its height follows the results grid after ResizeDGV.
                this.calGridView.Height = this.resultsGridView.Bottom - this.measureControlBox.Top - MARGIN;

                // Crank Plot options and data
                this.timeDomainDataGridView.Size = this.resultsGridView.Size;
                this.timeDomainPlotOptionGroup.Location = this.crankDomainPlotOptionGroup.Location;
                this.timeDomainPlotOptionGroup.Size = this.crankDomainPlotOptionGroup.Size;

                // Crank Plots
                ResizeCrankDomainPlots();

                // time Plot
                int timePlotHeight = base.ClientSize.Height - this.resultsGridView.Bottom - 2 * MARGIN;
                // The time plot fills the height left below the results grid, minus two margins;
                // the crank plots share that same area in ResizeCrankDomainPlots.
                this.timeDomainPlot.Resize(MARGIN, resultsGridView.Bottom + MARGIN, clientWidth, timePlotHeight);
            }
            else if (currentPage == CurrentUIPage.Analyze)
            {
                // On Analyze the playback view receives the full client area under the divider and
                // lays itself out.
                dataplayback.OverallWidth = clientWidth;
                dataplayback.OverallHeight = clientHeight;
                dataplayback.Resize();
            }
        }

        /// <summary>
        /// resize the savepath group view based on the data grid size.
        /// </summary>
        private void ResizeSettingGridView()
        {
            // The grid is sized exactly to its column widths and visible rows plus the header,
            // which works because it has no scrollbars.
            int gridWidth = this.recordSettingGridView.Columns.Cast<DataGridViewColumn>().Sum(column => column.Width);
            int gridHeight = this.recordSettingGridView.Rows.GetRowsHeight(DataGridViewElementStates.Visible) + this.recordSettingGridView.ColumnHeadersHeight;
            this.recordSettingGridView.Location = new Point(this.labelSavePath.Left, this.labelSavePath.Bottom + MARGIN/6);
            this.recordSettingGridView.Size = new Size(gridWidth, gridHeight);
            this.recordSettingGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        }

        /// <summary>
        /// resize the engine configure group based on the data grid size.
        /// </summary>
        private void ResizeEngineConfigGroup()
        {
            // Mono sizes the bound columns without their headers when the grid's handle is
            // created, and widens them only at the next layout; sizing them now keeps the value
            // column inside the grid.
            this.engineConfigGridView.AutoResizeColumns();
            int gridWidth = this.engineConfigGridView.Columns.Cast<DataGridViewColumn>().Sum(column => column.Width);
            int gridHeight = this.engineConfigGridView.Rows.GetRowsHeight(DataGridViewElementStates.Visible) + this.engineConfigGridView.ColumnHeadersHeight;  // add a column header height
            this.engineConfigGridView.Location = new Point(MARGIN, 2 * MARGIN);
            this.engineConfigGridView.Size = new Size(gridWidth, gridHeight);
            this.engineConfigGridView.AllowUserToResizeRows = false;
            this.engineConfigGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.engineConfigGridView.Columns[0].ReadOnly = true;

            // The engine group is placed five margins under the save-path group's bottom, using it
            // as a vertical reference even though it is hidden on the Setup page.
            this.engineConfigureBox.Location = new Point(2 * MARGIN, savePathGroup.Bottom + 5 * MARGIN);
            // Width and height are added to the seed size from Create_SetupPage, so this must run
            // only once; a second call would grow the group again.
            this.engineConfigureBox.Width += gridWidth;
            this.engineConfigureBox.Height += gridHeight + MARGIN;

            // Load sits under the grid's left edge and Update is right-aligned under its right
            // edge.
            this.buttonLoadEngineConfig.Relocate(engineConfigGridView.Left, engineConfigGridView.Bottom + MARGIN);
            this.buttonUpdateEngineConfig.Relocate(engineConfigGridView.Right-this.buttonUpdateEngineConfig.Width, 
                engineConfigGridView.Bottom + MARGIN);
        }

        /// <summary>
        /// resize the channel configure group based on the data grid size.
        /// </summary>
        private void ResizeChannelConfigGroup()
        {
            // Same sizing as the engine group: the grid matches its content and the group's seed
            // size grows by it once.
            int gridWidth = this.channelConfigGridView.Columns.Cast<DataGridViewColumn>().Sum(column => column.Width);
            int gridHeight = this.channelConfigGridView.Rows.GetRowsHeight(DataGridViewElementStates.Visible) + this.channelConfigGridView.ColumnHeadersHeight;  // add a column header height
            this.channelConfigGridView.Location = new Point(MARGIN, 2 * MARGIN);
            this.channelConfigGridView.Size = new Size(gridWidth, gridHeight);
            this.channelConfigGridView.AllowUserToResizeRows = false;
            this.channelConfigGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.channelConfigGridView.Columns[0].ReadOnly = true;

            // Placed six margins right of the engine group with the same top, so the engine group
            // must be sized first.
            this.channelConfigBox.Location = new Point(this.engineConfigureBox.Right + 6 * MARGIN, this.engineConfigureBox.Top);
            this.channelConfigBox.Width += gridWidth;
            this.channelConfigBox.Height += gridHeight;

            this.buttonUpdateChannelConfig.Relocate(this.channelConfigGridView.Right - this.buttonUpdateChannelConfig.Width,
                this.channelConfigGridView.Bottom + MARGIN);
        }

        /// <summary>
        /// Load new data
        /// </summary>
        /// <param name="isConnected"></param>
        private void DeviceConnectionEventHandler(bool isConnected)
        {
            // Only records the flag; no controls change here.
            this.isConnected = isConnected;
        }

        /// <summary>
        /// Check with browser console if ECHO has new data.
        /// </summary>
        /// <param name="calItems"></param>
        private void CalArrivedEventHandler(IList<CalItem> calItems, IList<CalItem> channelCalItems)
        {

            // Ignored once the form is closing. Otherwise it marks the run active, rebuilds the
            // calibration and engine tables from the device items, refreshes the channel grid,
            // resets plots for the new cylinder and channel counts, and starts UpdateUI.
            if (isFormAlive)
            {
                isRunning = true;
                isConnected = true;

                buttonRun.Invoke((Action)(() =>
                {
                    buttonRun.Enabled = false;
                    return;
                }));
                buttonStop.Invoke((Action)(() =>
                {
                    buttonStop.Enabled = true;
                    return;
                }));
                buttonRecord.Invoke((Action)(() =>
                {
                    buttonRecord.Enabled = true;
                    return;
                }));

                int numberOfAnalogChannels;
                int[] channelIndexArray;

                // update "Caldations (Anaylsis)" Table
                {
                    // The old tables are removed and new ones added under the same names; the
                    // calibration and engine grids are pointed at the new tables further down.
                    this.dataSet.Tables.Remove(ANALYSIS_CAL_TABLE_ID);
                    DataTable tableAnalysisCal = new DataTable(ANALYSIS_CAL_TABLE_ID);
                    this.dataSet.Tables.Add(tableAnalysisCal);
                    Utility.addColumnToDataSet(tableAnalysisCal, typeof(string), ANALYSIS_COL1_HEADER);
                    Utility.addColumnToDataSet(tableAnalysisCal, typeof(double), ANALYSIS_COL2_HEADER);

                    // update engine configure Parameters Table
                    this.dataSet.Tables.Remove(ENGINE_CONFIG_TABLE_ID);
                    DataTable tableEngineConfig = new DataTable(ENGINE_CONFIG_TABLE_ID);
                    this.dataSet.Tables.Add(tableEngineConfig);
                    Utility.addColumnToDataSet(tableEngineConfig, typeof(string), ENGINE_CONFIG_COL1_HEADER);
                    Utility.addColumnToDataSet(tableEngineConfig, typeof(double), ENGINE_CONFIG_COL2_HEADER);

                    // loop through all events
                    int calRow = 0;
                    // Items are split by position: the first NUMBER_OF_ANALYSIS_CAL go to the
                    // calibration table, the next NUMBER_OF_ENGINE_CAL to the engine table, and
                    // any beyond that only produce a warning, so the device's item order decides
                    // which table each lands in.
                    foreach (CalItem calItem in calItems)
                    {
                        if (calRow < TcpClient.NUMBER_OF_ANALYSIS_CAL)
                        {
                            DataRow rowAnalysisCal = tableAnalysisCal.NewRow();
                            tableAnalysisCal.Rows.Add(rowAnalysisCal);
                            rowAnalysisCal[ANALYSIS_COL1_HEADER] = calItem.name;
                            rowAnalysisCal[ANALYSIS_COL2_HEADER] = calItem.value;
                        }
                        else if (calRow < TcpClient.NUMBER_OF_ANALYSIS_CAL + TcpClient.NUMBER_OF_ENGINE_CAL)  // end of the engine parameters
                        {
                            DataRow rowEngineConfig = tableEngineConfig.NewRow();
                            tableEngineConfig.Rows.Add(rowEngineConfig);
                            rowEngineConfig[ENGINE_CONFIG_COL1_HEADER] = calItem.name;
                            rowEngineConfig[ENGINE_CONFIG_COL2_HEADER] = calItem.value;
                        }
                        else
                        {
                            UpdateStatusListBox("Warning: detected unrecognized calibration variable: " + calItem.name);
                        }
                        calRow++;
                    }

                    // update channel description table with the current engine
                    var channelInfo = UpdateChannelSettingGridView(channelCalItems);
                    // The channel grid update returns how many channels have a shared analog type
                    // and where those channels sit in channelCalItems.
                    numberOfAnalogChannels = channelInfo.Item1;
                    channelIndexArray = channelInfo.Item2;

                    // update calGridView.
                    this.calGridView.Invoke((Action)(() =>
                    {
                        // A hidden grid is shown only while the new table is attached and then
                        // hidden again, so the Calibrate toggle state is kept.
                        if (this.calGridView.Visible == false)
                        {
                            this.calGridView.Visible = true;
                            this.calGridView.DataSource = tableAnalysisCal;
                            this.calGridView.Visible = false;
                        }
                        else
                        {
                            this.calGridView.DataSource = tableAnalysisCal;
                        }
                        // Row colours by position: row 0 light green, rows 1 to 4 yellow, rows 5
                        // and 6 red, and row 7 onward dark gray.
                        foreach (DataGridViewRow row in calGridView.Rows)
                        {
                            int rowIndex = row.Index;
                            if (rowIndex < 1)
                            {
                                row.DefaultCellStyle.BackColor = Color.LightGreen;
                            }
                            else if (rowIndex < 5)
                            {
                                row.DefaultCellStyle.BackColor = Color.Yellow;
                            }
                            else if (rowIndex < 7)
                            {
                                row.DefaultCellStyle.BackColor = Color.Red;
                            }
                            else
                            {
                                row.DefaultCellStyle.BackColor = Color.DarkGray;
                            }
                        }
                        // Sorting is turned off so grid row indices keep matching table row
                        // indices, which CalGridView_CellValueChanged relies on; the grid becomes
                        // editable except for the name column.
                        foreach (DataGridViewColumn col in calGridView.Columns)
                        {
                            col.SortMode = DataGridViewColumnSortMode.NotSortable;
                            calGridView.ReadOnly = false;
                        }
                        calGridView.Columns[0].ReadOnly = true;
                        calGridView.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        return;
                    }));

                    // update engine configuration grid view with the current engine
                    UpdateEngineConfigGridView(tableEngineConfig);

                    // update engine variables.
                    // note: hard code because we don't anticipate putting in more than
                    // 20 engine configuration parameters
                    object numOfCylindersObj = engineConfigGridView.Rows[0].Cells[1].Value;
                    // Row 0 of the engine grid is taken as the cylinder count, so the device's
                    // engine items must start with it; that count sets the client's cylinder
                    // count, the result rows, the diagnostics curves and the plot lines.
                    this.numOfCylindersToPlot = Convert.ToInt32(numOfCylindersObj);
                    tcpClient.updateActualNumOfCylinders(this.numOfCylindersToPlot);

                    tcpClient.TcpResetScope();
                }

                // update engine analog variables
                {
                    // update number of shared analog and their settings
                    tcpClient.UpdateNumberOfSharedAnalog(numberOfAnalogChannels);
                    // One legend entry per shared channel: a Manifold Pressure sensor with
                    // calIndex 2 is labelled "Manifold Pressure CH3". The legend is built before
                    // InitCrankGraphCurves, which labels the shared analog plot from it.
                    this.sharedAnalogLegend = new List<string>();
                    for (int indx = 0; indx < numberOfAnalogChannels; indx++)
                    {
                        int ch = channelIndexArray[indx];
                        sharedAnalogLegend.Add(
                            channelCalItems[ch].sensorType + " CH" + (channelCalItems[ch].calIndex + 1).ToString());
                    }
                }

                // setup crank graph properties
                this.InitCrankGraphCurves();
                // Result rows and diagnostics curves follow the new cylinder count.
                this.resultsGridView.UpdateNumberOfRows(this.numOfCylindersToPlot);
                this.diagnosticForm.UpdateNumberOfCurves(this.numOfCylindersToPlot);

                // Layout is redone on the UI thread because the calibration grid's width may have
                // changed with its new rows.
                this.Invoke((Action)(() => {
                    ResizeComponents();
                    return;
                }));

                // begin analysis
                UpdateStatusListBox("Running.");
                // Each calibration arrival starts a new polling thread.
                Thread updateUIThread = new Thread(UpdateUI);
                updateUIThread.Start();
            }
        }

        /// <summary>
        /// If you change a value - this code - event handler gets execute and
        /// update the comprisonFO.   Event handler for "Calibration" Gridview
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // The edited row is read from the table by grid row index, which holds because the
                // columns are not sortable. An empty value cell makes the cast throw, which lands
                // in the catch and is logged as a failed send.
                DataRow row = dataSet.Tables[ANALYSIS_CAL_TABLE_ID].Rows[e.RowIndex];
                string name = (string)row[ANALYSIS_COL1_HEADER];
                double value = (double)row[ANALYSIS_COL2_HEADER];
                // Two named calibrations are clamped: the filter type to 0..2 and the time-domain
                // flag to 0..1, so entering 5 for the filter type becomes 2. Writing the clamped
                // value into the cell raises this handler again for that cell.
                if (name == "Cyl Pressure Filter Type")
                {
                    // check bounds
                    if (value > 2)
                    {
                        value = 2;
                        this.calGridView.Rows[e.RowIndex].Cells[ANALYSIS_COL2_HEADER].Value = value;
                    }
                    else if (value < 0)
                    {
                        value = 0;
                        this.calGridView.Rows[e.RowIndex].Cells[ANALYSIS_COL2_HEADER].Value = value;
                    }
                }
                if (name == "Force Time Domain")
                {
                    if (value < 0)
                    {
                        value = 0;
                        this.calGridView.Rows[e.RowIndex].Cells[ANALYSIS_COL2_HEADER].Value = value;
                    }
                    else if (value > 1)
                    {
                        value = 1;
                        this.calGridView.Rows[e.RowIndex].Cells[ANALYSIS_COL2_HEADER].Value = value;
                    }
                }

                // The change is sent with the row index as its item index, matching the order in
                // which the device sent the calibration items.
                tcpClient.processCalChanges(new CalItem(e.RowIndex, name, value));
            }
            catch (Exception)
            {
                UpdateStatusListBox("Failed to send calibration change.");
            }
            this.calGridView.Invoke((Action)(() =>
            {
                // Update Event Listbox
                this.calGridView.Invalidate();
                return;
            }));
        }

        /// <summary>
        /// Event Handler for STATUS UPDATE -- gets triggered when ECHO's statue is changed. (E.g. from Time-Domain Mode to
        /// Crank-domain Mode. 
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="code"></param>
        private void StatusChangedEventHandler(string status, int code) {

            // Any status change from the device is logged with its code and treated as a
            // disconnect: the run stops, and the next Run click opens a new connection.
            if (isFormAlive)
            {
                // Show Event Message
                string message = status + "  (" + code.ToString() + ")";
                UpdateStatusListBox(message);
                
                // Run = False, record = False, Stop = False, accept dataet = True, 
                isConnected = false;
                EchoForm_Stop();
            }
        }

        /// <summary>
        /// Event Handler for PLAY BACK MODE STATUS UPDATE: 
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="code"></param>
        //Interprets PlayBack Status and shows listBox
        private void DataPlayBackStatusUpdate(string message) {

            // Playback messages go to the same status list, only while the form is open.
            if (isFormAlive)
            {
                // Show Event Message
            UpdateStatusListBox(message);
        }
        }

        /// <summary>
        /// Event Handler - RUN - "Start Acquiring";  To differentitate a recording and a regular data update.
        /// </summary>
        /// <param name="clickSender"></param>
        /// <param name="eventArgs"></param>
        private void ButtonRun_ClickEventHandler(object clickSender, EventArgs eventArgs)
        {
            // The buttons switch to the running state at once, before any connection or thread
            // starts.
            buttonRun.Enabled = false;
            buttonRecord.Enabled = true;
            buttonStop.Enabled = true;
           
            // if ECHO is not connected: startConnection -> when it's connected (echoform.cs+diagnosticsform.cs) : CalArrivedEventHandler() called.
            if (!isConnected)
            {
                // A new connection leads to CalArrivedEventHandler, which sets isRunning and
                // starts the polling thread, so nothing more is needed here.
                tcpClient.StartConnection();
            }
            // If a user stop echo -> press run to re-start
            else
            {
                UpdateStatusListBox("Running.");
                this.calGridView.Invoke((Action)(() =>
                {
                    calGridView.ReadOnly = false;
                    return;
                }));
                // isRunning must be true before the thread starts, or its loop exits at once.
                isRunning = true;
                Thread updateUIThread = new Thread(UpdateUI);
                updateUIThread.Start();
            }
        }

        /// <summary>
        /// Event Handler - STOP - "Stop Acquiring";  
        /// </summary>
        /// <param name="senderButton"></param>
        /// <param name="e"></param>
        private void ButtonStop_ClickEventHandler(object senderButton, EventArgs e)
        {
            // Stop during a recording only ends the recording: in time-domain mode nothing is
            // written and Record is re-enabled, while in crank mode the cycles recorded so far are
            // saved at once through RecordingDoneEventHandler. Without a recording, Stop halts the
            // run.
            if (tcpClient.getIsRecording())
            {
                tcpClient.stopRecording();
                if (this.isCrankDomain == false)
                {
                    UpdateStatusListBox("[ECHO FORM] No data recorded.  Running.");
                    buttonRecord.Enabled = true;
                }
                else
                {
                    RecordingDoneEventHandler();
                }
            }
            else
            {
                EchoForm_Stop();
                UpdateStatusListBox("Stopped.");
            }
        }

        /// <summary>
        /// Updates CalGridView (Analysis) - such as filter states, time domain, etc..
        /// </summary>
        private void ButtonShowCal_ClickEventHandler(object senderButton, EventArgs e)
        {
            // Toggles the calibration grid; ResizeComponents then gives it its width at the right
            // edge or hands that width back to the results grid.
            calGridView.Visible = !calGridView.Visible;
            this.calGridView.ClearSelection();
            toolTip.SetToolTip(buttonShowCal, calGridView.Visible ? "Hide Calibrations" : "Calibrate");
            ResizeComponents();
            this.Refresh();
        }

        /// <summary>
        /// When a user press "Setup" button.
        /// </summary>
        /// <param name="clickSender"></param>
        /// <param name="eventArgs"></param>
        private void ButtonSetup_ClickEventHandler(object clickSender, EventArgs eventArgs)
        {
            // Clicking the current page's button does nothing. Otherwise the page flag changes
            // before the show method and layout run, because ResizeComponents lays out according
            // to the flag.
            if (this.currentPage != CurrentUIPage.Setup)
            {
                this.currentPage = CurrentUIPage.Setup;
                this.ShowSetupPageUI();
                ResizeComponents();
            }
        }

        /// <summary>
        /// When a user presses "Measure" button
        /// </summary>
        /// <param name="clickSender"></param>
        /// <param name="eventArgs"></param>
        private void ButtonMeasure_ClickEventHandler(object clickSender, EventArgs eventArgs)
        {
            if (this.currentPage != CurrentUIPage.Measure)
            {
                this.currentPage = CurrentUIPage.Measure;
                this.ShowMeasurePageUI();
                ResizeComponents();
            }
        }

        /// <summary>
        /// When a user press "Analyze" button
        /// </summary>
        /// <param name="clickSender"></param>
        /// <param name="eventArgs"></param>
        private void ButtonAnalyze_ClickEventHandler(object clickSender, EventArgs eventArgs)
        {
            if (this.currentPage != CurrentUIPage.Analyze)
            {
                this.currentPage = CurrentUIPage.Analyze;
                this.ShownAnalyzePageUI();
                ResizeComponents();
            }
        }

        /// <summary>
        /// Updates SETUP page:  Engine and Configure Box to be visible.
        /// </summary>
        private void ShowSetupPageUI()
        {
            // update ui
            measureControlBox.Visible = false;
            // Hides every Measure and Analyze control, including both plot sets, then shows the
            // three setup boxes and the Setup indicator.
            savePathGroup.Visible = false;
            resultsGridView.Visible = false;
            calGridView.Visible = false;
            SetCrankDomainPlotVisibility(false);
            crankDomainPlotOptionGroup.Visible = false;
            timeDomainPlotOptionGroup.Visible = false;
            timeDomainDataGridView.Visible = false;
            timeDomainPlot.Visible = false;

            // setup page
            softwareUpdateBox.Visible = true;
            engineConfigureBox.Visible = true;
            channelConfigBox.Visible = true;

            setupPageIndicator.Visible = true;
            measurePageIndicator.Visible = false;
            analyzePageIndicator.Visible = false;

            dataplayback.Hide();
        }

        /// <summary>
        /// Updates MERSURE page:  Allows Run, Stop, Calibrate, Set Data Folder 
        /// </summary>
        private void ShowMeasurePageUI()
        {
            //update ui
            measureControlBox.Visible = true;
            savePathGroup.Visible = true;
            // Which grid, options group and plots appear depends on isCrankDomain, so returning to
            // Measure shows the mode last received.
            resultsGridView.Visible = this.isCrankDomain;
            crankDomainPlotOptionGroup.Visible = this.isCrankDomain;
            SetCrankDomainPlotVisibility(this.isCrankDomain);
            timeDomainPlotOptionGroup.Visible = !this.isCrankDomain;
            this.timeDomainDataGridView.Visible = !this.isCrankDomain;
            this.timeDomainPlot.Visible = !this.isCrankDomain;

            softwareUpdateBox.Visible = false;
            engineConfigureBox.Visible = false;
            channelConfigBox.Visible = false;

            setupPageIndicator.Visible = false;
            measurePageIndicator.Visible = true;
            analyzePageIndicator.Visible = false;

            dataplayback.Hide();
        }

        /// <summary>
        /// Updates ANALYZE Page: 
        /// </summary>
        private void ShownAnalyzePageUI()
        {
            softwareUpdateBox.Visible = false;
            engineConfigureBox.Visible = false;
            channelConfigBox.Visible = false;
            measureControlBox.Visible = false;
            savePathGroup.Visible = false;
            resultsGridView.Visible = false;
            calGridView.Visible = false;
            SetCrankDomainPlotVisibility(false);
            timeDomainPlot.Visible = false;
            crankDomainPlotOptionGroup.Visible = false;
            timeDomainPlotOptionGroup.Visible = false;
            timeDomainDataGridView.Visible = false;

            setupPageIndicator.Visible = false;
            measurePageIndicator.Visible = false;
            analyzePageIndicator.Visible = true;

            // The playback view is shown only on Analyze; the other two pages hide it.
            dataplayback.Show();
        }

        /// <summary>
        /// Dispaly / Hide Diagnostics Window  
        /// </summary>
        private void ButtonDiagnostics_ClickEventHandler(object clickSender, EventArgs eventArgs)
        {
            try
            {
                // If showing or hiding the window throws, a new diagnostics window is created and
                // shown instead.
                if (diagnosticForm.Visible)
                {
                    diagnosticForm.Hide();
                }
                else
                {
                    diagnosticForm.Show();
                }
                toolTip.SetToolTip(buttonDiagnostics, diagnosticForm.Visible ? "Hide Diagnostics" : "Show Diagnostics");
            }
            catch (Exception e)
            {
                this.diagnosticForm = new DiagnosticsForm();
                diagnosticForm.Show();
                toolTip.SetToolTip(buttonDiagnostics, diagnosticForm.Visible ? "Hide Diagnostics" : "Show Diagnostics");
            }
            return;
        }

        /// <summary>
        /// Pop-Up Information when "Info" button is pressed 
        /// </summary>
        /// <param name="senderButton"></param>
        /// <param name="e"></param>
        private void ButtonAbout_ClickEventHandler(object senderButton, EventArgs e)
        {
            AboutForm aboutForm = new AboutForm();
            aboutForm.Show();
        }

        private void ButtonUpdate_ClickEventHandler(object senderButton, EventArgs e)
        {
            /* Updates the Embedded application.*/ 
            buttonRun.Enabled = false;
            // Run, Stop and both update buttons are disabled during the confirmation and flashing;
            // afterwards Run and the update buttons are re-enabled while Stop stays disabled.
            buttonStop.Enabled = false;
            buttonAlgorithm.Enabled = false;
            buttonUpdate.Enabled = false;

            UpdateStatusListBox("Starting Firmware Update...");
            string msg = "Would you like to update Echo's firmware?";
            string txt = "Firmware Update";
            MessageBoxButtons btn = MessageBoxButtons.YesNo;

            if (MessageBox.Show(msg, txt, btn) == DialogResult.Yes)
            {
                // The run and the connection are stopped before flashing, and the result text from
                // the flash call is logged as returned.
                EchoForm_Stop();
                tcpClient.TCP_Stop();
                string message = flash.firmwareUpdate();
                UpdateStatusListBox("Firmware Update Result: " + message);

                
            }
            else
            {
                UpdateStatusListBox("Firmware Update cancelled");
            }

            buttonRun.Enabled = true;
            buttonAlgorithm.Enabled = true;
            buttonUpdate.Enabled = true;
        }

        private void ButtonAlgorithm_ClickEventHandler(object senderButton, EventArgs e)
        {
            buttonRun.Enabled = false;
            buttonAlgorithm.Enabled = false;
            UpdateStatusListBox("Starting Algorithm Update...");
            OpenFileDialog dialog = new OpenFileDialog();
            // Only C source files are offered, and the chosen path goes to flash.algorithmUpdate
            // after the run and connection stop.
            dialog.Filter = "C Source Code (*.c)|*.c";
            dialog.FilterIndex = 0;
            dialog.RestoreDirectory = true;
            dialog.Title = "Please select a Analysis.c file";

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                EchoForm_Stop();
                tcpClient.TCP_Stop();
                string errorMessage = flash.algorithmUpdate(dialog.FileName);
                // algorithmUpdate reports success with the exact string "Success"; any other text
                // is shown to the user as the error.
                if (!errorMessage.Equals("Success"))
                {
                    MessageBox.Show(errorMessage, "Algorithm Modification Error");
                    UpdateStatusListBox("Algorithm Update Failed");
                }
                else
                {
                    UpdateStatusListBox("Algorithm Update Result: " + errorMessage);
                }
            }
            else
            {
                UpdateStatusListBox("Algorithm Update cancelled.");
            }
            buttonRun.Enabled = true;
            buttonAlgorithm.Enabled = true;
        }

        /// <summary>
        /// When a user presses the "record" button. 
        /// </summary>
        /// <param name="clickSender"></param>
        /// <param name="eventArgs"></param>
        private void ButtonRecord_ClickEventHandler(object clickSender, EventArgs eventArgs)
        {
            // if savePath is null - then open a dialog window.
            if (savePath == null && !SetSavePath())
            {
                // Without a save folder the user is asked for one first; cancelling that dialog
                // aborts the recording.
                UpdateStatusListBox("Recording cancelled");
                return;
            }

            buttonRecord.Enabled = false;
            UpdateStatusListBox("Recording...");
            // The cycle count comes from the uint column of the Settings row, and the second
            // argument is true in time-domain mode. Record stays disabled until a recording-done
            // handler re-enables it.
            tcpClient.startRecording((uint)dataSet.Tables[SETTINGS_TABLE_ID].Rows[0][NUMBER_OF_CYCLES], !isCrankDomain);
        }

        /// <summary>
        /// Event Handler for "RECORD SETTINGS" GridView : User can validate 
        /// the user input about the changed the cell values. e.g "file name" or
        /// "time (sec)"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingsGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // The column name picks the check; an invalid value is replaced by its default in the
            // table and a message is shown.
            string columnName = dataSet.Tables[SETTINGS_TABLE_ID].Columns[e.ColumnIndex].ColumnName;
            if (columnName.Equals(FILENAME))
            {
                string userInput = (string)dataSet.Tables[SETTINGS_TABLE_ID].Rows[0][e.ColumnIndex];
                if (!Utility.IsValidFilename(userInput))
                {
                    // default
                    dataSet.Tables[SETTINGS_TABLE_ID].Rows[0][e.ColumnIndex] = "DataFile";
                    // An invalid name is reset to "DataFile", the same default used at startup.
                    MessageBox.Show($"\"{userInput}\" is not a valid file name", "Invalid Filename Error");
                    return;
                }
            }
            else if (columnName.Equals(NUMBER_OF_CYCLES))
            {
                int userInput = Convert.ToInt32(dataSet.Tables[SETTINGS_TABLE_ID].Rows[0][e.ColumnIndex]);
                // Cycle counts outside 1..5000 are reset to 200, so entering 0 or 6000 both end at
                // 200.
                if ((userInput < 1) || (userInput > 5000))
                {
                    // default
                    dataSet.Tables[SETTINGS_TABLE_ID].Rows[0][e.ColumnIndex] = DEFAULT_NUMBFER_OF_CYCLES_TO_RECORD;
                    MessageBox.Show($"\"{userInput}\" is outside of allowed range [{1} to {5000}]", "Out of Range Error");
                    return;
                }
            }
            else if (columnName.Equals(TIME_DOMAIN_RANGE_SEC))
            {
                double userInput = Convert.ToDouble(dataSet.Tables[SETTINGS_TABLE_ID].Rows[0][e.ColumnIndex]);
                // The time range is limited to 0.01..5 s. When the value is out of range, the
                // table is reset to the default 0.2, which is also sent to the scope and the plot.
                if ((userInput < 0.01) || (userInput > Oscilloscope.MAX_TIME_DURATION_TO_DISPLAY))
                {
                    // default
                    dataSet.Tables[SETTINGS_TABLE_ID].Rows[0][e.ColumnIndex] = Oscilloscope.DEFAULT_DURATION;
                    MessageBox.Show($"\"{userInput}\" is outside of allowed range [0.01 to {Oscilloscope.MAX_TIME_DURATION_TO_DISPLAY}]", "Out of Range Error");
                    userInput = Oscilloscope.DEFAULT_DURATION;
                }
                // Whether accepted or reset, the range also drives the time plot's x-axis, and
                // isFirstPlot is raised so the crank plots rescale on their next cycle.
                this.tcpClient.UpdateScopeDuration(userInput);
                this.timeDomainPlot.SetXLimits(0, userInput);
                this.isFirstPlot = true;

            }
        }

        /// <summary>
        /// Event Hanlder - SAVE PATH - allows the user the changed where the recorded file is saved. 
        /// </summary>
        /// <param name="senderButton"></param>
        /// <param name="e"></param>
        private void ButtonSavePath_ClickEventHandler(object senderButton, EventArgs e)
        {
            // Change where the recorded file is being saved.
            SetSavePath();
        }

        /// <summary>
        /// Save path information
        /// </summary>
        /// <returns></returns>
        private bool SetSavePath()
        {

            using (var fbd = new FolderBrowserDialog())
            {
                DialogResult result = fbd.ShowDialog();

                // Cancelling or choosing a blank path returns false and keeps any earlier folder;
                // success also shows the path in the label.
                if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    savePath = fbd.SelectedPath;
                    this.labelSavePath.Text = savePath;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Triggered: when recording is down, save it to ".csv file"
        /// </summary>
        private void RecordingDoneEventHandler()
        {
            // Writes recorded crank cycles to a CSV named from the Settings file name plus a
            // timestamp; with no cycles it only logs, and either way Record is re-enabled.
            if (isFormAlive)
            {
                if (tcpClient.getNumberOfCyclesRecorded() > 0)
                {
                    // For the default name the file is "DataFile_" followed by the local time in
                    // LOG_FILE_TIME_FORMAT and ".csv".
                    string filename = dataSet.Tables[SETTINGS_TABLE_ID].Rows[0][FILENAME] + "_" + DateTime.Now.ToString(LOG_FILE_TIME_FORMAT) + ".csv";
                    // Folder and name are joined with a backslash; a recording can only start from
                    // the Record click, which makes sure savePath is set.
                    string path = savePath + "\\" + filename;
                    UpdateStatusListBox("Recording Done. Writing data to " + path + ".");
                    // The logger receives the cycles, their count, the client's cylinder count and
                    // the shared analog legend built on calibration arrival.
                    csvDataLogger.logData(path, filename, tcpClient.getRecordedCycles(), tcpClient.getNumberOfCyclesRecorded(), tcpClient.actualNumOfCylinders, this.sharedAnalogLegend);
                    UpdateStatusListBox("Saved data to " + path + ".");
                }
                else
                {
                    UpdateStatusListBox("No data recorded.  Running.");
                }
                buttonRecord.Invoke((Action)(() =>
                {
                    buttonRecord.Enabled = true;
                    return;
                }));
            }
        }

        //TD
        private void RecordingDoneEventHandlerTD(TimeDomainData timeDomainData)
        {
            // The time-domain version writes the trace it is given with the same naming scheme and
            // without a count check.
            if (isFormAlive)
            {
                string filename = dataSet.Tables[SETTINGS_TABLE_ID].Rows[0][FILENAME] + "_" + DateTime.Now.ToString(LOG_FILE_TIME_FORMAT) + ".csv";
                string path = savePath + "\\" + filename;
                UpdateStatusListBox("Recording Done. Writing data to " + path + ".");
                double timeDomainRangeSec = (double)dataSet.Tables[SETTINGS_TABLE_ID].Rows[0][TIME_DOMAIN_RANGE_SEC];
                csvDataLogger.logData(path, filename, timeDomainData, tcpClient.actualNumOfCylinders);
                UpdateStatusListBox("Saved data to " + path + ".");

                buttonRecord.Invoke((Action)(() =>
                {
                    buttonRecord.Enabled = true;
                    return;
                }));
            }
        }

        /// <summary>
        /// Adjustment to channelConfigGridView.   
        /// durring resizing activites.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChannelConfigGridView_KeyUpEventHandler(object sender, KeyEventArgs e)
        {
            // With scrollbars off, arrow keys can scroll rows out of view; after each key release
            // the grid is put back on its first row.
            if (channelConfigGridView.FirstDisplayedScrollingRowIndex != 0)
            {
                channelConfigGridView.Invoke((Action)(() =>
                {
                    channelConfigGridView.FirstDisplayedScrollingRowIndex = 0;
                    return;
                }));
            }
        }

        /// <summary>
        /// Adjustments to engineConfigGridView. 
        /// during resizing activites.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EngineConfigGridView_KeyUpEventHandler(object sender, KeyEventArgs e)
        {
            if (engineConfigGridView.FirstDisplayedScrollingRowIndex != 0)
            {
                engineConfigGridView.Invoke((Action)(() =>
                {
                    engineConfigGridView.FirstDisplayedScrollingRowIndex = 0;
                    return;
                }));
            }
        }

        #region scottplot


        /// <summary>
        /// Creates UI Components for Crank Domain Scatter Plot
        /// </summary>
        private void Create_Graph()
        {
            // initialize
            this.presPlot = new
                DataLinePlot(this,
                  0,
                  1440,
                  crankPlotXLabelList[0],
                  crankPlotYLabelList[0],
                  this.numOfCylindersToPlot,
                  this.AxisChanged_EventHandler,
                  IsFirstPlot_EventHanlder);

            // Plot indices 0 to 5 match the checkbox order and crankPlotYLabelList; each plot
            // reports axis drags to AxisChanged_EventHandler and scale resets to
            // IsFirstPlot_EventHanlder.
            this.hrrPlot = new
                DataLinePlot(this,
                  1,
                  720,
                  crankPlotXLabelList[0],
                  crankPlotYLabelList[1],
                  this.numOfCylindersToPlot,
                  this.AxisChanged_EventHandler,
                  IsFirstPlot_EventHanlder);
            this.prrPlot = new
                DataLinePlot(this,
                  2,
                  720,
                  crankPlotXLabelList[0],
                  crankPlotYLabelList[2],
                  this.numOfCylindersToPlot,
                  this.AxisChanged_EventHandler,
                  IsFirstPlot_EventHanlder);

            this.sharedAnalogPlot = new DataLinePlot(
                 this,
                 3,
                 1440,
                 crankPlotXLabelList[0],
                 crankPlotYLabelList[3],
                 this.numOfCylindersToPlot,
                 this.AxisChanged_EventHandler,
                 IsFirstPlot_EventHanlder
             );
            this.riPlot = new
                DataLinePlot(this,
                  4,
                  720,
                  crankPlotXLabelList[0],
                  crankPlotYLabelList[4],
                  this.numOfCylindersToPlot,
                  this.AxisChanged_EventHandler,
                  IsFirstPlot_EventHanlder);
            // The valve plot takes its line count and legend from valveLegendList and receives
            // liftProfile.
            this.vvaPlot = new
                ValveVisPlot(this,
                  5,
                  crankPlotXLabelList[1],
                  crankPlotYLabelList[5],
                  valveLegendList.Count(),
                  liftProfile,
                  valveLegendList,
                  this.AxisChanged_EventHandler,
                  IsFirstPlot_EventHanlder);

            // Only the five line plots join the collection; the valve plot is kept apart and
            // handled separately in AxisChanged_EventHandler, leaving one of the six slots empty.
            this.crankDomainPlotCollection =
                new PlotCollection(NUMBER_OF_AVAILABLE_ANALYSIS_PLOTS);
            this.crankDomainPlotCollection.Add(this.presPlot);
            this.crankDomainPlotCollection.Add(this.hrrPlot);
            this.crankDomainPlotCollection.Add(this.prrPlot);
            this.crankDomainPlotCollection.Add(this.sharedAnalogPlot);
            this.crankDomainPlotCollection.Add(this.riPlot);

            this.timeDomainPlot =
                new TimeDomainPlot(this);
       
            return;
        }

        ///<summary>
        /// Event Handler: update the Pressure, HRR, PRR, and Ringing Intensity 
        /// collection line based on whether they are checked or not. 
        ///</summary>
        private void LineSelectionEventHandler(bool[] selection)
        {
            // update plot internal lists to indicate which lines are checked
            this.presPlot.UpdatePlotList(selection);
            // The selection array goes to the four per-cylinder plots and the diagnostics window;
            // the shared analog and valve plots are not filtered by it.
            this.hrrPlot.UpdatePlotList(selection);
            this.prrPlot.UpdatePlotList(selection);
            this.riPlot.UpdatePlotList(selection);

            // update diagnostic form
            this.diagnosticForm.UpdateLineList(selection);
        }

        /// <summary>
        /// Creates checbox, options for the figures 
        /// </summary>
        /// <param name="checkBox"></param>
        /// <param name="groupBox"></param>
        /// <param name="xLoc"></param>
        /// <param name="yLoc"></param>
        /// <param name="text"></param>
        /// <param name="isChecked"></param>
        private void CreateCrankPlotCheckBox(
            CheckBox checkBox,
            GroupBox groupBox,
            int xLoc,
            int yLoc,
           string text,
            bool isChecked)
        {
            // init
            checkBox.Parent = groupBox;
            checkBox.Height = 2 * MARGIN;
            checkBox.Width = 10 * MARGIN;
            checkBox.BackColor = Color.Transparent;

            // set properties
            checkBox.Location = new Point(xLoc, yLoc);
            checkBox.Text = text;
            checkBox.Font = new Font(checkBox.Font.FontFamily, 7);
            checkBox.Checked = isChecked;
            // Every checkbox click reflows the crank plots; UpdateUI reads Checked directly for
            // data routing, so no other wiring is needed per box.
            checkBox.Click += CrankPlotCheckBox_ClickEventHanlder;
            checkBox.Visible = true;

            // add control to group box
            groupBox.Controls.Add(checkBox);
        }

        /// <summary>
        /// Event Handler: Resize Crank Domain Plot when a user checks or unchecks
        /// </summary>
        /// <param name="clickSender"></param>
        /// <param name="eventArgs"></param>
        private void CrankPlotCheckBox_ClickEventHanlder(object clickSender, EventArgs eventArgs)
        {
            ResizeCrankDomainPlots();
        }

        /// <summary>
        /// Creates UI Components for "Plot Options: Crank Domain"
        /// </summary>
        private void Create_CrankPlotOptions()
        {
            // create group
            this.crankDomainPlotOptionGroup.Parent = this;
            this.crankDomainPlotOptionGroup.Size = new Size(20 * MARGIN, 14 * MARGIN);
            // Visible from the start because the form starts in crank mode.
            this.crankDomainPlotOptionGroup.Visible = this.isCrankDomain;
            this.crankDomainPlotOptionGroup.Text = "Plot Options";
            this.crankDomainPlotOptionGroup.Font = new Font(this.crankDomainPlotOptionGroup.Font.FontFamily, 8);

            // create checkboxes
            CreateCrankPlotCheckBox(this.presCheckBox,
                this.crankDomainPlotOptionGroup,
                MARGIN,
                MARGIN + MARGIN / 2,
                "Pressure",
                true
                );
            // Each checkbox sits under the previous one's Bottom, so they are created top to
            // bottom in plot-index order, which also fixes their positions in the group's control
            // collection.
            CreateCrankPlotCheckBox(this.hrrCheckbox,
                this.crankDomainPlotOptionGroup,
                MARGIN,
                this.presCheckBox.Bottom,
                "Heat Release",
                true
                );
            CreateCrankPlotCheckBox(this.prrCheckBox,
                this.crankDomainPlotOptionGroup,
                MARGIN,
                this.hrrCheckbox.Bottom,
                "Pressure Rise Rate",
                false
                );

            CreateCrankPlotCheckBox(this.sharedAnalogCheckBox,
                this.crankDomainPlotOptionGroup,
                MARGIN,
                this.prrCheckBox.Bottom,
                "Non-CylP",
                false
                );

            CreateCrankPlotCheckBox(this.riCheckBox,
                this.crankDomainPlotOptionGroup,
                MARGIN,
                this.sharedAnalogCheckBox.Bottom,
                "Ringing Intensity",
                false
                );
            // The valve checkbox is the sixth created but sits in a second column beside Pressure.
            CreateCrankPlotCheckBox(this.valveCheckBox,
                this.crankDomainPlotOptionGroup,
                this.presCheckBox.Right,
                this.presCheckBox.Top,
                "Valve Position",
                false
                );


            // create averaged cycle input boxes
            {
                // The average cycle box sits under the valve checkbox; it accepts number keys only
                // and acts on Enter.
                averageCycleInput.Parent = crankDomainPlotOptionGroup;
                averageCycleInput.Location = new Point(valveCheckBox.Left, valveCheckBox.Bottom + MARGIN);
                averageCycleInput.Size = new Size(2 * MARGIN, MARGIN);
                averageCycleInput.BorderStyle = BorderStyle.FixedSingle;
                averageCycleInput.Text = "1";
                averageCycleInput.TextAlign = HorizontalAlignment.Center;
                averageCycleInput.Font = new Font(averageCycleInput.Font.FontFamily, 7);
                averageCycleInput.KeyPress += new KeyPressEventHandler(LimitToNumberKeyStroke_EvenHandler);
                averageCycleInput.KeyUp += new KeyEventHandler(AverageCycleChanged_EventHandler);

                averageCycleLabel.Parent = crankDomainPlotOptionGroup;
                averageCycleLabel.Location = new Point(averageCycleInput.Right + 5, averageCycleInput.Top - MARGIN);
                averageCycleLabel.Size = new Size(5 * MARGIN, 4 * MARGIN);
                averageCycleLabel.Text = "Averaged \r\nCycle(s)";
                averageCycleLabel.TextAlign = ContentAlignment.MiddleLeft;
                averageCycleLabel.Font = new Font(averageCycleLabel.Font.FontFamily, 7);

                crankDomainPlotOptionGroup.Controls.AddRange(new Control[] { averageCycleInput, averageCycleLabel });
            }

            // add this to the form
            this.Controls.Add(crankDomainPlotOptionGroup);
        }

        /// <summary>
        /// Retrieves user input from "average cycle" inputbox to change the 
        /// plotted graphs based on that
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AverageCycleChanged_EventHandler(object sender, KeyEventArgs e)
        {
            int cycleInputNum;
            if (e.KeyCode == Keys.Enter)
            {
                // SuppressKeyPress keeps Enter from reaching the text box as a keystroke.
                e.SuppressKeyPress = true;
                // Text that is not a whole number leaves the averaging as it is.
                if (!int.TryParse(averageCycleInput.Text, out cycleInputNum))
                    return;
                // The upper limit comes from the client: with a limit of 50, 80 becomes 50 and 0
                // becomes 1, the box shows the clamped value and a warning sound plays.
                int maxCycleSize = tcpClient.getMaxAveCycleSize();

                // make sure it's inside limit.
                if (cycleInputNum > maxCycleSize || cycleInputNum < 1)
                {
                    // adjust number to be within limits
                    cycleInputNum = cycleInputNum > maxCycleSize ? maxCycleSize : cycleInputNum;
                    cycleInputNum = cycleInputNum < 1 ? 1 : cycleInputNum;

                    this.averageCycleInput.Invoke((Action)(() =>
                    {
                        averageCycleInput.Text = Convert.ToString(cycleInputNum);
                        return;
                    }));
                    SystemSounds.Exclamation.Play();
                }
                // The count, clamped when needed, is sent to the client as uint and is always at
                // least 1.
                tcpClient.updateNumAveCycleRequired((uint)cycleInputNum);
            }
        }
        /// <summary>
        /// Creates settings for "Trigger" when the user is at "time-domain"
        /// mode.
        /// </summary>
        private void Create_TimeDomainPlotSettings()
        {
            // construct group that wraps these options
            this.timeDomainPlotOptionGroup = new GroupBox()
            {
                Parent = this,
                Location = new Point(this.measureControlBox.Right + 2 * MARGIN, this.measureControlBox.Top),
                Size = new Size(40 * MARGIN, this.measureControlBox.Height + MARGIN / 2),
                Visible = !isCrankDomain,
                Text = "Trigger Settings",
                Font = new Font(this.Font.FontFamily, 8),
            };

            // create trigger mode options
            Point modeLoc = new Point(MARGIN, 2 * MARGIN);
            // All four inputs share one label size and are stacked half a margin apart, each
            // placed from the previous one's Bottom.
            Size modeLabelSize = new Size(8 * MARGIN, 2 * MARGIN);
            Size modeInputSize = new Size(6 * MARGIN, MARGIN);

            triggerModeInput =
                new LabelAndComboBox(timeDomainPlotOptionGroup, "Trigger Mode :",
                modeLoc,
                modeLabelSize,
                MARGIN,
                modeInputSize,
                Oscilloscope.triggerModeList,
                TriggerMode_Selection_EventHandler);

            Point channelLoc = new Point(MARGIN, triggerModeInput.Bottom + MARGIN / 2);
            modeInputSize = new Size(6 * MARGIN, MARGIN);

           triggerChannelInput =
                   new LabelAndComboBox(
                       timeDomainPlotOptionGroup,
                       "Trigger Channel :",
                       channelLoc,
                       modeLabelSize,
                       MARGIN,
                       modeInputSize,
                       channelList,
                       TriggerChannel_Selection_EventHandler);

            Point edgeLoc = new Point(MARGIN, triggerChannelInput.Bottom + MARGIN / 2);
            triggerEdgeInput =
                new LabelAndComboBox(
                timeDomainPlotOptionGroup,
                "Trigger Edge :",
                edgeLoc,
                modeLabelSize,
                MARGIN,
                modeInputSize,
                Oscilloscope.triggerEdgeList,
                TriggerEdge_Selection_EventHandler);

            // create the text box where we can input the trigger level
            Point triggerLevelLoc = new Point(MARGIN, triggerEdgeInput.Bottom + MARGIN / 2);
            modeInputSize = new Size(3 * MARGIN, MARGIN);
            triggerLevelInput =
                new LabelAndTextBox(
                timeDomainPlotOptionGroup,
                "Trigger Level (V) :",
                triggerLevelLoc,
                modeLabelSize,
                MARGIN,
                modeInputSize
                );
            // The level box starts at the scope default, accepts number keys only and applies its
            // value on Enter.
            triggerLevelInput.inputTextBox.Text = Oscilloscope.DEFAULT_LEVEL.ToString();
            triggerLevelInput.inputTextBox.KeyPress += new KeyPressEventHandler(LimitToNumberKeyStroke_EvenHandler);
            triggerLevelInput.inputTextBox.KeyUp += new KeyEventHandler(TriggerLevelChanged_EventHandler);
        }

        /// <summary>
        /// Callback functionality for when trigger mode combobox status changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TriggerMode_Selection_EventHandler(object sender, EventArgs e)
        {
            // The selected index is sent as is, so its meaning follows the order of
            // Oscilloscope.triggerModeList.
            int comboBoxIndex = this.triggerModeInput.comboBox.SelectedIndex;
            this.tcpClient.UpdateTriggerMode(comboBoxIndex);
        }

        private void TriggerEdge_Selection_EventHandler(object sender, EventArgs e)
        {
            int comboBoxIndex = this.triggerEdgeInput.comboBox.SelectedIndex;
            this.tcpClient.UpdateTriggerEdge(comboBoxIndex);
        }

        /// <summary>
        /// Event Handler for TriggerChannel:  handles when user checks for different channel inputs. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TriggerChannel_Selection_EventHandler(object sender, EventArgs e)
        {
            // Index 0 is CH1 in channelList, and the index is what the client receives.
            int comboBoxIndex = this.triggerChannelInput.comboBox.SelectedIndex;
            this.tcpClient.UpdateTriggerChannelNumber(comboBoxIndex);
        }

        /// <summary>
        /// Prevents User's Keyboard from inputing week inputs. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LimitToNumberKeyStroke_EvenHandler(object sender, KeyPressEventArgs e)
        {
            // restrict keystrokes to numbers only
            e.Handled = !char.IsDigit(e.KeyChar) && e.KeyChar != (char)13 && e.KeyChar != (char)8 && e.KeyChar != '-' && e.KeyChar != '.';

            // left enter key sound
            if (e.KeyChar == (char)13)
            {
                // Digits, Backspace, minus and the decimal point pass through. Enter passes the
                // first test but is then marked handled so it adds nothing to the text, while the
                // KeyUp handlers still see it.
                e.Handled = true;
            }
        }

        /// <summary>
        /// EventListener to check if user changes trigger level's value.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TriggerLevelChanged_EventHandler(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;

                // Text that is not a number, such as an empty box or a lone minus sign, leaves the
                // trigger level as it is.
                if (!double.TryParse(triggerLevelInput.inputTextBox.Text, out double value))
                    return;
                // Limits are ±10 volts. The test uses >= and <=, so exactly 10 or -10 also beeps
                // and rewrites the box though the value stays the same, while 12.5 becomes 10.
                double upperLimit = 10;
                double lowerLimit = -10;

                if ((value >= upperLimit) || (value <= lowerLimit))
                {
                    // adjust number to be within limits
                    value = (value > upperLimit) ? upperLimit : value;
                    value = (value < lowerLimit) ? lowerLimit : value;

                    this.triggerLevelInput.inputTextBox.Invoke((Action)(() =>
                    {
                        triggerLevelInput.inputTextBox.Text = Convert.ToString(value);
                        return;
                    }));
                    SystemSounds.Exclamation.Play();
                }
                // The value is sent whether or not it was clamped.
                tcpClient.UpdateTriggerLevel(value);
            }
        }

        /// <summary>
        /// Rescaling when Selecting different plot options (i.e. Heat Release, Ring Steress, etc...)
        /// </summary>
        private void ResizeCrankDomainPlots()
        {

            // The enabled flags are built by position: a checked box at position i of the group's
            // control collection sets flag i, so the six checkboxes must occupy positions 0 to 5
            // in plot order; the text box and label are not checkboxes and set no flag.
            var selectedCheckBoxes = this.crankDomainPlotOptionGroup.Controls.OfType<CheckBox>().Where(c => c.Checked == true);
            bool[] enabledOptionArray = new bool[NUMBER_OF_AVAILABLE_ANALYSIS_PLOTS];
            int controlListItemNum = 0;
            foreach (var control in this.crankDomainPlotOptionGroup.Controls)
            {
                foreach (var selectedCheckBox in selectedCheckBoxes)
                {
                    if (control == selectedCheckBox)
                    {
                        enabledOptionArray[controlListItemNum] = true;
                    }
                }
                controlListItemNum++;
            }

            // calculate the size of the window
            int plotWindowWidth = this.ClientSize.Width - 2 * MARGIN;
            // The height below the results grid is split evenly among checked plots: with 600
            // pixels and three checked, each gets 200; with none checked the divisor is 1.
            int plotWindowHeight = this.ClientSize.Height - this.resultsGridView.Bottom - 2 * MARGIN;
            int totalNumberOfPlotsToShow = selectedCheckBoxes.Count() < 1 ? 1 : selectedCheckBoxes.Count();
            int plotInitHeight = plotWindowHeight / totalNumberOfPlotsToShow;

            int xLocation = MARGIN;
            // Each ScaleGraph call returns the height it used, which is added to yLocation, so the
            // plots stack downward in index order.
            int yLocation = this.resultsGridView.Bottom + MARGIN;

            // update plot lists
            yLocation += this.presPlot.ScaleGraph(enabledOptionArray[0], xLocation, yLocation, plotWindowWidth, plotInitHeight);
            yLocation += this.hrrPlot.ScaleGraph(enabledOptionArray[1], xLocation, yLocation, plotWindowWidth, plotInitHeight);
            yLocation += this.prrPlot.ScaleGraph(enabledOptionArray[2], xLocation, yLocation, plotWindowWidth, plotInitHeight);
            yLocation += this.sharedAnalogPlot.ScaleGraph(enabledOptionArray[3], xLocation, yLocation, plotWindowWidth, plotInitHeight);
            yLocation += this.riPlot.ScaleGraph(enabledOptionArray[4], xLocation, yLocation, plotWindowWidth, plotInitHeight);
            yLocation += this.vvaPlot.ScaleGraph(enabledOptionArray[5], xLocation, yLocation, plotWindowWidth, plotInitHeight);

            return;
        }

        private void RestoreCrankPlotScale()
        {
            this.presPlot.ResetPlotScale();
            this.hrrPlot.ResetPlotScale();
            this.prrPlot.ResetPlotScale();
            this.sharedAnalogPlot.ResetPlotScale();
            this.riPlot.ResetPlotScale();
            // The valve plot gets fixed limits of -360..360 by -15..15 instead of an automatic
            // reset; clearing isFirstPlot afterwards re-enables x-axis linking between plots.
            this.vvaPlot.RestoreSpecificScale(-360, 360, -15, 15);
            this.isFirstPlot = false;
            return;
        }

        /// <summary>
        /// Adjust the visibility among all plots.
        /// </summary>
        /// <param name="isVisible"></param>
        private void SetCrankDomainPlotVisibility(bool isVisible)
        {
            // Each change goes through Invoke because UpdateUI calls this from its worker thread.
            this.presPlot.Invoke((Action)(() =>
            {
                this.presPlot.Visible = isVisible;
                return;
            }));
            this.hrrPlot.Invoke((Action)(() =>
            {
                this.hrrPlot.Visible = isVisible;
                return;
            }));
            this.prrPlot.Invoke((Action)(() =>
            {
                this.prrPlot.Visible = isVisible;
                return;
            }));
            this.sharedAnalogPlot.Invoke((Action)(() =>
            {
                this.sharedAnalogPlot.Visible = isVisible;
                return;
            }));
            this.riPlot.Invoke((Action)(() =>
            {
                this.riPlot.Visible = isVisible;
                return;
            }));
            this.vvaPlot.Invoke((Action)(() =>
            {
                this.vvaPlot.Visible = isVisible;
                return;
            }));
        }

        /// <summary>
        /// Reset (Crank Angle Degree) Plot Clear and adjust the number of curve
        /// </summary>
        private void InitCrankGraphCurves()
        {
            // reset all plots
            this.presPlot.plt.Clear();
            // Every plot is cleared, then the per-cylinder plots get one line per cylinder
            // labelled from Utility.foAssignList, the shared analog plot one per shared channel
            // labelled from sharedAnalogLegend, and the valve plot its lines from liftProfile.
            this.hrrPlot.plt.Clear();
            this.prrPlot.plt.Clear();
            this.sharedAnalogPlot.plt.Clear();
            this.riPlot.plt.Clear();
            this.vvaPlot.plt.Clear();

            // add curves for ones that needs to be constantly displayed
            this.presPlot.InitNumberOfLines(this.numOfCylindersToPlot, Utility.foAssignList);
            this.hrrPlot.InitNumberOfLines(this.numOfCylindersToPlot, Utility.foAssignList);
            this.prrPlot.InitNumberOfLines(this.numOfCylindersToPlot, Utility.foAssignList);
            this.riPlot.InitNumberOfLines(this.numOfCylindersToPlot, Utility.foAssignList);
            this.sharedAnalogPlot.InitNumberOfLines(this.tcpClient.NumberOfSharedAnalogs, sharedAnalogLegend);
            vvaPlot.InitNumberOfLinesVVA(liftProfile);
        }

        /// <summary>
        /// Updates all other plots that are NOT the triggering (first-selected) plot. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AxisChanged_EventHandler(PlotAxisLimits pltlimits)
        {
            // While a rescale is pending the drag is not copied. Otherwise every other plot in the
            // collection takes the same left and right limits, skipping the dragged plot and empty
            // slots, and the valve plot receives them through plt.Axis with x values only.
            int plotIndex = pltlimits.plotIndex;
            double left = pltlimits.limits[0];
            double right = pltlimits.limits[1];
            // adjust all limits in the same way as the plot that got dragged
            if (this.isFirstPlot)
            {
                return;
            }
            else
            {
                for (int indx = 0; indx < NUMBER_OF_AVAILABLE_ANALYSIS_PLOTS; indx++)
                {
                    if (this.crankDomainPlotCollection.plotCollection[indx] != null &&
                        this.crankDomainPlotCollection.plotCollection[indx].PlotIndex != plotIndex)
                    {
                        this.crankDomainPlotCollection.plotCollection[indx].AdjustXLimits(left, right);
                    }
                }

                if (vvaPlot.PlotIndex != plotIndex)
                {
                    vvaPlot.plt.Axis(left, right);
                }
            }

            return;
        }

        /// <summary>
        /// Event Handler - when the crank domain screen is rescaled - when the
        /// size is different - the plot needs to be rescaled properly. 
        /// </summary>
        private void IsFirstPlot_EventHanlder()
        {
            // Called by the plots; it only raises the flag, and the next crank cycle in UpdateUI
            // performs the rescale.
            this.isFirstPlot = true;
        }

        #endregion



        // loading engine configuration

        // received a request to load engine setting configurations    
        private void ButtonLoadEngineConfig_ClickEventHandler(object sender, EventArgs e)
        {
            // Reads a CSV whose first field tags each line: "Engine Name" is logged, "Engine
            // Configuration" lines give a name and value, "Channel Setting" lines give channel
            // name, sensor type, assignment code, gain and offset, "Comment" is skipped and
            // anything else is logged as unrecognized.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "CSV Files(*.csv)| *.csv";
            dialog.FilterIndex = 0;
            dialog.RestoreDirectory = true;
            string statusMessage;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // get parameter and channel settings from the CSV file
                    IList<CalItem> engineCalItems = new List<CalItem>();
                    IList<CalItem> channelCalItems = new List<CalItem>();
                    using (StreamReader sr = new StreamReader(dialog.FileName))
                    {
                        int engineRow = 0;
                        int channelRow = 0;
                        while (!sr.EndOfStream)
                        {
                            // Lines are split on every comma; decimal fields are parsed with the
                            // invariant culture, so they must use a dot as the decimal separator.
                            string[] comps = sr.ReadLine().Split(',');
                            if (comps[0] == "Engine Name")
                            {
                                UpdateStatusListBox("Loading Configuration File for:     " + comps[1]);
                            }
                            else if (comps[0] == "Engine Configuration")
                            {
                                // note: there are 11 engine parameters (from 'Number of Cylinders'...)
                                engineCalItems.Add(new CalItem(
                                    engineRow++,
                                    comps[1],
                                    Convert.ToDouble(comps[2], CultureInfo.InvariantCulture)));
                            }
                            else if (comps[0] == "Channel Setting")
                            {
                                // note: there are 8 possible channel configurations
                                channelCalItems.Add(new CalItem(
                                    channelRow,
                                    comps[1],
                                    comps[2],
                                    Convert.ToInt32(comps[3]),
                                    Convert.ToDouble(comps[4], CultureInfo.InvariantCulture),
                                    Convert.ToDouble(comps[5], CultureInfo.InvariantCulture)));
                            }
                            else if (comps[0] == "Comment")
                            {
                                //Do nothing;
                            }
                            else
                            {
                                UpdateStatusListBox("Unrecognized calibration name: " + comps[0]);
                            }
                        }

                        // update "EngineConfig" DataTable
                        // ================================

                        // update engine configure Parameters Table
                        this.dataSet.Tables.Remove(ENGINE_CONFIG_TABLE_ID);
                        // The engine table is replaced only after the whole file is parsed, so a
                        // parse error leaves the current grids as they were; engine items past
                        // NUMBER_OF_ENGINE_CAL only produce a warning.
                        DataTable tableEngineConfig = new DataTable(ENGINE_CONFIG_TABLE_ID);
                        this.dataSet.Tables.Add(tableEngineConfig);
                        Utility.addColumnToDataSet(tableEngineConfig, typeof(string), ENGINE_CONFIG_COL1_HEADER);
                        Utility.addColumnToDataSet(tableEngineConfig, typeof(double), ENGINE_CONFIG_COL2_HEADER);
                        int engineConfigIndex = 0;

                        // update the engine configuration table
                        // Note: hardcoded
                        foreach (CalItem engineCalItem in engineCalItems)
                        {
                            if (engineConfigIndex < TcpClient.NUMBER_OF_ENGINE_CAL)  // end of the engine configurations
                            {
                                DataRow engineConfigRow = tableEngineConfig.NewRow();
                                tableEngineConfig.Rows.Add(engineConfigRow);
                                engineConfigRow[ENGINE_CONFIG_COL1_HEADER] = engineCalItem.name;
                                engineConfigRow[ENGINE_CONFIG_COL2_HEADER] = engineCalItem.value;
                            }
                            else
                            {
                                UpdateStatusListBox("Warning: detected unrecognized calibration variable: " + engineCalItem.name);
                            }
                            engineConfigIndex++;
                        }

                        // update Engine Configuration GroupBox
                        UpdateEngineConfigGridView(tableEngineConfig);

                        // update Channel Setting GroupBox
                        UpdateChannelSettingGridView(channelCalItems);
                    }
                    statusMessage = "Loading Configuration file success.";
                }
                catch (Exception ex)
                {
                    // Any exception, from opening the file to converting a field, ends in this
                    // message; the status list gets one final line in every case.
                    statusMessage = "Loading Configuration file failed. "+
                        "Please make sure the file is not used by another application.";
                }
            }
            else
            {
                statusMessage = "Loading Configuration file cancelled.";
            }
            UpdateStatusListBox(statusMessage);
        }

        // received a request to send new engine configuration to ECHO    
        private void ButtonUpdateEngineConfig_ClickEventHandler(object sender, EventArgs e)
        {
            // prompt
            string msg = "Send new engine configuration to ECHO?";
            string txt = "Engine Configuration Update";
            MessageBoxButtons btn = MessageBoxButtons.YesNo;
            bool isUpdateEngineConfigDone = false;
            if (MessageBox.Show(msg, txt, btn) == DialogResult.Yes)
            {


                // request to update engine parameters datagridview
                int index = 0;
                IList<CalItem> calItems = new List<CalItem>();
                // Each grid row becomes a CalItem numbered by its row; row 0 is the cylinder
                // count, and failing its range check returns before anything is sent.
                foreach (DataGridViewRow row in engineConfigGridView.Rows)
                {
                    string name = (string)row.Cells[ENGINE_CONFIG_COL1_HEADER].Value;
                    // The value cell is cast straight to double, which matches the double column
                    // of the bound table.
                    double value = (double)row.Cells[ENGINE_CONFIG_COL2_HEADER].Value;

                    // check that "num of cyl" is within permissible range (1-8)
                    if (index == 0)
                    {
                        if (!Utility.checkLowerUpperLimits(value, 1, 8))
                        {
                            // wrong parameters.
                            UpdateStatusListBox("'Num of Cylinders' is outside range (1-8).");
                            return;
                        }
                    }
                    calItems.Add(new CalItem(index++, name, value));
                }

                // sending a request to update engine configuration
                try
                {
                    isUpdateEngineConfigDone = tcpClient.processEngineCalChanges(calItems);
                }
                catch (Exception ex)
                {
                    UpdateStatusListBox("Failed to send new engine config.");
                }
            }
                
            // A send that returns false or throws also ends on the cancelled message.
            if (isUpdateEngineConfigDone)
            {
                UpdateStatusListBox("Engine configuration update sucess. Please update channel setting.");
            }
            else
            {
                UpdateStatusListBox("Engine configuration update cancelled.");
            }
        }

        // request to send channel configuration updates
        private void ButtonUpdateChannelConfig_ClickEventHandler(object sender, EventArgs e)
        {
            // prompt
            string msg = "Send new channel settings to ECHO?";
            string txt = "Channel Settings";
            MessageBoxButtons btn = MessageBoxButtons.YesNo;
            bool updateChannelSettingsDone = false;
            if (MessageBox.Show(msg, txt, btn) == DialogResult.Yes)
            {


                // request to update channel settings
                int index = 0;
                IList<CalItem> calItems = new List<CalItem>();
                // Rows are read in order and each channel name comes from channelList by row
                // position, so row 0 is sent as CH1.
                foreach (DataGridViewRow row in channelConfigGridView.Rows)
                {
                    // get sensor type from ComboBox index
                    string name = channelList[index];
                    string sensorType = (string)row.Cells[1].Value;
                    // The assignment string's index in Utility.foAssignList selects the device
                    // code in foAssignCode; an unset combo gives -1 and, like a missing gain or
                    // offset, stops the send.
                    int foAssignCodeIndex = Utility.foAssignList.IndexOf((string)row.Cells[2].Value);
                    if (foAssignCodeIndex < 0 || row.Cells[3].Value == null || row.Cells[4].Value == null)
                    {
                        UpdateStatusListBox("Each channel needs an assignment, a gain and an offset.");
                        return;
                    }
                    double gainFactor = Convert.ToDouble(row.Cells[3].Value.ToString());
                    double offsetFactor = Convert.ToDouble(row.Cells[4].Value.ToString());
                    // An unknown sensor string gives -1 here and is sent as its text; only index
                    // 0, cylinder pressure, is checked against the firing order.
                    int sensorTypeIndex = sensorTypeList.IndexOf(sensorType);
                    int foAssignValue = foAssignCode[foAssignCodeIndex];


                    // check that a cyl-p sensor is assigned a firing order: the list indices from 8
                    // on are Shared and N/A.
                    if ((sensorTypeIndex == 0) && (foAssignCodeIndex >= 8))
                    {
                        UpdateStatusListBox("'Cylinder Pressure' sensor must match a firing order.");
                        return;
                    }

                    // add calItem for this channel setting index
                    calItems.Add(new CalItem(
                        index++,
                        name,
                        sensorType,
                        foAssignValue,
                        gainFactor,
                        offsetFactor));
                }

                // send a request to update channel setting 
                try
                {
                    updateChannelSettingsDone = tcpClient.processChannelCalChanges(calItems);
                }
                catch (Exception ex)
                {
                    UpdateStatusListBox("Failed to send new channel settings.");
                }
            }

            // A successful send restarts the embedded application, which first stops the polling
            // loop and the connection.
            if (updateChannelSettingsDone)
            {
                UpdateStatusListBox("Channel setting update success.");

                // tell the firmware to restart the embedded application.
                // this reloads the new channel setting.
                RestartEmbeddedApplication();
            }
            else
            {
                UpdateStatusListBox("Channel setting update cancelled.");

            } 
        }

        /// <summary>
        /// sending request to embedded system to restart the application.
        /// </summary>
        private void RestartEmbeddedApplication()
        {
            EchoForm_Stop();
            tcpClient.TCP_Stop();
            this.flash.restartApplication();
        }

        /// <summary>
        /// update channel setting grid view
        /// </summary>
        /// <param name="channelCalItems"></param>
        private (int, int[]) UpdateChannelSettingGridView(IList<CalItem> channelCalItems)
        {
            // updating channel config GridView
            int index = 0;
            // Fills grid rows in arrival order and returns the count and row positions of Manifold
            // Pressure and Current Probe channels: items Cylinder Pressure, Cylinder Pressure,
            // Manifold Pressure, Current Probe, Not Used give (2, [2, 3, 0, ...]). Lookups go by
            // row index, so there must be no more items than grid rows.
            int numberOfAnalogChannels = 0;
            int[] channelAnalogIndices = new int[TcpClient.NUMBER_OF_CHANNEL_CAL];    // analog channel locations
            foreach (CalItem channelCalItem in channelCalItems)
            {
                // setting loaded sensor type configuration
                string sensorType = channelCalItem.sensorType;
                int foAss = channelCalItem.assignedFO;
                // An unknown sensor type leaves the cell as it was, logs a warning and is never
                // counted as shared.
                if (this.sensorTypeList.Contains(sensorType))
                {
                    channelConfigGridView.Rows[index].Cells[1].Value = sensorType;

                    // if manifold pressure sensor or current probe with FO configuration, it is non-cyl sensor
                    if ((sensorType == this.sensorTypeList[1]) ||  // if manifold pressure sensor.
                        (sensorType == this.sensorTypeList[2]))    // current probe sensor
                    {
                            //Add Manifold sensors & current probes. 
                            channelAnalogIndices[numberOfAnalogChannels] = index;
                            numberOfAnalogChannels++;
                    } 
                }
                else
                {
                    UpdateStatusListBox("Warning: unrecognized sensor type: " + sensorType);
                }

                // if channel index assignment is valid
                if (foAss >= 0)
                {
                    // Codes map back to list entries as the reverse of foAssignCode: 0..7 to the
                    // entry at that index, -10 to entry 8 and -100 to entry 9; other negative
                    // codes leave the cell unchanged and log a warning.
                    channelConfigGridView.Rows[index].Cells[2].Value = Utility.foAssignList[foAss];
                }
                else if (foAss == -10)
                {
                    channelConfigGridView.Rows[index].Cells[2].Value = Utility.foAssignList[8];
                }
                else if (foAss == -100)
                {
                    channelConfigGridView.Rows[index].Cells[2].Value = Utility.foAssignList[9];
                }
                else
                {
                    UpdateStatusListBox("Warning: unrecognized assignment: " + foAss.ToString());
                }

                // Gain and offset are written for every item, even when its type or assignment was
                // not recognized.
                channelConfigGridView.Rows[index].Cells[3].Value = channelCalItem.value;    // gain
                channelConfigGridView.Rows[index].Cells[4].Value = channelCalItem.offset;   // offset
                index++;
            }
            return (numberOfAnalogChannels, channelAnalogIndices);
        }

        /// <summary>
        /// Update engine configure GridView
        /// </summary>
        /// <param name="tableEngineConfig"></param>
        private void UpdateEngineConfigGridView(DataTable tableEngineConfig)
        {
            // Points the grid at the given table on its UI thread, with the name column read-only,
            // columns unsortable and values centred; the group box size is not recalculated here.
            this.engineConfigGridView.Invoke((Action)(() =>
            {
                this.engineConfigGridView.DataSource = tableEngineConfig;
                // Mono measures the new columns without their contents while the grid is hidden.
                this.engineConfigGridView.AutoResizeColumns();
                this.engineConfigGridView.Columns[0].ReadOnly = true;
                foreach (DataGridViewColumn col in engineConfigGridView.Columns)
                {
                    col.SortMode = DataGridViewColumnSortMode.NotSortable;
                    if (col.Index == 1)
                    {
                        col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    }
                }
                return;
            }));

        }
    }
}
