/*
 * Shows the application's licence in a fixed-size dialog: a stretched banner picture sits on top,
 * and the tall licence picture sits in a scrolling white panel above one button. The constructor
 * builds the controls from the designer's resources, then replaces the title, pictures, button
 * text and tooltip with those for the configured language, using a resource manager from
 * CApplication. Load sets up log4net before writing a start message. The dialog does not hand
 * control back to a caller, because the button, Escape, a click on the licence picture and the
 * close box all end the program.
 */
using System.Windows.Forms;
using log4net;
using System;

namespace EasySign
{
    /// <summary>
    /// Fereastra care afiseaza licenta aplicatiei
    /// </summary>
    public class FLicense : Form
    {
        #region --- Private & Protected Variables ---
        /// <summary>
        /// Resource manager for language settings.
        /// </summary>
        private System.Resources.ResourceManager rm;

        // The logger instance for logging messages.
        protected ILog log;
        #endregion

        #region Declaratii controale
        private System.Windows.Forms.StatusBarPanel stpMain;
        private System.Windows.Forms.GroupBox grpMain;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.StatusBar stbMain;
        /// <summary>
        /// AutoScroll makes this 241-pixel-high panel scrollable, because the licence picture
        /// inside it is 1335 pixels tall.
        /// </summary>
        private System.Windows.Forms.Panel pnlLicenta;
        private System.Windows.Forms.Button btnInchide;
        private System.Windows.Forms.PictureBox pcbBanner;
        private System.Windows.Forms.PictureBox pcbLicenta;
        private System.Windows.Forms.ToolTip Main_Tool_Tip;
        /// <summary>
        /// The tooltip is created with this container, so disposing the container in Dispose also
        /// disposes the tooltip.
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion
        #region --- Functions ---
        /// <summary>
        /// InitializeLanguageManager must run after InitializeComponent, or the designer's default
        /// images and texts would overwrite the language-specific ones.
        /// </summary>
        public FLicense()
        {
            // Required by Win Forms designer

            InitializeComponent();
            // Initialize LanguageManager
            InitializeLanguageManager();
        }

        /// <summary>
        /// Only a disposing call releases the container's components; a finalizer call (false) goes
        /// straight to the base class.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (Disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(Disposing);
        }
        #endregion

        #region --- Windows Form Designer generated code ---
        private System.ComponentModel.Container Components = null;
        
