/*
 * Holds the main form of a Windows CE phone scheduling tool: its settings constants, runtime state
 * flags, the controls behind its tabs and menus, and the native calls it uses to drive the phone,
 * the Bluetooth radio, the SIM, sounds, the display and timed launches. The constructor builds the
 * designer controls first, then turns command-line switches into start-up flags. It then creates
 * the notify icon, registry and registration helpers and wires the icon's click handler. Dispose
 * leaves all cleanup to the base Form.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using Microsoft.Win32;
using OpenNETCF.Tapi;
using Microsoft.WindowsCE.Forms;
using System.Runtime.InteropServices; //needed for P/Invoke

using System.Threading;
using ReflectionIT.Windows.Forms;

using System.Resources;

using EvveRix.MyNotifyIcon;
using EvveRix.MyRegistration;
using EvveRix.MyRegistry;

namespace mPhoneSchedule
{
    public partial class frmMain : Form
    {
        #region "Constants"
        private const string myApp      = "PhoneSch2";
        private const string myAppName  = "Phone Schedule";
        private const string stAppKey   = "\\Software\\EvveRix.co.uk\\mPhoneSch";
        /// <summary>
        /// Registry path to the InprocServer32 entry of one COM class under CLSID, the value that
        /// names the DLL serving that class.
        /// </summary>
        private const string stRegKey = "\\CLSID\\{A235895F-F653-4b96-B045-2F7D9061686F}\\InprocServer32";

        private const Int32 folderCalendarConst = 9;

        /// <summary>
        /// Escape codes for ExtEscape; QUERYESCSUPPORT asks the display driver whether an escape is
        /// supported, so a caller can test before sending SETPOWERMANAGEMENT.
        /// </summary>
        public const int SETPOWERMANAGEMENT = 6147;
        public const int QUERYESCSUPPORT = 8;
        /// <summary>
        /// Shell folder identifiers of the kind SHGetSpecialFolderPath takes as its nFolder
        /// argument.
        /// </summary>
        public const uint CSIDL_PROGRAMS = 0x2;
        public const uint CSIDL_PERSONAL = 0x5;
        public const uint CSIDL_FAVOURITES = 0x6;
        public const uint CSIDL_STARTUP = 0x7;
        public const uint CSIDL_RECENT = 0x8;
        public const uint CSIDL_STARTMENU = 0xb;
        public const uint CSIDL_DESKTOPDIRECTORY = 0x10;
        public const uint CSIDL_FONTS = 0x14;
        public const uint CSIDL_APPLICATIONDATA = 0x1a;
        public const uint CSIDL_WINDOWS = 0x24;
        public const uint CSIDL_PROGRAMFILES = 0x26;

        /// <summary>
        /// Command value for ShowWindow's nCmdShow argument that minimises the target window.
        /// </summary>
        public const int SW_MINIMIZE = 6;
        #endregion

        #region "Private Variables"
        private string stAppPath;
        private MyNotifyIcon myNotifyIcon;
        private MyRegistration myRegistration;
        private MyRegistry myRegistry;

        private string stDate;
        string stRegistration;
        string stSwitch;

        private bool boThreadRunning;
        /// <summary>
        /// Start-up requests: the constructor sets boMinimise for "m", boPhoneOn for "n",
        /// boPhoneOff for "f" and boExit for "x"; all of them start false.
        /// </summary>
        private bool boMinimise = false;
        private bool boExit = false;
        private bool boLicensed;
        private bool boPhoneOn = false;
        private bool boPhoneOff = false;
        private bool boPhoneIsOn = false;
        private bool boPhoneIsConnected = false;
        private bool boMediaMode = false;

        private bool boTurnPhoneOff = false;

        private Int32 inOnHour;
        private Int32 inOnMin;
        private Int32 inOffHour;
        private Int32 inOffMin;
        private Int32 inNoMinimize;

        private Int32 inBluetoothSchedule;

        private Int32 inFree;
        private Int32 inTentative;
        private Int32 inDoNotBusy;
        private Int32 inOutOfOffice;

        private bool boMinAfter = false;

        /// <summary>
        /// Both TAPI objects start null, so any code that uses them must create or check them
        /// first.
        /// </summary>
        private OpenNETCF.Tapi.Tapi myTapi = null;
        private OpenNETCF.Tapi.Line myLine = null;

        #endregion

        private System.Windows.Forms.MenuItem menuItem4;
        internal System.Windows.Forms.Timer Timer;
        private MenuItem mnuTools;
        private MenuItem mnuToolsRegistration;
        private MenuItem mnuToolsExit;
        private MenuItem mnuHelp;
        private MenuItem mnuHelpAbout;
        private MenuItem menuItem1;
        private MenuItem mnuToolsPhoneOn;
        private MenuItem mnuToolsPhoneOff;
        private MenuItem mnuToolsDefault;
        private MenuItem mnuToolsPhoneOffOn;
        private MenuItem mnuToolsPhoneOff5Mins;
        private MenuItem mnuToolsPhoneOff10Mins;
        private MenuItem mnuToolsPhoneOff15Mins;
        private MenuItem mnuToolsPhoneOff30Mins;
        private MenuItem mnuToolsPhoneOff45Mins;
        private MenuItem mnuToolsPhoneOff60Mins;
        private MenuItem mnuToolsPhoneOffFor;
        private MenuItem mnuToolsPhoneOffMore;
        private Panel pnlPhoneOffMoreBack;
        private TabControl tabControl1;
        private TabPage tabStatus;
        private TabPage tabSchedule;
        private TabPage tabPhone;
        private TabPage tabBluetooth;
        private TabPage tabMeetings;
        private TabPage tabOptions;
        private TimeBox tbxSunOff;
        private TimeBox tbxSunOn;
        private TimeBox tbxSatOff;
        private TimeBox tbxSatOn;
        private TimeBox tbxFriOff;
        private TimeBox tbxFriOn;
        private TimeBox tbxThuOff;
        private TimeBox tbxThuOn;
        private TimeBox tbxWedOff;
        private TimeBox tbxWedOn;
        private TimeBox tbxTueOff;
        private TimeBox tbxTueOn;
        private TimeBox tbxMonOff;
        private TimeBox tbxMonOn;
        private CheckBox chkUseMonForAllDays;
        private CheckBox chkSun;
        private CheckBox chkSat;
        private CheckBox chkFri;
        private CheckBox chkThu;
        private CheckBox chkWed;
        private CheckBox chkTue;
        private Label lblPhoneOff;
        private Label lblPhoneOn;
        private CheckBox chkMon;
        private RadioButton radUntil;
        private RadioButton radFor;
        private Label lblHours;
        private Label lblMins;
        private NumericUpDown numForHours;
        private TimeBox tbxUntil;
        private MenuItem mnuToolsPhoneOff120Mins;
        private MenuItem mnuToolsPhoneOff180Mins;
        private NumericUpDown numForMins;
        private Button btnPhoneOffUntil;
        private Label label1;
        private Label label2;
        private Label label3;
        private Button btnBluetoothOn;
        private Button btnBluetoothOff;
        private CheckBox chkBluetoothScheduleOn;
        internal Label label5;
        private RadioButton radBluetoothDiscoverable;
        private RadioButton radBluetoothOn;
        private MenuItem mnuToolsBluetooth;
        private MenuItem mnuToolsBluetoothOn;
        private MenuItem mnuToolsBluetoothOff;
        private MenuItem mnuToolsBluetoothMore;
        private Button btnDiscoverable;
        private MenuItem mnuToolsBluetoothDiscoverable;
        private Label lblRegistered;
        private Label lblDays;
        private Label lblTrialTimeRemaining;
        private Label lblThisSoftwareIs;
        private Label label4;
        private CheckBox chkDisableAudio;
        private CheckBox chkMinimize;
        private CheckBox chkAllowClose;
        private CheckBox chkScreenOff;
        private MenuItem mnuHelpIndex;
        private MenuItem menuItem5;
        private MenuItem mnuToolsPhone;
        private MenuItem menuItem3;
        private MenuItem mnuToolsPhoneSchedule;
        private Label lblSchedule;
        private Panel panelLblSync;
        private Label lblPhoneStatus;
        private Panel panelSyncStopLine;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private Panel panelSyncStopButtons;
        private Button btnPhoneOn;
        private Button btnPhoneOff;
        private Label lblReason;
        private Label lblBluetooth;
        private TextBox txtPIN;
        internal Label label8;
        private Label label7;
        private CheckBox chkOutOfOffice;
        private CheckBox chkBusy;
        private CheckBox chkTentative;
        private CheckBox chkFree;
        private Label label6;
        private InputPanel myInputPanel;
        private Panel panelSchedule;
        private Panel panelPhoneOptions;
        private Panel panelBluetoothOptions;
        private Panel panelMeetingOptions;
        private Panel panelAdvancedOptions;
        private MenuItem menuItem2;
        private MenuItem menuItem6;
        private MainMenu mainMenu1;

        #region "PInvoke"
        /// <summary>
        /// Starts another executable. The si buffer and the ProcessInfo object are marshalled to
        /// the native call, and a zero result means failure, with details available through the
        /// last-error value.
        /// </summary>
        [DllImport("CoreDll.DLL", EntryPoint = "CreateProcess", SetLastError = true)]
        private extern static int CreateProcess(string imageName, string cmdLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, int boolInheritHandles, int dwCreationFlags, IntPtr lpEnvironment, IntPtr lpszCurrentDir, byte[] si, ProcessInfo pi);

        /// <summary>
        /// Blocks until the handle is signalled or Wait milliseconds pass, and returns a code that
        /// tells which of the two happened.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "WaitForSingleObject")]
        private extern static int WaitForSingleObject(IntPtr Handle, int Wait);

        [DllImport("coredll.dll", EntryPoint = "GetLastError")]
        private extern static int GetLastError();

        [DllImport("coredll", EntryPoint = "GetDC")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("coredll", EntryPoint = "ReleaseDC")]
        private static extern void ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Sends a driver escape whose input is an int array; cbInData is that array's size in
        /// bytes, so four ints need 16.
        /// </summary>
        [DllImport("coredll", EntryPoint = "ExtEscape")]
        private static extern IntPtr ExtEscape(
            IntPtr hDC,
            int Esc,
            int cbInData,
            int[] InData,
            int cbOutData,
            IntPtr OutData);

        /// <summary>
        /// Same escape call with a single int passed by reference as the input, for escapes that
        /// take one value; cbInData is then 4.
        /// </summary>
        [DllImport("coredll", EntryPoint = "ExtEscape")]
        private static extern IntPtr ExtEscape(
            IntPtr hDC,
            int Esc,
            int cbInData,
            ref int InData,
            int cbOutData,
            IntPtr OutData);

        /// <summary>
        /// Plays a sound named by a string, such as a file path; the flags tell PlaySound how to
        /// read szSound.
        /// </summary>
        [DllImport("CoreDll.DLL", EntryPoint = "PlaySound", SetLastError = true)]
        private extern static int WCE_PlaySound(string szSound, IntPtr hMod, int flags);

        /// <summary>
        /// Same PlaySound entry point, but it takes the sound as a byte array, so the flags must
        /// mark the data as in-memory.
        /// </summary>
        [DllImport("CoreDll.DLL", EntryPoint = "PlaySound", SetLastError = true)]
        private extern static int WCE_PlaySoundBytes(byte[] szSound, IntPtr hMod, int flags);

        /// <summary>
        /// Switches the Bluetooth radio to the given RadioMode; BthGetMode writes the current mode
        /// into the variable passed by ref.
        /// </summary>
        [DllImport("BthUtil.dll")]
        private static extern int BthSetMode(RadioMode dwMode);

        [DllImport("BthUtil.dll")]
        private static extern int BthGetMode(ref RadioMode dwMode);

        /// <summary>
        /// Opens a SIM session and returns its handle through lphSim; each successful call needs a
        /// matching SimDeinitialize on that handle.
        /// </summary>
        [DllImport("cellcore.dll")]
        private static extern IntPtr SimInitialize(IntPtr dwFlags, IntPtr lpfnCallBack, IntPtr dwParam, out IntPtr lphSim);

        [DllImport("cellcore.dll")]
        private static extern IntPtr SimDeinitialize(IntPtr hSim);

        /// <summary>
        /// Unlocks the SIM with a password (and, where the platform requires it, a new PIN) using a
        /// handle from SimInitialize.
        /// </summary>
        [DllImport("cellcore.dll")]
        private static extern IntPtr SimUnlockPhone(IntPtr hSim, string stPassword, string stNewPin);

        /// <summary>
        /// Schedules pwszAppName to launch at the given local time.
        /// </summary>
        [DllImport("coredll", EntryPoint = "CeRunAppAtTime", SetLastError = true)]
        private extern static bool CeRunAppAtTime(
            string pwszAppName,
            ref SystemTime lpSystemTime
            );

        /// <summary>
        /// Same entry point with the time as a byte array, so null can be passed, which removes any
        /// pending timed launch of that application.
        /// </summary>
        [DllImport("coredll", EntryPoint = "CeRunAppAtTime", SetLastError = true)]
        private extern static bool CeRunAppAtTimeCancel(
            string pwszAppName,
            byte[] lpTime
            );

        [DllImport("coredll.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        /// <summary>
        /// Changes a window's show state, for example with SW_MINIMIZE on a handle found by
        /// FindWindow.
        /// </summary>
        [DllImport("CoreDll", EntryPoint = "ShowWindow")]
        public static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("coredll.dll")]
        internal extern static int SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Writes the folder path for nFolder into lpszPath, so the StringBuilder must already have
        /// enough capacity before the call.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int SHGetSpecialFolderPath(int hwndOwner,
                             StringBuilder lpszPath, uint nFolder,
                             int fCreate);
        #endregion

        #region "Public Subroutines"
        /// <summary>
        /// Parses command-line switches into start-up flags. stArgArray must not be null, because
        /// the code reads its Length straight away.
        /// </summary>
        public frmMain(string[] stArgArray)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // An empty array skips the loop and leaves every start-up flag at its default of
            // false.
            if (stArgArray.Length > 0)
            {
                // Checks each argument in turn. Matching is exact and case-sensitive, so "M" or
                // "-m" is ignored, a repeated switch just sets the same flag again, and several
                // switches can combine, for example "m" with "f".
                for (int i = 0; i <= stArgArray.Length - 1; i++)
                {
                    if (stArgArray[i] == "m")
                    {
                        boMinimise = true;
                    }
                    else if (stArgArray[i] == "n")
                    {
                        boPhoneOn = true;
                    }
                    else if (stArgArray[i] == "f")
                    {
                        boPhoneOff = true;
                    }
                    else if (stArgArray[i] == "x")
                    {
                        boExit = true;
                    }
                }
            }

            // The helpers are built after the switches are parsed. The icon must exist before the
            // next line subscribes to its Click event, otherwise that line would throw.
            myNotifyIcon = new MyNotifyIcon();
            myRegistry = new MyRegistry();
            myRegistration = new MyRegistration();

            myNotifyIcon.Click += new EventHandler(myNotifyIcon_Click);
        }

        /// <summary>
        /// Has no cleanup of its own: the notify icon and other helpers are not disposed here, and
        /// all disposal is left to the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion

    }
}
