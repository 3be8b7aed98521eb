using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EasySign
{
    public partial class FImport_Cloud_Certificate
    {
        private StatusBarPanel stpMain;
        private GroupBox grpMain;
        private Panel pnlMain;
        private StatusBar stbMain;
        private OpenFileDialog ofdOpen;
        private Label lblTelefonMobil;
        private Button btnReincarcaCertificateCloud;
        private SaveFileDialog sfdSave;
        private ToolTip Main_Tool_Tip;
        private IContainer components;
        private PictureBox pcbBanner;
        private OpenFileDialog ofdChooseSignedFile;
        private Button btnInchide;
        private Label lblCertificat;
        private ComboBox cmbCertificate;
        private Button btnVCertificat;
        private Button btnImportCertificatCloud;
        private TextBox txtTelefonMobil;
        private TextBox txtAlias;
        private Label lblAlias;
        private Container Components;

        protected override void Dispose(bool Disposing)
        {
            if (Disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(Disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FImport_Cloud_Certificate));
            this.stbMain = new StatusBar();
            this.stpMain = new StatusBarPanel();
            this.grpMain = new GroupBox();
            this.btnImportCertificatCloud = new Button();
            this.btnInchide = new Button();
            this.pnlMain = new Panel();
            this.txtAlias = new TextBox();
            this.lblAlias = new Label();
            this.txtTelefonMobil = new TextBox();
            this.lblCertificat = new Label();
            this.cmbCertificate = new ComboBox();
            this.btnVCertificat = new Button();
            this.pcbBanner = new PictureBox();
            this.lblTelefonMobil = new Label();
            this.btnReincarcaCertificateCloud = new Button();
            this.ofdOpen = new OpenFileDialog();
            this.sfdSave = new SaveFileDialog();
            this.Main_Tool_Tip = new ToolTip(this.components);
            this.ofdChooseSignedFile = new OpenFileDialog();
            ((ISupportInitialize)(this.stpMain)).BeginInit();
            this.grpMain.SuspendLayout();
            this.pnlMain.SuspendLayout();
            ((ISupportInitialize)(this.pcbBanner)).BeginInit();
            this.SuspendLayout();
            // 
            // stbMain
            // 
            this.stbMain.Location = new Point(0, 339);
            this.stbMain.Name = "stbMain";
            this.stbMain.Panels.AddRange(new StatusBarPanel[] { this.stpMain });
            this.stbMain.ShowPanels = true;
            this.stbMain.Size = new Size(484, 22);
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
            this.grpMain.Controls.Add(this.btnImportCertificatCloud);
            this.grpMain.Controls.Add(this.btnInchide);
            this.grpMain.Controls.Add(this.pnlMain);
            this.grpMain.Dock = DockStyle.Fill;
            this.grpMain.Location = new Point(0, 0);
            this.grpMain.Name = "grpMain";
            this.grpMain.Size = new Size(484, 339);
            this.grpMain.TabIndex = 1;
            this.grpMain.TabStop = false;
            // 
            // btnImportCertificatCloud
            // 
            this.btnImportCertificatCloud.Anchor = AnchorStyles.None;
            this.btnImportCertificatCloud.Cursor = Cursors.Hand;
            this.btnImportCertificatCloud.Enabled = false;
            this.btnImportCertificatCloud.Font = new Font("Microsoft Sans Serif", 10F);
            this.btnImportCertificatCloud.Image = ((Image)(resources.GetObject("btnImportCertificatCloud.Image")));
            this.btnImportCertificatCloud.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnImportCertificatCloud.Location = new Point(222, 302);
            this.btnImportCertificatCloud.Name = "btnImportCertificatCloud";
            this.btnImportCertificatCloud.Size = new Size(123, 32);
            this.btnImportCertificatCloud.TabIndex = 4;
            this.btnImportCertificatCloud.Text = "Import";
            this.btnImportCertificatCloud.TextAlign = ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnImportCertificatCloud, "Apasa pentru a semna documentul");
            this.btnImportCertificatCloud.Click += new EventHandler(this.btnImportCertificatCloud_Click);
            // 
            // btnInchide
            // 
            this.btnInchide.Anchor = AnchorStyles.None;
            this.btnInchide.Cursor = Cursors.Hand;
            this.btnInchide.DialogResult = DialogResult.Cancel;
            this.btnInchide.Font = new Font("Microsoft Sans Serif", 10F);
            this.btnInchide.Image = ((Image)(resources.GetObject("btnInchide.Image")));
            this.btnInchide.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnInchide.Location = new Point(351, 302);
            this.btnInchide.Name = "btnInchide";
            this.btnInchide.Size = new Size(121, 32);
            this.btnInchide.TabIndex = 5;
            this.btnInchide.Text = "Inchide";
            this.btnInchide.TextAlign = ContentAlignment.MiddleRight;
            this.Main_Tool_Tip.SetToolTip(this.btnInchide, "Apasa pentru a inchide fereastra");
            this.btnInchide.Click += new EventHandler(this.btnInchide_Click);
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlMain.Controls.Add(this.txtAlias);
            this.pnlMain.Controls.Add(this.lblAlias);
            this.pnlMain.Controls.Add(this.txtTelefonMobil);
            this.pnlMain.Controls.Add(this.lblCertificat);
            this.pnlMain.Controls.Add(this.cmbCertificate);
            this.pnlMain.Controls.Add(this.btnVCertificat);
            this.pnlMain.Controls.Add(this.pcbBanner);
            this.pnlMain.Controls.Add(this.lblTelefonMobil);
            this.pnlMain.Controls.Add(this.btnReincarcaCertificateCloud);
            this.pnlMain.Location = new Point(12, 15);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new Size(459, 273);
            this.pnlMain.TabIndex = 0;
            // 
            // txtAlias
            // 
            this.txtAlias.Anchor = AnchorStyles.None;
            this.txtAlias.Font = new Font("Courier New", 8.5F);
            this.txtAlias.Location = new Point(60, 102);
            this.txtAlias.Name = "txtAlias";
            this.txtAlias.Size = new Size(397, 20);
            this.txtAlias.TabIndex = 2;
            // 
            // lblAlias
            // 
            this.lblAlias.Anchor = AnchorStyles.None;
            this.lblAlias.BorderStyle = BorderStyle.Fixed3D;
            this.lblAlias.ForeColor = Color.DarkRed;
            this.lblAlias.Location = new Point(1, 101);
            this.lblAlias.Name = "lblAlias";
            this.lblAlias.Size = new Size(59, 22);
            this.lblAlias.TabIndex = 34;
            this.lblAlias.Text = "Alias";
            this.lblAlias.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtTelefonMobil
            // 
            this.txtTelefonMobil.Anchor = AnchorStyles.None;
            this.txtTelefonMobil.Font = new Font("Courier New", 8.5F);
            this.txtTelefonMobil.Location = new Point(60, 72);
            this.txtTelefonMobil.Name = "txtTelefonMobil";
            this.txtTelefonMobil.Size = new Size(397, 20);
            this.txtTelefonMobil.TabIndex = 1;
            this.txtTelefonMobil.TabStop = false;
            this.Main_Tool_Tip.SetToolTip(this.txtTelefonMobil, "Introduceti numarul de telefon mobil pentru care a fost emis certificatul cloud pe care doriti sa il importati (+40700000000)");
            // 
            // lblCertificat
            // 
            this.lblCertificat.Anchor = AnchorStyles.None;
            this.lblCertificat.BorderStyle = BorderStyle.Fixed3D;
            this.lblCertificat.ForeColor = Color.DarkRed;
            this.lblCertificat.Location = new Point(0, 131);
            this.lblCertificat.Name = "lblCertificat";
            this.lblCertificat.Size = new Size(60, 21);
            this.lblCertificat.TabIndex = 8;
            this.lblCertificat.Text = "Certificat";
            this.lblCertificat.TextAlign = ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblCertificat, "Certificatul cloud care va fi importat");
            // 
            // cmbCertificate
            // 
            this.cmbCertificate.Anchor = AnchorStyles.None;
            this.cmbCertificate.Cursor = Cursors.Hand;
            this.cmbCertificate.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbCertificate.Font = new Font("Courier New", 8.5F);
            this.cmbCertificate.Location = new Point(60, 131);
            this.cmbCertificate.Name = "cmbCertificate";
            this.cmbCertificate.Size = new Size(345, 22);
            this.cmbCertificate.TabIndex = 2;
            this.Main_Tool_Tip.SetToolTip(this.cmbCertificate, "Apasa pentru a selecta certificatul cloud pe care doresti sa il importi");
            this.cmbCertificate.SelectedIndexChanged += new EventHandler(this.cmbCertificate_SelectedIndexChanged);
            // 
            // btnVCertificat
            // 
            this.btnVCertificat.Anchor = AnchorStyles.None;
            this.btnVCertificat.Cursor = Cursors.Hand;
            this.btnVCertificat.Image = ((Image)(resources.GetObject("btnVCertificat.Image")));
            this.btnVCertificat.Location = new Point(405, 131);
            this.btnVCertificat.Name = "btnVCertificat";
            this.btnVCertificat.Size = new Size(25, 22);
            this.btnVCertificat.TabIndex = 3;
            this.Main_Tool_Tip.SetToolTip(this.btnVCertificat, "Apasa pentru a vedea certificatul selectat");
            this.btnVCertificat.Click += new EventHandler(this.btnVCertificat_Click);
            // 
            // pcbBanner
            // 
            this.pcbBanner.Cursor = Cursors.Hand;
            this.pcbBanner.Dock = DockStyle.Top;
            this.pcbBanner.Image = ((Image)(resources.GetObject("pcbBanner.Image")));
            this.pcbBanner.Location = new Point(0, 0);
            this.pcbBanner.Name = "pcbBanner";
            this.pcbBanner.Size = new Size(459, 60);
            this.pcbBanner.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pcbBanner.TabIndex = 7;
            this.pcbBanner.TabStop = false;
            // 
            // lblTelefonMobil
            // 
            this.lblTelefonMobil.Anchor = AnchorStyles.None;
            this.lblTelefonMobil.BorderStyle = BorderStyle.Fixed3D;
            this.lblTelefonMobil.ForeColor = Color.DarkRed;
            this.lblTelefonMobil.Location = new Point(0, 70);
            this.lblTelefonMobil.Name = "lblTelefonMobil";
            this.lblTelefonMobil.Size = new Size(60, 23);
            this.lblTelefonMobil.TabIndex = 0;
            this.lblTelefonMobil.Text = "Telefon m.";
            this.lblTelefonMobil.TextAlign = ContentAlignment.MiddleLeft;
            this.Main_Tool_Tip.SetToolTip(this.lblTelefonMobil, "Numarul de telefon mobil pentru care a fost emis certificatul cloud");
            // 
            // btnReincarcaCertificateCloud
            // 
            this.btnReincarcaCertificateCloud.Anchor = AnchorStyles.None;
            this.btnReincarcaCertificateCloud.Cursor = Cursors.Hand;
            this.btnReincarcaCertificateCloud.Image = ((Image)(resources.GetObject("btnReincarcaCertificateCloud.Image")));
            this.btnReincarcaCertificateCloud.Location = new Point(432, 132);
            this.btnReincarcaCertificateCloud.Name = "btnReincarcaCertificateCloud";
            this.btnReincarcaCertificateCloud.Size = new Size(25, 22);
            this.btnReincarcaCertificateCloud.TabIndex = 3;
            this.Main_Tool_Tip.SetToolTip(this.btnReincarcaCertificateCloud, "Apasa pentru a incarca lista de certificate cloud asociate numarului de telefon mobil introdus");
            this.btnReincarcaCertificateCloud.Click += new EventHandler(this.btnReincarcaCertificateCloud_Click);
            // 
            // ofdOpen
            // 
            this.ofdOpen.Filter = "All Files ( *.* )|*.*";
            // 
            // sfdSave
            // 
            this.sfdSave.Filter = "PKCS7 Signed Message ( *.p7m )|*.p7m|PKCS7 Signed Message ( *.p7s )|*.p7s";
            this.sfdSave.OverwritePrompt = false;
            // 
            // ofdChooseSignedFile
            // 
            this.ofdChooseSignedFile.Title = "Alegeti fisierul original:";
            // 
            // FImport_Cloud_Certificate
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.CancelButton = this.btnInchide;
            this.ClientSize = new Size(484, 361);
            this.Controls.Add(this.grpMain);
            this.Controls.Add(this.stbMain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new Size(500, 400);
            this.MinimumSize = new Size(500, 400);
            this.Name = "FImport_Cloud_Certificate";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "EasySign (Import certificat cloud)";
            this.Load += new EventHandler(this.FImport_Cloud_Certificate_Load);
            ((ISupportInitialize)(this.stpMain)).EndInit();
            this.grpMain.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((ISupportInitialize)(this.pcbBanner)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
