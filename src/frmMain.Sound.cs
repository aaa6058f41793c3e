using System;

namespace mPhoneSchedule
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// A sound file played through the device's PlaySound, without waiting for its end.
        /// </summary>
        private class Sound
        {
            private const int SND_ASYNC = 0x1;
            private const int SND_FILENAME = 0x20000;
            private string stFileName;

            public Sound(string fileName)
            {
                stFileName = fileName;
            }

            public void Play()
            {
                WCE_PlaySound(stFileName, IntPtr.Zero, SND_ASYNC | SND_FILENAME);
            }
        }
    }
}
