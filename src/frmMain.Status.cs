/*
 * Shows and switches the phone radio, Bluetooth and screen state of the main form on a Windows CE
 * device, and gates those controls behind a registration or trial check. Main lets only one window
 * with the app's title run; on load and on each activation the form reads registry settings,
 * checks the licence, and draws phone and Bluetooth state from TAPI and the Bluetooth API. TAPI
 * line messages then drive the screen on call connect and disconnect, and sounds and control
 * updates on radio changes. They are passed to the UI thread with Invoke. The shared flags
 * boLicensed, boPhoneIsOn and boMediaMode decide which controls are enabled and whether screen
 * changes happen, so the order licence check, then status display, matters.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using Microsoft.WindowsCE.Forms;
using EvveRix.MyRegistry;
using EvveRix.MyRegistration;
using EvveRix.MyNotifyIcon;
using OpenNETCF.Tapi;
using ReflectionIT.Windows.Forms;

namespace mPhoneSchedule {
	public partial class frmMain : System.Windows.Forms.Form {
		private static void Main(string[] stArgArray) {
			// Check for any other instances running...
			IntPtr handle;
			// Looks for an existing top-level window with this app's title; a zero handle means no
			// other instance is running.
			handle = mPhoneSchedule.frmMain.FindWindow(null, myAppName);
			if (handle == IntPtr.Zero) {
				try {
					// Any exception escaping the form ends the process quietly because the catch
					// below swallows it.
					Application.Run(new mPhoneSchedule.frmMain(stArgArray));
				}
				catch { }
			}
			else {
				// A second launch only brings the running instance to the front and then exits
				// without creating a form.
				frmMain.SetForegroundWindow(handle);
			}
		}

		/// <summary>
		/// Every test here compares the text form of the message, so the exact strings produced by
		/// the TAPI wrapper decide which branch runs.
		/// </summary>
		private void tapi_LineMessage(LINEMESSAGE msg) {
			if (msg.ToString() == "LINE_APPNEWCALL") {
				// A new call clears both flags, so the screen is only switched later if a
				// MEDIAMODE call-info message arrives for this call.
				boMediaMode = false;
				boPhoneIsConnected = false;
			}
			else if (msg.ToString() == "LINE_CALLINFO:MEDIAMODE") { //This is an accurate indication of when the phone status is changing to 'Connected' or 'Disconnected'
				boMediaMode = true;
			}
			// Prefix test on the first 14 characters, with a length check first so Substring
			// cannot throw on shorter messages.
			if ((msg.ToString().Length > 14) && (msg.ToString().Substring(0, 14) == "LINE_CALLSTATE")) {
				if (msg.ToString() == "LINE_CALLSTATE:CONNECTED") {
					uint myKey;
					myKey = myRegistry.OpenKey("HKLM", stAppKey);
					if (myKey != 0) {
						int myDoNotScreenOff;
						myDoNotScreenOff = myRegistry.ReadDWord(myKey, "DoNotScreenOff");
						// The screen goes off only when the DoNotScreenOff value is 0 and a
						// media-mode message has been seen for the current call.
						if ((myDoNotScreenOff == 0) && (boMediaMode == true)) {
							boPhoneIsConnected = true;
							// Invoke runs myScreenOff on the thread that owns the form, whichever
							// thread delivered the TAPI message.
							this.Invoke(new EventHandler(myScreenOff));
						}
						myRegistry.CloseKey(myKey);
					}
					// Rebuilds the TAPI instance and cellular line after a connect; the handler is
					// subscribed again to the new instance inside myInitialiseTAPI.
					myInitialiseTAPI();
				}
			}
			// The 27-character prefix check matches disconnected states that carry further text
			// after the prefix.
			if ((msg.ToString().Length > 27) && (msg.ToString().Substring(0, 27) == "LINE_CALLSTATE:DISCONNECTED")) {
				uint myKey;
				myKey = myRegistry.OpenKey("HKLM", stAppKey);
				if (myKey != 0) {
					int myDoNotScreenOff;
					myDoNotScreenOff = myRegistry.ReadDWord(myKey, "DoNotScreenOff");
					if ((myDoNotScreenOff == 0) && (boMediaMode == true)) {
						boPhoneIsConnected = false;
						try {
							// Restoring the screen is wrapped in its own try so a failed Invoke
							// does not stop the re-initialisation and phone-off steps below.
							this.Invoke(new EventHandler(myScreenOn));
						}
						catch { }
					}
					myRegistry.CloseKey(myKey);
				}
				myInitialiseTAPI();
				// A pending phone-off request is carried out only once the call has ended.
				if (boTurnPhoneOff == true) {
					myPhoneOffThread();
				}
			}
			// Equipment-state changes are radio power changes: FULL updates the controls to on and
			// plays the on sound, and MINIMUM does the reverse.
			if ((msg.ToString().Length > 29) && (msg.ToString().Substring(0, 29) == "devspec:LINE_EQUIPSTATECHANGE")) {
				if (msg.ToString() == "devspec:LINE_EQUIPSTATECHANGE:FULL") {
					this.Invoke(new EventHandler(myControlsPhoneOn));
					mySoundOn();
				}
				else if (msg.ToString() == "devspec:LINE_EQUIPSTATECHANGE:MINIMUM") {
					this.Invoke(new EventHandler(myControlsPhoneOff));
					mySoundOff();
				}
			}
		}

		private void frmMain_Load(object sender, System.EventArgs e) {
			boThreadRunning = false;

			myNotifyIcon.Add();

			// Runs before the tests below, which read inBluetoothSchedule, inNoMinimize and
			// boMinimise.
			myLoadRegistry();

			myDisplayPhoneStatus();
			
			if (inBluetoothSchedule == 1) {
				myDisplayBluetoothStatus();
			}

			if (inNoMinimize == 1) {
				myDisableMinimize();
			}
			else {
				myEnableMinimize();
			}

			if (boMinimise == true) {
				try {
					IntPtr myWindow;
					// Minimises by finding its own window through the title, the same lookup Main
					// uses.
					myWindow = FindWindow(null, myAppName);
					ShowWindow(myWindow, (int)ShowWindows.Minimize);
				}
				catch { }
			}

			// The assembly CodeBase is kept in stAppPath; the exit handler passes the same path to
			// CeRunAppAtTimeCancel.
			stAppPath = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase.ToString();
			mySetWakeUp();

			// Fills the "Off Until" time box and button from the current hour and minute spinners.
			myUpdatePhoneOffUntil();
			tbxUntil.BackColor = SystemColors.ScrollBar;
		}
		
		/// <summary>
		/// Runs on every activation, so the licence check and Bluetooth refresh repeat each time
		/// the form comes to the front; boThreadRunning keeps a nested activation from re-entering.
		/// </summary>
		private void frmMain_Activated(object sender, System.EventArgs e) {
			myInputPanel.Enabled = false;

			if (boThreadRunning == false) {
				boThreadRunning = true;
				boLicensed = false;

				myUpdateBluetoothStatus();
				
				boLicensed = false;
				string myInstall = "";
				uint myKey;
				// The Default value under this HKCR key holds the hashed install date; a missing
				// key is created so the trial date can be written into it further down.
				myKey = myRegistry.OpenKey("HKCR",	stRegKey);
				if (myKey != 0) {
					myInstall = myRegistry.ReadString(myKey, "Default");
				}
				else {
					myRegistry.CreateKey("HKCR", stRegKey);
					stDate = "";
				}
				myRegistry.CloseKey(myKey);
				myKey = myRegistry.OpenKey("HKLM", stAppKey);
				if (myKey != 0) {
					// Registration is read from the app's HKLM key; an empty value skips straight
					// to the trial check.
					stRegistration = myRegistry.ReadString(myKey, "Registration");
					myRegistry.CloseKey(myKey);
				}
				if (stRegistration != "") {
					try {
						string Result;
						Result = myRegistration.UnHash(stRegistration);
						// The unhashed registration must start with myApp, compared
						// case-insensitively over myApp's length only, so any extra trailing text
						// is accepted.
						if (string.Compare(myApp, 0, Result, 0, myApp.Length, true, System.Globalization.CultureInfo.InvariantCulture) == 0) {
							lblThisSoftwareIs.Visible = false;
							lblRegistered.Visible = false;
							lblTrialTimeRemaining.Visible = false;
							lblDays.Visible = false;
							lblRegistered.Text = "Registered";
							myDisplayPhoneStatus();
							boLicensed = true;
							// Timer is enabled only for a licensed run, both here and in the
							// valid-trial branch.
							if (Timer.Enabled == false) {
								Timer.Enabled = true;
							}
						}
						else {
							lblRegistered.Text = "Unregistered";
						}
					}
					catch {
						lblRegistered.Text = "Unregistered";
					}
				}
				if (lblRegistered.Text == "Unregistered") {
					try {
						lblThisSoftwareIs.Visible = true;
						lblRegistered.Visible = true;
						lblTrialTimeRemaining.Visible = true;
						lblDays.Visible = true;
						if (myInstall != "") {
							string UnHash;
							DateTime date1;
							DateTime date2;
							UnHash = myRegistration.UnHash(myInstall);
							// Both dates are parsed from date strings, so the difference is in
							// whole days from midnight to midnight.
							date1 = Convert.ToDateTime(UnHash);
							date2 = Convert.ToDateTime(DateTime.Today.ToShortDateString());
							TimeSpan myDays = date2.Subtract(date1);
							// Trial length is 15 days; for example, an install date 10 days ago
							// shows "5 days", and 16 days ago shows "0 days" and disables the
							// controls.
							if (myDays.Days > 15) {
								lblDays.Text = "0 days";
								myDisableControls();
								Timer.Enabled = false;
							}
							else {
								lblDays.Text = Convert.ToString(15 - myDays.Days) + " days";
								boLicensed = true;
								myDisplayPhoneStatus();
								if (Timer.Enabled == false) {
									Timer.Enabled = true;
								}
							}
						}
						else {
							// With no stored install date, today is hashed and saved as the
							// install date, which starts the trial and counts this run as
							// licensed.
							string myValue;
							myValue = DateTime.Today.ToShortDateString();
							myInstall = myRegistration.Hash(myValue);
							boLicensed = true;
							myKey = myRegistry.OpenKey("HKCR", stRegKey);
							if (myKey != 0) {
								myRegistry.WriteString(myKey, "Default", "REG_SZ", myInstall);
								myRegistry.CloseKey(myKey);
							}
						}
					}
					catch {
						lblDays.Text = "0 days";
						myDisableControls();
						boLicensed = false;
					}
				}
				
				boThreadRunning = false;

				// Start-up on and off requests are acted on here, after the licence check, only when
				// licensed and not already busy; each flag is cleared after use so it acts once.
				if ((boThreadRunning == false) && (boLicensed == true)) {
					if (boPhoneOn == true) {
						myPhoneOffUntilCancel();
						myPhoneOnThread();
						boPhoneOn = false;
					}
					else if (boPhoneOff == true) {
						myPhoneOffUntilCancel();
						myPhoneOffThread();
						boPhoneOff = false;
					}
				}
			}
		}

		private void mnuToolsExit_Click(object sender, System.EventArgs e) {
			if (myLine != null) {
				try {
					// The line is disposed before TAPI is shut down, and both are set to null so
					// nothing else uses them after exit starts.
					myLine.Dispose();
					myLine = null;
				}
				catch { }
			}
			if (myTapi != null) {
				myTapi.Shutdown();
				myTapi = null;
			}
			myNotifyIcon.Remove();
			// Cancels the timed run of this executable registered with the system for stAppPath.
			CeRunAppAtTimeCancel(stAppPath, null);
			// Application.Exit raises Closing, which would cancel it.
			this.Closing -= new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			Application.Exit();
		}

		private void mnuToolsRegistration_Click(object sender, System.EventArgs e) {
			Form myForm = new frmRegistration();
			myForm.Show();
		}

		private void mnuHelpAbout_Click(object sender, System.EventArgs e) {
			Form myForm = new frmAbout();
			myForm.Show();
		}

		private void myMinimizer(object sender, System.EventArgs e) {
			IntPtr myWindow;
			myWindow = mPhoneSchedule.frmMain.FindWindow(null, myAppName);
			mPhoneSchedule.frmMain.ShowWindow(myWindow, (int)mPhoneSchedule.ShowWindows.Minimize);
		}

		/// <summary>
		/// Always builds a fresh Tapi instance and reopens the cellular line, so the other methods
		/// call it whenever they need current line state.
		/// </summary>
		private void myInitialiseTAPI() {
			if (myTapi != null) {
				try {
					myTapi.Shutdown();
					myTapi = null;
				}
				catch { }
			}
			myTapi = new Tapi();
			try {
				myTapi.Initialize();
				// If Initialize throws, the handler is not attached and no line messages arrive
				// from this instance.
				myTapi.LineMessage += new Tapi.MessageHandler(this.tapi_LineMessage);
			}
			catch { }
			if (myLine != null) {
				try {
					myLine.Dispose();
					myLine = null;
				}
				catch { }
			}
			// Scans devices for the first one whose line name is "Cellular Line"; setting i to
			// NumDevices ends the loop after that match, and with no match myLine stays null.
			for (int i = 0; i < myTapi.NumDevices; i++) {
				try {
					LINEDEVCAPS myDevCaps;
					myTapi.GetDevCaps(i, out myDevCaps);
					if (myDevCaps.LineName == "Cellular Line") {
						LINEMEDIAMODE LineMediaModes = LINEMEDIAMODE.INTERACTIVEVOICE | LINEMEDIAMODE.DATAMODEM;
						// Opens the line for voice and data-modem media with monitor and owner
						// privileges.
						myLine = myTapi.CreateLine(i, LineMediaModes, LINECALLPRIVILEGE.MONITOR | LINECALLPRIVILEGE.OWNER);
						i = myTapi.NumDevices;
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Called through Invoke when the radio reaches FULL; it changes nothing for an unlicensed
		/// run, so the expired-trial disabled state is kept.
		/// </summary>
		private void myControlsPhoneOn(object sender, System.EventArgs e) {
			if (boLicensed == true) {
				try {
					boPhoneIsOn = true;
					lblPhoneStatus.Text = "Phone On";
					btnPhoneOn.Enabled = false;
					mnuToolsPhoneOn.Enabled = false;
					btnPhoneOff.Enabled = true;
					mnuToolsPhoneOff.Enabled = true;
					mnuToolsPhoneOffOn.Enabled = true;
					mnuToolsPhoneOffFor.Enabled = true;
					// Exit is enabled again here because myDisableControls also disables it.
					mnuToolsExit.Enabled = true;
					pictureBox1.Visible = false;
					pictureBox2.Visible = true;
				}
				catch { }
			}
		}

		/// <summary>
		/// Mirror of myControlsPhoneOn for the MINIMUM state: only Phone On is enabled and the off
		/// picture is shown.
		/// </summary>
		private void myControlsPhoneOff(object sender, System.EventArgs e) {
			if (boLicensed == true) {
				try {
					boPhoneIsOn = false;
					lblPhoneStatus.Text = "Phone Off";
					btnPhoneOn.Enabled = true;
					mnuToolsPhoneOn.Enabled = true;
					btnPhoneOff.Enabled = false;
					mnuToolsPhoneOff.Enabled = false;
					mnuToolsPhoneOffOn.Enabled = false;
					mnuToolsPhoneOffFor.Enabled = false;
					mnuToolsExit.Enabled = true;
					pictureBox1.Visible = true;
					pictureBox2.Visible = false;
				}
				catch { }
			}
		}

		/// <summary>
		/// Only the FULL equipment state counts as on; every other state, and a device with no
		/// cellular line, shows the phone as off.
		/// </summary>
		private void myDisplayPhoneStatus() {
			// Re-initialises TAPI first so myLine is the current cellular line before its state is
			// queried.
			myInitialiseTAPI();
			// Starts at 0 so a missing line, where no query is made, falls to the "Phone Off"
			// branch.
			LINEEQUIPSTATE myEquipState = 0;
			LINERADIOSUPPORT myRadioSupport;
			if (myLine != null) {
				NativeTapi.lineGetEquipmentState(myLine.hLine, out myEquipState, out myRadioSupport);
			}
			if (myEquipState.ToString() == "FULL") { 
				boPhoneIsOn = true;
				// The status label is set whether or not licensed; only the buttons and pictures
				// depend on the licence.
				lblPhoneStatus.Text = "Phone On";
				if (boLicensed == true) {
					btnPhoneOn.Enabled = false;
					mnuToolsPhoneOn.Enabled = false;
					btnPhoneOff.Enabled = true;
					mnuToolsPhoneOff.Enabled = true;
					mnuToolsPhoneOffOn.Enabled = true;
					mnuToolsPhoneOffFor.Enabled = true;
					pictureBox1.Visible = false;
					pictureBox2.Visible = true;
				}
			}
			else {
				boPhoneIsOn = false;
				lblPhoneStatus.Text = "Phone Off";
				if (boLicensed == true) {
					btnPhoneOn.Enabled = true;
					mnuToolsPhoneOn.Enabled = true;
					btnPhoneOff.Enabled = false;
					mnuToolsPhoneOff.Enabled = false;
					mnuToolsPhoneOffOn.Enabled = false;
					mnuToolsPhoneOffFor.Enabled = false;
					pictureBox1.Visible = true;
					pictureBox2.Visible = false;
				}
			}
		}

		/// <summary>
		/// Unlike myUpdateBluetoothStatus, the label here changes only when licensed, and there is
		/// no test of inBluetoothSchedule; the caller tests it.
		/// </summary>
		private void myDisplayBluetoothStatus() {
			RadioMode myMode = RadioMode.PowerOff;
			try {
				BthGetMode(ref myMode);
				if (myMode == RadioMode.Connectable) {
					if (boLicensed == true) {
						lblBluetooth.Text = "Bluetooth: On (Connectable)";
						mnuToolsBluetoothOn.Enabled = false;
						mnuToolsBluetoothOff.Enabled = true;
						mnuToolsBluetoothDiscoverable.Enabled = true;
						btnBluetoothOn.Enabled = false;
						btnBluetoothOff.Enabled = true;
						btnDiscoverable.Enabled = true;
					}
				}
				else if (myMode == RadioMode.Discoverable) {
					if (boLicensed == true) {
						lblBluetooth.Text = "Bluetooth: Discoverable";
						mnuToolsBluetoothOn.Enabled = true;
						mnuToolsBluetoothOff.Enabled = true;
						mnuToolsBluetoothDiscoverable.Enabled = false;
						btnBluetoothOn.Enabled = true;
						btnBluetoothOff.Enabled = true;
						btnDiscoverable.Enabled = false;
					}
				}
				else if (myMode == RadioMode.PowerOff) {
					if (boLicensed == true) {
						lblBluetooth.Text = "Bluetooth: Off";
						mnuToolsBluetoothOn.Enabled = true;
						mnuToolsBluetoothOff.Enabled = false;
						mnuToolsBluetoothDiscoverable.Enabled = true;
						btnBluetoothOn.Enabled = true;
						btnBluetoothOff.Enabled = false;
						btnDiscoverable.Enabled = true;
					}
				}
				else {
					if (boLicensed == true) {
						lblBluetooth.Text = "";
						mnuToolsBluetoothOn.Enabled = false;
						mnuToolsBluetoothOff.Enabled = false;
						mnuToolsBluetoothDiscoverable.Enabled = false;
						btnBluetoothOn.Enabled = false;
						btnBluetoothOff.Enabled = false;
						btnDiscoverable.Enabled = false;
					}
				}
			}
			catch {
				mnuToolsBluetoothOn.Enabled = true;
				mnuToolsBluetoothOff.Enabled = true;
				mnuToolsBluetoothDiscoverable.Enabled = true;
				btnBluetoothOn.Enabled = true;
				btnBluetoothOff.Enabled = true;
				btnDiscoverable.Enabled = true;
			}
		}

		/// <summary>
		/// Same mode-to-controls mapping as myDisplayBluetoothStatus, but the label always follows
		/// the radio mode and only the enabled state needs a licence.
		/// </summary>
		private void myUpdateBluetoothStatus() {
			if (inBluetoothSchedule == 1) {
				RadioMode myMode = RadioMode.PowerOff;
				try {
					BthGetMode(ref myMode);
					if (myMode == RadioMode.Connectable) {
						lblBluetooth.Text = "Bluetooth: On (Connectable)";
						if (boLicensed == true) {
							mnuToolsBluetoothOn.Enabled = false;
							mnuToolsBluetoothOff.Enabled = true;
							mnuToolsBluetoothDiscoverable.Enabled = true;
							btnBluetoothOn.Enabled = false;
							btnBluetoothOff.Enabled = true;
							btnDiscoverable.Enabled = true;
						}
					}
					else if (myMode == RadioMode.Discoverable) {
						lblBluetooth.Text = "Bluetooth: Discoverable";
						if (boLicensed == true) {
							mnuToolsBluetoothOn.Enabled = true;
							mnuToolsBluetoothOff.Enabled = true;
							mnuToolsBluetoothDiscoverable.Enabled = false;
							btnBluetoothOn.Enabled = true;
							btnBluetoothOff.Enabled = true;
							btnDiscoverable.Enabled = false;
						}
					}
					else if (myMode == RadioMode.PowerOff) {
						lblBluetooth.Text = "Bluetooth: Off";
						if (boLicensed == true) {
							mnuToolsBluetoothOn.Enabled = true;
							mnuToolsBluetoothOff.Enabled = false;
							mnuToolsBluetoothDiscoverable.Enabled = true;
							btnBluetoothOn.Enabled = true;
							btnBluetoothOff.Enabled = false;
							btnDiscoverable.Enabled = true;
						}
					}
					else {
						lblBluetooth.Text = "";
						if (boLicensed == true) {
							mnuToolsBluetoothOn.Enabled = false;
							mnuToolsBluetoothOff.Enabled = false;
							mnuToolsBluetoothDiscoverable.Enabled = false;
							btnBluetoothOn.Enabled = false;
							btnBluetoothOff.Enabled = false;
							btnDiscoverable.Enabled = false;
						}
					}
				}
				catch {
					mnuToolsBluetoothOn.Enabled = true;
					mnuToolsBluetoothOff.Enabled = true;
					mnuToolsBluetoothDiscoverable.Enabled = true;
					btnBluetoothOn.Enabled = true;
					btnBluetoothOff.Enabled = true;
					btnDiscoverable.Enabled = true;
				}
			}
			else {
				lblBluetooth.Text = "";
				mnuToolsBluetoothOn.Enabled = true;
				mnuToolsBluetoothOff.Enabled = true;
				mnuToolsBluetoothDiscoverable.Enabled = true;
				btnBluetoothOn.Enabled = true;
				btnBluetoothOff.Enabled = true;
				btnDiscoverable.Enabled = true;
			}
		}
		
		/// <summary>
		/// Wraps the ten-argument CreateProcess overload with no security attributes, flags,
		/// environment or working directory, and a zero-filled 128-byte startup block.
		/// </summary>
		public static bool CreateProcess(string ExeName, string CmdLine, ProcessInfo pi) {
			byte[] si;
			si = new byte[128];
			if (pi == null) {
				pi = new ProcessInfo();
			}
			int ret = CreateProcess(ExeName, CmdLine, 
				IntPtr.Zero, IntPtr.Zero,
				0, 0,
				IntPtr.Zero, IntPtr.Zero,
				si,
				pi);
			// Non-zero from the native call means the process was started.
			return (ret != 0);
		}

		private void myNotifyIcon_Click(object sender, System.EventArgs e) {
			try {
				// Makes the form visible before bringing its window to the front.
				this.Visible = true;
				IntPtr myWindow;
				myWindow = mPhoneSchedule.frmMain.FindWindow(null, myAppName);
				mPhoneSchedule.frmMain.SetForegroundWindow(myWindow);
			}
			catch { }
		}

		private void myScreenOn(object sender, System.EventArgs e) {
			try {
				// A DC for the whole screen is used so the display power escape reaches the
				// display driver.
				IntPtr hDC = GetDC(IntPtr.Zero);
				int iEscapeCode = QUERYESCSUPPORT;
				//System.Runtime.InteropServices.Marshal.SizeOf(iEscapeCode) returns the marshalled size in bytes of the specified int object.
				if (ExtEscape(hDC, QUERYESCSUPPORT, System.Runtime.InteropServices.Marshal.SizeOf(iEscapeCode), ref iEscapeCode, 0, IntPtr.Zero) != IntPtr.Zero)
				{
					//DeviceDispatchState.FullPower=1 ———> Device is on and functioning normally.
					//DisplayControlOption.SwitchOn=1 ———> Override and turn on device's LCD or other display.
					//DeviceIdleAlgorithm.UseDefault=0 ———> Allow device driver to choose best idle algorithm.
					int[] iInputBuffer	= new int[3];
					// With a 4-byte int this is 3 * 4 = 12, the byte size of the three-value
					// buffer that is also passed as the input length.
					iInputBuffer[0]		= 3*System.Runtime.InteropServices.Marshal.SizeOf(typeof(int)); //Size in bytes of buffer
					iInputBuffer[1]		= 1;		//FullPower (1) <= DisplayControlOption.SetMinFullPower <= DisplayStandby(2) 
					iInputBuffer[2]		= (int)VIDEO_POWER_STATE.VideoPowerOn;		//SwitchOn (1) <= DisplayControlOption.SetMinFullPower <= SwitchOff(4) 
					// The power request is sent only when the support query above returns
					// non-zero; otherwise the screen is left as it is.
					ExtEscape(hDC, SETPOWERMANAGEMENT, iInputBuffer[0], iInputBuffer, 0, IntPtr.Zero);
				}
				// The screen DC is released whether or not the escape was supported.
				ReleaseDC(IntPtr.Zero, hDC);
			}
			catch { }
		}

		/// <summary>
		/// Same sequence as myScreenOn except the third buffer value is VideoPowerOff rather than
		/// VideoPowerOn.
		/// </summary>
		private void myScreenOff(object sender, System.EventArgs e) {
			try {
			IntPtr hDC = GetDC(IntPtr.Zero);
			int iEscapeCode = QUERYESCSUPPORT;
			//System.Runtime.InteropServices.Marshal.SizeOf(iEscapeCode) returns the marshalled size in bytes of the specified int object.
			if (ExtEscape(hDC, QUERYESCSUPPORT, System.Runtime.InteropServices.Marshal.SizeOf(iEscapeCode), ref iEscapeCode, 0, IntPtr.Zero) != IntPtr.Zero)
			{
				//DeviceDispatchState.FullPower=1 ———> Device is on and functioning normally.
				//DisplayControlOption.SwitchOn=1 ———> Override and turn on device's LCD or other display.
				//DeviceIdleAlgorithm.UseDefault=0 ———> Allow device driver to choose best idle algorithm.
				int[] iInputBuffer	= new int[3];
				iInputBuffer[0]		= 3*System.Runtime.InteropServices.Marshal.SizeOf(typeof(int)); //Size in bytes of buffer
				iInputBuffer[1]		= 1;		//FullPower (1) <= DisplayControlOption.SetMinFullPower <= DisplayStandby(2) 
				iInputBuffer[2]		= (int)VIDEO_POWER_STATE.VideoPowerOff;		//SwitchOn (1) <= DisplayControlOption.SetMinFullPower <= SwitchOff(4) 
				// Same buffer layout as myScreenOn; only the third value differs.
				ExtEscape(hDC, SETPOWERMANAGEMENT, iInputBuffer[0], iInputBuffer, 0, IntPtr.Zero);
				}
				ReleaseDC(IntPtr.Zero, hDC);
			}
			catch { }
		}

		private void mySoundOn() {
			uint myKey;
			myKey = myRegistry.OpenKey("HKLM", stAppKey);
			if (myKey != 0) {
				int myAudio;
				// A DisableAudio value of 0 means sounds are played.
				myAudio = myRegistry.ReadDWord(myKey, "DisableAudio");
				if (myAudio == 0) {
					try {
						string ApplicationPath;
						ApplicationPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
						// The wave file is loaded from the directory of the running assembly.
						ApplicationPath = ApplicationPath + "\\" + "phoneon.wav";
						Sound mySound = new Sound(ApplicationPath);
						mySound.Play();
						ApplicationPath = null;
						mySound = null;
					}
					catch { }
				}
				// The key is closed even if playing the sound threw, since that exception is
				// caught inside.
				myRegistry.CloseKey(myKey);
			}
		}

		private void mySoundOff() {
			uint myKey;
			myKey = myRegistry.OpenKey("HKLM", stAppKey);
			if (myKey != 0) {
				// Here the try also covers reading DisableAudio, so a failed read skips the sound
				// but still closes the key.
				try {
					int myAudio;
					myAudio = myRegistry.ReadDWord(myKey, "DisableAudio");
					if (myAudio == 0) {
						string ApplicationPath;
						ApplicationPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase); 
						ApplicationPath = ApplicationPath + "\\" + "phoneoff.wav";
						Sound mySound = new Sound(ApplicationPath);
						mySound.Play();
						ApplicationPath = null;
						mySound = null;
					}
				}
				catch { }
				myRegistry.CloseKey(myKey);
			}
		}

		/// <summary>
		/// Used for an expired or failed trial check; it also disables Exit, which
		/// myControlsPhoneOn and myControlsPhoneOff re-enable.
		/// </summary>
		private void myDisableControls() {
			mnuToolsPhoneOn.Enabled = false;
			mnuToolsPhoneOff.Enabled = false;
			mnuToolsPhoneOffOn.Enabled = false;
			mnuToolsPhoneOffFor.Enabled = false;
			mnuToolsBluetoothOn.Enabled = false;
			mnuToolsBluetoothOff.Enabled = false;
			mnuToolsBluetoothDiscoverable.Enabled = false;
			btnPhoneOn.Enabled = false;
			btnPhoneOff.Enabled = false;
			btnPhoneOffUntil.Enabled = false;
			btnBluetoothOn.Enabled = false;
			btnBluetoothOff.Enabled = false;
			btnDiscoverable.Enabled = false;
			mnuToolsExit.Enabled = false;
		}

		private void myUpdatePhoneOffUntil() {
			// Adds the hours and minutes from the spinners to now; for example 22:30 plus 1 h 45
			// min gives 00:15 on the next day.
			DateTime myDate = DateTime.Now.AddMinutes(Convert.ToDouble((numForHours.Value * 60) + numForMins.Value));
			int myHours = DateTime.Now.Hour;
			int myMinutes = DateTime.Now.Minute;
			int myTotals = (myHours * 60) + myMinutes;
			int newHours = myDate.Hour;
			int newMinutes = myDate.Minute;
			// Only hour and minute are compared, so a target past midnight gives a smaller total;
			// in the example 15 is not greater than 1350, so the button is disabled.
			int newTotals = (newHours * 60) + newMinutes;
			ReflectionIT.Time myTime = new ReflectionIT.Time(newHours, newMinutes);
			tbxUntil.Time = myTime;
			string myMins;
			myMins = newMinutes.ToString();
			// Pads to two digits, so 7 becomes "07" and the button reads like "Off Until 09:05".
			if (myMins.Length < 2) {
				myMins = "0" + myMins;
			}
			string myHrs;
			myHrs = newHours.ToString();
			if (myHrs.Length < 2) {
				myHrs = "0" + myHrs;
			}
			btnPhoneOffUntil.Text = "Off Until " + myHrs + ":" + myMins;
			// The button is enabled only for a later time today and a licensed run, and disabled
			// for a same or earlier time.
			if (newTotals > myTotals) {
				if (boLicensed == true) {
					btnPhoneOffUntil.Enabled = true;
				}
			}
			else {
				btnPhoneOffUntil.Enabled = false;
			}
		}

		/// <summary>
		/// Works out the spinner values from the time chosen in tbxUntil; for example now 09:20
		/// (560) and until 11:05 (665) gives 105 minutes, that is 1 hour and 45 minutes.
		/// </summary>
		private void myUpdatePhoneOffFor() {
			int myHours = DateTime.Now.Hour;
			int myMinutes = DateTime.Now.Minute;
			int myTotals = (myHours * 60) + myMinutes;
			int myNewHrs = tbxUntil.Time.Hours;
			int myNewMins = tbxUntil.Time.Minutes;
			int myNewTotals = (myNewHrs * 60) + myNewMins;
			if (myNewTotals > myTotals) {
				int myNewHours = (myNewTotals - myTotals) / 60;
				int myNewMinutes = myNewTotals - myTotals - (myNewHours * 60);
				numForMins.Value = myNewMinutes;
				numForHours.Value = myNewHours;
			}
			else {
				// A time that is not later than now resets both spinners to zero rather than going
				// on into the next day.
				numForMins.Value = 0;
				numForHours.Value = 0;
			}
			string myMins;
			myMins = myNewMins.ToString();
			if (myMins.Length < 2) {
				myMins = "0" + myMins;
			}
			string myHrs;
			myHrs = myNewHrs.ToString();
			if (myHrs.Length < 2) {
				myHrs = "0" + myHrs;
			}
			// The label shows the chosen time even when it has passed; the button is then disabled
			// below.
			btnPhoneOffUntil.Text = "Off Until " + myHrs + ":" + myMins;
			if (myNewTotals > myTotals) {
				if (boLicensed == true) {
					btnPhoneOffUntil.Enabled = true;
				}
			}
			else {
				btnPhoneOffUntil.Enabled = false;
			}
		}
	}
}
