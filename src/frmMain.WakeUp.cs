/*
 * Works out the next moment the phone should be switched on or off and asks Windows CE to start
 * the program at that moment, showing the choice in two labels. The weekly timetable in the form's
 * check boxes and time boxes gives today's and the next day's on and off times, compared as
 * minutes since midnight. A temporary phone-off return time read from the registry takes priority
 * over the timetable. The Pocket Outlook calendar can then pull the time earlier, using the next
 * matching meeting start while the phone is on or the next meeting end while it is off. The method
 * writes today's times into the form's inOnHour, inOnMin, inOffHour and inOffMin fields, and reads
 * stAppKey, stAppPath, boPhoneIsOn and the four busy-status settings from the form.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

using PocketOutlook;
using ReflectionIT.Windows.Forms;

using EvveRix.MyRegistry;

namespace mPhoneSchedule
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Builds one wake-up time in three stages: a temporary phone-off return time or the
        /// timetable sets a first choice, a calendar meeting replaces it only if strictly earlier,
        /// and the result is passed to CeRunAppAtTime. stWakeUpTime is the value handed to the
        /// system, while dtWakeUpTime is the same moment as a DateTime, used for the meeting
        /// comparison and the label text.
        /// </summary>
        private void mySetWakeUp()
        {
            uint day;
            int tomorrowOnHour, tomorrowOnMin, tomorrowOffHour, tomorrowOffMin;
            System.DateTime localtime = System.DateTime.Now;
            SystemTime onTime, offTime;
            long inTimeOnForSchedule, inTimeOffForSchedule, inTimeOnTomorrow, inTimeOffTomorrow;
            int inTimeNow;
            uint key;
            SystemTime stPhoneOff;
            int inPhoneOff;
            string stPhoneOffUntil;
            int inPhoneHrOff, inPhoneMinOff;
            SystemTime stWakeUpTime;
            DateTime dtWakeUpTime;
            string stLabSchedule, stLabReason;
            bool anyPrevious;
            // Both flags start true, but every switch case overwrites them, since DayOfWeek only
            // yields 0 to 6.
            bool boToday = true, boTomorrow = true;
            string stWhere;

            // DayOfWeek numbers Sunday as 0 through Saturday as 6, which matches the case labels
            // of the switch below.
            day = Convert.ToUInt16(DateTime.Now.DayOfWeek);
            // The next-day locals are zeroed so they are definitely assigned after the switch, as
            // C# requires before they are read.
            tomorrowOnHour = 0;
            tomorrowOnMin = 0;
            tomorrowOffHour = 0;
            tomorrowOffMin = 0;

            localtime = DateTime.Now;

            // Fills the fields with today's on/off times and the locals with the next day's times,
            // and notes whether each of the two days is ticked. Saturday wraps round to Sunday.
            switch (day)
            {
                case 0:  //Sunday
                    boToday = this.chkSun.Checked;

                    // Today's times go into form fields rather than locals, so they remain on the
                    // form after this method returns.
                    this.inOnHour = tbxSunOn.Time.Hours;
                    this.inOnMin = tbxSunOn.Time.Minutes;

                    this.inOffHour = tbxSunOff.Time.Hours;
                    this.inOffMin = tbxSunOff.Time.Minutes;

                    boTomorrow = this.chkMon.Checked;
                    tomorrowOnHour = tbxMonOn.Time.Hours;
                    tomorrowOnMin = tbxMonOn.Time.Minutes;
                    tomorrowOffHour = tbxMonOff.Time.Hours;
                    tomorrowOffMin = tbxMonOff.Time.Minutes;

                    break;
                case 1:  //Monday
                    boToday = this.chkMon.Checked;

                    this.inOnHour = tbxMonOn.Time.Hours;
                    this.inOnMin = tbxMonOn.Time.Minutes;

                    this.inOffHour = tbxMonOff.Time.Hours;
                    this.inOffMin = tbxMonOff.Time.Minutes;

                    boTomorrow = this.chkTue.Checked;
                    tomorrowOnHour = tbxTueOn.Time.Hours;
                    tomorrowOnMin = tbxTueOn.Time.Minutes;
                    tomorrowOffHour = tbxTueOff.Time.Hours;
                    tomorrowOffMin = tbxTueOff.Time.Minutes;

                    break;
                case 2:  //Tuesday
                    boToday = this.chkTue.Checked;

                    this.inOnHour = tbxTueOn.Time.Hours;
                    this.inOnMin = tbxTueOn.Time.Minutes;

                    this.inOffHour = tbxTueOff.Time.Hours;
                    this.inOffMin = tbxTueOff.Time.Minutes;

                    boTomorrow = this.chkWed.Checked;
                    tomorrowOnHour = tbxWedOn.Time.Hours;
                    tomorrowOnMin = tbxWedOn.Time.Minutes;
                    tomorrowOffHour = tbxWedOff.Time.Hours;
                    tomorrowOffMin = tbxWedOff.Time.Minutes;
                    break;
                case 3:  //Wednesday
                    boToday = this.chkWed.Checked;

                    this.inOnHour = tbxWedOn.Time.Hours;
                    this.inOnMin = tbxWedOn.Time.Minutes;

                    this.inOffHour = tbxWedOff.Time.Hours;
                    this.inOffMin = tbxWedOff.Time.Minutes;

                    boTomorrow = this.chkThu.Checked;
                    tomorrowOnHour = tbxThuOn.Time.Hours;
                    tomorrowOnMin = tbxThuOn.Time.Minutes;
                    tomorrowOffHour = tbxThuOff.Time.Hours;
                    tomorrowOffMin = tbxThuOff.Time.Minutes;
                    break;

                case 4: //Thursday
                    boToday = this.chkThu.Checked;

                    this.inOnHour = tbxThuOn.Time.Hours;
                    this.inOnMin = tbxThuOn.Time.Minutes;

                    this.inOffHour = tbxThuOff.Time.Hours;
                    this.inOffMin = tbxThuOff.Time.Minutes;

                    boTomorrow = this.chkFri.Checked;
                    tomorrowOnHour = tbxFriOn.Time.Hours;
                    tomorrowOnMin = tbxFriOn.Time.Minutes;
                    tomorrowOffHour = tbxFriOff.Time.Hours;
                    tomorrowOffMin = tbxFriOff.Time.Minutes;
                    break;
                case 5:  //Friday
                    boToday = this.chkFri.Checked;

                    this.inOnHour = tbxFriOn.Time.Hours;
                    this.inOnMin = tbxFriOn.Time.Minutes;

                    this.inOffHour = tbxFriOff.Time.Hours;
                    this.inOffMin = tbxFriOff.Time.Minutes;

                    boTomorrow = this.chkSat.Checked;
                    tomorrowOnHour = tbxSatOn.Time.Hours;
                    tomorrowOnMin = tbxSatOn.Time.Minutes;
                    tomorrowOffHour = tbxSatOff.Time.Hours;
                    tomorrowOffMin = tbxSatOff.Time.Minutes;
                    break;
                case 6:  //Saturday
                    boToday = this.chkSat.Checked;

                    this.inOnHour = tbxSatOn.Time.Hours;
                    this.inOnMin = tbxSatOn.Time.Minutes;

                    this.inOffHour = tbxSatOff.Time.Hours;
                    this.inOffMin = tbxSatOff.Time.Minutes;
                    boTomorrow = this.chkSun.Checked;
                    tomorrowOnHour = tbxSunOn.Time.Hours;
                    tomorrowOnMin = tbxSunOn.Time.Minutes;
                    tomorrowOffHour = tbxSunOff.Time.Hours;
                    tomorrowOffMin = tbxSunOff.Time.Minutes;
                    break;
            }

            // onTime carries today's date from DateTime.Now and today's on hour and minute, with
            // seconds and milliseconds cleared.
            onTime = new SystemTime();
            onTime.wYear = System.Convert.ToUInt16(DateTime.Now.Year);
            onTime.wMonth = System.Convert.ToUInt16(DateTime.Now.Month);
            onTime.wDayOfWeek = System.Convert.ToUInt16(DateTime.Now.DayOfWeek);
            onTime.wDay = System.Convert.ToUInt16(DateTime.Now.Day);
            onTime.wHour = System.Convert.ToUInt16(inOnHour);
            onTime.wMinute = System.Convert.ToUInt16(inOnMin);
            onTime.wSecond = 0;
            onTime.wMilliseconds = 0;

            // Times become minutes since midnight so they compare as plain numbers: 07:30 gives 7
            // * 60 + 30 = 450, and the range is 0 to 1439.
            inTimeOnForSchedule = (inOnHour * 60) + inOnMin;

            offTime = new SystemTime();
            offTime.wYear = System.Convert.ToUInt16(DateTime.Now.Year);
            offTime.wMonth = System.Convert.ToUInt16(DateTime.Now.Month);
            offTime.wDayOfWeek = System.Convert.ToUInt16(DateTime.Now.DayOfWeek);
            offTime.wDay = System.Convert.ToUInt16(DateTime.Now.Day);
            offTime.wHour = System.Convert.ToUInt16(inOffHour);
            offTime.wMinute = System.Convert.ToUInt16(inOffMin);
            offTime.wSecond = 0;
            offTime.wMilliseconds = 0;

            localtime = DateTime.Now;
            // AddDays rolls over month and year ends, so on 31 December the next-day structures
            // get 1 January of the following year.
            DateTime tomorrow = localtime.AddDays(1);

            inTimeOffForSchedule = (inOffHour * 60) + inOffMin;

            // The next-day structures use tomorrow's date with the times read from the next day's
            // controls in the switch.
            SystemTime onTimeTomorrow = new SystemTime();
            onTimeTomorrow.wYear = System.Convert.ToUInt16(tomorrow.Year);
            onTimeTomorrow.wMonth = System.Convert.ToUInt16(tomorrow.Month);
            onTimeTomorrow.wDayOfWeek = System.Convert.ToUInt16(tomorrow.DayOfWeek);
            onTimeTomorrow.wDay = System.Convert.ToUInt16(tomorrow.Day);
            onTimeTomorrow.wHour = System.Convert.ToUInt16(tomorrowOnHour);
            onTimeTomorrow.wMinute = System.Convert.ToUInt16(tomorrowOnMin);
            onTimeTomorrow.wSecond = 0;
            onTimeTomorrow.wMilliseconds = 0;

            inTimeOnTomorrow = (tomorrowOnHour * 60) + tomorrowOnMin;

            SystemTime offTimeTomorrow = new SystemTime();
            offTimeTomorrow.wYear = System.Convert.ToUInt16(tomorrow.Year);
            offTimeTomorrow.wMonth = System.Convert.ToUInt16(tomorrow.Month);
            offTimeTomorrow.wDayOfWeek = System.Convert.ToUInt16(tomorrow.DayOfWeek);
            offTimeTomorrow.wDay = System.Convert.ToUInt16(tomorrow.Day);
            offTimeTomorrow.wHour = System.Convert.ToUInt16(tomorrowOffHour);
            offTimeTomorrow.wMinute = System.Convert.ToUInt16(tomorrowOffMin);
            offTimeTomorrow.wSecond = 0;
            offTimeTomorrow.wMilliseconds = 0;

            inTimeOffTomorrow = (tomorrowOffHour * 60) + tomorrowOffMin;

            // An unticked day has no switch times: today's then count as past, so the next day's
            // are used, and an unticked next day gives none.
            if (!boToday)
            {
                inTimeOnForSchedule = 0;
                inTimeOffForSchedule = 0;
            }
            if (!boTomorrow)
            {
                inTimeOnTomorrow = inTimeOffTomorrow;
            }

            // Seconds are dropped, so at 07:00:30 with an on time of 07:00 both values are 420,
            // and the on time already counts as reached.
            inTimeNow = (DateTime.Now.Hour * 60) + DateTime.Now.Minute;

            key = 0;
            // Find out if user has temporarily turned the phone off -if so, use the return time for the wake up time
            stPhoneOff = new SystemTime();
            inPhoneOff = 0;
            stPhoneOffUntil = "";
            // A zero handle means the key could not be opened; PhoneOff then stays 0 and the
            // timetable decides.
            key = myRegistry.OpenKey("HKLM", stAppKey);

            if (key != 0)
            {
                // Any non-zero PhoneOff value marks the phone as temporarily off, since
                // Convert.ToBoolean on an integer is true for every non-zero value.
                inPhoneOff = myRegistry.ReadDWord(key, "PhoneOff");
                stPhoneOffUntil = myRegistry.ReadString(key, "PhoneOffUntil");

                if ((Convert.ToBoolean(inPhoneOff)))
                {
                    // The stored return time is read by position: characters 0-1 are the hour and
                    // 3-4 are the minute. The character between them is not read, so "07:45" gives
                    // 7 and 45. The date after them is the day the period ends; a value without
                    // one is placed on today's date.
                    inPhoneHrOff = System.Convert.ToInt16(stPhoneOffUntil.Substring(0, 2));
                    inPhoneMinOff = System.Convert.ToInt16(stPhoneOffUntil.Substring(3, 2));
                    DateTime dtOffDay = (stPhoneOffUntil.Length > 6) ? Convert.ToDateTime(stPhoneOffUntil.Substring(6)) : DateTime.Now;

                    // The date parts come from dtOffDay and the hour and minute from the parsed
                    // string.
                    stPhoneOff.wYear = System.Convert.ToUInt16(dtOffDay.Year);
                    stPhoneOff.wMonth = System.Convert.ToUInt16(dtOffDay.Month);
                    stPhoneOff.wDayOfWeek = System.Convert.ToUInt16(dtOffDay.DayOfWeek);
                    stPhoneOff.wDay = System.Convert.ToUInt16(dtOffDay.Day);
                    stPhoneOff.wHour = System.Convert.ToUInt16(inPhoneHrOff);
                    stPhoneOff.wMinute = System.Convert.ToUInt16(inPhoneMinOff);
                    stPhoneOff.wSecond = 0;
                    stPhoneOff.wMilliseconds = 0;
                }

                // The key is closed here and opened again later for the meeting stage.
                myRegistry.CloseKey(key);
            }

            // Work out what unit should do next for initial screen display
            stWakeUpTime = new SystemTime();
            // With no switch time from the timetable, any meeting comes earlier.
            dtWakeUpTime = DateTime.MaxValue;
            stLabSchedule = "";
            stLabReason = "";

            // The branches run in order and the first match wins: the phone-off time, then
            // tomorrow's times when both of today's are past, then today's remaining switch time.
            if (Convert.ToBoolean(inPhoneOff))
            {
                stWakeUpTime = stPhoneOff;
                dtWakeUpTime = new DateTime(stWakeUpTime.wYear, stWakeUpTime.wMonth, stWakeUpTime.wDay,
                    stWakeUpTime.wHour, stWakeUpTime.wMinute, stWakeUpTime.wSecond);
                stLabSchedule = "Schedule: On at " + dtWakeUpTime.ToShortTimeString();
                stLabReason = "Reason: Phone temporarily turned off";
            }
            else if (inTimeNow >= inTimeOnForSchedule && inTimeNow >= inTimeOffForSchedule &&
                    inTimeOnTomorrow < inTimeOffTomorrow)
            {
                stWakeUpTime = onTimeTomorrow;
                dtWakeUpTime = new DateTime(stWakeUpTime.wYear, stWakeUpTime.wMonth, stWakeUpTime.wDay,
                    stWakeUpTime.wHour, stWakeUpTime.wMinute, stWakeUpTime.wSecond);
                stLabSchedule = "Schedule: On tomorrow at " + dtWakeUpTime.ToShortTimeString();
                stLabReason = "Reason: Scheduled";
            }
            else if (inTimeNow >= inTimeOnForSchedule && inTimeNow >= inTimeOffForSchedule &&
                    inTimeOnTomorrow > inTimeOffTomorrow)
            {
                stWakeUpTime = offTimeTomorrow;
                dtWakeUpTime = new DateTime(stWakeUpTime.wYear, stWakeUpTime.wMonth, stWakeUpTime.wDay,
                    stWakeUpTime.wHour, stWakeUpTime.wMinute, stWakeUpTime.wSecond);
                stLabSchedule = "Schedule: Off tomorrow at " + dtWakeUpTime.ToShortTimeString();
                stLabReason = "Reason: Scheduled";
            }
            else if (inTimeNow >= inTimeOnForSchedule && inTimeNow < inTimeOffForSchedule)
            {
                stWakeUpTime = offTime;
                dtWakeUpTime = new DateTime(stWakeUpTime.wYear, stWakeUpTime.wMonth, stWakeUpTime.wDay,
                    stWakeUpTime.wHour, stWakeUpTime.wMinute, stWakeUpTime.wSecond);
                stLabSchedule = "Schedule: Off at " + dtWakeUpTime.ToShortTimeString();
                stLabReason = "Reason: Scheduled";
            }
            else if (inTimeNow < inTimeOnForSchedule && inTimeNow >= inTimeOffForSchedule)
            {
                stWakeUpTime = onTime;
                dtWakeUpTime = new DateTime(stWakeUpTime.wYear, stWakeUpTime.wMonth, stWakeUpTime.wDay,
                    stWakeUpTime.wHour, stWakeUpTime.wMinute, stWakeUpTime.wSecond);
                stLabSchedule = "Schedule: On at " + dtWakeUpTime.ToShortTimeString();
                stLabReason = "Reason: Scheduled";
            }
            else if (inTimeNow < inTimeOnForSchedule && inTimeNow < inTimeOffForSchedule)
            {
                // When today's on and off values are equal, neither inner branch sets a time,
                // leaving the labels empty and dtWakeUpTime at MaxValue.
                if (inTimeOnForSchedule < inTimeOffForSchedule)
                {
                    stWakeUpTime = onTime;
                    dtWakeUpTime = new DateTime(stWakeUpTime.wYear, stWakeUpTime.wMonth, stWakeUpTime.wDay,
                        stWakeUpTime.wHour, stWakeUpTime.wMinute, stWakeUpTime.wSecond);
                    stLabSchedule = "Schedule: On at " + dtWakeUpTime.ToShortTimeString();
                    stLabReason = "Reason: Scheduled";
                }
                else if (inTimeOnForSchedule > inTimeOffForSchedule)
                {
                    stWakeUpTime = offTime;
                    dtWakeUpTime = new DateTime(stWakeUpTime.wYear, stWakeUpTime.wMonth, stWakeUpTime.wDay,
                        stWakeUpTime.wHour, stWakeUpTime.wMinute, stWakeUpTime.wSecond);
                    stLabSchedule = "Schedule: Off at " + dtWakeUpTime.ToShortTimeString();
                    stLabReason = "Reason: Scheduled";
                }
            }

            // If this second open fails, the calendar is not consulted and the timetable or
            // phone-off choice stands.
            key = myRegistry.OpenKey("HKLM", stAppKey);
            if (key != 0)
            {
                // Work out if the meeting IN/OUT stuff is needed - assume not until proven otherwise
                if (inFree == 1 || inTentative == 1 || inDoNotBusy == 0 || inOutOfOffice == 1)
                {
                    // While the phone is on, the next meeting start is a moment to switch it off;
                    // while it is off, the next meeting end is a moment to switch it back on.
                    if (this.boPhoneIsOn)
                    {
                        // Get on/off times from appointements here - earliest meeting off time

                        stWhere = "[Start] >= \"" + DateTime.Now + "\" and [AllDayEvent] = false and (";
                        // anyPrevious places " or " between clauses only, never before the first
                        // one.
                        anyPrevious = false;

                        if (inFree == 1)
                        {
                            stWhere = stWhere + "[BusyStatus] = 0";
                            anyPrevious = true;
                        }

                        if (inTentative == 1)
                        {
                            if (anyPrevious)
                            {
                                stWhere = stWhere + " or ";
                            }
                            stWhere = stWhere + "[BusyStatus] = 1";
                            anyPrevious = true;
                        }

                        if (inDoNotBusy == 0)
                        {
                            if (anyPrevious)
                            {
                                stWhere = stWhere + " or ";
                            }
                            stWhere = stWhere + "[BusyStatus] = 2";
                            anyPrevious = true;
                        }

                        if (inOutOfOffice == 1)
                        {
                            if (anyPrevious)
                            {
                                stWhere = stWhere + " or ";
                            }
                            stWhere = stWhere + "[BusyStatus] = 3";
                            anyPrevious = true;
                        }

                        // With inFree 1, inTentative 0, inDoNotBusy 0 and inOutOfOffice 0 the
                        // filter ends in "([BusyStatus] = 0 or [BusyStatus] = 2)".
                        stWhere = stWhere + ")";

                        PocketOutlook.Application oApp = new PocketOutlook.Application();
                        // The session is logged on before the calendar folder is queried and
                        // logged off once the result has been used.
                        oApp.Logon();
                        PocketOutlook.ItemCollection colItems1 =
                            oApp.GetDefaultFolder(OlDefaultFolders.olFolderCalendar).Items.Restrict(stWhere);

                        if (colItems1.Count > 0)
                        {
                            // Passing false sorts ascending, so the first item of this 1-based
                            // collection is the meeting that starts soonest.
                            colItems1.Sort("[Start]", false);
                            PocketOutlook.Appointment oMeetingOff = (PocketOutlook.Appointment)colItems1.Item(1);
                            DateTime dtApptOff = oMeetingOff.Start;

                            // The meeting replaces the current choice only if strictly earlier.
                            // With no timetable time, dtWakeUpTime is still MaxValue, so any
                            // matching meeting wins; a meeting at exactly the scheduled time
                            // leaves the scheduled labels in place.
                            if (dtApptOff < dtWakeUpTime)
                            {
                                // The meeting's date and time, including seconds, are copied into
                                // stWakeUpTime, and dtWakeUpTime is rebuilt from them so both
                                // describe the same moment.
                                stWakeUpTime.wYear = System.Convert.ToUInt16(dtApptOff.Year);
                                stWakeUpTime.wMonth = System.Convert.ToUInt16(dtApptOff.Month);
                                stWakeUpTime.wDay = System.Convert.ToUInt16(dtApptOff.Day);
                                stWakeUpTime.wHour = System.Convert.ToUInt16(dtApptOff.Hour);
                                stWakeUpTime.wMinute = System.Convert.ToUInt16(dtApptOff.Minute);
                                stWakeUpTime.wSecond = System.Convert.ToUInt16(dtApptOff.Second);
                                stWakeUpTime.wMilliseconds = 0;
                                dtWakeUpTime = new DateTime(stWakeUpTime.wYear, stWakeUpTime.wMonth, stWakeUpTime.wDay,
                                    stWakeUpTime.wHour, stWakeUpTime.wMinute, stWakeUpTime.wSecond);

                                // The label wording depends on whether the meeting falls today, on
                                // the next calendar day, or later.
                                if (dtApptOff.Date.Equals(DateTime.Now.Date))
                                {
                                    // Appt is today
                                    stLabSchedule = "Schedule: Off at " + dtWakeUpTime.ToShortTimeString();
                                }
                                else if (dtApptOff.Date.Equals(DateTime.Now.AddDays(1).Date))
                                {
                                    // Appt is tomorrow
                                    stLabSchedule = "Schedule: Off tomorrow at " + dtWakeUpTime.ToShortDateString() + " " + dtWakeUpTime.ToShortTimeString();
                                }
                                else
                                {
                                    // Appt is on another day
                                    stLabSchedule = "Schedule: Off " + dtWakeUpTime.ToShortDateString() + " at " + dtWakeUpTime.ToShortTimeString();
                                }

                                // Subjects longer than 20 characters are cut to 18 plus "..",
                                // keeping the text inside the parentheses at 20 characters; a
                                // 25-character subject shows its first 18 characters and "..".
                                if (oMeetingOff.Subject.Length > 20)
                                {
                                    stLabReason = "Reason: Meeting starts (" + oMeetingOff.Subject.Substring(0, 18) + "..)";
                                }
                                else
                                {
                                    stLabReason = "Reason: Meeting starts (" + oMeetingOff.Subject + ")";
                                }
                            }

                            // Only the local references are cleared here; the session is logged
                            // off below whether or not a meeting was found.
                            oMeetingOff = null;
                        }

                        oApp.Logoff();
                        colItems1 = null;
                    }
                    else
                    {
                        // Get on/off times from appointements here - earliest meeting on time

                        stWhere = "[End] >= \"" + DateTime.Now + "\" and [AllDayEvent] = false and (";
                        anyPrevious = false;

                        if (inFree == 1)
                        {
                            stWhere = stWhere + "[BusyStatus] = 0";
                            anyPrevious = true;
                        }

                        if (inTentative == 1)
                        {
                            if (anyPrevious)
                            {
                                stWhere = stWhere + " or ";
                            }
                            stWhere = stWhere + "[BusyStatus] = 1";
                            anyPrevious = true;
                        }

                        if (inDoNotBusy == 0)
                        {
                            if (anyPrevious)
                            {
                                stWhere = stWhere + " or ";
                            }
                            stWhere = stWhere + "[BusyStatus] = 2";
                            anyPrevious = true;
                        }

                        if (inOutOfOffice == 1)
                        {
                            if (anyPrevious)
                            {
                                stWhere = stWhere + " or ";
                            }
                            stWhere = stWhere + "[BusyStatus] = 3";
                            anyPrevious = true;
                        }

                        stWhere = stWhere + ")";

                        PocketOutlook.Application oApp = new PocketOutlook.Application();
                        oApp.Logon();
                        PocketOutlook.ItemCollection colItems2 =
                            oApp.GetDefaultFolder(OlDefaultFolders.olFolderCalendar).Items.Restrict(stWhere);

                        if (colItems2.Count > 0)
                        {
                            // Sorting ascending by End makes the first item the matching meeting
                            // that finishes soonest.
                            colItems2.Sort("[End]", false);
                            PocketOutlook.Appointment oMeetingOn = (PocketOutlook.Appointment)colItems2.Item(1);
                            DateTime dtApptOn = oMeetingOn.End;

                            // As in the phone-on branch, the meeting's end replaces the current
                            // choice only when strictly earlier.
                            if (dtApptOn < dtWakeUpTime)
                            {
                                stWakeUpTime.wYear = System.Convert.ToUInt16(dtApptOn.Year);
                                stWakeUpTime.wMonth = System.Convert.ToUInt16(dtApptOn.Month);
                                stWakeUpTime.wDay = System.Convert.ToUInt16(dtApptOn.Day);
                                stWakeUpTime.wHour = System.Convert.ToUInt16(dtApptOn.Hour);
                                stWakeUpTime.wMinute = System.Convert.ToUInt16(dtApptOn.Minute);
                                stWakeUpTime.wSecond = System.Convert.ToUInt16(dtApptOn.Second);
                                stWakeUpTime.wMilliseconds = 0;
                                dtWakeUpTime = new DateTime(stWakeUpTime.wYear, stWakeUpTime.wMonth, stWakeUpTime.wDay,
                                    stWakeUpTime.wHour, stWakeUpTime.wMinute, stWakeUpTime.wSecond);

                                if (dtApptOn.Date.Equals(DateTime.Now.Date))
                                {
                                    // Appt was today
                                    stLabSchedule = "Schedule: On at " + dtWakeUpTime.ToShortTimeString();
                                }
                                else if (dtApptOn.Date.Equals(DateTime.Now.AddDays(1).Date))
                                {
                                    // Appt was tomorrow
                                    stLabSchedule = "Schedule: On tomorrow at " + dtWakeUpTime.ToShortDateString() + " " + dtWakeUpTime.ToShortTimeString();
                                }
                                else
                                {
                                    // Appt is on another day
                                    stLabSchedule = "Schedule: On " + dtWakeUpTime.ToShortDateString() + " at " + dtWakeUpTime.ToShortTimeString();
                                }

                                // Same truncation rule as above: more than 20 characters shows the
                                // first 18 followed by "..".
                                if (oMeetingOn.Subject.Length > 20)
                                {
                                    stLabReason = "Reason: Meeting ends (" + oMeetingOn.Subject.Substring(0, 18) + "..)";
                                }
                                else
                                {
                                    stLabReason = "Reason: Meeting ends (" + oMeetingOn.Subject + ")";
                                }
                            }

                            oMeetingOn = null;
                        }

                        oApp.Logoff();
                        colItems2 = null;
                    }
                }

                // Closes the key opened for the meeting stage, whether or not the calendar was
                // consulted.
                myRegistry.CloseKey(key);
            }

            // CeRunAppAtTime asks Windows CE to start the program at stAppPath at the given time.
            // If no branch chose a time, the SystemTime created before the cascade is passed as it
            // was.
            CeRunAppAtTime(stAppPath, ref stWakeUpTime);

            // The labels are written only after scheduling, so they show the same result that was
            // handed to the system, or stay empty when no time was chosen.
            this.lblSchedule.Text = stLabSchedule;
            this.lblReason.Text = stLabReason;
        }
    }
}
