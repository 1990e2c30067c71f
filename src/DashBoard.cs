/*
 * Main telephony dashboard form. The constructor builds one of two layouts based on
 * Login.loginUserRole. ROLE_OCADMIN gets incoming, urgent and active call grids, tabbed contacts,
 * CDRs, DSS, parked calls and scratch pad panels, API polling and a one-second refresh timer.
 * Other roles get a WebView2 host, with the dialer beside it unless a manager has showDialer off.
 * The active and incoming grids share one right-click flow: a mouse-down handler selects the
 * clicked row, and the context menu items copy that row's Name or Number cell. WndProc watches for
 * Windows device-change messages and triggers an audio device reset at most once per 500 ms.
 */
using log4net;
using MaterialSkin;
using MaterialSkin.Controls;
using Microsoft.Web.WebView2.Core;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace TaldeLia
{
    public partial class DashBoard : Form
    {
        /// <summary>
        /// Static call details, so they are shared by every DashBoard instance and readable without
        /// a form reference.
        /// </summary>
        public static string IncomingNumber { get; set; }
        public static string remoteNumber { get; set; }
        public static string remoteName { get; set; }
        /// <summary>
        /// Static like the call details above, so one value is visible from every instance.
        /// </summary>
        public static ActiveCall dashboardCalls;
        private bool dssLoaded;
        /// <summary>
        /// Token source meant to stop background work started by the form; its creation and use are
        /// in other members of the partial class.
        /// </summary>
        private CancellationTokenSource cancelTokenForThread ;
        public List<TaldeLia.Model.CdrInfo> cdrslist ;
        public List<TaldeLia.Model.ParkedCallsInfo> parkedCallsList;
        
        static Thread guiInterfaceThread;
        static Thread gridInterfaceThread;
        private MMDeviceEnumerator enumerator;
        public NAudio.CoreAudioApi.MMDevice microphonedevice;
        public NAudio.CoreAudioApi.MMDevice ringdevice;
        public NAudio.CoreAudioApi.MMDevice speakerdevice;
        public NAudio.CoreAudioApi.MMDevice renderdevice;
        /// <summary>
        /// Lock object for call list access. It is readonly so every lock statement locks the same
        /// instance.
        /// </summary>
        private readonly object _callListLock = new object();
        private string buddies = "";
        private WasapiOut ringdeviceOutput;
        private AudioFileReader ringdeviceReader;
        
        private Panel contactspanal;
        public DataGridView contactgrid = new DataGridView();
        public DataGridView incomingCallGrid = new DataGridView();
        private DataGridView dataGridViewContacts = new DataGridView();
        private ContextMenuStrip contextContactsMenuStrip1;
        private ToolStripMenuItem option1ContactsToolStripMenuItem;
        private ToolStripMenuItem option2ContactsToolStripMenuItem;
        private ToolStripMenuItem option3ContactsToolStripMenuItem;
        private ToolStripMenuItem option4ContactsToolStripMenuItem;
        private ToolStripMenuItem option5ContactsToolStripMenuItem;
        private ToolStripMenuItem option6ContactsToolStripMenuItem;
        private ContextMenuStrip importExportCSvContactsMenuStrip1;
        private ToolStripMenuItem importCSVContactsToolStripMenuItem;
        private ToolStripMenuItem exportCSVContactsToolStripMenuItem;
        private ContextMenuStrip contextCdrsMenuStrip1;
        private ToolStripMenuItem option1CdrsToolStripMenuItem;
        /// <summary>
        /// Static, so all instances share one font. The constructor recreates it as bold "Nirmala
        /// UI" at activeCallFontHeight.
        /// </summary>
        private static Font rowFont;
        private DateTime connectionStartTime;
        /// <summary>
        /// Built in a field initializer, so the sound file path from ConfigureProperties is read
        /// before the constructor body and before InitializeComponent run.
        /// </summary>
        System.Media.SoundPlayer incomingRingPlayer = new SoundPlayer(ConfigureProperties.TONES_RINGING_INCOMING);
        private bool isCallConfirmed = false;
        private bool isContextMenuOpen = false;
        private bool isWebView21Initialized = false;
        public bool RecordingAnnouncement = false;
        private int webViewSetupCount = 0;
        private System.Windows.Forms.Timer durationTimer;
        private Panel tabCdrsgridPanel = new Panel();
        private Panel cdrsSearchPanel = new Panel();
        private TextBox txtCdrsSearch = new TextBox();
        private static System.Timers.Timer updateTimer;
        private DataGridView dataGridViewCdrs = new DataGridView();
        /// <summary>
        /// The four column indices start at -1, which no real DataGridView column has, so code can
        /// tell "not located yet" from a real position.
        /// </summary>
        private int registrationColumnIndex = -1;
        private int speakerColumnIndex = -1;
        private int arrowColumnIndex = -1;
        private int towerColumnIndex = -1;
        public List<BuddyDssInfo> cachedBuddy = new List<BuddyDssInfo>();
        public List<TaldeLia.Model.DSSGroup> dSSGroups = new List<TaldeLia.Model.DSSGroup>();
        public List<string> listBuddy = new List<string>();
        private TextBox txtContactSearch = new TextBox();
        public List<ContactInfo> contactlist;
        private Panel addContactPnl = new Panel();
        private Label lblAddContct = new Label();
        private Label lblName = new Label();
        private TextBox contactName = new TextBox();
        private Label lblNumber = new Label();
        private TextBox contactNumber = new TextBox();
        private Label lblContactDepartment = new Label();
        private TextBox contactDepartment = new TextBox();
        private Button btnContactSubmit = new Button();
        private Button btnContactCancel = new Button();
        private Panel updateContactPnl = new Panel();  
        private Label lblUpdateContact = new Label();
        private Label lblUpdateContactName = new Label();
        private TextBox UpdatecontactName = new TextBox();
        private Label lblUpdateContactDepartment = new Label();
        private TextBox UpdatecontactDepartment = new TextBox();
        private Button btnupdateContactSubmit = new Button();
        private Button btnUpdateContactCancel = new Button();
        private int totalContactCount = 0;
        private int totalCdrsCount = 0;
        private int totalDssCount = 0;
        private Button btnRefresh = new Button();
        private Button btnPDCAdd = new Button();
        private FlowLayoutPanel flowLayout = new FlowLayoutPanel();
        private Label contactcount = new Label();
        /// <summary>
        /// Flag used with lastEnterPress and debounceTime below to handle repeated Enter presses.
        /// </summary>
        private bool enterKeyOverLasp = false;
        private Button btnImportExportCsvFile = new Button();
        private Panel contactSearchPanel = new Panel();
        private Panel dssSearchPanel = new Panel();
        private Panel dssStatusPanel = new Panel();
        private TextBox scratchPad = new TextBox();
        private Panel logoutPanel = new Panel();
        private Button btnLogoutSubmit = new Button();
        private TextBox txtLogoutPassword = new TextBox();
        public customeButton btn3partyconf = new customeButton();
        public customeButton btnattendTxfr = new customeButton();
        public customeButton btnblindTxfr = new customeButton();
        public customeButton btnHold = new customeButton();
        public customeButton buttonAnswer = new customeButton();
        public customeButton btnUnHold = new customeButton();
        public customeButton btnEndcall = new customeButton();
        public customeButton btnCall = new customeButton();
        public customeButton btnMute = new customeButton();
        public customeButton btnvideocall = new customeButton();
        public contacts _contacts = new contacts();
        private List<Button> shortcutButtons = new List<Button>();
        /// <summary>
        /// Working-area size of the primary screen, read once when the form is created. Later
        /// resolution changes or other monitors are not reflected.
        /// </summary>
        private int screenWidth = Screen.PrimaryScreen.WorkingArea.Width;
        private int screenHeight = Screen.PrimaryScreen.WorkingArea.Height;
        private DateTime lastEnterPress = DateTime.MinValue;
        private DateTime lastToggle = DateTime.MinValue;
        /// <summary>
        /// 1500 ms window. Presses or toggles closer together than this to lastEnterPress or
        /// lastToggle can be treated as repeats.
        /// </summary>
        private readonly TimeSpan debounceTime = TimeSpan.FromMilliseconds(1500);
        private bool isNotificationDisplayed = false;
        /// <summary>
        /// Together with lastNotificationTime and the 2-second suppress duration, this lets a
        /// notification with the same key inside that window be skipped. Example: key "A" shown at
        /// t=0 and again at t=1.5 s falls within 2 s.
        /// </summary>
        private string lastNotificationKey = string.Empty;
        private DateTime lastNotificationTime = DateTime.MinValue;
        private readonly TimeSpan notificationSuppressDuration = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Remembered checkbox states for the three CheckBoxes declared just below. They let code
        /// compare a new checked value against the last known one.
        /// </summary>
        private bool previousAsCheckedState = false;
        private bool previousAtCheckedState = false;
        private bool previousAvCheckedState = false;
        private bool isConferencePage = false;
        private CheckBox asChkBox = new CheckBox();
        private CheckBox atChkBox = new CheckBox();
        private CheckBox avChkBox = new CheckBox();
        // Parked Calls
        private Panel tabParkedCallsgridPanel = new Panel();
        private Panel ParkedCallsSearchPanel = new Panel();
        private TextBox txtParkedCallsSearch = new TextBox();
        private DataGridView dataGridViewParkedCalls = new DataGridView();
        private Label parkedCallCount = new Label();
        private Label cdrsCallCount = new Label();
        private string sessionUuid = string.Empty;
        private int totalparkedCallsCount = 0;
        private Label urgentCallGridLabel = new Label();
        private DataGridView urgentCallGrid = new DataGridView();
        private System.Windows.Forms.Timer urgentDurationTimer;
        /// <summary>
        /// Start time per urgent call, keyed by a string identifier. urgentDurationTimer can
        /// compute elapsed time as now minus the stored value.
        /// </summary>
        private Dictionary<string, DateTime> urgentCallStartTimes = new Dictionary<string, DateTime>();
        string ConnectionType = string.Empty;
        string dashboardUserStatus = string.Empty;
        /// <summary>
        /// Ringback cancellation source guarded by _RBTlock. Replacing or cancelling it under the
        /// lock keeps two threads from swapping it at once.
        /// </summary>
        private CancellationTokenSource _ringbackCts;
        private readonly object _RBTlock = new object();

        private FlowLayoutPanel incomingpaneltext = new FlowLayoutPanel();
        private Label incomingCallLabel = new Label();
        private Label aslabl = new Label();
        private Label avlabl = new Label();
        private Label atlabl = new Label();
        private Label ablabl = new Label();
        private Label parkedlabl = new Label();
        private Label ascntlabl = new Label();
        private Label avcntlabl = new Label();
        private Label atcntlabl = new Label();
        private Label abcntlabl = new Label();
        private Label parkedcntlabl = new Label();
        private Label receiveCountLebel = new Label();
        private Button buttonShowContacts = new Button();
        private Button buttonShowDss = new Button();
        private Button buttonShowCdrs = new Button();
        private Button buttonShowParkedCalls = new Button();
        private Button buttonScratchPad = new Button();
        /// <summary>
        /// Layout cursor for placing DSS buttons: the current column and vertical offset, starting
        /// at column 1 and y = 20.
        /// </summary>
        private int dssButtonColumn = 1;
        private int yaxis = 20;
        private ContextMenuStrip activeCallMenu;
        private ContextMenuStrip incomingCallMenu;
        /// <summary>
        /// Re-entrancy guard for WndProc. True only while ResetAudioDevices is running.
        /// </summary>
        private bool _audioResetInProgress = false;
        private bool suppressCheckEvent = false;
        /// <summary>
        /// Last ringer level, starting at 50, presumably on the same scale as trackBarRinger.
        /// </summary>
        private int previousRingerValue = 50;

        private Panel callgridPanel = new Panel();
        private Panel shortcutPanel = new Panel();
        private Panel checkboxPanel = new Panel();
        private Panel tabsPanel = new Panel();
        private Panel tabDSSPanel = new Panel();
        private Panel tabContactgridPanel = new Panel();
        private Panel tabScratchPadPanel = new Panel();
        public DataGridView activeCallGrid = new DataGridView();
        private Label incomingCallGridLabel = new Label();
        private Label activeCallGridLabel = new Label();

        private Button activeButton;
        private System.ComponentModel.IContainer components;
        private Panel TopPanel;
        private PictureBox pictureBox1;
        private BindingSource bindingSource1;
        private Panel panel2;
        private Panel Dailer;
        private Panel panel9;
        private Panel panel11;
        private Button Contactsall;
        private Button btnDSS;
        private Button button2;
        public Panel dsspanal;
        private Panel contactTopPanel;
        private Button btnCross;
        private TextBox textBox2;
        private Button btnSearch;
        private Panel panel3;
        private Panel panel1;
        private Panel panel6;
        private Panel panel5;
        private Button buttonUnmuteActiveCall;
        private Button buttonMuteActiveCall;
        private Button button5;
        private Panel panel7;
        private Label label4;
        private Panel panel4;
        private Label ActiveCalls;
        private Panel panel8;
        private Button buttonDisconnect;
        private Panel paneldailerTextbox;
        private MaterialButton buttonBackspace;
        private Panel paneldailerNumbers;
        private Panel panel12;
        private MaterialButton btndailPlus;
        private MaterialButton btndailZero;
        private MaterialButton btndail5;
        private Panel panel10;
        private MaterialButton btndailR;
        private MaterialButton btndailStar;
        private MaterialButton btndail7;
        private MaterialButton btndail4;
        private MaterialButton btndail1;
        private Panel panel13;
        private MaterialButton btndailC;
        private MaterialButton btndailHash;
        private MaterialButton btndail9;
        private MaterialButton btndail6;
        private MaterialButton btndail3;
        private MaterialButton btndail8;
        private MaterialButton btndail2;
        private Button btn3Mike;
        private Panel userActivityPanel;
        private Label label3;
        private ListBox listBox1;
        private Button buttonColumn1;
        private Button buttonColumn2;
        private ComboBox comboBox;
        private Button userActivity;
        private Panel panel17;
        private Label label2;
        private Panel panel18;
        public TextBox textBox1;
        private Panel panel19;
        private Panel panel20;
        private Label label1;
        public Label labelContact;
        private Label duration;
        private Panel paneldailerCallbuttons;
        private Panel status;
        public MaterialLabel loginext;
        public ContextMenuStrip contextMenuStrip;
        public ContextMenuStrip contextMenuStrip2;
        private MaterialButton btn3;
        private ToolTip toolTip;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView21;
        private MaterialButton dropDownbtn;
        public Button userdp;
        public Label userName;
        public Label userStatus;
        public Label lableContactName;
        private Panel panel16;
        private TrackBar trackBar1Speaker;
        private TrackBar trackBarMicrophone;
        private TrackBar trackBarRinger;
        private PictureBox pictureBoxSpeaker;
        private PictureBox pictureBoxMic;
        private PictureBox pictureBoxRinger;

        /// <summary>
        /// Builds the whole form. Any exception from layout, theming or thread start is logged and
        /// the web API is put into logout mode, so a failed dashboard does not stay half-built.
        /// </summary>
        public DashBoard()
        {
            try
            {
                InitializeComponent();
                WindowState = FormWindowState.Maximized;

                userinitial();

                // Non-admin path: the WebView2 control is the main content and only its size
                // depends on role and the showDialer setting.
                if (Login.loginUserRole != "ROLE_OCADMIN")
                {
                    // A manager without the dialer gets a cleared panel2 with the web view filling
                    // it. Otherwise the web view leaves room for the dialer plus a 10 px margin.
                    // Example: panel2 1200x800 with Dailer 300 wide gives 890x790.
                    if (Login.loginUserRole == "ROLE_MANAGER" && !ConfigureProperties.showDialer)
                    {
                        panel2.Controls.Clear();
                        webView21.Size = new Size(panel2.Width, panel2.Height);
                    }
                    else
                    {
                        webView21.Size = new Size(panel2.Width - Dailer.Width - 10, panel2.Height - 10);
                        showDailer();
                        userStatus.Text = "Available";
                    }
                    
                    // Added after sizing so it appears at its final size. webView21_webview is
                    // called only once the control is in the panel.
                    panel2.Controls.Add(webView21);
                    webView21_webview();
                    if (Login.loginUserRole == "ROLE_AGENT")
                    {
                        // Agents hide the logout and add-contact panels. Only this role subscribes
                        // to Resize and gets the shortcut keys.
                        logoutPanel.Visible = false;
                        addContactPnl.Visible =false;
                        this.Resize += DashBoard_Resize;
                        showShortcutKeys();
                        
                    }

                }
                else
                {
                    // Admin path. Every panel is built first and only then are the other tabs
                    // hidden, because Hide on a panel whose show method has not yet run would
                    // leave it shown later. The contacts grid is left as the visible tab.
                    panel2.Visible = true;
                    showIncomingCallGrid();
                    showUrgentCallGrid();
                    showActiveCallGrid();
                    showShortcutKeys();
                    showcheckboxPanel();
                    showTabs();
                    showContactPanelGrid();
                    showCdrsPanel();
                    showDSSPanel();
                    ShowLogoutPanel();
                    showDailer();
                    addcontactPanel();
                    updatecontactPanel();
                    tabDSSPanel.Hide();
                    tabCdrsgridPanel.Hide();
                    addContactPnl.Hide();
                    showParkedCallsPanel();
                    showScratchPadPanel();
                    tabScratchPadPanel.Hide();
                    tabParkedCallsgridPanel.Hide();

                    updateContactPnl.Hide();
                    logoutPanel.Visible = false;

                    // Start API polling for urgent calls
                    pjsua2xamarin.TelephonyApplication.webApi.StartApiPolling();
                    // Local WinForms timer. It ticks on the UI thread, so onTimer can touch grids
                    // directly, once per 1000 ms.
                    System.Windows.Forms.Timer gridRefreshTimer = new System.Windows.Forms.Timer
                    {
                        Interval = 1000,
                    };

                    gridRefreshTimer.Tick += onTimer;
                    gridRefreshTimer.Start();

                    //// Initialize the urgent duration timer
                    InitUrgentDurationTimer();
                }

                // Runs for every role, after either layout branch.
                InitializeDurationTimer();

                var materialSkinManager = MaterialSkinManager.Instance;

                // Admins get the light theme with black text, other roles dark with white text.
                // Primary and accent colours are the same in both.
                if (Login.loginUserRole == "ROLE_OCADMIN")
                {
                    materialSkinManager.Theme = MaterialSkinManager.Themes.LIGHT;
                    materialSkinManager.ColorScheme = new ColorScheme(
                        Primary.BlueGrey800,   // Primary color
                        Primary.BlueGrey900,   // Dark primary color
                        Primary.BlueGrey500,   // Light primary color
                        Accent.LightBlue200,    // Accent color
                        TextShade.BLACK    // Text color
                    );
                }
                else
                {
                    materialSkinManager.Theme = MaterialSkinManager.Themes.DARK;
                    materialSkinManager.ColorScheme = new ColorScheme(
                        Primary.BlueGrey800,   // Primary color
                        Primary.BlueGrey900,   // Dark primary color
                        Primary.BlueGrey500,   // Light primary color
                        Accent.LightBlue200,    // Accent color
                        TextShade.WHITE    // Text color
                    );
                }

                // Thread for startGUI
                this.Text = ConfigureProperties.appName;
                // StartGUIInterface runs off the UI thread for every role. The grid thread below
                // starts only for admins. Both are held in static fields, so a second form would
                // overwrite them.
                guiInterfaceThread = new Thread(StartGUIInterface);


                guiInterfaceThread.Start();
                if (Login.loginUserRole == "ROLE_OCADMIN")
                {
                    gridInterfaceThread = new Thread(StartGRIDInterface);

                    gridInterfaceThread.Start();

                }
                label1.Text = ConfigureProperties.appName;
                // Initialize ScrollPanel
                scrollPanel.AutoScroll = false;
                scrollPanel.Dock = DockStyle.Fill;

                dsspanal.Controls.Add(scrollPanel);

                // Hidden by default for all roles, as is the answer button until a call needs it.
                userActivityPanel.Visible = false;
                buttonAnswer.Visible = false;
                // Inner guard: a failure in font setup, button styling or contact loading is
                // logged with its own message and also triggers logout mode.
                try
                {
                    rowFont = new Font("Nirmala UI", activeCallFontHeight, FontStyle.Bold);
                    // Subscribed here, so closing is handled by MainForm_FormClosing only if
                    // construction got this far.
                    FormClosing+= MainForm_FormClosing;
                    customeBtn();
                    // Admins are marked Available here. Non-admins who got the dialer were already
                    // set at the earlier branch, and managers without it are left unchanged.
                    if(Login.loginUserRole == "ROLE_OCADMIN") {
                        userStatus.Text = "Available";
                        Loadingcontactlist();

                    }


                }
                catch (Exception ex)
                {
                    log.Error("Error in Checking AudioDevice or Reseting Grid View" + ex);
                    pjsua2xamarin.TelephonyApplication.webApi.setLogOutMode();
                }
        }
            catch (Exception ex) {
                log.Error(string.Format("Error in loading DashBoard Error:{0}", ex));
                pjsua2xamarin.TelephonyApplication.webApi.setLogOutMode();

            }
        }
        /// <summary>
        /// Builds the right-click menu for activeCallGrid. Its two items read from the row that
        /// activeCallGrid_CellMouseDown selects.
        /// </summary>
        private void InitActiveCallContextMenu()
        {
            activeCallMenu = new ContextMenuStrip();

            ToolStripMenuItem copyNameItem = new ToolStripMenuItem("Copy Name");
            ToolStripMenuItem copyNumberItem = new ToolStripMenuItem("Copy Number");

            copyNameItem.Click += activeCallMenuCopyName_Click;
            copyNumberItem.Click += activeCallMenuCopyNumber_Click;

            activeCallMenu.Items.Add(copyNameItem);
            activeCallMenu.Items.Add(copyNumberItem);

            // Prevent context menu from showing when grid is empty
            activeCallMenu.Opening += (s, e) =>
            {
                try
                {
                    if (!activeCallGrid.Rows.Cast<DataGridViewRow>().Any(r => r.Visible))
                    {
                        e.Cancel = true;
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error in InitActiveCallContextMenu RightClick Options Error:{0}", ex));
                }
            };

            // Attaching the strip to the grid makes WinForms show it on right-click, after
            // CellMouseDown has already moved the selection.
            activeCallGrid.ContextMenuStrip = activeCallMenu;
        }

        /// <summary>
        /// Same structure as the active-call menu, but bound to incomingCallGrid and its two copy
        /// handlers.
        /// </summary>
        private void InitIncomingCallContextMenu()
        {
            incomingCallMenu = new ContextMenuStrip();

            ToolStripMenuItem copyNameItem = new ToolStripMenuItem("Copy Name");
            ToolStripMenuItem copyNumberItem = new ToolStripMenuItem("Copy Number");

            copyNameItem.Click += incomingCallMenuCopyName_Click;
            copyNumberItem.Click += incomingCallMenuCopyNumber_Click;

            incomingCallMenu.Items.Add(copyNameItem);
            incomingCallMenu.Items.Add(copyNumberItem);

            // Prevent context menu from showing when grid is empty
            incomingCallMenu.Opening += (s, e) =>
            {
                try
                {
                    if (!incomingCallGrid.Rows.Cast<DataGridViewRow>().Any(r => r.Visible))
                    {
                        e.Cancel = true;
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Error in InitIncomingCallContextMenu RightClick Options Error:{0}", ex));
                }
            };

            incomingCallGrid.ContextMenuStrip = incomingCallMenu;
        }

        /// <summary>
        /// Makes right-click select the row under the cursor, so the copy handlers, which read
        /// SelectedRows[0], act on the clicked row rather than an older selection.
        /// </summary>
        private void incomingCallGrid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
            // RowIndex is -1 for the column header, so header clicks change nothing.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0) // skip header row
            {
                incomingCallGrid.ClearSelection();
                    incomingCallGrid.Rows[e.RowIndex].Selected = true;
                    // CurrentCell uses e.ColumnIndex. A click in the row-header area gives -1
                    // there, and the resulting exception is caught and logged below.
                    incomingCallGrid.CurrentCell = incomingCallGrid.Rows[e.RowIndex].Cells[e.ColumnIndex];
                }}
                catch (Exception ex)
                {
                    log.Error(string.Format("Error on activeCallGrid_CellMouseDown Error:{0}", ex));
                }

        }

        /// <summary>
        /// Active-grid twin of the incoming handler: clears the selection and selects the
        /// right-clicked data row for the copy items.
        /// </summary>
        private void activeCallGrid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right && e.RowIndex >= 0) // skip header row
                {
                    activeCallGrid.ClearSelection();
                    activeCallGrid.Rows[e.RowIndex].Selected = true;
                    activeCallGrid.CurrentCell = activeCallGrid.Rows[e.RowIndex].Cells[e.ColumnIndex];
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error on activeCallGrid_CellMouseDown Error:{0}", ex));
            }

        }

        /// <summary>
        /// Copies the Name cell of the first selected row. It depends on a column named exactly
        /// "Name"; a missing column throws and is logged.
        /// </summary>
        private void activeCallMenuCopyName_Click(object sender, EventArgs e)
        {
            try
            {
                if (activeCallGrid.SelectedRows.Count > 0)
                {
                    // A null cell value becomes null through ?. instead of throwing.
                    var name = activeCallGrid.SelectedRows[0].Cells["Name"].Value?.ToString();
                    // Clipboard.SetText rejects null or empty text, so blank names are skipped and
                    // the clipboard stays as it was.
                    if (!string.IsNullOrEmpty(name))
                        Clipboard.SetText(name);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error on activeCallMenuCopyName_Click Error:{0}", ex));
            }
        }

        /// <summary>
        /// Same flow as the name copy, reading the "Number" column.
        /// </summary>
        private void activeCallMenuCopyNumber_Click(object sender, EventArgs e)
        {

            try
            {
            // With no selected row nothing happens, for example when the grid has rows but none is
            // selected.
            if (activeCallGrid.SelectedRows.Count > 0)
            {
                var number = activeCallGrid.SelectedRows[0].Cells["Number"].Value?.ToString();
                if (!string.IsNullOrEmpty(number))
                    Clipboard.SetText(number);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error on activeCallMenuCopyNumber_Click Error:{0}", ex));
            }
        }

        /// <summary>
        /// Incoming-grid version of the name copy. It reads the row chosen by
        /// incomingCallGrid_CellMouseDown.
        /// </summary>
        private void incomingCallMenuCopyName_Click(object sender, EventArgs e)
        {
            try
            {
                if (incomingCallGrid.SelectedRows.Count > 0)
                {
                    var name = incomingCallGrid.SelectedRows[0].Cells["Name"].Value?.ToString();
                    if (!string.IsNullOrEmpty(name))
                        Clipboard.SetText(name);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error on incomingCallMenuCopyName_Click Error:{0}", ex));
            }
        }

        /// <summary>
        /// Incoming-grid version of the number copy. Empty or null numbers are skipped as in the
        /// other handlers.
        /// </summary>
        private void incomingCallMenuCopyNumber_Click(object sender, EventArgs e)
        {
             try
            {
            if (incomingCallGrid.SelectedRows.Count > 0)
            {
                var number = incomingCallGrid.SelectedRows[0].Cells["Number"].Value?.ToString();
                if (!string.IsNullOrEmpty(number))
                    Clipboard.SetText(number);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error on incomingCallMenuCopyNumber_Click Error:{0}", ex));
            }
        }

        /// <summary>
        /// Intercepts window messages so a change in the device set can reset the telephony audio
        /// devices while the form is open.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Windows sends 0x219 for device arrivals and removals in general, not just audio, so
            // any plugged-in device triggers this path.
            if (m.Msg == 0x219) // WM_DEVICECHANGE
            {
                log.Warn("******************************Windows audio device change detected.***********************************");
                DateTime now = DateTime.Now;

                // Debounce against the last handled event, not the last one received. Example:
                // messages at 0, 300 and 700 ms; 0 is handled, 300 is skipped (300 < 500), and 700
                // is handled since 700 - 0 = 700.
                if ((now - _lastDeviceChange).TotalMilliseconds < 500)
                {
                    // This return and the in-progress one below exit before base.WndProc, so those
                    // messages get no default processing.
                    return; // Skip if last event was less than 500ms ago
                }

                // Recorded before the reset, so the 500 ms window counts from when handling began,
                // whether or not the reset succeeds.
                _lastDeviceChange = now;

                // Blocks a nested reset if another device message is dispatched while
                // ResetAudioDevices is still running.
                if (_audioResetInProgress)
                    return;

                _audioResetInProgress = true;

                try
                {
                    // Re-enumerates audio devices in the telephony layer. It runs on the UI
                    // thread, so the window does not respond until it returns.
                    pjsua2xamarin.TelephonyApplication.ResetAudioDevices();
                }
                catch(Exception ex)
                {
                    log.Error(string.Format("Error on Windows Audio device Chnage Signal Check Error:{0}", ex));

                }
                finally
                {
                    // In finally so a throwing reset cannot leave the guard set and block every
                    // later device change.
                    _audioResetInProgress = false;

                }
            }

            // Every message other than a skipped device change reaches default form processing
            // here, including device changes that were handled.
            base.WndProc(ref m);
        }




    }
}
