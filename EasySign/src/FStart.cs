/*
 * Shows a start menu whose options each launch a separate process and leave the menu open. Clicks
 * and letter keys start EasySign.exe from the startup folder with a mode switch, and the AdES
 * handlers start EasySign_AdES.exe with the settings file path as the first argument. Hover
 * handlers write hint texts into the one status bar panel, and InitializeLanguageManager also sets
 * the tab titles and banner. All of these read rm, so that method must run before any handler
 * fires. The licence check reads the ApplicationData held by the form. Closing the form exits the
 * application, and showing it starts an update check.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using nsoftware.SecureBlackbox;

namespace EasySign
{
    /// <summary>
    /// Start menu form. Each option starts EasySign.exe from the application folder with a
    /// command-line switch and then stays open. Bulk and automated signing also require the
    /// "EasySign Robotic" licence row.
    /// </summary>
    public class FStart : System.Windows.Forms.Form
	{        
        /// <summary>
        /// Replaced by the ApplicationData passed to the second constructor. Only the parameterless
        /// constructor keeps this default instance.
        /// </summary>
        private ApplicationData _ApplicationData = new ApplicationData(true);
        /// <summary>
        /// Only FStart_KeyDown uses this flag. It sets it to true just before testing it, so every
        /// key press reaches the switch.
        /// </summary>
        bool MenuKey = false;
        /// <summary>
        /// Null until InitializeLanguageManager runs. Every hint, tab title, banner image and
        /// FMessage text is looked up through it.
        /// </summary>
        private System.Resources.ResourceManager rm;
        /// <summary>
        /// The only panel of stbMain. Handlers reach it as stbMain.Panels[0] rather than through
        /// this field.
        /// </summary>
        private System.Windows.Forms.StatusBarPanel stpMain;
        private System.Windows.Forms.GroupBox grpMain;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.StatusBar stbMain;
        private System.Windows.Forms.Button btnInchide;
        private System.Windows.Forms.TabControl Tab_Control_Actiuni;
        private System.Windows.Forms.PictureBox pcbS_PDF;
        private System.Windows.Forms.PictureBox pcbS;
        private System.Windows.Forms.PictureBox pcbV;
        private System.Windows.Forms.TabPage Semnare_Criptare_Tab_Page;
        private System.Windows.Forms.TabPage Operatii_Automatizate_Tab_Page;
        private System.Windows.Forms.GroupBox Semnare_Criptare_Group_Box;
        private System.Windows.Forms.TabPage Diverse_Tab_Page;
        private System.Windows.Forms.GroupBox Operatii_Diverse_Group_Box;
        private System.Windows.Forms.GroupBox Operatii_Automatizate_Group_Box;
        private System.Windows.Forms.PictureBox pcbC;
        private System.Windows.Forms.PictureBox pcbA;
        private System.Windows.Forms.GroupBox S_OD_01;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox S_SC_01;
        private System.Windows.Forms.PictureBox pcbS_A;
        private System.Windows.Forms.GroupBox S_SC_05;
        private System.Windows.Forms.GroupBox S_OA_01;
        /// <summary>
        /// InitializeLanguageManager replaces its image with the language-specific banner after the
        /// designer resources are applied.
        /// </summary>
        private System.Windows.Forms.PictureBox Banner;
        /// <summary>
        /// Owns Main_Tool_Tip and is the container that Dispose releases.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pcb_TS;
        private System.Windows.Forms.ToolTip Main_Tool_Tip;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.PictureBox pcbCertificate_Renewal;
        private System.Windows.Forms.PictureBox pcbCloud_Certificate_Import;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox S_SC_06;
        private System.Windows.Forms.PictureBox pcbLogo;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pcb_BulkSign;
        private System.Windows.Forms.GroupBox S_SC_02;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// A separate field from components, since the names differ only in case. Dispose releases
        /// only components.
        /// </summary>
        private System.ComponentModel.Container Components;

        /// <summary>
        /// Any error during setup is shown as a message and the form is still created. This
        /// constructor never removes the automated tab, so it stays visible and relies on the
        /// per-click licence check.
        /// </summary>
        public FStart()
		{
            try
            {
                InitializeComponent();
                InitializeLanguageManager();
            }
            catch (Exception ex)
            {
                // Only the exception text is shown. The form is still returned to the caller,
                // whatever setup step failed.
                MessageBox.Show(ex.Message);
            }
		}

        /// <summary>
        /// Order matters here. InitializeLanguageManager labels the tabs by index (0, 1, 2), so it
        /// must run before the automated tab is removed. After the removal, TabPages holds two
        /// pages and index 2 no longer exists.
        /// </summary>
        public FStart(ApplicationData AppData)
        {
            // The controls must exist before they can be labelled and before a tab page can be
            // removed.
            InitializeComponent();
            // Assigned before the licence check, so HasRoboticLicence reads the caller's DSLicense
            // and not the default instance.
            _ApplicationData = AppData;
            InitializeLanguageManager();
            // Without the licence, the automated page is taken out of the tab control rather than
            // hidden. Its buttons are also licence-checked on click.
            if (!HasRoboticLicence())
            {
                // Removing a page from Controls also removes it from TabPages, and the later pages
                // shift down. For example, [signing, automated, other] becomes [signing, other],
                // so the other-operations page moves from index 2 to 1.
                Tab_Control_Actiuni.Controls.Remove(Operatii_Automatizate_Tab_Page);               
            }            
        }


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool Disposing )
		{
			// Managed components are released only on an explicit Dispose(true), not on the
			// finalizer path.
			if( Disposing )
			{
				// The tooltip is registered with components, which is created in
				// InitializeComponent.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// The base call releases the form's window handle and its child controls.
			base.Dispose( Disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FStart));
            this.stbMain = new System.Windows.Forms.StatusBar();
            this.stpMain = new System.Windows.Forms.StatusBarPanel();
            this.grpMain = new System.Windows.Forms.GroupBox();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.Tab_Control_Actiuni = new System.Windows.Forms.TabControl();
            this.Semnare_Criptare_Tab_Page = new System.Windows.Forms.TabPage();
            this.Semnare_Criptare_Group_Box = new System.Windows.Forms.GroupBox();
            this.S_SC_02 = new System.Windows.Forms.GroupBox();
            this.pcbLogo = new System.Windows.Forms.PictureBox();
            this.S_SC_06 = new System.Windows.Forms.GroupBox();
            this.pcbS_PDF = new System.Windows.Forms.PictureBox();
            this.S_SC_01 = new System.Windows.Forms.GroupBox();
            this.S_SC_05 = new System.Windows.Forms.GroupBox();
            this.pcbS = new System.Windows.Forms.PictureBox();
            this.pcbV = new System.Windows.Forms.PictureBox();
            this.pcb_TS = new System.Windows.Forms.PictureBox();
            this.Operatii_Automatizate_Tab_Page = new System.Windows.Forms.TabPage();
            this.Operatii_Automatizate_Group_Box = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.pcb_BulkSign = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.S_OA_01 = new System.Windows.Forms.GroupBox();
            this.pcbS_A = new System.Windows.Forms.PictureBox();
            this.Diverse_Tab_Page = new System.Windows.Forms.TabPage();
            this.Operatii_Diverse_Group_Box = new System.Windows.Forms.GroupBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.pcbCloud_Certificate_Import = new System.Windows.Forms.PictureBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.pcbCertificate_Renewal = new System.Windows.Forms.PictureBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.S_OD_01 = new System.Windows.Forms.GroupBox();
            this.pcbC = new System.Windows.Forms.PictureBox();
            this.pcbA = new System.Windows.Forms.PictureBox();
            this.Banner = new System.Windows.Forms.PictureBox();
            this.btnInchide = new System.Windows.Forms.Button();
            this.Main_Tool_Tip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).BeginInit();
            this.grpMain.SuspendLayout();
            this.pnlMain.SuspendLayout();
            this.Tab_Control_Actiuni.SuspendLayout();
            this.Semnare_Criptare_Tab_Page.SuspendLayout();
            this.Semnare_Criptare_Group_Box.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcbLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbS_PDF)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbS)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbV)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcb_TS)).BeginInit();
            this.Operatii_Automatizate_Tab_Page.SuspendLayout();
            this.Operatii_Automatizate_Group_Box.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcb_BulkSign)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbS_A)).BeginInit();
            this.Diverse_Tab_Page.SuspendLayout();
            this.Operatii_Diverse_Group_Box.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbCloud_Certificate_Import)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbCertificate_Renewal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbC)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbA)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).BeginInit();
            this.SuspendLayout();
            // 
            // stbMain
            // 
            resources.ApplyResources(this.stbMain, "stbMain");
            this.stbMain.Name = "stbMain";
            this.stbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.stpMain});
            this.stbMain.ShowPanels = true;
            // 
            // stpMain
            // 
            resources.ApplyResources(this.stpMain, "stpMain");
            // 
            // grpMain
            // 
            this.grpMain.Controls.Add(this.pnlMain);
            resources.ApplyResources(this.grpMain, "grpMain");
            this.grpMain.Name = "grpMain";
            this.grpMain.TabStop = false;            
            // 
            // pnlMain
            // 
            resources.ApplyResources(this.pnlMain, "pnlMain");            
            this.pnlMain.Controls.Add(Tab_Control_Actiuni);
            this.pnlMain.Controls.Add(Banner);
            this.pnlMain.Controls.Add(btnInchide);
            this.pnlMain.Name = "pnlMain";                                 
            // 
            // Tab_Control_Actiuni
            // 
            this.Tab_Control_Actiuni.Controls.Add(Semnare_Criptare_Tab_Page);
            this.Tab_Control_Actiuni.Controls.Add(Operatii_Automatizate_Tab_Page);
            this.Tab_Control_Actiuni.Controls.Add(Diverse_Tab_Page);
            this.Tab_Control_Actiuni.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.Tab_Control_Actiuni, "Tab_Control_Actiuni");
            this.Tab_Control_Actiuni.Name = "Tab_Control_Actiuni";
            this.Tab_Control_Actiuni.SelectedIndex = 0;
            // 
            // Semnare_Criptare_Tab_Page
            // 
            this.Semnare_Criptare_Tab_Page.Controls.Add(Semnare_Criptare_Group_Box);
            resources.ApplyResources(this.Semnare_Criptare_Tab_Page, "Semnare_Criptare_Tab_Page");
            this.Semnare_Criptare_Tab_Page.Name = "Semnare_Criptare_Tab_Page";            
            // 
            // Semnare_Criptare_Group_Box
            // 
            this.Semnare_Criptare_Group_Box.Controls.Add(S_SC_02);
            this.Semnare_Criptare_Group_Box.Controls.Add(pcbLogo);
            this.Semnare_Criptare_Group_Box.Controls.Add(S_SC_06);
            this.Semnare_Criptare_Group_Box.Controls.Add(pcbS_PDF);
            this.Semnare_Criptare_Group_Box.Controls.Add(S_SC_01);
            this.Semnare_Criptare_Group_Box.Controls.Add(S_SC_05);
            this.Semnare_Criptare_Group_Box.Controls.Add(pcbS);
            this.Semnare_Criptare_Group_Box.Controls.Add(pcbV);
            this.Semnare_Criptare_Group_Box.Controls.Add(pcb_TS);
            this.Semnare_Criptare_Group_Box.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.Semnare_Criptare_Group_Box, "Semnare_Criptare_Group_Box");
            this.Semnare_Criptare_Group_Box.Name = "Semnare_Criptare_Group_Box";
            this.Semnare_Criptare_Group_Box.TabStop = false;
            // 
            // S_SC_02
            // 
            resources.ApplyResources(this.S_SC_02, "S_SC_02");
            this.S_SC_02.Name = "S_SC_02";
            this.S_SC_02.TabStop = false;
            // 
            // pcbLogo
            // 
            resources.ApplyResources(this.pcbLogo, "pcbLogo");
            this.pcbLogo.Name = "pcbLogo";
            this.pcbLogo.TabStop = false;
            // 
            // S_SC_06
            // 
            this.S_SC_06.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.S_SC_06, "S_SC_06");
            this.S_SC_06.Name = "S_SC_06";
            this.S_SC_06.TabStop = false;
            // 
            // pcbS_PDF
            // 
            this.pcbS_PDF.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.pcbS_PDF, "pcbS_PDF");
            this.pcbS_PDF.Name = "pcbS_PDF";
            this.pcbS_PDF.TabStop = false;
            this.pcbS_PDF.Click += new System.EventHandler(this.pcbS_PDF_Click);
            this.pcbS_PDF.MouseEnter += new System.EventHandler(this.pcbS_PDF_MouseEnter);
            this.pcbS_PDF.MouseLeave += new System.EventHandler(this.pcbS_MouseLeave);
            // 
            // S_SC_01
            // 
            resources.ApplyResources(this.S_SC_01, "S_SC_01");
            this.S_SC_01.Name = "S_SC_01";
            this.S_SC_01.TabStop = false;
            // 
            // S_SC_05
            // 
            resources.ApplyResources(this.S_SC_05, "S_SC_05");
            this.S_SC_05.Name = "S_SC_05";
            this.S_SC_05.TabStop = false;
            // 
            // pcbS
            // 
            this.pcbS.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.pcbS, "pcbS");
            this.pcbS.Name = "pcbS";
            this.pcbS.TabStop = false;
            this.pcbS.Click += new System.EventHandler(this.pcbS_Click);
            this.pcbS.MouseEnter += new System.EventHandler(this.pcbS_MouseEnter);
            this.pcbS.MouseLeave += new System.EventHandler(this.pcbS_MouseLeave);
            // 
            // pcbV
            // 
            this.pcbV.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.pcbV, "pcbV");
            this.pcbV.Name = "pcbV";
            this.pcbV.TabStop = false;
            this.pcbV.Click += new System.EventHandler(this.pcbV_Click);
            this.pcbV.MouseEnter += new System.EventHandler(this.pcbV_MouseEnter);
            this.pcbV.MouseLeave += new System.EventHandler(this.pcbS_MouseLeave);
            // 
            // pcb_TS
            // 
            this.pcb_TS.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.pcb_TS, "pcb_TS");
            this.pcb_TS.Name = "pcb_TS";
            this.pcb_TS.TabStop = false;
            this.pcb_TS.Click += new System.EventHandler(this.pcb_TS_Click);
            this.pcb_TS.MouseEnter += new System.EventHandler(this.pcb_TS_MouseEnter);
            this.pcb_TS.MouseLeave += new System.EventHandler(this.pcbS_MouseLeave);
            // 
            // Operatii_Automatizate_Tab_Page
            // 
            this.Operatii_Automatizate_Tab_Page.Controls.Add(Operatii_Automatizate_Group_Box);
            resources.ApplyResources(this.Operatii_Automatizate_Tab_Page, "Operatii_Automatizate_Tab_Page");
            this.Operatii_Automatizate_Tab_Page.Name = "Operatii_Automatizate_Tab_Page";
            // 
            // Operatii_Automatizate_Group_Box
            // 
            this.Operatii_Automatizate_Group_Box.Controls.Add(groupBox1);
            this.Operatii_Automatizate_Group_Box.Controls.Add(pcb_BulkSign);
            this.Operatii_Automatizate_Group_Box.Controls.Add(pictureBox1);
            this.Operatii_Automatizate_Group_Box.Controls.Add(S_OA_01);
            this.Operatii_Automatizate_Group_Box.Controls.Add(pcbS_A);
            this.Operatii_Automatizate_Group_Box.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.Operatii_Automatizate_Group_Box, "Operatii_Automatizate_Group_Box");
            this.Operatii_Automatizate_Group_Box.Name = "Operatii_Automatizate_Group_Box";
            this.Operatii_Automatizate_Group_Box.TabStop = false;
            
            // groupbox
            resources.ApplyResources(this.groupBox1, "groupBox1");            
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // pcb_BulkSign
            // 
            resources.ApplyResources(this.pcb_BulkSign, "pcb_BulkSign");
            this.pcb_BulkSign.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pcb_BulkSign.Name = "pcb_BulkSign";
            this.pcb_BulkSign.TabStop = false;
            this.pcb_BulkSign.Click += new System.EventHandler(this.pcb_BulkSign_Click);
            this.pcb_BulkSign.MouseEnter += new System.EventHandler(this.pcb_BulkSign_MouseEnter);
            this.pcb_BulkSign.MouseLeave += new System.EventHandler(this.pcb_BulkSign_MouseLeave);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");            
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // S_OA_01
            // 
            resources.ApplyResources(this.S_OA_01, "S_OA_01");
            this.S_OA_01.Name = "S_OA_01";
            this.S_OA_01.TabStop = false;
            // 
            // pcbS_A
            // 
            this.pcbS_A.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.pcbS_A, "pcbS_A");            
            this.pcbS_A.Name = "pcbS_A";
            this.pcbS_A.TabStop = false;
            this.pcbS_A.Click += new System.EventHandler(this.pcbS_A_Click);
            this.pcbS_A.MouseEnter += new System.EventHandler(this.pcbS_A_MouseEnter);
            this.pcbS_A.MouseLeave += new System.EventHandler(this.pcbS_MouseLeave);
            // 
            // Diverse_Tab_Page
            // 
            this.Diverse_Tab_Page.Controls.Add(Operatii_Diverse_Group_Box);
            resources.ApplyResources(this.Diverse_Tab_Page, "Diverse_Tab_Page");
            this.Diverse_Tab_Page.Name = "Diverse_Tab_Page";
            // 
            // Operatii_Diverse_Group_Box
            // 
            this.Operatii_Diverse_Group_Box.Controls.Add(pictureBox2);
            this.Operatii_Diverse_Group_Box.Controls.Add(groupBox4);
            this.Operatii_Diverse_Group_Box.Controls.Add(pcbCloud_Certificate_Import);
            this.Operatii_Diverse_Group_Box.Controls.Add(groupBox3);                        
            this.Operatii_Diverse_Group_Box.Controls.Add(pcbCertificate_Renewal);            
            this.Operatii_Diverse_Group_Box.Controls.Add(groupBox2);            
            this.Operatii_Diverse_Group_Box.Controls.Add(S_OD_01);
            this.Operatii_Diverse_Group_Box.Controls.Add(pcbC);
            this.Operatii_Diverse_Group_Box.Controls.Add(pcbA);
            this.Operatii_Diverse_Group_Box.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.Operatii_Diverse_Group_Box, "Operatii_Diverse_Group_Box");
            this.Operatii_Diverse_Group_Box.Name = "Operatii_Diverse_Group_Box";
            this.Operatii_Diverse_Group_Box.TabStop = false;
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");                       
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // groupBox4
            // 
            this.groupBox4.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.groupBox4, "groupBox4");            
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;                                   
            // 
            // pcbCloud_Certificate_Import
            // 
            this.pcbCloud_Certificate_Import.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.pcbCloud_Certificate_Import, "pcbCloud_Certificate_Import");
            this.pcbCloud_Certificate_Import.Name = "pcbCloud_Certificate_Import";
            this.pcbCloud_Certificate_Import.TabStop = false;
            this.pcbCloud_Certificate_Import.Click += new System.EventHandler(this.pcbCloud_Certificate_Import_Click);
            this.pcbCloud_Certificate_Import.MouseEnter += new System.EventHandler(this.pcbCloud_Certificate_Import_MouseEnter);
            this.pcbCloud_Certificate_Import.MouseLeave += new System.EventHandler(this.pcbCloud_Certificate_Import_MouseLeave);
            // 
            // groupBox3
            // 
            this.groupBox3.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;            
            // 
            // pcbCertificate_Renewal
            // 
            this.pcbCertificate_Renewal.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.pcbCertificate_Renewal, "pcbCertificate_Renewal");
            this.pcbCertificate_Renewal.Name = "pcbCertificate_Renewal";
            this.pcbCertificate_Renewal.TabStop = false;
            this.pcbCertificate_Renewal.Click += new System.EventHandler(this.pcbCertificate_Renewal_Click);
            this.pcbCertificate_Renewal.MouseEnter += new System.EventHandler(this.pcbCertificate_Renewal_MouseEnter);
            this.pcbCertificate_Renewal.MouseLeave += new System.EventHandler(this.pcbCertificate_Renewal_MouseLeave);
            // 
            // groupBox2
            //
            this.groupBox2.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;                                  
            // 
            // S_OD_01
            // 
            this.S_OD_01.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.S_OD_01, "S_OD_01");
            this.S_OD_01.Name = "S_OD_01";
            this.S_OD_01.TabStop = false;            
            // 
            // pcbC
            // 
            this.pcbC.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.pcbC, "pcbC");
            this.pcbC.Name = "pcbC";
            this.pcbC.TabStop = false;
            this.pcbC.Click += new System.EventHandler(this.pcbC_Click);
            this.pcbC.MouseEnter += new System.EventHandler(this.pcbC_MouseEnter);
            this.pcbC.MouseLeave += new System.EventHandler(this.pcbS_MouseLeave);
            // 
            // pcbA
            // 
            this.pcbA.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.pcbA, "pcbA");
            this.pcbA.Name = "pcbA";
            this.pcbA.TabStop = false;
            this.pcbA.Click += new System.EventHandler(this.pcbA_Click);
            this.pcbA.MouseEnter += new System.EventHandler(this.pcbA_MouseEnter);
            this.pcbA.MouseLeave += new System.EventHandler(this.pcbS_MouseLeave);
            // 
            // Banner
            // 
            this.Banner.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.Banner, "Banner");
            this.Banner.Name = "Banner";
            this.Banner.TabStop = false;                                    
            // 
            // btnInchide
            // 
            resources.ApplyResources(this.btnInchide, "btnInchide");            
            this.btnInchide.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnInchide.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnInchide.Name = "btnInchide";
            this.btnInchide.Click += new System.EventHandler(this.btnInchide_Click);
            // 
            // FStart
            // 
            resources.ApplyResources(this, "$this");            
            this.CancelButton = this.btnInchide;
            this.Controls.Add(this.grpMain);
            this.Controls.Add(this.stbMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "FStart";
            this.Closed += new System.EventHandler(this.FStart_Closed);
            this.Shown += new System.EventHandler(this.FStart_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FStart_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
            this.grpMain.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.Tab_Control_Actiuni.ResumeLayout(false);
            this.Semnare_Criptare_Tab_Page.ResumeLayout(false);
            this.Semnare_Criptare_Group_Box.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pcbLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbS_PDF)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbS)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbV)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcb_TS)).EndInit();
            this.Operatii_Automatizate_Tab_Page.ResumeLayout(false);
            this.Operatii_Automatizate_Group_Box.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pcb_BulkSign)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbS_A)).EndInit();
            this.Diverse_Tab_Page.ResumeLayout(false);
            this.Operatii_Diverse_Group_Box.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbCloud_Certificate_Import)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbCertificate_Renewal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbC)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pcbA)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Banner)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// KeyPreview is set, so the form sees these keys before the focused control does. Each
        /// letter matches a menu option and starts the same switch as the matching click handler.
        /// For example, P gives -s_pdf and T gives -s_ts. Other keys are ignored.
        /// </summary>
        private void FStart_KeyDown(object Sender, System.Windows.Forms.KeyEventArgs E)
        {
            // Because the flag is set here, the test below is always true while this handler runs.
            MenuKey = true;
            if( MenuKey ) 
            {
                string keyString = "";
                // KeyCode carries no modifier state, so s, Shift+S and Ctrl+S all give "S". Digit
                // and function keys give names such as D1 or F1, which match no case.
                keyString = E.KeyCode.ToString();

                switch (keyString)
                {                    
                    case "S":
                        // Each press starts a new process. Holding a key repeats KeyDown and can
                        // start several copies.
                        Process.Start(Application.StartupPath + "/EasySign.exe", "-s");
                        break;
                    case "V":
                        Process.Start(Application.StartupPath + "/EasySign.exe", "-v");
                        break;
                    case "A":
                        Process.Start(Application.StartupPath + "/EasySign.exe", "-a");
                        break;
                    case "C":
                        Process.Start(Application.StartupPath + "/EasySign.exe", "-c");
                        break;
                    // L is the only switch in this form that no click handler starts.
                    case "L":
                        Process.Start(Application.StartupPath + "/EasySign.exe", "-l");
                        break;
                    case "T":
                        Process.Start(Application.StartupPath + "/EasySign.exe", "-s_ts");
                        break;
                    case "P":
                        Process.Start(Application.StartupPath + "/EasySign.exe", "-s_pdf");
                        break;
                    case "R":
                        Process.Start(Application.StartupPath + "/EasySign.exe", "-r");
                        break;
                    case "I":
                        Process.Start(Application.StartupPath + "/EasySign.exe", "-i");
                        break;
                    // Close raises Closed, and FStart_Closed then ends the whole application.
                    case "X":
                        Close();
                        break;                    
                }
            }
        }
        
        /// <summary>
        /// Process.Start returns as soon as the process is launched. The menu does not wait for it
        /// to finish.
        /// </summary>
        private void pcbS_Click(object Sender, System.EventArgs E)
        {
            System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign.exe", "-s");
        }

        /// <summary>
        /// These EasySign.exe launches have no try/catch, so an exception from Process.Start leaves
        /// the click handler unhandled.
        /// </summary>
        private void pcbV_Click(object Sender, System.EventArgs E)
        {
            System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign.exe", "-v");
        }

        private void pcbC_Click(object Sender, System.EventArgs E)
        {
            System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign.exe", "-c");
        }

        /// <summary>
        /// Same switch as the A key.
        /// </summary>
        private void pcbA_Click(object Sender, System.EventArgs E)
        {
            System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign.exe", "-a");
        }

        private void Banner_Click(object Sender, System.EventArgs E)
        {
        }        
        private void pcbS_MouseEnter(object Sender, System.EventArgs E)
        {
            // The leading spaces indent the hint inside the status bar panel. Panel 0 is stpMain,
            // the only panel added to stbMain.
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_Sign");
        }

        /// <summary>
        /// Shared MouseLeave handler for most picture boxes. It clears the hint so an old
        /// description does not linger after the pointer leaves.
        /// </summary>
        private void pcbS_MouseLeave(object Sender, System.EventArgs E)
        {
            stbMain.Panels[0].Text = "";
        }

        private void pcbV_MouseEnter(object Sender, System.EventArgs E)
        {
            // ResourceManager.GetString returns null for a missing key. Concatenating null gives
            // only the eight spaces, so the panel shows a blank hint.
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_Verify");
        }

        private void pcbA_MouseEnter(object Sender, System.EventArgs E)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_About");
        }

        private void pcbC_MouseEnter(object Sender, System.EventArgs E)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_Configure");
        }

        private void pcbS_PDF_MouseEnter(object sender, System.EventArgs e)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_SignPDF");
        }

        private void pcbS_A_MouseEnter(object sender, System.EventArgs e)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_Robotic");
        }

        private void pcb_TS_MouseEnter(object sender, System.EventArgs e)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_Timestamp");
        }

        /// <summary>
        /// The CAdES, PAdES and XAdES hint handlers follow the same pattern, each with its own
        /// resource key.
        /// </summary>
        private void pcbS_CAdES_MouseEnter(object sender, System.EventArgs e)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_SignCAdES");
        }

        private void pcbV_CAdES_MouseEnter(object sender, System.EventArgs e)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_VerifyCAdES");
        }

        private void pcbV_PAdES_MouseEnter(object sender, System.EventArgs e)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_VerifyPAdES");
        }

        private void pcbS_XAdES_MouseEnter(object sender, System.EventArgs e)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_SignXAdES");
        }

        private void pcbV_XAdES_MouseEnter(object sender, System.EventArgs e)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_VerifyXAdES");
        }

        private void pcbS_PAdES_MouseEnter(object sender, System.EventArgs e)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_SignPAdES");
        }

        /// <summary>
        /// Same switch as the P key.
        /// </summary>
        private void pcbS_PDF_Click(object sender, System.EventArgs e)
        {
            System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign.exe", "-s_pdf");
        }

        /// <summary>
        /// The licence is checked again at click time. That way the automated option stays blocked
        /// even on a form built without the tab removal.
        /// </summary>
        private void pcbS_A_Click(object sender, System.EventArgs e)
        {
            if (this.HasRoboticLicence())
            {
                // -s_ds starts automated signing, and pcb_BulkSign uses -s_bs for bulk signing.
                // Both are guarded by the same licence.
                System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign.exe", "-s_ds");
            }
            else
            {
                // Shown modally, so the menu cannot be used until the licence message is accepted.
                using (FMessage fMessage = new FMessage(rm.GetString("Robotic_License"), "Accepta"))
                    fMessage.ShowDialog();
            }            
        }

        /// <summary>
        /// Same switch as the T key.
        /// </summary>
        private void pcb_TS_Click(object sender, System.EventArgs e)
        {
            System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign.exe", "-s_ts");
        }

        /// <summary>
        /// The AdES tool gets two arguments: the settings path, then the mode switch. If
        /// GetSettingsFilePath falls back, the argument string becomes "* -s_CAdES".
        /// </summary>
        private void pcbS_CAdES_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The path and the switch are joined with a single space. Process.Start throws
                // when the executable is missing, and the catch turns that into the "not
                // installed" message.
                System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign_AdES.exe", this.GetSettingsFilePath() + " -s_CAdES");
            }
            catch
            {
                // The bare catch sends every exception, not just a missing executable, to this
                // message. The using block disposes the dialog after ShowDialog returns.
                using (FMessage fMessage = new FMessage(rm.GetString("App_for_AdES_NotInstalled"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }
            }
        }

        private void pcbV_CAdES_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Verification switch, with the same argument shape and the same fallback message
                // as signing.
                System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign_AdES.exe", this.GetSettingsFilePath() + " -v_CAdES");
            }
            catch
            {
                using (FMessage fMessage = new FMessage(rm.GetString("App_for_AdES_NotInstalled"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }
            }
        }

        private void pcbS_PAdES_Click(object sender, System.EventArgs e)
        {
            try
            {
                // PAdES signing. Only the switch differs from the CAdES handler.
                System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign_AdES.exe", this.GetSettingsFilePath() + " -s_PAdES");
            }
            catch
            {
                using (FMessage fMessage = new FMessage(rm.GetString("App_for_AdES_NotInstalled"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }
            }
        }

        private void pcbV_PAdES_Click(object sender, System.EventArgs e)
        {
            try
            {
                // PAdES verification, same pattern.
                System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign_AdES.exe", this.GetSettingsFilePath() + " -v_PAdES");
            }
            catch
            {
                using (FMessage fMessage = new FMessage(rm.GetString("App_for_AdES_NotInstalled"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }
            }
        }

        private void pcbS_XAdES_Click(object sender, System.EventArgs e)
        {
            try
            {
                // XAdES signing, same pattern.
                System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign_AdES.exe", this.GetSettingsFilePath() + " -s_XAdES");
            }
            catch
            {
                using (FMessage fMessage = new FMessage(rm.GetString("App_for_AdES_NotInstalled"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }
            }
        }

        private void pcbV_XAdES_Click(object sender, System.EventArgs e)
        {
            try
            {
                // XAdES verification, same pattern.
                System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign_AdES.exe", this.GetSettingsFilePath() + " -v_XAdES");
            }
            catch
            {
                using (FMessage fMessage = new FMessage(rm.GetString("App_for_AdES_NotInstalled"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }
            }
        }

        /// <summary>
        /// The same button is the form's CancelButton, so Escape also reaches this handler and
        /// exits.
        /// </summary>
        private void btnInchide_Click(object sender, System.EventArgs e)
        {
            // Application.Exit closes the open forms, which raises Closed on this form and reaches
            // FStart_Closed. Processes already launched from the menu keep running on their own.
            Application.Exit();
        }

        /// <summary>
        /// Closing this form by any route exits the application, including the title bar, X key and
        /// Alt+F4.
        /// </summary>
        private void FStart_Closed(object sender, EventArgs e)
        {
            // Each exit route reaches this point: the close button and Escape through
            // Application.Exit, and the X key through Close.
            Application.Exit();
        }

        /// <summary>
        /// Gives the per-user configuration file path, which becomes the first argument of
        /// EasySign_AdES.exe. If the configuration cannot be opened, it returns "*" instead, so the
        /// argument list keeps the same shape.
        /// </summary>
        private string GetSettingsFilePath()
        {
            try
            {
                // Only FilePath is read from the returned Configuration. The per-user, local level
                // gives the path of the user-scoped settings file for this executable.
                return System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            }
            catch
            {
                // The "*" keeps a first argument in place, so the AdES tool still sees the switch
                // in second position.
                return "*";
            }
        }

        private void pcb_BulkSign_Click(object sender, EventArgs e)
        {
            if (HasRoboticLicence())
            {
                // Bulk signing starts only when the Robotic licence row is present. Otherwise the
                // same licence message as automated signing appears.
                System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign.exe", "-s_bs");
            }
            else
            {
                // Uses the same resource key and modal FMessage as pcbS_A_Click, so both gated
                // options show identical text.
                using (FMessage fMessage = new FMessage(rm.GetString("Robotic_License"), "Accepta"))
                    fMessage.ShowDialog();
            }
        }

        /// <summary>
        /// Same behaviour as pcbS_A_Click: licence check, then either the -s_ds launch or the
        /// licence message.
        /// </summary>
        private void pictureBox3_Click(object sender, EventArgs e)
        {
            if (this.HasRoboticLicence())
            {
                System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign.exe", "-s_ds");
            }
            else
            {
                using (FMessage fMessage = new FMessage(rm.GetString("Robotic_License"), "Accepta"))
                    fMessage.ShowDialog();
            }
        }
        /// <summary>
        /// Sets rm, which every hint and message handler reads. It must run right after
        /// InitializeComponent and before any handler can fire.
        /// </summary>
        private void InitializeLanguageManager()
        {
            // rm is whatever CApplication.InitializaLanguageManager returns for the saved Language
            // setting and this assembly.
            rm = CApplication.InitializaLanguageManager(Properties.Settings.Default.Language, System.Reflection.Assembly.GetExecutingAssembly());
            // For example, a StartTitle value of "Menu" gives the caption "EasySign ( Menu )".
            this.Text = "EasySign ( " + rm.GetString("StartTitle") + " )";
            // The banner image comes from the language resources, so it can differ by language.
            Banner.Image = (Image)rm.GetObject("pcbBanner");            
            // Tab texts are set by position and must follow the order in which the pages were
            // added: signing, automated, other.
            Tab_Control_Actiuni.TabPages[0].Text = rm.GetString("tbSignEncrypt");                                    
            Tab_Control_Actiuni.TabPages[1].Text = rm.GetString("tbAutomatedOperation");
            // Indexing past the last page throws. This is why the second constructor removes the
            // automated page only after this method has labelled all three.
            Tab_Control_Actiuni.TabPages[2].Text = rm.GetString("tbOtherOperations");
        }

        private void pcbCertificate_Renewal_Click(object sender, EventArgs e)
        {
            // Same switch as the R key.
            System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign.exe", "-r");
        }

        private void pcbCertificate_Renewal_MouseEnter(object sender, EventArgs e)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_Certificate_Renewal");
        }

        private void pcbCertificate_Renewal_MouseLeave(object sender, EventArgs e)
        {
            // Same effect as the shared pcbS_MouseLeave.
            stbMain.Panels[0].Text = "";
        }

        private void pcbCloud_Certificate_Import_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(Application.StartupPath + "/EasySign.exe", "-i");
        }

        private void pcbCloud_Certificate_Import_MouseEnter(object sender, EventArgs e)
        {
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_Cloud_Certificate_Import");
        }

        private void pcbCloud_Certificate_Import_MouseLeave(object sender, EventArgs e)
        {
            stbMain.Panels[0].Text = "";
        }

        private void pcb_BulkSign_MouseEnter(object sender, EventArgs e)
        {
            // The bulk-sign hint is read from the stbMain_Cloud_Robotic resource key.
            stbMain.Panels[0].Text = "        " + rm.GetString("stbMain_Cloud_Robotic");
        }

        private void pcb_BulkSign_MouseLeave(object sender, EventArgs e)
        {
            // Clears the bulk-sign hint, like the shared leave handler.
            stbMain.Panels[0].Text = "";
        }
        
        /// <summary>
        /// Runs after the form is visible, so the menu appears before the update check starts.
        /// Every exception from the updater is swallowed, so a failed check never blocks the menu.
        /// </summary>
        private void FStart_Shown(object sender, EventArgs e)
        {
            string updateXml = null;
            // The feed URL is read from the application settings as stored.
            updateXml = Properties.Settings.Default.Update_Feed_URL;

            try
            {
                // The call is made even if the setting is empty or null. Any exception it raises
                // is discarded by the empty catch below.
                AutoUpdater.Start(updateXml, null, null);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Licensed only if some LICENTA_SUPLIMENTARA row has APLICATIE exactly equal to "EasySign
        /// Robotic". The comparison is ordinal and case-sensitive. A missing table or column, or
        /// any other exception, counts as unlicensed, and an empty table returns false.
        /// </summary>
        private bool HasRoboticLicence()
        {
            try
            {                            
                // The table is looked up by name on every pass. A missing table yields null, and
                // the resulting NullReferenceException falls into the catch.
                for(int i= 0; i< _ApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows.Count; i ++)
                {
                    // A missing APLICATIE column throws ArgumentException, which is also caught. A
                    // DBNull value turns into "" and does not match. For example, rows "EasySign"
                    // and "EasySign Robotic" return true at i = 1, while "easysign robotic" never
                    // matches.
                    if (_ApplicationData.DSLicense.Tables["LICENTA_SUPLIMENTARA"].Rows[i]["APLICATIE"].ToString().Equals("EasySign Robotic"))
                    {
                        return true;
                    }
                }
            }
            catch(Exception)
            {                
                // Any failure while reading the licence data means no licence. The gated options
                // then show the licence message.
                return false;
            }

            // Reached when the table has no rows or no row matches.
            return false;
        }     
    }
}
