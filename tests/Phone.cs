using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using EvveRix.MyRegistration;
using OpenNETCF.Tapi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mPhoneSchedule.Tests
{
    /// <summary>
    /// The program's main window, created as Main creates it and shown, on a scratch device:
    /// registry, calendar file, device log and device root (with its start-up shortcut).
    /// </summary>
    public class Phone : IDisposable
    {
        public const string AppKey = @"Software\EvveRix.co.uk\mPhoneSch";
        public const string InstallKey = @"CLSID\{A235895F-F653-4b96-B045-2F7D9061686F}\InprocServer32";
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "mPhoneSchedule-tests");
        public static readonly string Log = Path.Combine(Root, "device.log");
        public static readonly string Calendar = Path.Combine(Root, "calendar.txt");
        public static readonly string Shortcut = Path.Combine(Root, "windows", "StartUp", "mPhoneSchedule.lnk");
        public frmMain Form;
        private static readonly List<Exception> myErrors = new List<Exception>();

        static Phone()
        {
            string stProgram = Path.GetDirectoryName(new Uri(typeof(frmMain).Assembly.CodeBase).LocalPath);
            Directory.CreateDirectory(Path.GetDirectoryName(Shortcut));
            File.Copy(Path.Combine(stProgram, "windows", "StartUp", "mPhoneSchedule.lnk"), Shortcut, true);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("DEVICE_LOG", Log);
            Environment.SetEnvironmentVariable("POOM_CALENDAR", Calendar);
            Environment.CurrentDirectory = Root;
            // Only the program's own handlers count: Mono's painting has its own occasional faults.
            Application.ThreadException += delegate(object sender, ThreadExceptionEventArgs e)
            {
                if (e.Exception.ToString().Contains("mPhoneSchedule.frmMain"))
                {
                    myErrors.Add(e.Exception);
                }
            };
        }

        /// <summary>
        /// A fresh device: empty settings, no meetings, radio at full power; installed today
        /// (installedDaysAgo), or never run before (null).
        /// </summary>
        public Phone(int? installedDaysAgo = 0)
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\EvveRix.co.uk", false);
            Registry.LocalMachine.CreateSubKey(AppKey).Close();
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\{A235895F-F653-4b96-B045-2F7D9061686F}", false);
            if (installedDaysAgo != null)
            {
                string stDate = DateTime.Today.AddDays(-installedDaysAgo.Value).ToShortDateString();
                Registry.SetValue(@"HKEY_CLASSES_ROOT\" + InstallKey, "Default", new MyRegistration().Hash(stDate));
            }
            File.Delete(Calendar);
            NativeTapi.lineSetEquipmentState(IntPtr.Zero, LINEEQUIPSTATE.FULL);
            File.WriteAllText(Log, "");
        }

        /// <summary>
        /// Creates and shows the window and waits for the licence check of its activation.
        /// </summary>
        public Phone Start(params string[] args)
        {
            Form = new frmMain(args);
            Form.Show();
            Form.Activate();
            Pump(() => Get<Label>("lblRegistered").Visible, "the licence check on activation");
            Idle();
            return this;
        }

        /// <summary>
        /// Closes the window as a test ends, and starts it again on the same device.
        /// </summary>
        public Phone Restart(params string[] args)
        {
            Dispose();
            return Start(args);
        }

        public void Dispose()
        {
            if (Form != null)
            {
                Idle();
                Get<System.Windows.Forms.Timer>("Timer").Enabled = false;
                // A phone thread replaces the Tapi at its end, and a cycle clears boThreadRunning
                // for a moment between its halves: shut down each Tapi the window holds until it
                // stays the same.
                Tapi myTapi;
                do
                {
                    myTapi = Get<Tapi>("myTapi");
                    if (myTapi != null)
                    {
                        myTapi.Shutdown();
                    }
                    Thread.Sleep(200);
                }
                while (Get<Tapi>("myTapi") != myTapi);
                Form.Dispose();
                Form = null;
            }
            Exception[] myThrown = myErrors.ToArray();
            myErrors.Clear();
            Assert.Empty(myThrown);
        }

        /// <summary>
        /// Activates the window again, as a user does by closing another window over it.
        /// </summary>
        public void Reactivate()
        {
            using (Form myOther = new Form())
            {
                myOther.Show();
                Pump(() => System.Windows.Forms.Form.ActiveForm == myOther, "another window to take the focus");
            }
            Pump(() => System.Windows.Forms.Form.ActiveForm == Form, "the window to be activated again");
            Idle();
        }

        public T Get<T>(string name)
        {
            return (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public object Call(string name, params object[] args)
        {
            return typeof(frmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);
        }

        public void Click(string menuItem)
        {
            Get<MenuItem>(menuItem).PerformClick();
            Idle();
        }

        public void Tick()
        {
            Call("Timer_Tick", null, EventArgs.Empty);
            Idle();
        }

        public string Text(string label)
        {
            return Get<Control>(label).Text;
        }

        /// <summary>
        /// Waits until no phone thread runs, handling the window's messages meanwhile.
        /// </summary>
        public void Idle()
        {
            Pump(() => !Get<bool>("boThreadRunning"), "the phone thread to end");
        }

        public static void Pump(Func<bool> until, string what)
        {
            DateTime dtEnd = DateTime.Now.AddSeconds(20);
            while (!until() && DateTime.Now < dtEnd)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Application.DoEvents();
            Assert.True(until(), "Timed out waiting for " + what);
        }

        public static string DeviceLog()
        {
            return File.ReadAllText(Log);
        }

        public static object Setting(string name)
        {
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + AppKey, name, null);
        }
    }
}
