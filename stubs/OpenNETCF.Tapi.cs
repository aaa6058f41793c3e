// Stand-in for OpenNETCF.Tapi, the phone's telephony layer: a plain stand-in of one phone with
// a few lines, one of them the "Cellular Line". The phone itself is not rebuilt. Its radio state
// lasts for the whole process; a change is told to every initialised Tapi as the device's
// "devspec:LINE_EQUIPSTATECHANGE" message, and Tapi.PlaceCall plays a call's messages.
using System;
using System.Collections.Generic;

namespace OpenNETCF.Tapi
{
    public enum LINEEQUIPSTATE
    {
        MINIMUM = 1,
        FULL = 5
    }

    public enum LINERADIOSUPPORT
    {
        ON = 1
    }

    [Flags]
    public enum LINEMEDIAMODE
    {
        INTERACTIVEVOICE = 0x4,
        DATAMODEM = 0x10
    }

    [Flags]
    public enum LINECALLPRIVILEGE
    {
        MONITOR = 0x2,
        OWNER = 0x4
    }

    public enum LINEREGMODE
    {
        AUTOMATIC = 1
    }

    public enum LINEOPFORMAT
    {
        NONE = 0
    }

    public class LINEDEVCAPS
    {
        public string LineName;
    }

    /// <summary>
    /// A message from the phone; ToString gives its text, such as "LINE_CALLSTATE:CONNECTED".
    /// </summary>
    public class LINEMESSAGE
    {
        private string stText;

        public LINEMESSAGE(string text)
        {
            stText = text;
        }

        public override string ToString()
        {
            return stText;
        }
    }

    public class Line : IDisposable
    {
        public IntPtr hLine;

        public Line(int id)
        {
            hLine = new IntPtr(id + 1);
        }

        public void Dispose()
        {
            hLine = IntPtr.Zero;
        }
    }

    public class Tapi
    {
        public delegate void MessageHandler(LINEMESSAGE msg);
        public event MessageHandler LineMessage;

        /// <summary>
        /// The phone's lines; a test may take the cellular one away.
        /// </summary>
        public static string[] LineNames = { "IrDA Line", "Cellular Line", "VoIP Line" };
        private static readonly List<Tapi> myTapis = new List<Tapi>();
        internal static LINEEQUIPSTATE myRadio = LINEEQUIPSTATE.FULL;
        private int inDevices = 0;

        public int NumDevices
        {
            get { return inDevices; }
        }

        public void Initialize()
        {
            inDevices = LineNames.Length;
            lock (myTapis)
            {
                myTapis.Add(this);
            }
        }

        public void Shutdown()
        {
            inDevices = 0;
            lock (myTapis)
            {
                myTapis.Remove(this);
            }
        }

        public int GetDevCaps(int i, out LINEDEVCAPS caps)
        {
            caps = new LINEDEVCAPS();
            caps.LineName = LineNames[i];
            return 0;
        }

        public Line CreateLine(int i, LINEMEDIAMODE mediaModes, LINECALLPRIVILEGE privileges)
        {
            return new Line(i);
        }

        /// <summary>
        /// Tells the message to every Tapi initialised now. The list is copied first, since
        /// handlers replace their Tapi instances.
        /// </summary>
        internal static void Raise(string stText)
        {
            Tapi[] myCopy;
            lock (myTapis)
            {
                myCopy = myTapis.ToArray();
            }
            foreach (Tapi myTapi in myCopy)
            {
                MessageHandler myHandler = myTapi.LineMessage;
                if (myHandler != null)
                {
                    myHandler(new LINEMESSAGE(stText));
                }
            }
        }

        /// <summary>
        /// The phone's input: a voice call is offered and connected now, and disconnected when
        /// the returned call is disposed.
        /// </summary>
        public static IDisposable PlaceCall()
        {
            Raise("LINE_APPNEWCALL");
            Raise("LINE_CALLINFO:MEDIAMODE");
            Raise("LINE_CALLSTATE:CONNECTED");
            return new Call();
        }

        private class Call : IDisposable
        {
            public void Dispose()
            {
                Raise("LINE_CALLSTATE:DISCONNECTED:NORMAL");
            }
        }
    }

    public static class NativeTapi
    {
        public static int lineGetEquipmentState(IntPtr hLine, out LINEEQUIPSTATE state, out LINERADIOSUPPORT support)
        {
            state = Tapi.myRadio;
            support = LINERADIOSUPPORT.ON;
            return 0;
        }

        public static int lineSetEquipmentState(IntPtr hLine, LINEEQUIPSTATE state)
        {
            if (state != Tapi.myRadio)
            {
                Tapi.myRadio = state;
                Tapi.Raise("devspec:LINE_EQUIPSTATECHANGE:" + state);
            }
            return 0;
        }

        public static int lineRegister(IntPtr hLine, LINEREGMODE mode, string operatorName, LINEOPFORMAT format)
        {
            return 0;
        }
    }
}
