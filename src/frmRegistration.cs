/*
 * Shows a one-field dialog whose OK button writes the typed code, as given and with no check here,
 * to a string value named Registration under the local-machine key in stAppKey; Cancel closes
 * without writing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EvveRix.MyRegistry;

namespace mPhoneSchedule
{
    /// <summary>
    /// Tools > Registration: stores the code typed; the main window checks it when it is
    /// activated again.
    /// </summary>
    public class frmRegistration : System.Windows.Forms.Form
    {
        private const string stAppKey = "\\Software\\EvveRix.co.uk\\mPhoneSch";

        private Label lblCode;
        private TextBox txtRegistration;
        private Button btnOK;
        private Button btnCancel;

        public frmRegistration()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblCode = new System.Windows.Forms.Label();
            this.txtRegistration = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblCode.Location = new System.Drawing.Point(8, 16);
            this.lblCode.Size = new System.Drawing.Size(224, 16);
            this.lblCode.Text = "Registration code:";
            this.txtRegistration.Location = new System.Drawing.Point(8, 36);
            this.txtRegistration.Size = new System.Drawing.Size(224, 21);
            this.btnOK.Location = new System.Drawing.Point(96, 68);
            this.btnOK.Size = new System.Drawing.Size(64, 22);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            this.btnCancel.Location = new System.Drawing.Point(168, 68);
            this.btnCancel.Size = new System.Drawing.Size(64, 22);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.ClientSize = new System.Drawing.Size(240, 100);
            this.Controls.Add(this.lblCode);
            this.Controls.Add(this.txtRegistration);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Text = "Registration";
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            MyRegistry myRegistry = new MyRegistry();
            // A zero handle skips both the write and CloseKey, so only a key that was opened is
            // ever closed; the dialog closes either way.
            uint myKey = myRegistry.OpenKey("HKLM", stAppKey);
            if (myKey != 0)
            {
                myRegistry.WriteString(myKey, "Registration", "REG_SZ", txtRegistration.Text);
                myRegistry.CloseKey(myKey);
            }
            this.Close();
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
