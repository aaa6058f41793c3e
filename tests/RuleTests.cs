/*
 * Checks single rules through the same harness: the trial's day limit, how the next wake-up is
 * picked from ticked days and meetings, when Off Until is allowed, and which meetings count by
 * busy state.
 */
using System;
using System.IO;
using System.Windows.Forms;
using OpenNETCF.Tapi;
using ReflectionIT;
using ReflectionIT.Windows.Forms;
using Xunit;

namespace mPhoneSchedule.Tests
{
    /// <summary>
    /// The rules and branches the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Ordered Sunday first so a DayOfWeek cast to int indexes it, giving the suffix of that
        /// day's controls; Monday gives "Mon" for chkMon.
        /// </summary>
        private static readonly string[] stDays = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

        [Fact]
        public void TrialEndsAfterFifteenDays()
        {
            // At 15 the count reads 0 days yet switching still works; at 16 switching is disabled
            // and Phone Off leaves the radio at full.
            using (Phone myPhone = new Phone(15).Start())
            {
                Assert.Equal("0 days", myPhone.Text("lblDays"));
                Assert.True(myPhone.Get<Button>("btnPhoneOff").Enabled);
            }
            using (Phone myPhone = new Phone(16).Start())
            {
                Assert.Equal("0 days", myPhone.Text("lblDays"));
                Assert.False(myPhone.Get<Button>("btnPhoneOff").Enabled);
                Assert.False(myPhone.Get<MenuItem>("mnuToolsBluetoothOn").Enabled);
                Assert.False(myPhone.Get<MenuItem>("mnuToolsExit").Enabled);
                myPhone.Click("mnuToolsPhoneOff");
                Assert.Equal(LINEEQUIPSTATE.FULL, JobTests.Radio());
            }
        }

        [Fact]
        public void WakeUpTakesTomorrowsTimesOnceTodaysArePastOrUnticked()
        {
            using (Phone myPhone = new Phone().Start())
            {
                // The midnight guard keeps today's times within today, and now plus two minutes
                // still today.
                JobTests.ThisMinute(true);
                string stToday = stDays[(int)DateTime.Today.DayOfWeek];
                string stTomorrow = stDays[(int)DateTime.Today.AddDays(1).DayOfWeek];
                myPhone.Get<CheckBox>("chkUseMonForAllDays").Checked = false;
                myPhone.Get<CheckBox>("chk" + stToday).Checked = true;
                myPhone.Get<CheckBox>("chk" + stTomorrow).Checked = true;
                // Today's 00:00 on and off are both past, so the next event is tomorrow's 07:30 on
                // and the wake-up is set for it; with tomorrow on 23:00 and off 06:00, the earlier
                // off wins.
                myPhone.Get<TimeBox>("tbx" + stToday + "On").Time = new Time(0, 0);
                myPhone.Get<TimeBox>("tbx" + stToday + "Off").Time = new Time(0, 0);
                myPhone.Get<TimeBox>("tbx" + stTomorrow + "On").Time = new Time(7, 30);
                myPhone.Get<TimeBox>("tbx" + stTomorrow + "Off").Time = new Time(22, 30);
                Assert.Equal("Schedule: On tomorrow at 07:30", myPhone.Text("lblSchedule"));
                Assert.EndsWith("CeRunAppAtTime " + myPhone.Get<string>("stAppPath") + " " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + " 07:30\n", Phone.DeviceLog());
                myPhone.Get<TimeBox>("tbx" + stTomorrow + "On").Time = new Time(23, 0);
                myPhone.Get<TimeBox>("tbx" + stTomorrow + "Off").Time = new Time(6, 0);
                Assert.Equal("Schedule: Off tomorrow at 06:00", myPhone.Text("lblSchedule"));
                DateTime dtLater = DateTime.Now.AddMinutes(2);
                // An off time two minutes ahead brings today back; unticking today returns to
                // tomorrow's 06:00.
                myPhone.Get<TimeBox>("tbx" + stToday + "Off").Time = new Time(dtLater.Hour, dtLater.Minute);
                Assert.StartsWith("Schedule: Off at ", myPhone.Text("lblSchedule"));
                myPhone.Get<CheckBox>("chk" + stToday).Checked = false;
                Assert.Equal("Schedule: Off tomorrow at 06:00", myPhone.Text("lblSchedule"));
                // With today and tomorrow unticked, the meeting three days ahead at 10:00 becomes
                // the reason and the last logged wake-up is its start.
                DateTime dtTrip = DateTime.Today.AddDays(3).AddHours(10);
                File.WriteAllText(Phone.Calendar, dtTrip.ToString("yyyy-MM-dd HH:mm") + "|" + dtTrip.AddHours(2).ToString("yyyy-MM-dd HH:mm") + "|2|false|Trip");
                myPhone.Get<CheckBox>("chk" + stTomorrow).Checked = false;
                Assert.Equal("Reason: Meeting starts (Trip)", myPhone.Text("lblReason"));
                Assert.EndsWith(" " + dtTrip.ToString("yyyy-MM-dd HH:mm") + "\n", Phone.DeviceLog());
            }
        }

