/*
 * Runs end-to-end tests that drive the main window through the Phone harness: each test starts the
 * window, clicks menus or sets controls, then checks label texts, the radio state read back
 * through TAPI, stored settings and the device call log. ThisMinute holds a test until its times
 * can't slip into the next minute or day, and Radio gives the live state the checks compare
 * against. Tests that change shared state, such as line names or the log, restore or empty it
 * first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using OpenNETCF.Tapi;
using ReflectionIT;
using ReflectionIT.Windows.Forms;
using Xunit;

namespace mPhoneSchedule.Tests
{
    /// <summary>
    /// One test for each thing the program does, through the main window as the user drives it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Today's "HH:mm" in the current minute, away from the minute's edge and, for tests whose
        /// times must stay within today, from midnight.
        /// </summary>
        public static Time ThisMinute(bool boAwayFromMidnight = false)
        {
            // Waits in one-second steps while 50 or more seconds of the minute have gone, or, with
            // the flag, while now plus five minutes is another date or the clock reads before
            // 00:05; so 12:34:52 waits until 12:35:00, and with the flag 23:55:00 to 00:04:59 all
            // wait until 00:05.
            while (DateTime.Now.Second >= 50 || (boAwayFromMidnight && (DateTime.Now.AddMinutes(5).Date != DateTime.Today || DateTime.Now.Hour * 60 + DateTime.Now.Minute < 5)))
            {
                Thread.Sleep(1000);
            }
            // Hour and minute come from two reads of the clock, which agree because the loop left
            // at least ten seconds in the minute.
            return new Time(DateTime.Now.Hour, DateTime.Now.Minute);
        }

        public static LINEEQUIPSTATE Radio()
        {
            LINEEQUIPSTATE myState;
            LINERADIOSUPPORT mySupport;
            // Passes a zero line handle and drops the radio-support output; only the equipment
            // state is compared.
            NativeTapi.lineGetEquipmentState(IntPtr.Zero, out myState, out mySupport);
            return myState;
        }

        [Fact]
        public void StatusShowsTheRadioState()
        {
            using (Phone myPhone = new Phone())
            {
                // The radio is set to minimum before Start, so the status label is read from a
                // known off state.
                NativeTapi.lineSetEquipmentState(IntPtr.Zero, LINEEQUIPSTATE.MINIMUM);
                myPhone.Start();
                Assert.Equal("Phone Off", myPhone.Text("lblPhoneStatus"));
                Assert.Equal(6, myPhone.Get<TabControl>("tabControl1").TabPages.Count);
            }
            // The line names are swapped for one IrDA line and put back in finally, so a failed
            // assertion can't leave later tests with the wrong list.
            string[] stLines = Tapi.LineNames;
            Tapi.LineNames = new string[] { "IrDA Line" };
            try
            {
                using (Phone myPhone = new Phone().Start())
                {
                    Assert.Equal("Phone Off", myPhone.Text("lblPhoneStatus"));
                    // With only that line present, Phone On and going idle must finish without an
                    // exception; nothing more is asserted.
                    myPhone.Get<Button>("btnPhoneOn").PerformClick();
                    myPhone.Idle();
                }
            }
            finally
            {
                Tapi.LineNames = stLines;
            }
        }

        [Fact]
        public void SecondStartBringsTheFirstForwardAndEnds()
        {
            using (Phone myPhone = new Phone().Start())
            {
                string stExe = new Uri(typeof(frmMain).Assembly.CodeBase).LocalPath;
                // Starts a second copy of the same executable under mono, quoting the path so
                // spaces survive as one argument.
                Process mySecond = Process.Start(new ProcessStartInfo("mono", "\"" + stExe + "\"") { UseShellExecute = false });
                bool boEnded = mySecond.WaitForExit(30000);
                // A copy still running after 30 seconds is killed before the assertion, so a
                // failed run leaves no process behind.
                if (!boEnded)
                {
                    mySecond.Kill();
                }
                Assert.True(boEnded, "the second start did not end");
                // The second start must have asked for a window to come forward, and this process
                // must still hold exactly one main window.
                Assert.Contains("SetForegroundWindow", Phone.DeviceLog());
                Assert.Single(Application.OpenForms.OfType<frmMain>());
            }
        }

        [Fact]
        public void StartWithFTurnsThePhoneOff()
        {
            using (Phone myPhone = new Phone().Start("f"))
            {
                Assert.Equal(LINEEQUIPSTATE.MINIMUM, Radio());
                Assert.Equal("Phone Off", myPhone.Text("lblPhoneStatus"));
            }
        }

        [Fact]
        public void StartWithNTurnsThePhoneOn()
        {
            using (Phone myPhone = new Phone())
            {
                NativeTapi.lineSetEquipmentState(IntPtr.Zero, LINEEQUIPSTATE.MINIMUM);
                // The radio is at minimum first, so reaching full can only come from the "n"
                // argument.
                myPhone.Start("n");
                Assert.Equal(LINEEQUIPSTATE.FULL, Radio());
                Assert.Equal("Phone On", myPhone.Text("lblPhoneStatus"));
            }
        }

        [Fact]
        public void StartWithMStartsMinimised()
        {
            using (Phone myPhone = new Phone().Start("m"))
            {
                // The log must hold a ShowWindow call ending in 6; the window state is then polled
                // until it reports Minimized.
                Assert.Matches(@"ShowWindow \d+ 6", Phone.DeviceLog());
                Thread.Sleep(1000);
                Phone.Pump(() => myPhone.Form.WindowState == FormWindowState.Minimized, "the window to be minimised");
            }
        }

        [Fact]
        public void StartWithXExitsOnceIdle()
        {
            using (Phone myPhone = new Phone().Start("x"))
            {
                myPhone.Tick();
                Assert.Null(myPhone.Get<Tapi>("myTapi"));
                Assert.False(myPhone.Form.Visible);
            }
        }

        [Fact]
        public void FirstRunShowsTheTrialAndRecordsItsStart()
        {
            // Built with null where RuleTests passes 15 or 16: the trial must show the full 15
            // days, and btnPhoneOff stays disabled until the window is activated again.
            using (Phone myPhone = new Phone(null).Start())
            {
                Assert.Equal("Unregistered", myPhone.Text("lblRegistered"));
                Assert.Equal("15 days", myPhone.Text("lblDays"));
                Assert.False(myPhone.Get<Button>("btnPhoneOff").Enabled);
                myPhone.Reactivate();
                Assert.True(myPhone.Get<Button>("btnPhoneOff").Enabled);
                Assert.Equal("15 days", myPhone.Text("lblDays"));
            }
        }

        [Fact]
        public void InvalidRegistrationCodeLeavesTheTrial()
        {
            using (Phone myPhone = new Phone().Start())
            {
                myPhone.Click("mnuToolsRegistration");
                Form myForm = Application.OpenForms.OfType<frmRegistration>().Single();
                // The code goes into the dialog's only text box; OK stores it as typed, valid or
                // not.
                myForm.Controls.OfType<TextBox>().Single().Text = "ABCD-1234-EFGH";
                myForm.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                Assert.Equal("ABCD-1234-EFGH", Phone.Setting("Registration"));
                myPhone.Reactivate();
                Assert.Equal("Unregistered", myPhone.Text("lblRegistered"));
                Assert.Equal("15 days", myPhone.Text("lblDays"));
            }
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            using (Phone myPhone = new Phone().Start())
            {
                myPhone.Click("mnuHelpAbout");
                Form myForm = Application.OpenForms.OfType<frmAbout>().Single();
                Assert.Contains(myForm.Controls.OfType<Label>(), l => l.Text == "Version " + typeof(frmMain).Assembly.GetName().Version);
                myForm.Close();
            }
        }

        [Fact]
        public void HelpIndexAsksTheViewerForTheContents()
        {
            using (Phone myPhone = new Phone().Start())
            {
                myPhone.Click("mnuHelpIndex");
                Assert.Contains(@"CreateProcess \windows\peghelp.exe \windows\phoneschedule.htm#main_contents", Phone.DeviceLog());
            }
        }

        [Fact]
        public void PhoneOnUnlocksTheSimAndRestoresBluetooth()
        {
            using (Phone myPhone = new Phone().Start())
            {
                myPhone.Get<TabControl>("tabControl1").SelectedIndex = 2;
                myPhone.Get<TextBox>("txtPIN").Text = "1234";
                Assert.NotEqual("1234", Phone.Setting("PIN"));
                myPhone.Get<CheckBox>("chkBluetoothScheduleOn").Checked = true;
                myPhone.Get<RadioButton>("radBluetoothDiscoverable").Checked = true;
                myPhone.Click("mnuToolsPhoneOff");
                myPhone.Get<TabControl>("tabControl1").SelectedIndex = 0;
                // Emptying the log here leaves the checks below seeing only what the Phone On
                // click caused.
                File.WriteAllText(Phone.Log, "");
                myPhone.Get<Button>("btnPhoneOn").PerformClick();
                myPhone.Idle();
                Assert.Equal(LINEEQUIPSTATE.FULL, Radio());
                Assert.Equal("Phone On", myPhone.Text("lblPhoneStatus"));
                // The earlier PIN is used to unlock the SIM and Bluetooth mode 2, the number
                // BluetoothMenuSetsTheModeTheStatusShows logs for Discoverable, is restored; a
                // wake-up is also scheduled.
                Assert.Contains("SimUnlockPhone 1234", Phone.DeviceLog());
                Assert.Contains("BthSetMode 2", Phone.DeviceLog());
                Assert.Contains("CeRunAppAtTime", Phone.DeviceLog());
            }
        }

        [Fact]
        public void PhoneOffTurnsTheRadioAndBluetoothOff()
        {
            using (Phone myPhone = new Phone().Start())
            {
                myPhone.Get<CheckBox>("chkBluetoothScheduleOn").Checked = true;
                myPhone.Get<Button>("btnPhoneOff").PerformClick();
                myPhone.Idle();
                Assert.Equal(LINEEQUIPSTATE.MINIMUM, Radio());
                Assert.Equal("Phone Off", myPhone.Text("lblPhoneStatus"));
                Assert.True(myPhone.Get<PictureBox>("pictureBox1").Visible);
                Assert.Contains("BthSetMode 0", Phone.DeviceLog());
                Assert.Matches("PlaySound .*/phoneoff.wav exists", Phone.DeviceLog());
            }
        }

        [Fact]
        public void CycleTurnsThePhoneOffAndOnAgain()
        {
            using (Phone myPhone = new Phone().Start())
            {
                myPhone.Click("mnuToolsPhoneOffOn");
                // The cycle completes on its own, so messages are pumped until the on sound is
                // logged, then the off sound must come first.
                Phone.Pump(() => Phone.DeviceLog().Contains("phoneon.wav"), "the phone to come on again");
                string stLog = Phone.DeviceLog();
                Assert.True(stLog.IndexOf("phoneoff.wav") < stLog.IndexOf("phoneon.wav"), stLog);
                Assert.Equal(LINEEQUIPSTATE.FULL, Radio());
                Assert.Equal("Phone On", myPhone.Text("lblPhoneStatus"));
            }
        }

        [Fact]
        public void OffForThirtyMinutesTurnsItOnAgainAtThatMinute()
        {
            using (Phone myPhone = new Phone().Start())
            {
                Time myNow = ThisMinute();
                myPhone.Click("mnuToolsPhoneOff30Mins");
                // With ten seconds left in the minute, computing the expected time after the click
                // matches what was stored; PhoneOffUntil holds HH:mm then the short date, so at
                // 14:05 it reads 14:35 and the date.
                string stUntil = DateTime.Now.AddMinutes(30).ToString("HH:mm");
                Assert.Equal(LINEEQUIPSTATE.MINIMUM, Radio());
                Assert.Equal(1, Phone.Setting("PhoneOff"));
                Assert.Equal(stUntil + " " + DateTime.Now.AddMinutes(30).ToShortDateString(), Phone.Setting("PhoneOffUntil"));
                Assert.Equal("Schedule: On at " + stUntil, myPhone.Text("lblSchedule"));
                Assert.Equal("Reason: Phone temporarily turned off", myPhone.Text("lblReason"));
                // Setting PhoneOffUntil to the current minute makes the off period due, so the
                // next Tick must turn the radio on and clear PhoneOff.
                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + Phone.AppKey, "PhoneOffUntil", myNow.ToString());
                myPhone.Tick();
                Assert.Equal(LINEEQUIPSTATE.FULL, Radio());
                Assert.Equal(0, Phone.Setting("PhoneOff"));
                // Off past midnight, until a time of day already past today.
                ThisMinute(true);
                // Away from midnight, 1439 minutes is a minute short of a day: at 10:20 it gives
                // tomorrow 10:19, so a Tick must keep the phone off and the last wake-up carry
                // tomorrow's date.
                myPhone.Call("myPhoneOffXMins", 24 * 60 - 1);
                myPhone.Idle();
                myPhone.Tick();
                Assert.Equal(LINEEQUIPSTATE.MINIMUM, Radio());
                Assert.Contains(" " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + " ", Phone.DeviceLog().Split('\n').Last(l => l.StartsWith("CeRunAppAtTime")));
            }
        }

        [Fact]
        public void OffUntilButtonTurnsThePhoneOffUntilThatTime()
        {
            using (Phone myPhone = new Phone().Start())
            {
                ThisMinute();
                // Without the midnight guard, now plus ten minutes may fall tomorrow, as 23:55
                // gives 00:05; the button must then be disabled, and it is clicked only when
                // enabled.
                DateTime dtUntil = DateTime.Now.AddMinutes(10);
                myPhone.Get<TabControl>("tabControl1").SelectedIndex = 2;
                myPhone.Get<RadioButton>("radUntil").Checked = true;
                myPhone.Get<TimeBox>("tbxUntil").Time = new Time(dtUntil.Hour, dtUntil.Minute);
                Button myButton = myPhone.Get<Button>("btnPhoneOffUntil");
                Assert.Equal("Off Until " + dtUntil.ToString("HH:mm"), myButton.Text);
                Assert.Equal(dtUntil.Date == DateTime.Today, myButton.Enabled);
                if (myButton.Enabled)
                {
                    myButton.PerformClick();
                    myPhone.Idle();
                    Assert.Equal(LINEEQUIPSTATE.MINIMUM, Radio());
                    Assert.Equal(dtUntil.ToString("HH:mm") + " " + dtUntil.ToShortDateString(), Phone.Setting("PhoneOffUntil"));
                }
            }
        }

        [Fact]
        public void ScheduleIsKeptAndSwitchesThePhoneOffAtTodaysTime()
        {
            using (Phone myPhone = new Phone().Start())
            {
                Time myNow = ThisMinute();
                myPhone.Get<TabControl>("tabControl1").SelectedIndex = 1;
                TimeBox myBox = myPhone.Get<TimeBox>("tbxMonOff");
                myBox.Focus();
                // The time is set as text between two focus moves, the way a user edits the box,
                // not through its Time property.
                myBox.Text = myNow.ToString();
                myPhone.Get<CheckBox>("chkMon").Focus();
                myPhone.Restart();
                Assert.Equal(myNow, myPhone.Get<TimeBox>("tbxMonOff").Time);
                // Thursday reading back Monday's typed time shows that value was stored for other
                // days too; a Tick in that minute must then switch off as scheduled.
                Assert.Equal(myNow, myPhone.Get<TimeBox>("tbxThuOff").Time);
                myPhone.Tick();
                Assert.Equal(LINEEQUIPSTATE.MINIMUM, Radio());
                Assert.Equal("Reason: Scheduled", myPhone.Text("lblReason"));
            }
        }

        [Fact]
        public void UntickedDayStaysUntickedAfterRestart()
        {
            using (Phone myPhone = new Phone().Start())
            {
                // Monday is unticked after the copy-Monday option is off, so the restart must keep
                // only Tuesday of these three ticked.
                myPhone.Get<CheckBox>("chkUseMonForAllDays").Checked = false;
                myPhone.Get<CheckBox>("chkTue").Checked = true;
                myPhone.Get<CheckBox>("chkMon").Checked = false;
                myPhone.Restart();
                Assert.False(myPhone.Get<CheckBox>("chkMon").Checked);
                Assert.True(myPhone.Get<CheckBox>("chkTue").Checked);
                Assert.False(myPhone.Get<CheckBox>("chkWed").Checked);
            }
        }

        [Fact]
        public void MeetingTurnsThePhoneOffAtItsStartAndNamesIt()
        {
            Time myNow = ThisMinute();
            DateTime dtStart = DateTime.Today.AddHours(myNow.Hours).AddMinutes(myNow.Minutes);
            using (Phone myPhone = new Phone())
            {
                // A calendar line is start|end|state|flag|subject, written before Start so it is
                // there when the window opens; before the Tick the reason names the start, after
                // it the radio is off and the reason names the end.
                File.WriteAllText(Phone.Calendar, dtStart.ToString("yyyy-MM-dd HH:mm") + "|" + dtStart.AddMinutes(30).ToString("yyyy-MM-dd HH:mm") + "|2|false|Budget");
                myPhone.Start();
                Assert.Equal("Reason: Meeting starts (Budget)", myPhone.Text("lblReason"));
                myPhone.Tick();
                Assert.Equal(LINEEQUIPSTATE.MINIMUM, Radio());
                Assert.Equal("Reason: Meeting ends (Budget)", myPhone.Text("lblReason"));
            }
        }

        [Fact]
        public void BluetoothMenuSetsTheModeTheStatusShows()
        {
            using (Phone myPhone = new Phone().Start())
            {
                // Unscheduled, the status shows On with the mode in brackets; once the schedule is
                // ticked it shows the mode alone and Discoverable is disabled. The logged order 2,
                // 0, 1 matches Discoverable, Off, On.
                myPhone.Click("mnuToolsBluetoothDiscoverable");
                Assert.Equal("Bluetooth: On (Discoverable)", myPhone.Text("lblBluetooth"));
                myPhone.Get<CheckBox>("chkBluetoothScheduleOn").Checked = true;
                Assert.Equal("Bluetooth: Discoverable", myPhone.Text("lblBluetooth"));
                Assert.False(myPhone.Get<MenuItem>("mnuToolsBluetoothDiscoverable").Enabled);
                myPhone.Click("mnuToolsBluetoothOff");
                myPhone.Click("mnuToolsBluetoothOn");
                Assert.Equal("Bluetooth: On (Connectable)", myPhone.Text("lblBluetooth"));
                Assert.Contains("BthSetMode 2\nBthSetMode 0\nBthSetMode 1", Phone.DeviceLog());
            }
        }

        [Fact]
        public void MinimiseOptionEditsTheStartUpShortcut()
        {
            using (Phone myPhone = new Phone().Start())
            {
                string stTarget = "\"" + typeof(frmMain).Assembly.Location + "\"";
                // The shortcut holds the count of characters after #, then the quoted target: with
                // minimise on, a 30-character target gives "32#", the target and " m"; unticked,
                // the restart writes "30#" and the target.
                Assert.Equal((stTarget.Length + 2) + "#" + stTarget + " m", File.ReadAllText(Phone.Shortcut));
                myPhone.Get<CheckBox>("chkMinimize").Checked = false;
                myPhone.Restart();
                Assert.Equal(stTarget.Length + "#" + stTarget, File.ReadAllText(Phone.Shortcut));
            }
        }

        [Fact]
        public void DisabledAudioPlaysNoSound()
        {
            using (Phone myPhone = new Phone().Start())
            {
                myPhone.Get<CheckBox>("chkDisableAudio").Checked = true;
                myPhone.Click("mnuToolsPhoneOff");
                Assert.Equal(LINEEQUIPSTATE.MINIMUM, Radio());
                Assert.DoesNotContain("PlaySound", Phone.DeviceLog());
            }
        }

        [Fact]
        public void DefaultSettingsAsksFirstThenResets()
        {
            using (Phone myPhone = new Phone().Start())
            {
                myPhone.Get<TimeBox>("tbxMonOff").Time = new Time(20, 0);
                myPhone.Get<CheckBox>("chkBusy").Checked = false;
                // The confirmation keeps Click from returning until answered; this Forms timer
                // fires on the UI thread meanwhile and clicks Yes on every open form other than
                // frmMain.
                System.Windows.Forms.Timer myAnswer = new System.Windows.Forms.Timer { Interval = 500 };
                myAnswer.Tick += delegate
                {
                    foreach (Form myForm in Application.OpenForms.Cast<Form>().Where(f => !(f is frmMain)).ToList())
                    {
                        myForm.Controls.OfType<Button>().Single(b => b.Text == "Yes").PerformClick();
                    }
                };
                myAnswer.Start();
                myPhone.Click("mnuToolsDefault");
                myAnswer.Dispose();
                // Both earlier edits are undone: Sunday reads 22:30, Busy is ticked and DoNotBusy
                // is stored as 0.
                Assert.Equal(new Time(22, 30), myPhone.Get<TimeBox>("tbxSunOff").Time);
                Assert.True(myPhone.Get<CheckBox>("chkBusy").Checked);
                Assert.Equal(0, Phone.Setting("DoNotBusy"));
            }
        }

        [Fact]
        public void ExitReleasesTheLineAndCancelsTheWakeUp()
        {
            using (Phone myPhone = new Phone().Start())
            {
                myPhone.Click("mnuToolsExit");
                Assert.Matches("CeRunAppAtTime .*mPhoneSchedule.exe cancelled", Phone.DeviceLog());
                Assert.Null(myPhone.Get<Tapi>("myTapi"));
                Assert.False(myPhone.Form.Visible);
            }
        }

        [Fact]
        public void ClosingIsRefusedUnlessAllowed()
        {
            using (Phone myPhone = new Phone().Start())
            {
                // Close is refused while chkAllowClose is unticked; once ticked it hides the
                // window and cancels the wake-up, as Exit does.
                myPhone.Form.Close();
                Assert.True(myPhone.Form.Visible);
                myPhone.Get<CheckBox>("chkAllowClose").Checked = true;
                myPhone.Form.Close();
                Assert.False(myPhone.Form.Visible);
                Assert.Matches("CeRunAppAtTime .*mPhoneSchedule.exe cancelled", Phone.DeviceLog());
            }
        }

        [Fact]
        public void TrayIconClickBringsTheWindowForward()
        {
            using (Phone myPhone = new Phone().Start())
            {
                object myIcon = myPhone.Get<object>("myNotifyIcon");
                // The tray icon is read from a private myIcon field of the object in myNotifyIcon,
                // and OnClick is invoked by reflection as a user's click would be; the logged
                // SetForegroundWindow argument must start with a nonzero digit.
                NotifyIcon myTray = (NotifyIcon)myIcon.GetType().GetField("myIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(myIcon);
                Assert.True(myTray.Visible);
                typeof(NotifyIcon).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(myTray, new object[] { EventArgs.Empty });
                Assert.Matches(@"SetForegroundWindow [1-9]", Phone.DeviceLog());
            }
        }

        [Fact]
        public void CallTurnsTheScreenOffAndDefersTheScheduledSwitchOff()
        {
            using (Phone myPhone = new Phone().Start())
            {
                Time myNow = ThisMinute();
                // Disposing the placed call ends it. While it lasts, a Tick at the off minute logs
                // SETPOWERMANAGEMENT 4 and leaves the radio full; once it ends, 1 is logged and
                // the radio goes to minimum.
                IDisposable myCall = Tapi.PlaceCall();
                myPhone.Get<TimeBox>("tbxMonOff").Time = myNow;
                myPhone.Tick();
                Assert.Contains("ExtEscape SETPOWERMANAGEMENT 4", Phone.DeviceLog());
                Assert.Equal(LINEEQUIPSTATE.FULL, Radio());
                myCall.Dispose();
                myPhone.Idle();
                Assert.Contains("ExtEscape SETPOWERMANAGEMENT 1", Phone.DeviceLog());
                Assert.Equal(LINEEQUIPSTATE.MINIMUM, Radio());
            }
        }

        [Fact]
        public void MenuShortcutsSelectTheirTabs()
        {
            using (Phone myPhone = new Phone().Start())
            {
                TabControl myTabs = myPhone.Get<TabControl>("tabControl1");
                myPhone.Click("mnuToolsPhoneSchedule");
                Assert.Equal("Schedule", myTabs.SelectedTab.Text);
                myPhone.Click("mnuToolsPhoneOffMore");
                Assert.Equal("Phone", myTabs.SelectedTab.Text);
                myPhone.Click("mnuToolsBluetoothMore");
                Assert.Equal("Bluetooth", myTabs.SelectedTab.Text);
            }
        }
    }
}
