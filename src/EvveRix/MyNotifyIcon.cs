using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvveRix.MyNotifyIcon
{
    /// <summary>
    /// The tray icon shown while the program runs; Click is raised when it is clicked.
    /// </summary>
    public class MyNotifyIcon
    {
        private NotifyIcon myIcon = new NotifyIcon();

        public event EventHandler Click
        {
            add { myIcon.Click += value; }
            remove { myIcon.Click -= value; }
        }

        public MyNotifyIcon()
        {
            myIcon.Icon = SystemIcons.Application;
            myIcon.Text = "Phone Schedule";
        }

        public void Add()
        {
            myIcon.Visible = true;
        }

        public void Remove()
        {
            myIcon.Visible = false;
        }
    }
}
