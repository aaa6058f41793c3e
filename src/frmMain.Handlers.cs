/*
 * Event handlers for the main form's menus, buttons, radio buttons, checkboxes and PIN box, plus
 * the P/Invoke structs and enums the form uses. Phone power actions go to other frmMain methods
 * only while boThreadRunning is false and boLicensed is true; timed actions pass a minute count to
 * myPhoneOffXMins. Each settings handler opens the application key under HKLM at stAppKey, writes
 * a one-character flag, mirrors some flags into fields such as inFree, and then closes the key. If
 * OpenKey returns 0, nothing is written and any mirrored field keeps its old value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceProcess;
using EvveRix.MyRegistry;
using EvveRix.MyRegistration;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;

namespace mPhoneSchedule
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        #region Menu Tools Clicks
        /// <summary>
        /// myPhoneOffUntilCancel runs before the thread starts, so every start path clears any
        /// pending "off until" request first.
        /// </summary>
        private void mnuToolsPhoneOff_Click(object sender, EventArgs e)
        {
            if (!boThreadRunning && boLicensed)
            {
                myPhoneOffUntilCancel();
                myPhoneOffThread();
            }
        }

        /// <summary>
        /// Same guard and cancel order as the plain phone-off item, but it starts the off-then-on
        /// thread.
        /// </summary>
        private void mnuToolsPhoneOffOn_Click(object sender, EventArgs e)
        {
            if (!boThreadRunning && boLicensed)
            {
                myPhoneOffUntilCancel();
                myPhoneOffOnThread();
            }
        }

        /// <summary>
        /// The fixed-duration items differ only in the minute count they pass. None of them call
        /// myPhoneOffUntilCancel themselves.
        /// </summary>
        private void mnuToolsPhoneOff5Mins_Click(object sender, EventArgs e)
        {
            if (!boThreadRunning && boLicensed)
            {
                myPhoneOffXMins(5);
            }
        }

        private void mnuToolsPhoneOff10Mins_Click(object sender, EventArgs e)
        {
            if (!boThreadRunning && boLicensed)
            {
                myPhoneOffXMins(10);
            }
        }

        private void mnuToolsPhoneOff15Mins_Click(object sender, EventArgs e)
        {
            if (!boThreadRunning && boLicensed)
            {
                myPhoneOffXMins(15);
            }
        }

        private void mnuToolsPhoneOff30Mins_Click(object sender, EventArgs e)
        {
            if (!boThreadRunning && boLicensed)
            {
                myPhoneOffXMins(30);
            }
        }

        private void mnuToolsPhoneOff45Mins_Click(object sender, EventArgs e)
        {
            if (!boThreadRunning && boLicensed)
            {
                myPhoneOffXMins(45);
            }
        }

        private void mnuToolsPhoneOff60Mins_Click(object sender, EventArgs e)
        {
            if (!boThreadRunning && boLicensed)
            {
                myPhoneOffXMins(60);
            }
        }

        /// <summary>
        /// Index 2 is the third tab, which holds the detailed phone-off controls.
        /// </summary>
        private void mnuToolsPhoneOffMore_Click(object sender, EventArgs e)
        {
            tabControl1.SelectedIndex = 2;
        }
        #endregion

        #region PInvoke Structures
        /// <summary>
        /// Sequential layout with eight 16-bit fields in this order matches the Win32 SYSTEMTIME
        /// layout, so field order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SystemTime
        {
            public UInt16 wYear;
            public UInt16 wMonth;
            public UInt16 wDayOfWeek;
            public UInt16 wDay;
            public UInt16 wHour;
            public UInt16 wMinute;
            public UInt16 wSecond;
            public UInt16 wMilliseconds;
        }

        /// <summary>
        /// Only the first member is set, so the rest follow implicitly: StandBy is 2, Suspend is 3
        /// and Off is 4.
        /// </summary>
        private enum VIDEO_POWER_STATE
        {
            VideoPowerOn = 1,
            VideoPowerStandBy,
            VideoPowerSuspend,
            VideoPowerOff
        }

        /// <summary>
        /// Declared as a class rather than a struct, so P/Invoke passes it by reference and native
        /// code can fill in the process and thread handles and IDs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ProcessInfo
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public Int32 ProcessId;
            public Int32 ThreadId;
        }
        #endregion

        #region Radio Buttons
        /// <summary>
        /// The "for" and "until" inputs are mutually exclusive. Checking "for" enables the hour and
        /// minute spinners and greys the until box with the scroll-bar colour. Because both radio
        /// handlers fire on a switch, both must leave the controls in the same state.
        /// </summary>
        private void radFor_CheckedChanged(object sender, EventArgs e)
        {
            if (radFor.Checked)
            {
                numForMins.Enabled = true;
                numForHours.Enabled = true;
                lblMins.Enabled = true;
                lblHours.Enabled = true;
                tbxUntil.Enabled = false;
                tbxUntil.BackColor = SystemColors.ScrollBar;
            }
            else
            {
                numForMins.Enabled = false;
                numForHours.Enabled = false;
                lblMins.Enabled = false;
                lblHours.Enabled = false;
                tbxUntil.Enabled = true;
                tbxUntil.BackColor = SystemColors.Window;
            }
        }

        /// <summary>
        /// Mirror of radFor_CheckedChanged, so either handler alone sets the control states
        /// correctly.
        /// </summary>
        private void radUntil_CheckedChanged(object sender, EventArgs e)
        {
            if (radUntil.Checked)
            {
                numForMins.Enabled = false;
                numForHours.Enabled = false;
                lblMins.Enabled = false;
                lblHours.Enabled = false;
                tbxUntil.Enabled = true;
                tbxUntil.BackColor = SystemColors.Window;
            }
            else
            {
                numForMins.Enabled = true;
                numForHours.Enabled = true;
                lblMins.Enabled = true;
                lblHours.Enabled = true;
                tbxUntil.Enabled = false;
                tbxUntil.BackColor = SystemColors.ScrollBar;
            }
        }
        #endregion

        #region Until Time Box
        /// <summary>
        /// Only the active input drives a recompute: an until-time change updates the "for" values
        /// only while "until" mode is selected.
        /// </summary>
        private void tbxUntil_TimeChanged(object sender, EventArgs e)
        {
            if (radUntil.Checked)
            {
                myUpdatePhoneOffFor();
            }
        }
        #endregion

        #region Phone Off Menu Click
        /// <summary>
        /// Longer fixed durations, with the same guard as the other menu items.
        /// </summary>
        private void mnuToolsPhoneOff120Mins_Click(object sender, EventArgs e)
        {
            if (!boThreadRunning && boLicensed)
            {
                myPhoneOffXMins(120);
            }
        }

        private void mnuToolsPhoneOff180Mins_Click(object sender, EventArgs e)
        {
            if (!boThreadRunning && boLicensed)
            {
                myPhoneOffXMins(180);
            }
        }

        /// <summary>
        /// An hour or minute change recomputes the until time only while "for" mode is selected.
        /// </summary>
        private void numForHours_ValueChanged(object sender, EventArgs e)
        {
            if (radFor.Checked)
            {
                myUpdatePhoneOffUntil();
            }
        }

        private void numForMins_ValueChanged(object sender, EventArgs e)
        {
            if (radFor.Checked)
            {
                myUpdatePhoneOffUntil();
            }
        }
        #endregion

        #region Phone Off Until/On Button Click
        /// <summary>
        /// Same guard and cancel-then-start order as the Tools menu phone-off item.
        /// </summary>
        private void btnPhoneOff_Click(object sender, EventArgs e)
        {
            if (!boThreadRunning && boLicensed)
            {
                myPhoneOffUntilCancel();
                myPhoneOffThread();
            }
        }

        /// <summary>
        /// Cancels any pending "off until" request before starting the phone-on thread.
        /// </summary>
        private void btnPhoneOn_Click(object sender, EventArgs e)
        {
            if (!boThreadRunning && boLicensed)
            {
                myPhoneOffUntilCancel();
                myPhoneOnThread();
            }
        }

        /// <summary>
        /// Uses whole minutes only, because seconds from both the picker and the clock are dropped.
        /// </summary>
        private void btnPhoneOffUntil_Click(object sender, EventArgs e)
        {
            int inUntilHours = tbxUntil.Time.Hours;
            int inUntilMins = tbxUntil.Time.Minutes;
            int inUntil = (inUntilHours * 60) + inUntilMins;
            int inHours = DateTime.Now.Hour;
            int inMins = DateTime.Now.Minute;
            int inNow = (inHours * 60) + inMins;
            // Both times are minutes since midnight. For example, until 17:30 gives 1050 and now
            // 16:45 gives 1005, so inFor is 45. An until time earlier than now gives a negative
            // count, and that value is passed on unchanged.
            int inFor = inUntil - inNow;
            myPhoneOffXMins(inFor);
        }

        private void btnBluetoothOn_Click(object sender, EventArgs e)
        {
            myBluetoothConnectable();
        }

        private void btnBluetoothOff_Click(object sender, EventArgs e)
        {
            myBluetoothOff();
        }

        /// <summary>
        /// Saves the Bluetooth schedule flag and switches the form between scheduled and manual
        /// Bluetooth control. Nothing changes if the key cannot be opened.
        /// </summary>
        private void chkBluetoothScheduleOn_CheckStateChanged(object sender, EventArgs e)
        {
            uint inRKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (inRKey != 0)
            {
                if (chkBluetoothScheduleOn.Checked)
                {
                    inBluetoothSchedule = 1;
                    radBluetoothOn.Enabled = true;
                    radBluetoothDiscoverable.Enabled = true;
                    // The flag is passed as a one-character string whose character code is the
                    // value (1 here), tagged REG_DWORD for myRegistry.WriteString. The other
                    // checkbox handlers use the same pattern.
                    string stValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(inRKey, "BluetoothSchedule", "REG_DWORD", stValue);
                    myDisplayBluetoothStatus();
                }
                else
                {
                    inBluetoothSchedule = 0;
                    radBluetoothOn.Enabled = false;
                    radBluetoothDiscoverable.Enabled = false;
                    string stValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(inRKey, "BluetoothSchedule", "REG_DWORD", stValue);
                    // With the schedule off, the status label is cleared and every manual
                    // Bluetooth menu item and button is re-enabled, whatever state they were left
                    // in.
                    lblBluetooth.Text = "";
                    mnuToolsBluetoothOn.Enabled = true;
                    mnuToolsBluetoothOff.Enabled = true;
                    mnuToolsBluetoothDiscoverable.Enabled = true;
                    btnBluetoothOn.Enabled = true;
                    btnBluetoothOff.Enabled = true;
                    btnDiscoverable.Enabled = true;
                }
                myRegistry.CloseKey(inRKey);
            }
        }
        #endregion

        #region Bluetooth Mode Change
        /// <summary>
        /// The integer values are what gets written to the BluetoothMode registry value.
        /// </summary>
        public enum RadioMode : int
        {
            PowerOff = 0,
            Connectable = 1,
            Discoverable = 2
        }

        /// <summary>
        /// The two Bluetooth radio buttons share this handler's logic. Checked writes Connectable
        /// (1), and unchecked writes Discoverable (2). The key is closed inside each branch and
        /// only when it was opened.
        /// </summary>
        private void radBluetoothOn_CheckedChanged(object sender, EventArgs e)
        {
            uint inRKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (radBluetoothOn.Checked)
            {
                if (inRKey != 0)
                {
                    string stValue = System.Convert.ToString(System.Convert.ToChar((int)RadioMode.Connectable));
                    myRegistry.WriteString(inRKey, "BluetoothMode", "REG_DWORD", stValue);
                    myRegistry.CloseKey(inRKey);
                }
            }
            else
            {
                if (inRKey != 0)
                {
                    string stValue = System.Convert.ToString(System.Convert.ToChar((int)RadioMode.Discoverable));
                    myRegistry.WriteString(inRKey, "BluetoothMode", "REG_DWORD", stValue);
                    myRegistry.CloseKey(inRKey);
                }
            }
        }

        private void radBluetoothDiscoverable_CheckedChanged(object sender, EventArgs e)
        {
            // The sender and args are not read, so passing nulls is enough. The outcome depends
            // only on radBluetoothOn.Checked.
            radBluetoothOn_CheckedChanged(null, null);
        }
        #endregion

        #region bluetooth Tool Strip Menu Items
        /// <summary>
        /// Index 3 is the Bluetooth tab.
        /// </summary>
        private void mnuToolsBluetoothMore_Click(object sender, EventArgs e)
        {
            tabControl1.SelectedIndex = 3;
        }

        private void mnuToolsBluetoothOn_Click(object sender, EventArgs e)
        {
            myBluetoothConnectable();
        }

        private void mnuToolsBluetoothOff_Click(object sender, EventArgs e)
        {
            myBluetoothOff();
        }

        private void mnuToolsBluetoothDiscoverable_Click(object sender, EventArgs e)
        {
            myBluetoothDiscoverable();
        }

        private void btnDiscoverable_Click(object sender, EventArgs e)
        {
            myBluetoothDiscoverable();
        }

        /// <summary>
        /// Starts the help viewer at the help page's main-contents anchor. The proc object is
        /// passed for the call to fill in.
        /// </summary>
        private void mnuHelpIndex_Click(object sender, EventArgs e)
        {
            ProcessInfo proc = new ProcessInfo();
            CreateProcess("\\windows\\peghelp.exe", "\\windows\\phoneschedule.htm#main_contents", proc);
        }
        #endregion

        #region Checkbox Changes (System and UI)
        /// <summary>
        /// Stores the Free flag and keeps inFree in step with it (checked is 1).
        /// </summary>
        private void chkFree_CheckStateChanged(object sender, EventArgs e)
        {
            uint inRKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (inRKey != 0)
            {
                if (chkFree.Checked)
                {
                    inFree = 1;
                    string stValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(inRKey, "Free", "REG_DWORD", stValue);
                }
                else
                {
                    inFree = 0;
                    string stValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(inRKey, "Free", "REG_DWORD", stValue);
                }
                myRegistry.CloseKey(inRKey);
            }
        }

        /// <summary>
        /// The stored value is inverted: a checked box writes DoNotScreenOff as 0, and an unchecked
        /// box writes 1.
        /// </summary>
        private void chkScreenOff_CheckStateChanged(object sender, EventArgs e)
        {
            uint inRKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (inRKey != 0)
            {
                if (chkScreenOff.Checked)
                {
                    string stValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(inRKey, "DoNotScreenOff", "REG_DWORD", stValue);
                }
                else
                {
                    string stValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(inRKey, "DoNotScreenOff", "REG_DWORD", stValue);
                }
                myRegistry.CloseKey(inRKey);
            }
        }

        /// <summary>
        /// Checked stores Tentative as 1 and mirrors it in inTentative.
        /// </summary>
        private void chkTentative_CheckStateChanged(object sender, EventArgs e)
        {
            uint inRKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (inRKey != 0)
            {
                if (chkTentative.Checked)
                {
                    inTentative = 1;
                    string stValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(inRKey, "Tentative", "REG_DWORD", stValue);
                }
                else
                {
                    inTentative = 0;
                    string stValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(inRKey, "Tentative", "REG_DWORD", stValue);
                }
                myRegistry.CloseKey(inRKey);
            }
        }

        /// <summary>
        /// Inverted like DoNotScreenOff: checked sets inDoNotBusy and DoNotBusy to 0.
        /// </summary>
        private void chkBusy_CheckStateChanged(object sender, EventArgs e)
        {
            uint inRKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (inRKey != 0)
            {
                if (chkBusy.Checked)
                {
                    inDoNotBusy = 0;
                    string stValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(inRKey, "DoNotBusy", "REG_DWORD", stValue);
                }
                else
                {
                    inDoNotBusy = 1;
                    string stValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(inRKey, "DoNotBusy", "REG_DWORD", stValue);
                }
                myRegistry.CloseKey(inRKey);
            }
        }

        /// <summary>
        /// Checked stores OutOfOffice as 1 and mirrors it in inOutOfOffice.
        /// </summary>
        private void chkOutOfOffice_CheckStateChanged(object sender, EventArgs e)
        {
            uint inRKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (inRKey != 0)
            {
                if (chkOutOfOffice.Checked)
                {
                    inOutOfOffice = 1;
                    string stValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(inRKey, "OutOfOffice", "REG_DWORD", stValue);
                }
                else
                {
                    inOutOfOffice = 0;
                    string stValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(inRKey, "OutOfOffice", "REG_DWORD", stValue);
                }
                myRegistry.CloseKey(inRKey);
            }
        }

        /// <summary>
        /// Written to the registry only, with no field mirror (checked is 1).
        /// </summary>
        private void chkDisableAudio_CheckStateChanged(object sender, EventArgs e)
        {
            uint inRKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (inRKey != 0)
            {
                if (chkDisableAudio.Checked)
                {
                    string stValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(inRKey, "DisableAudio", "REG_DWORD", stValue);
                }
                else
                {
                    string stValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(inRKey, "DisableAudio", "REG_DWORD", stValue);
                }
                myRegistry.CloseKey(inRKey);
            }
        }

        /// <summary>
        /// Written to the registry only (checked is 1).
        /// </summary>
        private void chkAllowClose_CheckStateChanged(object sender, EventArgs e)
        {
            uint inRKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (inRKey != 0)
            {
                if (chkAllowClose.Checked)
                {
                    string stValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(inRKey, "AllowClose", "REG_DWORD", stValue);
                }
                else
                {
                    string stValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(inRKey, "AllowClose", "REG_DWORD", stValue);
                }
                myRegistry.CloseKey(inRKey);
            }
        }

        /// <summary>
        /// Inverted: checked writes NoMinimize as 0, and unchecked writes 1.
        /// </summary>
        private void chkMinimize_CheckStateChanged(object sender, EventArgs e)
        {
            uint inRKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (inRKey != 0)
            {
                if (chkMinimize.Checked)
                {
                    string stValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(inRKey, "NoMinimize", "REG_DWORD", stValue);
                }
                else
                {
                    string stValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(inRKey, "NoMinimize", "REG_DWORD", stValue);
                }
                myRegistry.CloseKey(inRKey);
            }
        }
        #endregion

        /// <summary>
        /// Index 1 is the schedule tab.
        /// </summary>
        private void mnuToolsPhoneSchedule_Click(object sender, EventArgs e)
        {
            tabControl1.SelectedIndex = 1;
        }

        /// <summary>
        /// Runs on every text change, so each partial entry, including an empty box, is hashed and
        /// saved. Only the hash from myRegistration.Hash is stored as REG_SZ, never the typed PIN.
        /// </summary>
        private void txtPIN_TextChanged(object sender, EventArgs e)
        {
            uint inRKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (inRKey != 0)
            {
                string stPIN = txtPIN.Text;
                string stPINHash = myRegistration.Hash(stPIN);
                myRegistry.WriteString(inRKey, "PIN", "REG_SZ", stPINHash);
                myRegistry.CloseKey(inRKey);
            }
        }

        /// <summary>
        /// Enables myInputPanel when the PIN box gets focus, so the PIN can be entered.
        /// </summary>
        private void txtPIN_GotFocus(object sender, EventArgs e)
        {
            myInputPanel.Enabled = true;
        }
    }
}