        [Fact]
        public void OffUntilIsDisabledWhenItWrapsPastMidnight()
        {
            using (Phone myPhone = new Phone().Start())
            {
                JobTests.ThisMinute(true);
                // After the guard five minutes stays within today; 23 h 55 min is 1435 minutes,
                // which from 00:05 or later reaches midnight or beyond, so the button is disabled.
                myPhone.Get<NumericUpDown>("numForMins").Value = 5;
                Assert.True(myPhone.Get<Button>("btnPhoneOffUntil").Enabled);
                myPhone.Get<NumericUpDown>("numForHours").Value = 23;
                myPhone.Get<NumericUpDown>("numForMins").Value = 55;
                Assert.False(myPhone.Get<Button>("btnPhoneOffUntil").Enabled);
            }
        }

        [Fact]
        public void MeetingsAreFilteredByTheTickedBusyStates()
        {
            Time myNow = JobTests.ThisMinute(true);
            DateTime dtNow = DateTime.Today.AddHours(myNow.Hours).AddMinutes(myNow.Minutes);
            using (Phone myPhone = new Phone().Start())
            {
                myPhone.Get<TimeBox>("tbxMonOn").Time = new Time(0, 0);
                myPhone.Get<TimeBox>("tbxMonOff").Time = new Time(0, 1);
                // Two meetings: state 2, "Busy one", two minutes ahead, and state 0 with a long
                // subject three minutes ahead; Monday's times are set to 00:00 and 00:01 first.
                File.WriteAllText(Phone.Calendar,
                    dtNow.AddMinutes(2).ToString("yyyy-MM-dd HH:mm") + "|" + dtNow.AddMinutes(9).ToString("yyyy-MM-dd HH:mm") + "|2|false|Busy one\n" +
                    dtNow.AddMinutes(3).ToString("yyyy-MM-dd HH:mm") + "|" + dtNow.AddMinutes(9).ToString("yyyy-MM-dd HH:mm") + "|0|false|A subject of over twenty characters\n");
                myPhone.Get<CheckBox>("chkScreenOff").Checked = false;
                myPhone.Get<CheckBox>("chkBusy").Checked = false;
                myPhone.Get<CheckBox>("chkFree").Checked = true;
                Assert.Equal(1, Phone.Setting("Free"));
                // With only Free ticked the state-0 meeting is picked and its subject is cut to
                // its first 18 characters plus ".."; ticking Busy too makes the earlier state-2
                // meeting the one named.
                myPhone.Tick();
                Assert.Equal("Reason: Meeting starts (A subject of over ..)", myPhone.Text("lblReason"));
                myPhone.Get<CheckBox>("chkBusy").Checked = true;
                myPhone.Tick();
                Assert.Equal("Reason: Meeting starts (Busy one)", myPhone.Text("lblReason"));
            }
        }
    }
}