        /// <summary>
        /// Layout stays suspended while every control is configured, then resumes once at the end.
        /// Minimum and maximum size are both 600 by 462 and the border is FixedDialog, so the
        /// window cannot be resized.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FLicense));
            this.stbMain = new System.Windows.Forms.StatusBar();
            this.stpMain = new System.Windows.Forms.StatusBarPanel();
            this.grpMain = new System.Windows.Forms.GroupBox();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.pcbBanner = new System.Windows.Forms.PictureBox();
            this.pnlLicenta = new System.Windows.Forms.Panel();
            this.pcbLicenta = new System.Windows.Forms.PictureBox();
            this.btnInchide = new System.Windows.Forms.Button();
            this.Main_Tool_Tip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).BeginInit();
            this.grpMain.SuspendLayout();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbBanner)).BeginInit();
            this.pnlLicenta.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbLicenta)).BeginInit();
            this.SuspendLayout();
            // 
            // stbMain
            // 
            this.stbMain.Location = new System.Drawing.Point(0, 390);
            this.stbMain.Name = "stbMain";
            this.stbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.stpMain});
            this.stbMain.ShowPanels = true;
            this.stbMain.Size = new System.Drawing.Size(582, 25);
            this.stbMain.TabIndex = 0;
            this.stbMain.Text = "stbMain";
            // 
            // stpMain
            // 
            this.stpMain.Name = "stpMain";
            this.stpMain.Width = 1000;
            // 
            // grpMain
            // 
            this.grpMain.Controls.Add(this.pnlMain);
            this.grpMain.Controls.Add(this.btnInchide);
            this.grpMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpMain.Location = new System.Drawing.Point(0, 0);
            this.grpMain.Name = "grpMain";
            this.grpMain.Size = new System.Drawing.Size(582, 390);
            this.grpMain.TabIndex = 1;
            this.grpMain.TabStop = false;
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMain.Controls.Add(this.pcbBanner);
            this.pnlMain.Controls.Add(this.pnlLicenta);
            this.pnlMain.Location = new System.Drawing.Point(14, 17);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(554, 324);
            this.pnlMain.TabIndex = 2;
            // 
            // pcbBanner
            // 
            this.pcbBanner.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pcbBanner.Dock = System.Windows.Forms.DockStyle.Top;
            this.pcbBanner.Image = ((System.Drawing.Image)(resources.GetObject("pcbBanner.Image")));
            this.pcbBanner.Location = new System.Drawing.Point(0, 0);
            this.pcbBanner.Name = "pcbBanner";
            this.pcbBanner.Size = new System.Drawing.Size(554, 69);
            this.pcbBanner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pcbBanner.TabIndex = 12;
            this.pcbBanner.TabStop = false;
            // 
            // pnlLicenta
            // 
            this.pnlLicenta.AutoScroll = true;
            this.pnlLicenta.BackColor = System.Drawing.Color.White;
            this.pnlLicenta.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlLicenta.Controls.Add(this.pcbLicenta);
            this.pnlLicenta.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pnlLicenta.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlLicenta.Location = new System.Drawing.Point(0, 83);
            this.pnlLicenta.Name = "pnlLicenta";
            this.pnlLicenta.Size = new System.Drawing.Size(554, 241);
            this.pnlLicenta.TabIndex = 1;
            // 
            // pcbLicenta
            // 
            this.pcbLicenta.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pcbLicenta.Image = ((System.Drawing.Image)(resources.GetObject("pcbLicenta.Image")));
            this.pcbLicenta.Location = new System.Drawing.Point(4, 3);
            this.pcbLicenta.Name = "pcbLicenta";
            this.pcbLicenta.Size = new System.Drawing.Size(435, 1335);
            this.pcbLicenta.TabIndex = 1;
            this.pcbLicenta.TabStop = false;
            this.pcbLicenta.Click += new System.EventHandler(this.pcbLicenta_Click);
            // 
            // btnInchide
            // 
            this.btnInchide.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnInchide.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnInchide.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnInchide.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnInchide.Image = ((System.Drawing.Image)(resources.GetObject("btnInchide.Image")));
            this.btnInchide.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInchide.Location = new System.Drawing.Point(423, 350);
            this.btnInchide.Name = "btnInchide";
            this.btnInchide.Size = new System.Drawing.Size(144, 35);
            this.btnInchide.TabIndex = 0;
            this.btnInchide.Text = "Inchide";
            this.btnInchide.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, "Apasa pentru a inchide fereastra");
            this.btnInchide.Click += new System.EventHandler(this.btnInchide_Click);
            // 
            // FLicense
            // 
            this.AcceptButton = this.btnInchide;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnInchide;
            this.ClientSize = new System.Drawing.Size(582, 415);
            this.Controls.Add(this.grpMain);
            this.Controls.Add(this.stbMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(600, 462);
            this.MinimumSize = new System.Drawing.Size(600, 462);
            this.Name = "FLicense";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EasySign (Licenta)";
            this.Closed += new System.EventHandler(this.FLicense_Closed);
            this.Load += new System.EventHandler(this.FLicense_Load);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
            this.grpMain.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pcbBanner)).EndInit();
            this.pnlLicenta.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pcbLicenta)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region --- Events ---
        private void pcbBanner_Click(Object Sender, EventArgs E)
        {
        }
            
        private void pcbLicenta_Click(Object Sender, EventArgs E)
        {
            // Close raises the Closed event, so a click on the licence picture ends the
            // application through FLicense_Closed.
            Close();
        }
        
        /// <summary>
        /// Closed fires for every way of closing, including Escape through CancelButton and the
        /// window's close box, so all of them quit the application.
        /// </summary>
        private void FLicense_Closed(Object Sender, EventArgs E)
        {
            // Quit the entire application
            Application.Exit();
        }

        /// <summary>
        /// The log field stays null until Load runs, so nothing can log before the form is shown.
        /// </summary>
        private void FLicense_Load(object sender, EventArgs e)
        {
            // Logging is configured here, before the logger is fetched, so the first message goes
            // to the configured output.
            CApplication.log4netConfiguration(Application.LocalUserAppDataPath);
            this.log = log4net.LogManager.GetLogger(typeof(FLicense));
            this.log.Info("License started.\r\n");
        }
        /// <summary>
        /// The button's DialogResult also closes the form, and Exit ends the whole application
        /// either way.
        /// </summary>
        private void btnInchide_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
        #endregion
        /// <summary>
        /// Called from the constructor once InitializeComponent has created every control this
        /// method writes to.
        /// </summary>
        private void InitializeLanguageManager()
        {
            // Initialize the ResourceManager member
            rm = CApplication.InitializaLanguageManager(Properties.Settings.Default.Language, System.Reflection.Assembly.GetExecutingAssembly());

            // Set the text of each widget
            Text = "EasySign ( " + rm.GetString("LicenseTitle") + " )";
            // The resource lookups replace the designer's banner and licence pictures with the
            // ones for the chosen language.
            pcbBanner.Image = (System.Drawing.Image)rm.GetObject("pcbBanner");
            // The picture box takes the language's "license" resource in place of the licence
            // picture the designer loaded.
            pcbLicenta.Image = (System.Drawing.Image)rm.GetObject("license");
            btnInchide.Text = rm.GetString("btnClose");
            
            // SetToolTip replaces the tooltip set by the designer, so the button keeps only one
            // tooltip.
            Main_Tool_Tip.SetToolTip(btnInchide, rm.GetString("ttbtnClose"));
        }
    }
}
