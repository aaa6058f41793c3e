/*
 * Builds a fixed-size dialog of three labels and a Close button; the version label is filled once,
 * when the form is built, from the running assembly's version, and closing the form is its only
 * action.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace mPhoneSchedule
{
    /// <summary>
    /// Help > About: the program's name, its version and its maker.
    /// </summary>
    public class frmAbout : System.Windows.Forms.Form
    {
        private Label lblName;
        private Label lblVersion;
        private Label lblMaker;
        private Button btnClose;

        public frmAbout()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblName = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblMaker = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.lblName.Location = new System.Drawing.Point(8, 16);
            this.lblName.Size = new System.Drawing.Size(224, 16);
            this.lblName.Text = "Phone Schedule";
            this.lblVersion.Location = new System.Drawing.Point(8, 36);
            this.lblVersion.Size = new System.Drawing.Size(224, 16);
            this.lblVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.lblMaker.Location = new System.Drawing.Point(8, 56);
            this.lblMaker.Size = new System.Drawing.Size(224, 16);
            this.lblMaker.Text = "EvveRix.co.uk";
            this.btnClose.Location = new System.Drawing.Point(168, 84);
            this.btnClose.Size = new System.Drawing.Size(64, 22);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            this.ClientSize = new System.Drawing.Size(240, 116);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblMaker);
            this.Controls.Add(this.btnClose);
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Text = "About Phone Schedule";
        }

        private void btnClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
