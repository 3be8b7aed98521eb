/*
 * Shows an About dialog with the product name, the company and the licence details held in the
 * ApplicationData licence dataset, and lets the user install a pair of licence files. The
 * constructor builds the controls, loads the localized strings into rm and stores the
 * ApplicationData passed in. The Load handler then sets up logging and fills the labels and the
 * read-only text box. The install link runs two confirm-then-pick steps and copies the chosen XML
 * and .p7m files into the per-user data folder, and also into a derived folder when the companion
 * executable is present. The close button exits the application.
 */
using System;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using log4net;

namespace EasySign
{
	/// <summary>
	/// Modal-style form whose text box content is built only in FAbout_Load, from the
	/// ApplicationData the caller supplies.
	/// </summary>
	public class FAbout : System.Windows.Forms.Form
	{
		/// <summary>
		/// Resource manager for the selected language; every user-visible string after construction
		/// is read through it, so it must be set before Load or any click handler runs.
		/// </summary>
		ResourceManager rm;
		
		/// <summary>
		/// Logger fetched in FAbout_Load; it is used by the extra-licence catch block, which runs
		/// inside that same handler.
		/// </summary>
		protected ILog log;
		
		/// <summary>
		/// The field initializer runs before the constructor body, so this instance exists only
		/// briefly.
		/// </summary>
		ApplicationData _ApplicationData = new ApplicationData( true );

		private System.Windows.Forms.StatusBarPanel stpMain;
		private System.Windows.Forms.GroupBox grpMain;
		private System.Windows.Forms.Panel pnlMain;
		private System.Windows.Forms.StatusBar stbMain;
		private System.Windows.Forms.Label lblProducator;
		private System.Windows.Forms.Label lblProducatorV;
		private System.Windows.Forms.Label lblAplicatieV;
		private System.Windows.Forms.Label lblAplicatie;
		private System.Windows.Forms.TextBox txtLicenta;
		private System.Windows.Forms.LinkLabel llbLicenta;
		private System.Windows.Forms.Button btnInchide;
		private System.Windows.Forms.LinkLabel llbILicenta;
		private System.Windows.Forms.OpenFileDialog ofdOpen;
		private System.Windows.Forms.OpenFileDialog ofdOpenXML;
		private System.Windows.Forms.PictureBox pcbBanner;
		private System.Windows.Forms.ToolTip Main_Tool_Tip;
		/// <summary>
		/// Container that owns the tooltip component, so disposing it releases the tooltip with the
		/// form.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.ComponentModel.Container Components = null;

