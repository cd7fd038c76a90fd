/*
 * Shows a Windows Forms window that hosts the Shockwave Flash ActiveX control FP and lets the user
 * open, reload and close SWF files. On start the constructor plays Loader.swf from the
 * executable's folder when present; otherwise it reveals the loader panel, whose menu labels drive
 * the open, reload and close handlers. holdSWFLoc carries the current movie path from the
 * constructor or the open step to the reload handler, and noGo is loaded to drop the current
 * movie. Program.Main runs the form on an STA thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Elderscript
{
    public class Elderscript : Form
    {

        /*--------------------------------------------*/
        /*-----------------Variables------------------*/
        /*--------------------------------------------*/

        #region Variables
        public const int WM_NCLBUTTONDOWN = 0xA1;
        /// <summary>
        /// Sent with WM_NCLBUTTONDOWN, it tells Windows the left button went down on the caption,
        /// which starts a normal window drag.
        /// </summary>
        public const int HT_CAPTION = 0x2;

        /// <summary>
        /// Mirrors mainMenuP.Visible; userMenuB_Click flips both together.
        /// </summary>
        private bool menuSwitch = false;
        private OpenFileDialog OF;

        /// <summary>
        /// Path of the movie last loaded, reused by reloadSWF_Click; null until a movie is loaded.
        /// </summary>
        public string holdSWFLoc;
        /// <summary>
        /// True while the form is maximized through maxiB2_Click.
        /// </summary>
        private bool maxiCtrl = false;

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// A single space passed to LoadMovie in place of a path, used by the reload and close
        /// handlers to unload the current movie.
        /// </summary>
        public string noGo = " ";
        #endregion

        /*--------------------------------------------*/
        /*---------------Main Load Program------------*/
        /*--------------------------------------------*/

        #region SWF Program Startup Methods
        public Elderscript()
        {
            // Must run first: FP and pnlLoad are created there and used right below.
            InitializeComponent();

            // Automatically load Loader.swf if it exists
            string loaderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Loader.swf");
            // Looks in the assembly's folder, not the working directory.
            if (File.Exists(loaderPath))
            {
                holdSWFLoc = loaderPath;
                FP.LoadMovie(0, loaderPath);
                FP.Visible = true;
            }
            else
            {
                // pnlLoad starts hidden, so without this the user would see only the empty form
                // until btnShow is clicked.
                pnlLoad.Visible = true; // Show loader panel if Loader.swf is missing
            }
        }

        #endregion

        /*--------------------------------------------*/
        /*---------------Movie Form Controls----------*/
        /*--------------------------------------------*/

        #region Swf Movie Controls Menus
        private void top_border_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Only while the left button is held: releasing mouse capture and posting a caption hit
        /// makes Windows move the form as if its title bar were dragged.
        /// </summary>
        private void top_border_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                this.Update();
            }
        }

        private void closeB_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void userMenuB_Click(object sender, EventArgs e)
        {
            if (!menuSwitch)
            {
                menuSwitch = true;
                mainMenuP.Visible = true;
            }
            else
            {
                menuSwitch = false;
                mainMenuP.Visible = false;
            }
        }
        #endregion
        /*--------------------------------------------*/
        /*------------------Menu Actions--------------*/
        /*--------------------------------------------*/

        #region SWF File Load Methods
        private void OpenFileB_Click(object sender, EventArgs e)
        {

            // Disposes the dialog from a previous click before making a new one.
            OF?.Dispose();
            OF = new OpenFileDialog();
            OF.InitialDirectory = @"C:\";
            // The pattern "*.swf*" also matches extensions that start with swf.
            OF.Filter = "SWF File (*.swf*)|*.swf*";
            OF.Title = "Elderscript SWF Selector";

            // On cancel nothing changes, keeping the current movie and path.
            if (OF.ShowDialog() == DialogResult.OK)
            {
                holdSWFLoc = OF.FileName;
                FP.LoadMovie(0, holdSWFLoc);
                FP.Visible = true;
                // Hides the loader panel so it no longer covers the movie.
                pnlLoad.Visible = false;
            }
        }

        private void maxiB2_Click(object sender, EventArgs e)
        {
            if (!maxiCtrl)
            {
                maxiCtrl = true;
                this.WindowState = FormWindowState.Maximized;
            }
            else
            {
                this.maxiCtrl = false;
                this.WindowState = FormWindowState.Normal;
            }
        }

        private void reloadSWF_Click(object sender, EventArgs e)
        {
            // Loading noGo first makes the control drop the movie, so the second call starts the
            // same file afresh.
            FP.LoadMovie(0, noGo);
            FP.LoadMovie(0, holdSWFLoc);
            FP.Visible = true;
        }

        private void closeSWFile_Click(object sender, EventArgs e)
        {
            // FP is hidden as well, leaving the form background and btnShow.
            FP.LoadMovie(0, noGo);
            FP.Visible = false;
        }

        #endregion

        /*--------------------------------------------*/
        /*------------------Menu Actions--------------*/
        /*--------------------------------------------*/

        private void miniB_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void btnShow_Click(object sender, EventArgs e)
        {
            // Lets the user bring back the loader panel after a loaded movie has hidden it.
            pnlLoad.Visible = !pnlLoad.Visible;

        }

        /*--------------------------------------------*/
        /*------------------Designer------------------*/
        /*--------------------------------------------*/

        #region Designer
        private System.ComponentModel.IContainer components = null;
        private AxShockwaveFlashObjects.AxShockwaveFlash FP;
        private Panel mainMenuP;
        private Panel panel5;
        private Panel panel4;
        private Panel panel3;
        private Label OpenFileB;
        private Label closeSWFile;
        private Label reloadSWF;
        private Button btnShow;
        private Label lblTitle;
        private Panel pnlLoad;

        /// <summary>
        /// Nothing shown assigns components, so the base class is left to dispose the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls added first sit on top of the z-order, so pnlLoad and btnShow draw above FP,
        /// which fills the client area. FP's saved ActiveX state comes from the form's resources
        /// and is applied between BeginInit and EndInit.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Elderscript));
            this.FP = new AxShockwaveFlashObjects.AxShockwaveFlash();
            this.mainMenuP = new Panel();
            this.panel5 = new Panel();
            this.closeSWFile = new Label();
            this.panel4 = new Panel();
            this.reloadSWF = new Label();
            this.panel3 = new Panel();
            this.OpenFileB = new Label();
            this.btnShow = new Button();
            this.lblTitle = new Label();
            this.pnlLoad = new Panel();
            ((System.ComponentModel.ISupportInitialize)(this.FP)).BeginInit();
            this.mainMenuP.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            this.pnlLoad.SuspendLayout();
            this.SuspendLayout();

            this.FP.Dock = DockStyle.Fill;
            this.FP.Enabled = true;
            this.FP.Location = new Point(0, 0);
            this.FP.Name = "FP";
            this.FP.OcxState = ((AxHost.State)(resources.GetObject("FP.OcxState")));
            this.FP.Size = new Size(960, 550);
            this.FP.TabIndex = 0;
            this.FP.Visible = false;

            this.mainMenuP.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.mainMenuP.Controls.Add(this.panel5);
            this.mainMenuP.Controls.Add(this.panel4);
            this.mainMenuP.Controls.Add(this.panel3);
            this.mainMenuP.Location = new Point(148, 107);
            this.mainMenuP.Name = "mainMenuP";
            this.mainMenuP.Size = new Size(119, 68);
            this.mainMenuP.TabIndex = 3;

            this.panel5.BackColor = Color.FromArgb(22, 22, 22);
            this.panel5.Controls.Add(this.closeSWFile);
            this.panel5.Location = new Point(0, 47);
            this.panel5.Name = "panel5";
            this.panel5.Size = new Size(138, 20);
            this.panel5.TabIndex = 2;

            this.closeSWFile.AutoSize = true;
            this.closeSWFile.Font = new Font("Bahnschrift SemiCondensed", 9F);
            this.closeSWFile.ForeColor = Color.White;
            this.closeSWFile.Location = new Point(9, 1);
            this.closeSWFile.Name = "closeSWFile";
            this.closeSWFile.Size = new Size(77, 14);
            this.closeSWFile.TabIndex = 2;
            this.closeSWFile.Text = "Close SWF File";
            this.closeSWFile.Click += new EventHandler(this.closeSWFile_Click);

            this.panel4.BackColor = Color.FromArgb(22, 22, 22);
            this.panel4.Controls.Add(this.reloadSWF);
            this.panel4.Location = new Point(0, 25);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Size(138, 20);
            this.panel4.TabIndex = 1;

            this.reloadSWF.AutoSize = true;
            this.reloadSWF.Font = new Font("Bahnschrift SemiCondensed", 9F);
            this.reloadSWF.ForeColor = Color.White;
            this.reloadSWF.Location = new Point(9, 2);
            this.reloadSWF.Name = "reloadSWF";
            this.reloadSWF.Size = new Size(85, 14);
            this.reloadSWF.TabIndex = 1;
            this.reloadSWF.Text = "Reload SWF File";
            this.reloadSWF.Click += new EventHandler(this.reloadSWF_Click);

            this.panel3.BackColor = Color.FromArgb(22, 22, 22);
            this.panel3.Controls.Add(this.OpenFileB);
            this.panel3.Location = new Point(-2, 2);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(138, 20);
            this.panel3.TabIndex = 0;

            this.OpenFileB.AutoSize = true;
            this.OpenFileB.Font = new Font("Bahnschrift SemiCondensed", 9F);
            this.OpenFileB.ForeColor = Color.White;
            this.OpenFileB.Location = new Point(11, 2);
            this.OpenFileB.Name = "OpenFileB";
            this.OpenFileB.Size = new Size(76, 14);
            this.OpenFileB.TabIndex = 0;
            this.OpenFileB.Text = "Open SWF File";
            this.OpenFileB.Click += new EventHandler(this.OpenFileB_Click);

            this.btnShow.BackColor = Color.Black;
            this.btnShow.BackgroundImageLayout = ImageLayout.None;
            this.btnShow.FlatStyle = FlatStyle.Flat;
            this.btnShow.Location = new Point(954, 532);
            this.btnShow.Name = "btnShow";
            this.btnShow.Size = new Size(25, 18);
            this.btnShow.TabIndex = 4;
            this.btnShow.UseVisualStyleBackColor = false;
            this.btnShow.Click += new EventHandler(this.btnShow_Click);

            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Mongolian Baiti", 21.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.ForeColor = Color.Peru;
            this.lblTitle.Location = new Point(57, 47);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(307, 30);
            this.lblTitle.TabIndex = 5;
            this.lblTitle.Text = "Elderscript: SWF Loader";

            this.pnlLoad.Controls.Add(this.lblTitle);
            this.pnlLoad.Controls.Add(this.mainMenuP);
            this.pnlLoad.Location = new Point(276, 155);
            this.pnlLoad.Name = "pnlLoad";
            this.pnlLoad.Size = new Size(417, 223);
            this.pnlLoad.TabIndex = 7;
            this.pnlLoad.Visible = false;

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(64, 64, 64);
            this.ClientSize = new Size(960, 550);
            this.Controls.Add(this.pnlLoad);
            this.Controls.Add(this.btnShow);
            this.Controls.Add(this.FP);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Elderscript";
            this.StartPosition = FormStartPosition.CenterScreen;
            ((System.ComponentModel.ISupportInitialize)(this.FP)).EndInit();
            this.mainMenuP.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.pnlLoad.ResumeLayout(false);
            this.pnlLoad.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }

    /// <summary>
    /// STAThread is needed because the Flash player is a COM ActiveX control.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Elderscript());
        }
    }
}
