// Stand-in for the ReflectionIT TimeBox library (ReflectionIT.Time and
// ReflectionIT.Windows.Forms.TimeBox), which no package registry serves. Only the members
// mPhoneSchedule uses are here, written from its callers.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace ReflectionIT
{
    /// <summary>
    /// A time of day in hours and minutes; it shows as a zero-padded "HH:mm".
    /// </summary>
    public class Time
    {
        private readonly int inHours;
        private readonly int inMinutes;

        public Time() : this(0, 0)
        {
        }

        public Time(int hours, int minutes)
        {
            inHours = hours;
            inMinutes = minutes;
        }

        public int Hours
        {
            get { return inHours; }
        }

        public int Minutes
        {
            get { return inMinutes; }
        }

        public override string ToString()
        {
            return inHours.ToString("00", CultureInfo.InvariantCulture) + ":" +
                inMinutes.ToString("00", CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            Time tmOther = obj as Time;
            return tmOther != null && tmOther.inHours == inHours && tmOther.inMinutes == inMinutes;
        }

        public override int GetHashCode()
        {
            return (inHours * 60) + inMinutes;
        }
    }
}

namespace ReflectionIT.Windows.Forms
{
    /// <summary>
    /// A text box holding a Time, shown as "HH:mm". A typed time is taken on leaving the box or
    /// on Enter; Up and Down step it by MinuteIncrement minutes.
    /// </summary>
    public class TimeBox : TextBox
    {
        private Time tmValue = new Time();
        private int inMinuteIncrement = 1;

        /// <summary>
        /// Raised only when Time takes a different value.
        /// </summary>
        public event EventHandler TimeChanged;

        public TimeBox()
        {
            Text = tmValue.ToString();
        }

        public Time Time
        {
            get { return tmValue; }
            set
            {
                bool boChanged = !value.Equals(tmValue);
                tmValue = value;
                Text = value.ToString();
                if (boChanged && TimeChanged != null)
                {
                    TimeChanged(this, EventArgs.Empty);
                }
            }
        }

        public int MinuteIncrement
        {
            get { return inMinuteIncrement; }
            set { inMinuteIncrement = value; }
        }

        protected override void OnLeave(EventArgs e)
        {
            TakeText();
            base.OnLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                TakeText();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                TakeText();
                int inStep = (e.KeyCode == Keys.Up) ? inMinuteIncrement : -inMinuteIncrement;
                int inTotal = (((tmValue.Hours * 60) + tmValue.Minutes + inStep) % 1440 + 1440) % 1440;
                Time = new Time(inTotal / 60, inTotal % 60);
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Takes a typed "H:mm" or "HH:mm" as the time; any other text goes back to the time's text.
        /// </summary>
        private void TakeText()
        {
            string stText = Text.Trim();
            int inColon = stText.IndexOf(':');
            int inHours;
            int inMinutes;
            if (inColon >= 1 && inColon <= 2 && stText.Length - inColon == 3 &&
                int.TryParse(stText.Substring(0, inColon), NumberStyles.None, CultureInfo.InvariantCulture, out inHours) &&
                int.TryParse(stText.Substring(inColon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out inMinutes) &&
                inHours <= 23 && inMinutes <= 59)
            {
                Time = new Time(inHours, inMinutes);
            }
            else
            {
                Text = tmValue.ToString();
            }
        }
    }
}