		/// <summary>
		/// Only the designer container is disposed here; the child controls are disposed by the
		/// base Form.
		/// </summary>
		protected override void Dispose( bool Disposing )
		{
			if( Disposing && components != null )
			{
				components.Dispose();
			}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( FAbout ) );
			this.stbMain = new System.Windows.Forms.StatusBar();
			this.stpMain = new System.Windows.Forms.StatusBarPanel();
			this.grpMain = new System.Windows.Forms.GroupBox();
			this.llbILicenta = new System.Windows.Forms.LinkLabel();
			this.btnInchide = new System.Windows.Forms.Button();
			this.pnlMain = new System.Windows.Forms.Panel();
			this.pcbBanner = new System.Windows.Forms.PictureBox();
			this.lblProducator = new System.Windows.Forms.Label();
			this.lblAplicatie = new System.Windows.Forms.Label();
			this.lblAplicatieV = new System.Windows.Forms.Label();
			this.lblProducatorV = new System.Windows.Forms.Label();
			this.txtLicenta = new System.Windows.Forms.TextBox();
			this.llbLicenta = new System.Windows.Forms.LinkLabel();
			this.ofdOpen = new System.Windows.Forms.OpenFileDialog();
			this.ofdOpenXML = new System.Windows.Forms.OpenFileDialog();
			this.Main_Tool_Tip = new System.Windows.Forms.ToolTip( this.components );
			((System.ComponentModel.ISupportInitialize)( this.stpMain )).BeginInit();
			this.grpMain.SuspendLayout();
			this.pnlMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)( this.pcbBanner )).BeginInit();
			this.SuspendLayout();
			// 
			// stbMain
			// 
			this.stbMain.Location = new System.Drawing.Point( 0, 390 );
			this.stbMain.Name = "stbMain";
			this.stbMain.Panels.AddRange( new System.Windows.Forms.StatusBarPanel[] {
            this.stpMain} );
			this.stbMain.ShowPanels = true;
			this.stbMain.Size = new System.Drawing.Size( 582, 25 );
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
			this.grpMain.Controls.Add( this.llbILicenta );
			this.grpMain.Controls.Add( this.btnInchide );
			this.grpMain.Controls.Add( this.pnlMain );
			this.grpMain.Controls.Add( this.llbLicenta );
			this.grpMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grpMain.Location = new System.Drawing.Point( 0, 0 );
			this.grpMain.Name = "grpMain";
			this.grpMain.Size = new System.Drawing.Size( 582, 390 );
			this.grpMain.TabIndex = 1;
			this.grpMain.TabStop = false;
			// 
			// llbILicenta
			// 
			this.llbILicenta.Location = new System.Drawing.Point( 142, 358 );
			this.llbILicenta.Name = "llbILicenta";
			this.llbILicenta.Size = new System.Drawing.Size( 168, 23 );
			this.llbILicenta.TabIndex = 2;
			this.llbILicenta.TabStop = true;
			this.llbILicenta.Text = "Instaleaza fisiere licenta!";
			this.llbILicenta.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.llbILicenta.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.llbILicenta_LinkClicked );
			// 
			// btnInchide
			// 
			this.btnInchide.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btnInchide.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnInchide.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnInchide.Font = new System.Drawing.Font( "Microsoft Sans Serif", 10F );
			this.btnInchide.Image = ( (System.Drawing.Image)( resources.GetObject( "btnInchide.Image" ) ) );
			this.btnInchide.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnInchide.Location = new System.Drawing.Point( 423, 350 );
			this.btnInchide.Name = "btnInchide";
			this.btnInchide.Size = new System.Drawing.Size( 144, 35 );
			this.btnInchide.TabIndex = 0;
			this.btnInchide.Text = "Inchide";
			this.btnInchide.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.Main_Tool_Tip.SetToolTip( this.btnInchide, "Apasa pentru a inchide fereastra" );
			this.btnInchide.Click += new System.EventHandler( this.btnInchide_Click );
			// 
			// pnlMain
			// 
			this.pnlMain.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.pnlMain.Controls.Add( this.pcbBanner );
			this.pnlMain.Controls.Add( this.lblProducator );
			this.pnlMain.Controls.Add( this.lblAplicatie );
			this.pnlMain.Controls.Add( this.lblAplicatieV );
			this.pnlMain.Controls.Add( this.lblProducatorV );
			this.pnlMain.Controls.Add( this.txtLicenta );
			this.pnlMain.Location = new System.Drawing.Point( 14, 17 );
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size( 554, 324 );
			this.pnlMain.TabIndex = 2;
			// 
			// pcbBanner
			// 
			this.pcbBanner.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pcbBanner.Dock = System.Windows.Forms.DockStyle.Top;
			this.pcbBanner.Image = ( (System.Drawing.Image)( resources.GetObject( "pcbBanner.Image" ) ) );
			this.pcbBanner.Location = new System.Drawing.Point( 0, 0 );
			this.pcbBanner.Name = "pcbBanner";
			this.pcbBanner.Size = new System.Drawing.Size( 554, 69 );
			this.pcbBanner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pcbBanner.TabIndex = 12;
			this.pcbBanner.TabStop = false;
			// 
			// lblProducator
			// 
			this.lblProducator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblProducator.Location = new System.Drawing.Point( 276, 89 );
			this.lblProducator.Name = "lblProducator";
			this.lblProducator.Size = new System.Drawing.Size( 84, 23 );
			this.lblProducator.TabIndex = 0;
			this.lblProducator.Text = "Producator";
			this.lblProducator.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblAplicatie
			// 
			this.lblAplicatie.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblAplicatie.Location = new System.Drawing.Point( 0, 89 );
			this.lblAplicatie.Name = "lblAplicatie";
			this.lblAplicatie.Size = new System.Drawing.Size( 72, 23 );
			this.lblAplicatie.TabIndex = 0;
			this.lblAplicatie.Text = "Aplicatie";
			this.lblAplicatie.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblAplicatieV
			// 
			this.lblAplicatieV.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblAplicatieV.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblAplicatieV.Location = new System.Drawing.Point( 72, 89 );
			this.lblAplicatieV.Name = "lblAplicatieV";
			this.lblAplicatieV.Size = new System.Drawing.Size( 192, 23 );
			this.lblAplicatieV.TabIndex = 0;
			this.lblAplicatieV.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblProducatorV
			// 
			this.lblProducatorV.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblProducatorV.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblProducatorV.Location = new System.Drawing.Point( 360, 89 );
			this.lblProducatorV.Name = "lblProducatorV";
			this.lblProducatorV.Size = new System.Drawing.Size( 192, 23 );
			this.lblProducatorV.TabIndex = 0;
			this.lblProducatorV.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtLicenta
			// 
			this.txtLicenta.Font = new System.Drawing.Font( "Courier New", 9F );
			this.txtLicenta.Location = new System.Drawing.Point( 0, 127 );
			this.txtLicenta.Multiline = true;
			this.txtLicenta.Name = "txtLicenta";
			this.txtLicenta.ReadOnly = true;
			this.txtLicenta.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtLicenta.Size = new System.Drawing.Size( 552, 146 );
			this.txtLicenta.TabIndex = 0;
			this.txtLicenta.TabStop = false;
			// 
			// llbLicenta
			// 
			this.llbLicenta.Location = new System.Drawing.Point( 14, 358 );
			this.llbLicenta.Name = "llbLicenta";
			this.llbLicenta.Size = new System.Drawing.Size( 120, 23 );
			this.llbLicenta.TabIndex = 1;
			this.llbLicenta.TabStop = true;
			this.llbLicenta.Text = "Citeste licenta!";
			this.llbLicenta.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.llbLicenta.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.llbLicenta_LinkClicked );
			// 
			// ofdOpen
			// 
			this.ofdOpen.Filter = "PKCS7 Signed Message ( *.p7m )|*.p7m";
			// 
			// ofdOpenXML
			// 
			this.ofdOpenXML.Filter = "Extensible Markup Language ( *.xml )|*.xml";
			// 
			// FAbout
			// 
			this.AcceptButton = this.btnInchide;
			this.AutoScaleBaseSize = new System.Drawing.Size( 6, 15 );
			this.CancelButton = this.btnInchide;
			this.ClientSize = new System.Drawing.Size( 582, 415 );
			this.Controls.Add( this.grpMain );
			this.Controls.Add( this.stbMain );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size( 600, 462 );
			this.MinimumSize = new System.Drawing.Size( 600, 462 );
			this.Name = "FAbout";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "EasySign (Despre)";
			this.Load += new System.EventHandler( this.FAbout_Load );
			((System.ComponentModel.ISupportInitialize)( this.stpMain )).EndInit();
			this.grpMain.ResumeLayout( false );
			this.pnlMain.ResumeLayout( false );
			this.pnlMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)( this.pcbBanner )).EndInit();
			this.ResumeLayout( false );

		}
		#endregion

		#region Public Methods
		public FAbout( ApplicationData ApplicationData )
		{
			InitializeComponent();
			// This must follow InitializeComponent, because it writes into controls that
			// InitializeComponent creates.
			InitializeLanguageManager();
			// This replaces the instance created by the field initializer, so the data passed in
			// is what FAbout_Load reads.
			_ApplicationData = ApplicationData;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Runs once when the form is first shown and appends every licence section to txtLicenta
		/// in a fixed order: serial and validity, authorized persons, organisations, then extra
		/// licences.
		/// </summary>
		private void FAbout_Load( object Sender, System.EventArgs E )
		{
			// Logging is configured on load, before the logger is fetched, so log is null until
			// this handler has run.
			CApplication.log4netConfiguration( Application.LocalUserAppDataPath );
			
			log = LogManager.GetLogger( typeof( FAbout ) );
			
			log.Info( "About started.\r\n" );

			System.Version productVersion = new System.Version( Application.ProductVersion );
			
			// Only major.minor.build of the product version is shown; the revision is dropped.
			this.lblAplicatieV.Text = Application.ProductName + "  ( " + productVersion.Major.ToString() + "." + productVersion.Minor.ToString() + "." + productVersion.Build.ToString() + " )";
			
			this.lblProducatorV.Text = Application.CompanyName;

			// Licensed is read as a ready-made flag, and nothing here re-checks the dataset.
			if( _ApplicationData.Licensed ) 
			{
                                if (_ApplicationData.DSLicense.Tables.Contains("LICENSE"))
                                {
                                        // Only the first LICENSE row is read; an empty table
                                        // throws here.
                                        txtLicenta.Text += this.rm.GetString("Serial_Number") + "  " + _ApplicationData.DSLicense.Tables["LICENSE"].Rows[0]["CUI"].ToString() + "\r\n";
                                        // The serial is read again into CUI so that the date
                                        // fields can be sliced from it by position.
                                        string CUI = _ApplicationData.DSLicense.Tables["LICENSE"].Rows[0]["CUI"].ToString();
                                        // The serial encodes dates in base 36: character 0 is the
                                        // day, character 1 the month, characters 2-4 the year. A
                                        // serial shorter than 5 characters, or digits giving an
                                        // impossible date, makes Substring or the DateTime
                                        // constructor throw inside the Load handler.
                                        DateTime tm = new DateTime(CApplication.B36ToInterger(CUI.Substring(2, 3)), CApplication.B36ToInterger(CUI.Substring(1, 1)), CApplication.B36ToInterger(CUI.Substring(0, 1)), 0, 0, 0, 0);
                                        // The opening parenthesis starts a line of the form "(
                                        // start - end )", which is closed after the end date or
                                        // the unlimited text.
                                        txtLicenta.Text += "( " + tm.ToString("dd.MM.yyyy");
                                        // Characters 6-10 hold the end date in the same
                                        // day/month/year layout; all zeros means the licence never
                                        // expires. This needs a serial of at least 11 characters.
                                        if (CUI.Substring(6, 5) != "00000")
                                        {
                                            tm = new DateTime(CApplication.B36ToInterger(CUI.Substring(8, 3)), CApplication.B36ToInterger(CUI.Substring(7, 1)), CApplication.B36ToInterger(CUI.Substring(6, 1)), 0, 0, 0, 0);
                                            // The end date uses characters 8-10 for the year,
                                            // character 7 for the month and character 6 for the
                                            // day, the same layout as the start date shifted by
                                            // six.
                                            txtLicenta.Text += " - " + tm.ToString("dd.MM.yyyy");
                                        }
                                        else
                                        {
                                            txtLicenta.Text += " - " + this.rm.GetString("Unlimited");
                                        }
                                        // The line is closed in both branches so the parenthesis
                                        // always balances.
                                        txtLicenta.Text += " )\r\n";
                                }
				
				// This heading is written even when neither a PERSOANA nor an ORGANIZATIE table
				// exists, leaving it with no entries under it.
				txtLicenta.Text += "\r\n" + this.rm.GetString("Authorized_PersonnelOrganizations") + "\r\n";
				
				if( _ApplicationData.DSLicense.Tables.Contains( "PERSOANA" ) )
				{
					// Every person row is listed with no filtering; a missing PRENUME, NUME or
					// EMAIL column throws inside the Load handler.
					for( int I = 0; I < _ApplicationData.DSLicense.Tables[ "PERSOANA" ].Rows.Count; I++ )
					{
						// The format is first name, surname in upper case, then email in lower
						// case; for example, PRENUME "ab", NUME "cd" and EMAIL "X@Y" give "  ab
						// CD, x@y".
						String lblP = "  " + _ApplicationData.DSLicense.Tables[ "PERSOANA" ].Rows[ I ][ "PRENUME" ].ToString() + " " + _ApplicationData.DSLicense.Tables[ "PERSOANA" ].Rows[ I ][ "NUME" ].ToString().ToUpper() + ", " + _ApplicationData.DSLicense.Tables[ "PERSOANA" ].Rows[ I ][ "EMAIL" ].ToString().ToLower();
						
						txtLicenta.Text += lblP + "\r\n";
					}
				}				
      	  		if( _ApplicationData.DSLicense.Tables.Contains( "ORGANIZATIE" ) )
				{
					for( int I = 0; I < _ApplicationData.DSLicense.Tables[ "ORGANIZATIE" ].Rows.Count; I++ )
					{
						// Organisations with an empty name are skipped entirely, even if they have
						// a CUI or domain; CUI and domain are appended only when non-empty.
						if( !_ApplicationData.DSLicense.Tables[ "ORGANIZATIE" ].Rows[ I ][ "NUME" ].ToString().Equals( "" ) )
						{
      						// Fields are joined with ", " only when present; for example, NUME
      						// "N", empty CUI and DOMENIU "D" give "  N, D".
      						String lblO = "  " + _ApplicationData.DSLicense.Tables[ "ORGANIZATIE" ].Rows[ I ][ "NUME" ].ToString();
      						if( !_ApplicationData.DSLicense.Tables[ "ORGANIZATIE" ].Rows[ I ][ "CUI" ].ToString().Equals( "" ) )
							{
								lblO += ", " + _ApplicationData.DSLicense.Tables[ "ORGANIZATIE" ].Rows[ I ][ "CUI" ].ToString();
							}
							if( !_ApplicationData.DSLicense.Tables[ "ORGANIZATIE" ].Rows[ I ][ "DOMENIU" ].ToString().Equals( "" ) )
							{
								lblO += ", " + _ApplicationData.DSLicense.Tables[ "ORGANIZATIE" ].Rows[ I ][ "DOMENIU" ].ToString();
							}
      						txtLicenta.Text += lblO + "\r\n";
	      				}
					}
				}
				try
				{
	   				// Set when at least one matching row is found, and decides whether the heading
	   				// or the "no extra licences" text is shown.
	   				bool ProductFound = false;
				
					String strLStext = "\r\n" + this.rm.GetString("Extra_Licenses") + "\r\n";
				    // Indexing a missing LICENTA_SUPLIMENTARA table or APLICATIE column throws,
				    // and the catch below turns that into the "no extra licences" text instead of
				    // failing the window.
				    for( int I = 0; I < _ApplicationData.DSLicense.Tables[ "LICENTA_SUPLIMENTARA" ].Rows.Count; I++ )
	   		        {
						// Only the exact, case-sensitive application name "EasySign Robotic"
						// counts as an extra licence; other rows are ignored.
						if( _ApplicationData.DSLicense.Tables[ "LICENTA_SUPLIMENTARA" ].Rows[I]["APLICATIE"].ToString().Equals( "EasySign Robotic" ) )
						{
							// Duplicate matching rows each add their own line, so the name can
							// appear more than once.
							strLStext += "  EasySign Robotic\r\n";
							ProductFound = true;
						}	
	   				}

					// The heading built above is replaced, not appended to, so the extra-licence
					// heading never shows with an empty list.
					if( !ProductFound )
					{
						strLStext = "\r\n" + this.rm.GetString("No_Extra_Licenses") + "\r\n";
					}
					// Appended only after the loop has finished, so an exception during the loop
					// leaves no partial heading in the text box.
					txtLicenta.Text += strLStext;
				}
				catch( Exception exception )
				{
					txtLicenta.Text += "\r\n" + this.rm.GetString("No_Extra_Licenses") + "\r\n";
				   	// The Romanian message is written to the log only, while the user sees the
				   	// localized text appended just above.
				   	log.Error( "Nu aveti nicio licenta suplimentara!", exception );
				}
			}
			else 
			{
				// When unlicensed, the text box shows the reason recorded by ApplicationData
				// instead of licence details.
				txtLicenta.Text = this.rm.GetString("Unlicensed") + "\r\n" + _ApplicationData.LastErrorMessage;
			}
		}

		private void pcbBanner_Click( object Sender, System.EventArgs E )
		{

		}

		/// <summary>
		/// The path is built from the startup folder, so the executable is expected beside the
		/// running one.
		/// </summary>
		private void llbLicenta_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Reopens the main executable with "-l" to display the licence text.
			System.Diagnostics.Process.Start( Application.StartupPath + "/EasySign.exe", "-l" );
		}

		/// <summary>
		/// Because btnInchide is both AcceptButton and CancelButton, Enter and Escape also reach
		/// this handler.
		/// </summary>
		private void btnInchide_Click(object sender, System.EventArgs e)
		{
			// This ends the whole application, not just this window.
			Application.Exit();
		}

		/// <summary>
		/// Opens the XML picker and then the .p7m picker, each behind its own confirmation, and
		/// installs files only when both pickers return a file name.
		/// </summary>
		private void llbILicenta_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{

			// Each step asks for confirmation through FMessage; declining any step shows the same
			// abort message and installs nothing.
			FMessage fMessage = new FMessage(this.rm.GetString("Select_LicenseXML"), "Accepta/Renunta");
			// ShowDialog blocks until the message form closes, so Result is already set when it is
			// read on the next line.
			fMessage.ShowDialog();
			if( fMessage.Result )
			{
				// The DialogResult is ignored; the decision rests only on FileName.
				ofdOpenXML.ShowDialog();
				// FileName stays empty when the dialog is cancelled on first use; the abort
				// message is shown in that case.
				if( ofdOpenXML.FileName != "" )
				{
					FMessage fMessage2 = new FMessage( this.rm.GetString("Select_LicenseP7M"), "Accepta/Renunta" );
					fMessage2.ShowDialog();
					if( fMessage2.Result )
					{
						ofdOpen.ShowDialog();
						// Same rule as the XML picker: an empty name leads to the abort message
						// and nothing is copied.
						if( ofdOpen.FileName != "" )
						{
							try 
							{
								// Existing licence files are deleted before the copy so a
								// read-only target fails here with UnauthorizedAccessException,
								// which gets the permission message rather than the generic error.
								if( System.IO.File.Exists( Application.LocalUserAppDataPath.TrimEnd( new char[] { '\\', '/' }) + "\\License.xml" ) )
								{
									// Paths are formed by trimming any trailing slash or backslash
									// and then appending "\\License.xml", so a folder with or
									// without a trailing separator gives the same file.
									System.IO.File.Delete( Application.LocalUserAppDataPath.TrimEnd( new char[] { '\\', '/' }) + "\\License.xml" );
								}
								if( System.IO.File.Exists( Application.LocalUserAppDataPath.TrimEnd( new char[] { '\\', '/' }) + "\\License.p7m" ) )
								{
									System.IO.File.Delete( Application.LocalUserAppDataPath.TrimEnd( new char[] { '\\', '/' }) + "\\License.p7m" );
								}
								// The XML is copied before the .p7m; if the second copy fails the
								// folder holds a new XML with no matching signature.
								System.IO.File.Copy( ofdOpenXML.FileName, Application.LocalUserAppDataPath.TrimEnd( new char[] { '\\', '/' }) + "\\License.xml", true );
								// Overwrite is true, and the targets were already deleted above
								// when present.
								System.IO.File.Copy( ofdOpen.FileName, Application.LocalUserAppDataPath.TrimEnd( new char[] { '\\', '/' }) + "\\License.p7m", true );
								
								// Failures while copying for the companion application are
								// swallowed, so its setup never blocks the success message for
								// this application.
								try
								{
									// The companion copy is attempted only when its executable
									// sits in the same startup folder.
									if( System.IO.File.Exists( Application.StartupPath + "\\EasySign_AdES.exe" ) )
									{
										String strAESAppDataPath = Application.LocalUserAppDataPath.Replace( "EasySign", "EasySign AdES" ).Replace( "2.1.1.0", "1.0.0.0" );
										if( !System.IO.Directory.Exists( strAESAppDataPath ) )
										{
											// A newly created folder holds no old licence files,
											// so no deletion is needed on this branch.
											System.IO.Directory.CreateDirectory( strAESAppDataPath );
										}
										else
										{
											// File.Delete does not throw when the file is absent,
											// so an existing folder without licence files is fine
											// here.
											System.IO.File.Delete( strAESAppDataPath.TrimEnd( new char[] { '\\', '/' }) + "\\License.xml" );
											System.IO.File.Delete( strAESAppDataPath.TrimEnd( new char[] { '\\', '/' }) + "\\License.p7m" );
										}
										System.IO.File.Copy( ofdOpenXML.FileName, strAESAppDataPath.TrimEnd( new char[] { '\\', '/' }) + "\\License.xml", true );
										System.IO.File.Copy( ofdOpen.FileName, strAESAppDataPath.TrimEnd( new char[] { '\\', '/' }) + "\\License.p7m", true );
									}
								}
								catch
								{
								}

								// Reached only when both primary copies succeed, whatever happened
								// in the companion block.
								FMessage fMessage4 = new FMessage( this.rm.GetString("License_Success"), "Accepta" );
								fMessage4.ShowDialog();
							}
							catch( System.UnauthorizedAccessException exception )
							{
								FMessage fMessage5 = new FMessage(this.rm.GetString("License_Permission"), "Accepta");
								fMessage5.ShowDialog();
								exception.ToString();
							}
							catch
							{
								// Any other failure while deleting or copying the primary files
								// ends here, possibly after only the XML was copied.
								FMessage fMessage6 = new FMessage(this.rm.GetString("License_Error"), "Accepta");
								fMessage6.ShowDialog();
							}
						}
						else
						{
							// Each abort branch shows the same message and returns, so no later
							// code in the handler runs.
							FMessage fMessage3 = new FMessage(this.rm.GetString("License_Aborted"), "Accepta");
							fMessage3.ShowDialog();
							return;
						}
					}
					else
					{
						FMessage fMessage3 = new FMessage(this.rm.GetString("License_Aborted"), "Accepta");
						fMessage3.ShowDialog();
						return;
					}
				}
				else
				{
					FMessage fMessage3 = new FMessage(this.rm.GetString("License_Aborted"), "Accepta");
					fMessage3.ShowDialog();
					return;
				}
			}
			else
			{
				FMessage fMessage3 = new FMessage(this.rm.GetString("License_Aborted"), "Accepta");
				fMessage3.ShowDialog();
			}
		}
		#endregion
		
		#region Language Related Methods
		/// <summary>
		/// Runs after InitializeComponent so the localized texts and banner overwrite the designer
		/// defaults; rm must be set here before FAbout_Load uses it.
		/// </summary>
		private void InitializeLanguageManager()
		{
			// The language comes from the saved user settings, so a language change shows up the
			// next time this form is constructed.
			this.rm = CApplication.InitializaLanguageManager( EasySign.Properties.Settings.Default.Language, Assembly.GetExecutingAssembly() );
			this.Text = "EasySign ( " + this.rm.GetString("AboutTitle") + " )";
			// The designer banner image is replaced with the language-specific one from the
			// resources.
			this.pcbBanner.Image = ( Image )this.rm.GetObject( "pcbBanner" );
			this.lblAplicatie.Text = this.rm.GetString( "lblApplication" );
			this.lblProducator.Text = this.rm.GetString( "lblOwner" );
			this.llbLicenta.Text = this.rm.GetString( "lkReadLicense" );
			this.llbILicenta.Text = this.rm.GetString( "lkInstallLicenseFiles" );
			this.btnInchide.Text = this.rm.GetString( "btnClose" );
			this.Main_Tool_Tip.SetToolTip( this.btnInchide, this.rm.GetString( "ttbtnClose" ) );
		}
		#endregion
	}
}
