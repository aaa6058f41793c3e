/*
 * Schedules the phone's power from the main form using per-day on and off times, a manual off
 * period and calendar appointments. Each day check box and time box writes its value to the
 * registry under stAppKey and then calls mySetWakeUp, so the stored settings and the wake-up time
 * follow the controls. Timer_Tick reads today's times from the controls and compares them with the
 * current minute. It then starts myPhoneOnThread or myPhoneOffThread, but while a call is
 * connected it only requests an off through boTurnPhoneOff. Closing is refused unless the registry
 * allows it, and leaving releases myLine and myTapi first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using PocketOutlook;
using Microsoft.WindowsCE.Forms;
using ReflectionIT;

namespace mPhoneSchedule
{
    #region Main Form
    public partial class frmMain : System.Windows.Forms.Form
    {
        #region On click events
        /// <summary>
        /// Asks for confirmation and, on Yes, puts every control back to its default. The defaults
        /// are: all days ticked and following Monday's 07:30 to 22:30, no off period, the Bluetooth
        /// schedule off, and only Busy watched in the calendar.
        /// </summary>
        private void mnuToolsDefault_Click(object sender, System.EventArgs e)
        {
            String myMessage = "Reset all settings to default values?";
            String myCaption = myAppName;
            DialogResult dr = MessageBox.Show(myMessage, myCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (dr == DialogResult.Yes)
            {
                // Ticked before the day boxes are touched, so any day handler that runs on those
                // changes already sees Monday used for all days and keeps Tuesday to Sunday
                // greyed.
                chkUseMonForAllDays.Checked = true;
                chkMon.Checked = true;
                // Default schedule: on at 07:30 and off at 22:30.
                tbxMonOn.Time = new Time(7, 30);
                tbxMonOff.Time = new Time(22, 30);
                chkTue.Checked = true;
                chkWed.Checked = true;
                chkThu.Checked = true;
                chkFri.Checked = true;
                chkSat.Checked = true;
                chkSun.Checked = true;

                // The other days get the ScrollBar colour and are disabled, the same look the day
                // handlers give a time pair that follows Monday, so only Monday's pair stays
                // editable.
                chkTue.Enabled = false;
                chkWed.Enabled = false;
                chkThu.Enabled = false;
                chkFri.Enabled = false;
                chkSat.Enabled = false;
                chkSun.Enabled = false;
                tbxTueOn.Enabled = false;
                tbxWedOn.Enabled = false;
                tbxThuOn.Enabled = false;
                tbxFriOn.Enabled = false;
                tbxSatOn.Enabled = false;
                tbxSunOn.Enabled = false;
                tbxTueOff.Enabled = false;
                tbxWedOff.Enabled = false;
                tbxThuOff.Enabled = false;
                tbxFriOff.Enabled = false;
                tbxSatOff.Enabled = false;
                tbxSunOff.Enabled = false;
                tbxTueOn.BackColor = SystemColors.ScrollBar;
                tbxWedOn.BackColor = SystemColors.ScrollBar;
                tbxThuOn.BackColor = SystemColors.ScrollBar;
                tbxFriOn.BackColor = SystemColors.ScrollBar;
                tbxSatOn.BackColor = SystemColors.ScrollBar;
                tbxSunOn.BackColor = SystemColors.ScrollBar;
                tbxTueOff.BackColor = SystemColors.ScrollBar;
                tbxWedOff.BackColor = SystemColors.ScrollBar;
                tbxThuOff.BackColor = SystemColors.ScrollBar;
                tbxFriOff.BackColor = SystemColors.ScrollBar;
                tbxSatOff.BackColor = SystemColors.ScrollBar;
                tbxSunOff.BackColor = SystemColors.ScrollBar;

                // Every other day takes Monday's pair directly here, so Timer_Tick reads 07:30 and
                // 22:30 whichever day it is.
                tbxTueOn.Time = tbxMonOn.Time;
                tbxWedOn.Time = tbxMonOn.Time;
                tbxThuOn.Time = tbxMonOn.Time;
                tbxFriOn.Time = tbxMonOn.Time;
                tbxSatOn.Time = tbxMonOn.Time;
                tbxSunOn.Time = tbxMonOn.Time;
                tbxTueOff.Time = tbxMonOff.Time;
                tbxWedOff.Time = tbxMonOff.Time;
                tbxThuOff.Time = tbxMonOff.Time;
                tbxFriOff.Time = tbxMonOff.Time;
                tbxSatOff.Time = tbxMonOff.Time;
                tbxSunOff.Time = tbxMonOff.Time;

                // Control Off
                txtPIN.Text = "";
                // The off period falls back to For mode with zero hours and zero minutes;
                // myUpdatePhoneOffUntil is called after these are set, so it works from the reset
                // values.
                radFor.Checked = true;
                numForHours.Value = 0;
                numForMins.Value = 0;
                radUntil.Checked = false;
                myUpdatePhoneOffUntil();

                // Bluetooth
                chkBluetoothScheduleOn.Checked = false;
                // Bluetooth mode returns to plain on rather than discoverable, with its schedule
                // unticked.
                radBluetoothOn.Checked = true;
                radBluetoothDiscoverable.Checked = false;

                // Smart Control
                chkFree.Checked = false;
                // Only Busy stays ticked, so by default calendar control reacts to busy
                // appointments alone.
                chkTentative.Checked = false;
                chkBusy.Checked = true;
                chkOutOfOffice.Checked = false;
            }

            // This call is outside the if, so the wake-up is set again even when the user answers
            // No.
            mySetWakeUp();
        }
        #endregion

        #region Timer
        /// <summary>
        /// Runs the periodic checks. When no phone thread is running and the app is licensed, it
        /// picks today's schedule, ends an expired manual off period, fires the scheduled on and
        /// off at their exact minute and applies the calendar rules. It then refreshes the wake-up
        /// and the off displays. Separately, when boExit is set and no thread runs, it releases
        /// telephony and quits.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Pending window messages are handled before the checks, so the form keeps responding
            // on each tick.
            System.Windows.Forms.Application.DoEvents();
            // While a phone thread runs, or without a licence, the schedule work is skipped for
            // this tick; the exit check further down still runs.
            if ((boThreadRunning == false) && (boLicensed == true))
            {
                myUpdateBluetoothStatus();

                Boolean boToday = false;
                // DayOfWeek converts to 0 for Sunday through 6 for Saturday, the numbering the
                // switch cases use.
                UInt16 myDay = Convert.ToUInt16(DateTime.Now.DayOfWeek);
                int myNowHour = DateTime.Now.Hour;
                int myNowMin = DateTime.Now.Minute;

                // Today's times go into the form fields inOnHour, inOnMin, inOffHour and inOffMin,
                // which keep their values after the tick. On a Wednesday, for example, case 3
                // reads tbxWedOn and tbxWedOff. boToday stays false unless that day's box is
                // ticked.
                switch (myDay)
                {
                    case 0: //Sunday
                        boToday = chkSun.Checked;
                        inOnHour = tbxSunOn.Time.Hours;
                        inOnMin = tbxSunOn.Time.Minutes;
                        inOffHour = tbxSunOff.Time.Hours;
                        inOffMin = tbxSunOff.Time.Minutes;
                        break;
                    case 1: //Monday
                        boToday = chkMon.Checked;
                        inOnHour = tbxMonOn.Time.Hours;
                        inOnMin = tbxMonOn.Time.Minutes;
                        inOffHour = tbxMonOff.Time.Hours;
                        inOffMin = tbxMonOff.Time.Minutes;
                        break;
                    case 2: //Tuesday
                        boToday = chkTue.Checked;
                        inOnHour = tbxTueOn.Time.Hours;
                        inOnMin = tbxTueOn.Time.Minutes;
                        inOffHour = tbxTueOff.Time.Hours;
                        inOffMin = tbxTueOff.Time.Minutes;
                        break;
                    case 3: //Wednesday
                        boToday = chkWed.Checked;
                        inOnHour = tbxWedOn.Time.Hours;
                        inOnMin = tbxWedOn.Time.Minutes;
                        inOffHour = tbxWedOff.Time.Hours;
                        inOffMin = tbxWedOff.Time.Minutes;
                        break;
                    case 4: //Thursday
                        boToday = chkThu.Checked;
                        inOnHour = tbxThuOn.Time.Hours;
                        inOnMin = tbxThuOn.Time.Minutes;
                        inOffHour = tbxThuOff.Time.Hours;
                        inOffMin = tbxThuOff.Time.Minutes;
                        break;
                    case 5: //Friday
                        boToday = chkFri.Checked;
                        inOnHour = tbxFriOn.Time.Hours;
                        inOnMin = tbxFriOn.Time.Minutes;
                        inOffHour = tbxFriOff.Time.Hours;
                        inOffMin = tbxFriOff.Time.Minutes;
                        break;
                    case 6: //Saturday
                        boToday = chkSat.Checked;
                        inOnHour = tbxSatOn.Time.Hours;
                        inOnMin = tbxSatOn.Time.Minutes;
                        inOffHour = tbxSatOff.Time.Hours;
                        inOffMin = tbxSatOff.Time.Minutes;
                        break;
                }
                // get the schedule times
                SystemTime OnST = new SystemTime();
                // Both SystemTime values carry today's date with the on or off time, and zero
                // seconds and milliseconds; wDayOfWeek uses the same 0 to 6 numbering as the
                // switch.
                OnST.wYear = Convert.ToUInt16(DateTime.Now.Year);
                OnST.wMonth = Convert.ToUInt16(DateTime.Now.Month);
                OnST.wDayOfWeek = Convert.ToUInt16(DateTime.Now.DayOfWeek);
                OnST.wDay = Convert.ToUInt16(DateTime.Now.Day);
                OnST.wHour = Convert.ToUInt16(inOnHour);
                OnST.wMinute = Convert.ToUInt16(inOnMin);
                OnST.wSecond = 0;
                OnST.wMilliseconds = 0;
                SystemTime OffST = new SystemTime();
                OffST.wYear = Convert.ToUInt16(DateTime.Now.Year);
                OffST.wMonth = Convert.ToUInt16(DateTime.Now.Month);
                OffST.wDayOfWeek = Convert.ToUInt16(DateTime.Now.DayOfWeek);
                OffST.wDay = Convert.ToUInt16(DateTime.Now.Day);
                OffST.wHour = Convert.ToUInt16(inOffHour);
                OffST.wMinute = Convert.ToUInt16(inOffMin);
                OffST.wSecond = 0;
                OffST.wMilliseconds = 0;

                // Current time as minutes since midnight: at 14:05 this is 14*60+5 = 845.
                int myNow = ((DateTime.Now.Hour) * 60) + DateTime.Now.Minute;
                int myPhoneOff = 0;
                string myPhoneOffUntil = "";
                // If the key cannot be opened, the manual off period is not checked on this tick.
                UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
                if (rkeyAppKey != 0)
                {
                    // PhoneOff equal to 1 marks a manual off period. PhoneOffUntil holds the hours
                    // in characters 0 and 1, the minutes in 3 and 4 and, from character 6, an
                    // optional date. For "07:45" the code reads 7 and 45.
                    myPhoneOff = myRegistry.ReadDWord(rkeyAppKey, "PhoneOff");
                    myPhoneOffUntil = myRegistry.ReadString(rkeyAppKey, "PhoneOffUntil");    
                    if (myPhoneOff == 1)
                    {
                        // Any parse error, such as a string shorter than five characters or an
                        // unreadable date, is swallowed. PhoneOff then stays 1, and the same value
                        // is tried again on the next tick.
                        try

                        {
                            int myUntilHour = Convert.ToInt16(myPhoneOffUntil.Substring(0, 2));
                            int myUntilMin = Convert.ToInt16(myPhoneOffUntil.Substring(3, 2));
                            // Both sides are minutes since midnight, so 23:15 is 1395. A date
                            // stored after the time keeps the period until that day, and a past
                            // one ends it; on that day, or with no date, any until-time at or
                            // before the current time of day ends the period on this tick.
                            int myUntil = (myUntilHour * 60) + myUntilMin;
                            // Only text after character 6 is taken as the date. A string of six
                            // characters or fewer counts as today, so "07:45" is compared with
                            // today's clock alone.
                            DateTime myUntilDay = (myPhoneOffUntil.Length > 6) ? Convert.ToDateTime(myPhoneOffUntil.Substring(6)) : DateTime.Today;
                            if ((myUntilDay < DateTime.Today) || ((myUntilDay == DateTime.Today) && (myUntil <= myNow)))
                            {
                                // The label shows the update before the phone is switched on.
                                // After myPhoneOnThread starts, PhoneOff is written as a
                                // one-character string whose code is 0 and PhoneOffUntil is
                                // emptied, so the next tick finds no period and does not switch on
                                // again.
                                lblSchedule.Text = "Schedule: Updating...";
                                boMinAfter = true;
                                myPhoneOnThread();
                                myRegistry.WriteString(rkeyAppKey, "PhoneOff", "REG_DWORD", Convert.ToString(Convert.ToChar(0)));
                                myRegistry.WriteString(rkeyAppKey, "PhoneOffUntil", "REG_SZ", "");
                            }
                        }
                        catch { }
                    }
                    // The key is closed whether or not a period was active.
                    myRegistry.CloseKey(rkeyAppKey);
                }

                // Scheduled times act only on a tick whose hour and minute equal them. An on time
                // of 07:30 matches any tick from 07:30:00 to 07:30:59. Days left unticked never
                // fire.
                if (boToday == true)
                {
                    if ((inOnHour == myNowHour) && (inOnMin == myNowMin))
                    {
                        boMinAfter = true;
                        myPhoneOnThread();
                    }

                    // While a call is connected, the off is only requested through boTurnPhoneOff.
                    // Otherwise the off thread starts now, provided boThreadRunning is still false
                    // and the app is licensed.
                    if ((inOffHour == myNowHour) && (inOffMin == myNowMin))
                    {
                        boMinAfter = true;
                        if (boPhoneIsConnected == true)
                        {
                            boTurnPhoneOff = true;
                        }
                        else
                        {
                            if ((boThreadRunning == false) && (boLicensed == true))
                            {
                                myPhoneOffThread();
                            }
                        }
                    }
                }

                // Calendar control runs when at least one status is chosen: inFree, inTentative or
                // inOutOfOffice equal to 1, or inDoNotBusy equal to 0, which selects busy
                // appointments.
                if ((inFree == 1) || (inTentative == 1) || (inDoNotBusy == 0) || (inOutOfOffice == 1))
                {
                    // With the phone on, the code looks for timed appointments starting now or
                    // later. It switches the phone off when the earliest of them starts in the
                    // current minute.
                    if (boPhoneIsOn == true)
                    {
                        // The filter ORs one BusyStatus term per chosen status: 0 free, 1
                        // tentative, 2 busy and 3 out of office. boAndOr adds " or " only after a
                        // term has already been written. With free and busy chosen, the filter
                        // ends "([BusyStatus] = 0 or [BusyStatus] = 2)". The current time is
                        // written with DateTime.ToString in the device's culture.
                        string myDateFilter = "[Start] >= \"" + DateTime.Now.ToString() + "\" and [AllDayEvent] = false and (";
                        bool boAndOr = false;
                        if (inFree == 1)
                        {
                            myDateFilter = myDateFilter + "[BusyStatus] = 0";
                            boAndOr = true;
                        }
                        if (inTentative == 1)
                        {
                            if (boAndOr == true)
                            {
                                myDateFilter = myDateFilter + " or ";
                            }
                            myDateFilter = myDateFilter + "[BusyStatus] = 1";
                            boAndOr = true;
                        }
                        if (inDoNotBusy == 0)
                        {
                            if (boAndOr == true)
                            {
                                myDateFilter = myDateFilter + " or ";
                            }
                            myDateFilter = myDateFilter + "[BusyStatus] = 2";
                            boAndOr = true;
                        }
                        if (inOutOfOffice == 1)
                        {
                            if (boAndOr == true)
                            {
                                myDateFilter = myDateFilter + " or ";
                            }
                            // The last term leaves boAndOr alone, as only the closing bracket
                            // follows it.
                            myDateFilter = myDateFilter + "[BusyStatus] = 3";
                        }
                        myDateFilter = myDateFilter + ")";

                        // A Pocket Outlook session is opened for this check and logged off below
                        // once the appointments have been read.
                        PocketOutlook.Application myOutLook = new PocketOutlook.Application();
                        myOutLook.Logon();
                        ItemCollection myAppts = myOutLook.GetDefaultFolder(PocketOutlook.OlDefaultFolders.olFolderCalendar).Items.Restrict(myDateFilter);

                        if (myAppts.Count > 0)
                        {
                            // Sorting by Start ascending makes Item(1), the first entry of this
                            // one-based collection, the earliest upcoming appointment.
                            myAppts.Sort("[Start]", false);
                            Appointment myAppt = (Appointment)myAppts.Item(1);
                            DateTime myAppDate = myAppt.Start;
                            // Year, month, day, hour and minute must all match now; seconds are
                            // ignored. An appointment at 09:00 therefore matches any tick from
                            // 09:00:00 to 09:00:59.
                            if (myAppDate.Year == DateTime.Now.Year)
                            {
                                if (myAppDate.Month == DateTime.Now.Month)
                                {
                                    if (myAppDate.Day == DateTime.Now.Day)
                                    {
                                        if (myAppDate.Hour == DateTime.Now.Hour)
                                        {
                                            if (myAppDate.Minute == DateTime.Now.Minute)
                                            {
                                                // A connected call defers the off through
                                                // boTurnPhoneOff, as the daily schedule does above.
                                                if (boPhoneIsConnected == true)
                                                {
                                                    boTurnPhoneOff = true;
                                                }
                                                else
                                                {
                                                    boMinAfter = true;
                                                    myPhoneOffThread();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The appointment reference is dropped here, and the collection after
                            // Logoff, so neither is held past this tick.
                            myAppt = null;
                        }

                        myOutLook.Logoff();
                        myAppts = null;
                    }

                    // With the phone off, the code looks at timed appointments that have not yet
                    // ended. Under the same status filter, it switches the phone on when the
                    // earliest end falls in the current minute.
                    if (boPhoneIsOn == false)
                    {
                        // Same status terms as above, but tested on [End], so an appointment
                        // already in progress still qualifies.
                        string myDateFilter = "[End] >= \"" + DateTime.Now.ToString() + "\" and [AllDayEvent] = false and (";
                        bool boAndOr = false;
                        if (inFree == 1)
                        {
                            myDateFilter = myDateFilter + "[BusyStatus] = 0";
                            boAndOr = true;
                        }
                        if (inTentative == 1)
                        {
                            if (boAndOr == true)
                            {
                                myDateFilter = myDateFilter + " or ";
                            }
                            myDateFilter = myDateFilter + "[BusyStatus] = 1";
                            boAndOr = true;
                        }
                        if (inDoNotBusy == 0)
                        {
                            if (boAndOr == true)
                            {
                                myDateFilter = myDateFilter + " or ";
                            }
                            myDateFilter = myDateFilter + "[BusyStatus] = 2";
                            boAndOr = true;
                        }
                        if (inOutOfOffice == 1)
                        {
                            if (boAndOr == true)
                            {
                                myDateFilter = myDateFilter + " or ";
                            }
                            myDateFilter = myDateFilter + "[BusyStatus] = 3";
                        }
                        myDateFilter = myDateFilter + ")";

                        PocketOutlook.Application myOutLook = new PocketOutlook.Application();
                        myOutLook.Logon();
                        ItemCollection myAppts = myOutLook.GetDefaultFolder(PocketOutlook.OlDefaultFolders.olFolderCalendar).Items.Restrict(myDateFilter);

                        if (myAppts.Count > 0)
                        {
                            // Ascending by End, so Item(1) is the matching appointment that
                            // finishes first.
                            myAppts.Sort("[End]", false);
                            Appointment myAppt = (Appointment)myAppts.Item(1);
                            DateTime myAppDate = myAppt.End;
                            if (myAppDate.Year == DateTime.Now.Year)
                            {
                                if (myAppDate.Month == DateTime.Now.Month)
                                {
                                    if (myAppDate.Day == DateTime.Now.Day)
                                    {
                                        if (myAppDate.Hour == DateTime.Now.Hour)
                                        {
                                            if (myAppDate.Minute == DateTime.Now.Minute)
                                            {
                                                // Switching on is not held back by a connected call,
                                                // unlike switching off.
                                                boMinAfter = true;
                                                myPhoneOnThread();
                                            }
                                        }
                                    }
                                }
                            }
                            myAppt = null;
                        }

                        // The session is logged off whether or not any appointment matched.
                        myOutLook.Logoff();
                        myAppts = null;
                    }                    
                }

                // After all checks, the wake-up time and the two off-period displays are refreshed
                // on every tick that passed the guard.
                mySetWakeUp();
                myUpdatePhoneOffUntil();
                myUpdatePhoneOffFor();
            }
            // The exit path does not depend on the licence. It waits only for a running phone
            // thread to finish, so boExit set during a switch takes effect on a later tick.
            if ((boThreadRunning == false) && (boExit == true))
            {
                // The line is disposed before TAPI is shut down, and each step has its own try. A
                // failure in one still lets the other run, and the icon removal and exit follow
                // either way.
                if (myLine != null)
                {
                    try
                    {
                        myLine.Dispose();
                        myLine = null;
                    }
                    catch { }
                }
                if (myTapi != null)
                {
                    try
                    {
                        myTapi.Shutdown();
                        myTapi = null;
                    }
                    catch { }
                }
                myNotifyIcon.Remove();
                // Application.Exit raises Closing, which would cancel it.
                this.Closing -= new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
                System.Windows.Forms.Application.Exit();
            }
        }
        #endregion

        #region On change events
        /// <summary>
        /// Monday's box enables or greys its own time pair. With Monday used for all days, its tick
        /// is copied to the other six, so unticking Monday unticks the whole week. The choice is
        /// then stored as NoMonSch and the wake-up recomputed.
        /// </summary>
        private void chkMon_CheckStateChanged(object sender, System.EventArgs e)
        {
            if (chkMon.Checked == true)
            {
                tbxMonOn.Enabled = true;
                tbxMonOff.Enabled = true;
                tbxMonOn.BackColor = SystemColors.Window;
                tbxMonOff.BackColor = SystemColors.Window;
            }
            else
            {
                tbxMonOn.Enabled = false;
                tbxMonOff.Enabled = false;
                tbxMonOn.BackColor = SystemColors.ScrollBar;
                tbxMonOff.BackColor = SystemColors.ScrollBar;
            }
            

            if (chkUseMonForAllDays.Checked == true)
            {
                chkTue.Checked = chkMon.Checked;
                chkWed.Checked = chkMon.Checked;
                chkThu.Checked = chkMon.Checked;
                chkFri.Checked = chkMon.Checked;
                chkSat.Checked = chkMon.Checked;
                chkSun.Checked = chkMon.Checked;
            }

            // The flag is stored in the negative, as myLoadRegistry reads it: a one-character
            // string whose char code (0 when ticked, 1 when not) is the DWORD value. If the key
            // cannot be opened nothing is stored, but the wake-up is still set again.
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                if (chkMon.Checked == true)
                {
                    string myValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(rkeyAppKey, "NoMonSch", "REG_DWORD", myValue);
                }
                else
                {
                    string myValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(rkeyAppKey, "NoMonSch", "REG_DWORD", myValue);
                }
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Tuesday's times are editable only when Tuesday is ticked and Monday is not used for all
        /// days. In every other case they are greyed, either following Monday or not scheduled.
        /// </summary>
        private void chkTue_CheckStateChanged(object sender, System.EventArgs e)
        {
            if (chkTue.Checked == true)
            {
                if (chkUseMonForAllDays.Checked == false)
                {
                    tbxTueOn.Enabled = true;
                    tbxTueOff.Enabled = true;
                    tbxTueOn.BackColor = SystemColors.Window;
                    tbxTueOff.BackColor = SystemColors.Window;
                }
                else
                {
                    tbxTueOn.Enabled = false;
                    tbxTueOff.Enabled = false;
                    tbxTueOn.BackColor = SystemColors.ScrollBar;
                    tbxTueOff.BackColor = SystemColors.ScrollBar;
                }
            }
            else
            {
                tbxTueOn.Enabled = false;
                tbxTueOff.Enabled = false;
                tbxTueOn.BackColor = SystemColors.ScrollBar;
                tbxTueOff.BackColor = SystemColors.ScrollBar;
            }

            // Unlike Monday's handler, nothing is copied to other days. Only NoTueSch changes:
            // code 0 when ticked, 1 when not, as for Monday.
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                if (chkTue.Checked == true)
                {
                    string myValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(rkeyAppKey, "NoTueSch", "REG_DWORD", myValue);
                }
                else
                {
                    string myValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(rkeyAppKey, "NoTueSch", "REG_DWORD", myValue);
                }
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Wednesday follows the Tuesday pattern: its pair is editable only when ticked and not
        /// following Monday. NoWedSch receives the one-character flag, and the wake-up is set again
        /// even if the key cannot be opened.
        /// </summary>
        private void chkWed_CheckStateChanged(object sender, System.EventArgs e)
        {
            if (chkWed.Checked == true)
            {
                if (chkUseMonForAllDays.Checked == false)
                {
                    tbxWedOn.Enabled = true;
                    tbxWedOff.Enabled = true;
                    tbxWedOn.BackColor = SystemColors.Window;
                    tbxWedOff.BackColor = SystemColors.Window;
                }
                else
                {
                    tbxWedOn.Enabled = false;
                    tbxWedOff.Enabled = false;
                    tbxWedOn.BackColor = SystemColors.ScrollBar;
                    tbxWedOff.BackColor = SystemColors.ScrollBar;
                }
            }
            else
            {
                tbxWedOn.Enabled = false;
                tbxWedOff.Enabled = false;
                tbxWedOn.BackColor = SystemColors.ScrollBar;
                tbxWedOff.BackColor = SystemColors.ScrollBar;
            }

            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                if (chkWed.Checked == true)
                {
                    string myValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(rkeyAppKey, "NoWedSch", "REG_DWORD", myValue);
                }
                else
                {
                    string myValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(rkeyAppKey, "NoWedSch", "REG_DWORD", myValue);
                }
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Thursday, day 4 in Timer_Tick, has its pair greyed either when unticked or when Monday
        /// drives all days. The tick is then stored as NoThuSch with code 0 for ticked.
        /// </summary>
        private void chkThu_CheckStateChanged(object sender, System.EventArgs e)
        {
            if (chkThu.Checked == true)
            {
                if (chkUseMonForAllDays.Checked == false)
                {
                    tbxThuOn.Enabled = true;
                    tbxThuOff.Enabled = true;
                    tbxThuOn.BackColor = SystemColors.Window;
                    tbxThuOff.BackColor = SystemColors.Window;
                }
                else
                {
                    tbxThuOn.Enabled = false;
                    tbxThuOff.Enabled = false;
                    tbxThuOn.BackColor = SystemColors.ScrollBar;
                    tbxThuOff.BackColor = SystemColors.ScrollBar;
                }
            }
            else
            {
                tbxThuOn.Enabled = false;
                tbxThuOff.Enabled = false;
                tbxThuOn.BackColor = SystemColors.ScrollBar;
                tbxThuOff.BackColor = SystemColors.ScrollBar;
            }

            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                if (chkThu.Checked == true)
                {
                    string myValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(rkeyAppKey, "NoThuSch", "REG_DWORD", myValue);
                }
                else
                {
                    string myValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(rkeyAppKey, "NoThuSch", "REG_DWORD", myValue);
                }
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Friday uses the same rule: unticked, or ticked while following Monday, leaves its pair
        /// disabled with the ScrollBar colour. NoFriSch gets code 0 when ticked and 1 when not.
        /// </summary>
        private void chkFri_CheckStateChanged(object sender, System.EventArgs e)
        {
            if (chkFri.Checked == true)
            {
                if (chkUseMonForAllDays.Checked == false)
                {
                    tbxFriOn.Enabled = true;
                    tbxFriOff.Enabled = true;
                    tbxFriOn.BackColor = SystemColors.Window;
                    tbxFriOff.BackColor = SystemColors.Window;
                }
                else
                {
                    tbxFriOn.Enabled = false;
                    tbxFriOff.Enabled = false;
                    tbxFriOn.BackColor = SystemColors.ScrollBar;
                    tbxFriOff.BackColor = SystemColors.ScrollBar;
                }
            }
            else
            {
                tbxFriOn.Enabled = false;
                tbxFriOff.Enabled = false;
                tbxFriOn.BackColor = SystemColors.ScrollBar;
                tbxFriOff.BackColor = SystemColors.ScrollBar;
            }

            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                if (chkFri.Checked == true)
                {
                    string myValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(rkeyAppKey, "NoFriSch", "REG_DWORD", myValue);
                }
                else
                {
                    string myValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(rkeyAppKey, "NoFriSch", "REG_DWORD", myValue);
                }
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Saturday, day 6 in Timer_Tick, enables its pair only when ticked on its own schedule.
        /// Its flag goes to NoSatSch before mySetWakeUp runs.
        /// </summary>
        private void chkSat_CheckStateChanged(object sender, System.EventArgs e)
        {
            if (chkSat.Checked == true)
            {
                if (chkUseMonForAllDays.Checked == false)
                {
                    tbxSatOn.Enabled = true;
                    tbxSatOff.Enabled = true;
                    tbxSatOn.BackColor = SystemColors.Window;
                    tbxSatOff.BackColor = SystemColors.Window;
                }
                else
                {
                    tbxSatOn.Enabled = false;
                    tbxSatOff.Enabled = false;
                    tbxSatOn.BackColor = SystemColors.ScrollBar;
                    tbxSatOff.BackColor = SystemColors.ScrollBar;
                }
            }
            else
            {
                tbxSatOn.Enabled = false;
                tbxSatOff.Enabled = false;
                tbxSatOn.BackColor = SystemColors.ScrollBar;
                tbxSatOff.BackColor = SystemColors.ScrollBar;
            }

            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                if (chkSat.Checked == true)
                {
                    string myValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(rkeyAppKey, "NoSatSch", "REG_DWORD", myValue);
                }
                else
                {
                    string myValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(rkeyAppKey, "NoSatSch", "REG_DWORD", myValue);
                }
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Sunday is day 0 in Timer_Tick. Its pair is editable only when ticked and not following
        /// Monday, and NoSunSch stores the tick as code 0, or 1 when cleared.
        /// </summary>
        private void chkSun_CheckStateChanged(object sender, System.EventArgs e)
        {
            if (chkSun.Checked == true)
            {
                if (chkUseMonForAllDays.Checked == false)
                {
                    tbxSunOn.Enabled = true;
                    tbxSunOff.Enabled = true;
                    tbxSunOn.BackColor = SystemColors.Window;
                    tbxSunOff.BackColor = SystemColors.Window;
                }
                else
                {
                    tbxSunOn.Enabled = false;
                    tbxSunOff.Enabled = false;
                    tbxSunOn.BackColor = SystemColors.ScrollBar;
                    tbxSunOff.BackColor = SystemColors.ScrollBar;
                }
            }
            else
            {
                tbxSunOn.Enabled = false;
                tbxSunOff.Enabled = false;
                tbxSunOn.BackColor = SystemColors.ScrollBar;
                tbxSunOff.BackColor = SystemColors.ScrollBar;
            }

            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                if (chkSun.Checked == true)
                {
                    string myValue = Convert.ToString(Convert.ToChar(0));
                    myRegistry.WriteString(rkeyAppKey, "NoSunSch", "REG_DWORD", myValue);
                }
                else
                {
                    string myValue = Convert.ToString(Convert.ToChar(1));
                    myRegistry.WriteString(rkeyAppKey, "NoSunSch", "REG_DWORD", myValue);
                }
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Monday's on time is copied to the other six days only while Monday is used for all days.
        /// It is then stored as MonSchOn in the text form given by Time.ToString, and the wake-up
        /// is recomputed.
        /// </summary>
        private void tbxMonOn_TimeChanged(object sender, System.EventArgs e)
        {
            if (chkUseMonForAllDays.Checked == true)
            {
                tbxTueOn.Time = tbxMonOn.Time;
                tbxWedOn.Time = tbxMonOn.Time;
                tbxThuOn.Time = tbxMonOn.Time;
                tbxFriOn.Time = tbxMonOn.Time;
                tbxSatOn.Time = tbxMonOn.Time;
                tbxSunOn.Time = tbxMonOn.Time;
            }            

            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxMonOn.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "MonSchOn", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Same as Monday's on handler but for the off time: copied to the other days while
        /// following Monday, then stored as MonSchOff.
        /// </summary>
        private void tbxMonOff_TimeChanged(object sender, System.EventArgs e)
        {
            if (chkUseMonForAllDays.Checked == true)
            {
                tbxTueOff.Time = tbxMonOff.Time;
                tbxWedOff.Time = tbxMonOff.Time;
                tbxThuOff.Time = tbxMonOff.Time;
                tbxFriOff.Time = tbxMonOff.Time;
                tbxSatOff.Time = tbxMonOff.Time;
                tbxSunOff.Time = tbxMonOff.Time;
            }

            
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxMonOff.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "MonSchOff", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Stores Tuesday's on time as TueSchOn without touching other days. If the key cannot be
        /// opened the value is not stored, yet mySetWakeUp still runs.
        /// </summary>
        private void tbxTueOn_TimeChanged(object sender, System.EventArgs e)
        {
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxTueOn.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "TueSchOn", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Tuesday's off time goes to TueSchOff, and mySetWakeUp follows so the next wake-up
        /// reflects it.
        /// </summary>
        private void tbxTueOff_TimeChanged(object sender, System.EventArgs e)
        {
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxTueOff.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "TueSchOff", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Wednesday's on time is stored as WedSchOn in the Time.ToString text form, then the
        /// wake-up is set again.
        /// </summary>
        private void tbxWedOn_TimeChanged(object sender, System.EventArgs e)
        {
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxWedOn.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "WedSchOn", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Wednesday's off time is stored as WedSchOff before the wake-up is recomputed.
        /// </summary>
        private void tbxWedOff_TimeChanged(object sender, System.EventArgs e)
        {
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxWedOff.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "WedSchOff", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Thursday's on time goes to ThuSchOn; only this one value changes.
        /// </summary>
        private void tbxThuOn_TimeChanged(object sender, System.EventArgs e)
        {
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxThuOn.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "ThuSchOn", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Thursday's off time goes to ThuSchOff, followed by mySetWakeUp.
        /// </summary>
        private void tbxThuOff_TimeChanged(object sender, System.EventArgs e)
        {
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxThuOff.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "ThuSchOff", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Friday's on time is stored as FriSchOn, then the wake-up is set again.
        /// </summary>
        private void tbxFriOn_TimeChanged(object sender, System.EventArgs e)
        {
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxFriOn.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "FriSchOn", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Friday's off time is stored as FriSchOff before mySetWakeUp.
        /// </summary>
        private void tbxFriOff_TimeChanged(object sender, System.EventArgs e)
        {
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxFriOff.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "FriSchOff", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Saturday's on time is stored as SatSchOn; other days are left as they are.
        /// </summary>
        private void tbxSatOn_TimeChanged(object sender, System.EventArgs e)
        {
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxSatOn.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "SatSchOn", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Saturday's off time goes to SatSchOff, then the wake-up is recomputed.
        /// </summary>
        private void tbxSatOff_TimeChanged(object sender, System.EventArgs e)
        {
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxSatOff.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "SatSchOff", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Sunday's on time is stored as SunSchOn before mySetWakeUp.
        /// </summary>
        private void tbxSunOn_TimeChanged(object sender, System.EventArgs e)
        {
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxSunOn.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "SunSchOn", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }

        /// <summary>
        /// Sunday's off time is stored as SunSchOff, then the wake-up is set again.
        /// </summary>
        private void tbxSunOff_TimeChanged(object sender, System.EventArgs e)
        {
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                string myValue = tbxSunOff.Time.ToString();
                myRegistry.WriteString(rkeyAppKey, "SunSchOff", "REG_SZ", myValue);
                myRegistry.CloseKey(rkeyAppKey);
            }

            mySetWakeUp();
        }
        #endregion

        #region Closing
        /// <summary>
        /// Every close request is cancelled first. The app leaves only when the AllowClose DWORD
        /// reads 1 and no phone thread is running; if the key cannot be opened or either test
        /// fails, the form stays open. On leaving it releases the line and TAPI as Timer_Tick does,
        /// and also calls CeRunAppAtTimeCancel for stAppPath.
        /// </summary>
        private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            UInt32 rkeyAppKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (rkeyAppKey != 0)
            {
                int myAllowClose = myRegistry.ReadDWord(rkeyAppKey, "AllowClose");
                myRegistry.CloseKey(rkeyAppKey);
                if ((boThreadRunning == false) && (myAllowClose == 1))
                {
                    if (myLine != null)
                    {
                        try
                        {
                            myLine.Dispose();
                            myLine = null;
                        }
                        catch { }
                    }
                    if (myTapi != null)
                    {
                        try
                        {
                            myTapi.Shutdown();
                            myTapi = null;
                        }
                        catch { }
                    }
                    CeRunAppAtTimeCancel(stAppPath, null);                    
                    myNotifyIcon.Remove();
                    // Application.Exit raises Closing, which would cancel it.
                    this.Closing -= new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
                    System.Windows.Forms.Application.Exit();
                }
            }            
        }
        #endregion

        #region On click events (tools menu)
        /// <summary>
        /// Switches the phone on by hand, under the same guard as Timer_Tick. myPhoneOffUntilCancel
        /// runs first so a pending manual off period is ended before the on thread starts.
        /// </summary>
        private void mnuToolsPhoneOn_Click(object sender, System.EventArgs e)
        {
            if ((boThreadRunning == false) && (boLicensed == true))
            {
                myPhoneOffUntilCancel();
                myPhoneOnThread();
            }
        }
        #endregion
    }
    #endregion
}
