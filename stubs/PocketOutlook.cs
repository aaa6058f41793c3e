// Stand-in for the Pocket Outlook object model (namespace PocketOutlook), which no package registry
// serves. Only the members mPhoneSchedule uses are here, written from its callers. The device's
// calendar is a plain text file named by the environment variable POOM_CALENDAR (unset or no such
// file: an empty calendar), read anew at each GetDefaultFolder. Blank lines and lines starting with
// '#' are skipped; times are yyyy-MM-dd HH:mm; busystatus 0 free, 1 tentative, 2 busy, 3 out of office.
//   start|end|busystatus|allday|subject
//   2026-12-15 14:30|2026-12-15 15:30|2|false|Project review
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PocketOutlook
{
    public enum OlDefaultFolders
    {
        olFolderCalendar = 9
    }

    /// <summary>
    /// The Outlook session: logs on and hands out the calendar folder.
    /// </summary>
    public class Application
    {
        public void Logon()
        {
        }

        public void Logoff()
        {
        }

        /// <summary>
        /// Reads the calendar file afresh and returns it as a folder.
        /// </summary>
        public Folder GetDefaultFolder(OlDefaultFolders f)
        {
            List<Appointment> lsAppts = new List<Appointment>();
            string stPath = Environment.GetEnvironmentVariable("POOM_CALENDAR");
            if (!string.IsNullOrEmpty(stPath) && File.Exists(stPath))
            {
                foreach (string stLine in File.ReadAllLines(stPath))
                {
                    if (stLine.Trim().Length == 0 || stLine[0] == '#')
                    {
                        continue;
                    }
                    string[] stFields = stLine.Split(new char[] { '|' }, 5);
                    if (stFields.Length < 5)
                    {
                        throw new FormatException(stPath + ": not start|end|busystatus|allday|subject: " + stLine);
                    }
                    Appointment oAppt = new Appointment();
                    oAppt.Start = DateTime.ParseExact(stFields[0].Trim(), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                    oAppt.End = DateTime.ParseExact(stFields[1].Trim(), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                    oAppt.BusyStatus = int.Parse(stFields[2].Trim(), CultureInfo.InvariantCulture);
                    oAppt.AllDayEvent = bool.Parse(stFields[3].Trim());
                    oAppt.Subject = stFields[4];
                    lsAppts.Add(oAppt);
                }
            }
            return new Folder(new ItemCollection(lsAppts));
        }
    }

    public class Folder
    {
        internal Folder(ItemCollection items)
        {
            Items = items;
        }

        public ItemCollection Items { get; private set; }
    }

    public class Appointment
    {
        internal Appointment()
        {
            Subject = "";
        }

        public DateTime Start { get; internal set; }
        public DateTime End { get; internal set; }
        public string Subject { get; internal set; }
        public int BusyStatus { get; internal set; }
        public bool AllDayEvent { get; internal set; }

        /// <summary>
        /// The value of a field named in a filter or sort ("Start", "BusyStatus", ...).
        /// </summary>
        internal object Field(string stName)
        {
            switch (stName)
            {
                case "Start": return Start;
                case "End": return End;
                case "Subject": return Subject;
                case "BusyStatus": return BusyStatus;
                case "AllDayEvent": return AllDayEvent;
                default: throw new ArgumentException("Unknown appointment field [" + stName + "]");
            }
        }
    }

    /// <summary>
    /// The appointments of a folder; Item is 1-based.
    /// </summary>
    public class ItemCollection
    {
        private List<Appointment> lsItems;

        internal ItemCollection(List<Appointment> items)
        {
            lsItems = items;
        }

        public int Count
        {
            get { return lsItems.Count; }
        }

        public object Item(int i)
        {
            return lsItems[i - 1];
        }

        /// <summary>
        /// The appointments matching a filter such as
        /// [Start] >= "15/12/2026 14:05:09" and ([BusyStatus] = 0 or [BusyStatus] = 2).
        /// </summary>
        public ItemCollection Restrict(string filter)
        {
            Func<Appointment, bool> fnMatch = new FilterParser(filter).Parse();
            return new ItemCollection(lsItems.Where(fnMatch).ToList());
        }

        /// <summary>
        /// Sorts in place by a field such as "[Start]"; equal values keep their order.
        /// </summary>
        public void Sort(string field, bool descending)
        {
            string stName = field.Trim().TrimStart('[').TrimEnd(']');
            Func<Appointment, object> fnKey = oAppt => oAppt.Field(stName);
            lsItems = (descending ? lsItems.OrderByDescending(fnKey) : lsItems.OrderBy(fnKey)).ToList();
        }
    }

    /// <summary>
    /// Recursive descent over: or-list := and-list {"or" and-list}; and-list := term {"and" term};
    /// term := "(" or-list ")" | "[" Field "]" op value, op among = &lt;&gt; &lt; &lt;= &gt; &gt;=.
    /// </summary>
    internal class FilterParser
    {
        private readonly string stText;
        private int inPos;

        internal FilterParser(string stFilter)
        {
            stText = stFilter;
        }

        internal Func<Appointment, bool> Parse()
        {
            Func<Appointment, bool> fnResult = ParseList(true);
            SkipSpaces();
            if (inPos < stText.Length)
            {
                throw Error("unexpected text");
            }
            return fnResult;
        }

        /// <summary>
        /// An or-list (boOr) or an and-list: items joined by the keyword, taken left to right.
        /// </summary>
        private Func<Appointment, bool> ParseList(bool boOr)
        {
            Func<Appointment, bool> fnLeft = boOr ? ParseList(false) : ParseTerm();
            while (Take(boOr ? "or" : "and", true))
            {
                Func<Appointment, bool> fnA = fnLeft;
                Func<Appointment, bool> fnB = boOr ? ParseList(false) : ParseTerm();
                fnLeft = boOr ? (Func<Appointment, bool>)(oAppt => fnA(oAppt) || fnB(oAppt)) : (oAppt => fnA(oAppt) && fnB(oAppt));
            }
            return fnLeft;
        }

        private Func<Appointment, bool> ParseTerm()
        {
            if (Take("("))
            {
                Func<Appointment, bool> fnInner = ParseList(true);
                Expect(")");
                return fnInner;
            }
            Expect("[");
            string stField = Until(']').Trim();
            object oSample = new Appointment().Field(stField);
            string stOp = new string[] { "<=", ">=", "<>", "=", "<", ">" }.FirstOrDefault(stCandidate => Take(stCandidate));
            if (stOp == null)
            {
                throw Error("operator expected");
            }
            IComparable oValue;
            if (oSample is DateTime || oSample is string)
            {
                // A quoted date is read in the current culture, as DateTime.ToString wrote it, and
                // taken to the minute, as the calendar keeps its times.
                Expect("\"");
                string stValue = Until('"');
                oValue = stValue;
                if (oSample is DateTime)
                {
                    DateTime dtValue = DateTime.Parse(stValue, CultureInfo.CurrentCulture);
                    oValue = dtValue.AddTicks(-(dtValue.Ticks % TimeSpan.TicksPerMinute));
                }
            }
            else
            {
                SkipSpaces();
                int inStart = inPos;
                while (inPos < stText.Length && (char.IsLetterOrDigit(stText[inPos]) || stText[inPos] == '-'))
                {
                    inPos++;
                }
                string stWord = stText.Substring(inStart, inPos - inStart);
                oValue = (oSample is bool) ? (IComparable)bool.Parse(stWord) : int.Parse(stWord, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            }
            // Each sign in the operator admits one outcome: "<>" admits less and greater.
            return oAppt =>
            {
                int inCmp = ((IComparable)oAppt.Field(stField)).CompareTo(oValue);
                return (inCmp == 0 && stOp.Contains("=")) || (inCmp < 0 && stOp.Contains("<")) || (inCmp > 0 && stOp.Contains(">"));
            };
        }

        private void SkipSpaces()
        {
            while (inPos < stText.Length && char.IsWhiteSpace(stText[inPos]))
            {
                inPos++;
            }
        }

        /// <summary>
        /// Takes a token (any case); with boWord, only when it is not the start of a longer word.
        /// </summary>
        private bool Take(string stToken, bool boWord = false)
        {
            SkipSpaces();
            int inEnd = inPos + stToken.Length;
            if (inEnd > stText.Length || string.Compare(stText, inPos, stToken, 0, stToken.Length, StringComparison.OrdinalIgnoreCase) != 0 ||
                (boWord && inEnd < stText.Length && char.IsLetterOrDigit(stText[inEnd])))
            {
                return false;
            }
            inPos = inEnd;
            return true;
        }

        private void Expect(string stToken)
        {
            if (!Take(stToken))
            {
                throw Error("'" + stToken + "' expected");
            }
        }

        /// <summary>
        /// The text up to the closing character, which is passed over.
        /// </summary>
        private string Until(char chClose)
        {
            int inEnd = stText.IndexOf(chClose, inPos);
            if (inEnd < 0)
            {
                throw Error("'" + chClose + "' expected");
            }
            string stValue = stText.Substring(inPos, inEnd - inPos);
            inPos = inEnd + 1;
            return stValue;
        }

        private FormatException Error(string stWhat)
        {
            return new FormatException("Restrict filter: " + stWhat + " at position " + inPos + " in: " + stText);
        }
    }
}
