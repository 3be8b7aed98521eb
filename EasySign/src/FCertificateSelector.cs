/*
 * Shows a dialog that lists the signing certificates in the current user's Windows personal store
 * and hands back the one the user picks. On load it creates a TElWinCertStorage, and
 * GetCertificatesList fills a DataTable with padded display text and store indexes, then binds it
 * to the combo box. btnYes_Click maps the chosen row's Value back through the same store object to
 * set SelectedCertificate and closes with OK. btnNo_Click clears the field and closes with Cancel.
 * Store indexes saved at load time are used again on accept, so the store must stay unchanged
 * between the two steps.
 */
using System;
using System.ServiceModel;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Reflection;
using System.Resources;

using SBX509;
using SBWinCertStorage;

using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace EasySign
{
    /// <summary>
    /// Form used to prompt for a certificates on local machine
    /// </summary>
    public class FCertificateSelector : System.Windows.Forms.Form
    {
        #region initializeComponents

        /// <summary>
        /// Set by InitializeLanguageManager in the constructor. Every user-facing text and error
        /// message is read from it.
        /// </summary>
        private System.Resources.ResourceManager rm;

        /// <summary>
        /// Static, so every instance shares this logger. Each catch block in the class logs an
        /// empty message together with the exception.
        /// </summary>
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(FCertificateSelector));
        
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox grpUserInfo;
        private System.Windows.Forms.GroupBox grpBottom;
        private System.Windows.Forms.StatusBar stbMain;
        private System.Windows.Forms.StatusBarPanel stpMain;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.Button btnNo;
        private System.Windows.Forms.ComboBox cmbCertificate;
        private Label lblSelectareCertificatSemnareCerereOCSP;
        #endregion

        /// <summary>
        /// Created in the Load handler. Read by GetCertificatesList to build the list and by
        /// btnYes_Click to fetch the chosen certificate by index. If loading fails before it is
        /// assigned, it stays null and accepting fails inside btnYes_Click's catch.
        /// </summary>
        private SBWinCertStorage.TElWinCertStorage SystemStore;
        /// <summary>
        /// Stays null unless the user accepts a certificate that the store returns. Callers should
        /// check DialogResult.OK before using it.
        /// </summary>
        public SBX509.TElX509Certificate SelectedCertificate = null;


        /// <summary>
        /// Constructor
        /// </summary>
        public FCertificateSelector()
        {
            // This order is required. InitializeLanguageManager writes texts into the label and
            // buttons, and those controls exist only after InitializeComponent has created them.
            InitializeComponent();
            InitializeLanguageManager();
        }
        
        /// <summary>
        /// Any failure here is only logged. The dialog still opens, with an empty or partial list.
        /// </summary>
        private void FCertificateSelector_Load(object Sender, System.EventArgs E)
        {
            log.Info("Certificate Selector started.\r\n");
            try
            {
                // A fresh store object is created on each load. GetCertificatesList dereferences
                // SystemStore directly, so it must run after this assignment.
                SystemStore = new TElWinCertStorage();
                GetCertificatesList();
            }
            catch (Exception ex)
            {
                log.Error("", ex);
            }
        }
        
      
        private void btnYes_Click(object Sender, System.EventArgs E)
        {            
            try
            {
                // Row 0 is the blank placeholder, so index 0 means nothing was chosen.
                if (this.cmbCertificate.SelectedIndex != 0)
                {
                    // The row's Value is the certificate's index in the store, not its position in
                    // the combo box. Filtered-out certificates leave gaps, so the two positions
                    // can differ.
                    this.SelectedCertificate = this.SystemStore.get_Certificates(Convert.ToInt32(cmbCertificate.SelectedValue.ToString()));
                    // When the store gives back nothing for the index, an error is shown. The
                    // dialog stays open with DialogResult unchanged, so the user can pick again.
                    if (this.SelectedCertificate == null)
                    {
                        using (FMessage fMessage = new FMessage(rm.GetString("Error_Selecting_Certificate"), "Accepta"))
                            fMessage.ShowDialog();
                    }
                    else
                    {
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                    }                    
                }
                else
                {
                    using (FMessage fMessage = new FMessage(rm.GetString("Info_Select_Certificate"), "Accepta"))
                        fMessage.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any exception in the accept path ends up here: a null store after a failed load,
                // a failed conversion or a store error. The general error is shown, the exception
                // is logged, and the dialog stays open.
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                    fMessage.ShowDialog();
                log.Error("", ex);
            }
        }

        /// <summary>
        /// The designer also sets btnNo.DialogResult to Cancel, so this closes with Cancel as well.
        /// </summary>
        private void btnNo_Click(object Sender, System.EventArgs E)
        {
            this.SelectedCertificate = null;
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
       
        private void GetCertificatesList()
        {
            // The binding is dropped and the items cleared before the store is queried. The combo
            // box is cleared again just before the new table is bound.
            this.cmbCertificate.DataSource = null;
            this.cmbCertificate.Items.Clear();

            // The finally block makes sure EndUpdate runs even if Clear or Add throws.
            this.SystemStore.SystemStores.BeginUpdate();
            try
            {
                this.SystemStore.SystemStores.Clear();
                // "MY" is the Windows personal certificate store of the current user.
                this.SystemStore.SystemStores.Add("MY");
            }
            finally
            {
                this.SystemStore.SystemStores.EndUpdate();
            }

            // Text holds the display string and Value holds the certificate's position in
            // SystemStore. Rows that are not certificates have a Value of -1. Selected marks the
            // row to preselect.
            DataTable dt = new DataTable();// for combobox
            dt.Columns.Add("Text");
            dt.Columns.Add("Value", typeof(int));
            dt.Columns.Add("Selected", typeof(Boolean));

            // Index of the combo box row that will be preselected. It stays 0, the placeholder,
            // unless some row has Selected set.
            int iSign = 0;
            try
            {

                // This blank placeholder is always row 0. Its Value is -1, and btnYes_Click relies
                // on it being at index 0.
                DataRow _newRow = dt.NewRow();
                _newRow["Text"] = "";
                _newRow["Value"] = -1;
                _newRow["Selected"] = false;
                dt.Rows.Add(_newRow);

                // If the store is empty, the table holds only the placeholder row.
                if (this.SystemStore.Count > 0)
                {
                    for (int i = 0; i < this.SystemStore.Count; i++)
                    {
                        SBX509.TElX509Certificate cert = this.SystemStore.get_Certificates(i);

                         _newRow = dt.NewRow();
                         _newRow["Text"] =  rm.GetString("Unidentified");
                            _newRow["Text"] = cert.SubjectName.CommonName; 
                            // The combo box uses the monospaced Courier New font, so the subject
                            // is fixed at 20 characters to line up the issuer column. An
                            // 11-character name gets 9 spaces of padding. A 25-character name
                            // becomes its first 17 characters plus "...".
                            if (_newRow["Text"].ToString().Length > 20)
                            {
                                _newRow["Text"] = _newRow["Text"].ToString().Substring(0, 17) + "...";
                            }
                            else
                            {
                                // Appends one space per pass until the text reaches 20 characters.
                                // A name of exactly 20 characters passes through unchanged.
                                for (int j = _newRow["Text"].ToString().Length; j < 20; j++)
                                {
                                    _newRow["Text"]+= " ";
                                }
                            }

                            // If the issuer has no common name, its organization unit is used
                            // instead.
                            if (!cert.IssuerName.CommonName.Equals(""))
                            {
                                // The issuer is appended with no separator, so the padding alone
                                // marks where the column starts. Example: an 8-character subject
                                // gets 12 spaces, then a 10-character issuer, giving 30 characters
                                // in total.
                                _newRow["Text"]+= cert.IssuerName.CommonName;
                            }
                            else
                            {
                                _newRow["Text"]+= cert.IssuerName.OrganizationUnit;
                            }

                            // Caps the whole entry at 50 characters: the first 47 plus "...".
                            if (_newRow["Text"].ToString().Length > 50)
                            {
                                _newRow["Text"] = _newRow["Text"].ToString().Substring(0, 47) + "...";
                            }
                        _newRow["Selected"] = true;



                        _newRow["Selected"] = false;
                        // Set before the filter is applied, so rows that are filtered out still
                        // consume an index. That is why Value, not the row position, is what
                        // identifies the certificate.
                        _newRow["Value"] = i;

                        // ValidTo is compared with the current UTC time. Only certificates that
                        // have not expired and can sign are listed.
                        if (((DateTime.Compare(cert.ValidTo, DateTime.Now.ToUniversalTime())) > 0) & ((cert.CanSign == true)))
                        {
                            // A certificate with no e-mail in its subject is listed only if it has
                            // more than one subject alternative name entry.
                            if (cert.SubjectName.EMailAddress.Equals(""))
                            {
                                if (cert.Extensions.SubjectAlternativeName.Content.Count > 1)
                                {
                                    dt.Rows.Add(_newRow);
                                }
                            }
                            else
                            {
                                dt.Rows.Add(_newRow);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows added before the failure stay in the list. An error row with Value -1 is
                // appended after them.
                using (FMessage fMessage = new FMessage(rm.GetString("General_Error"), "Accepta"))
                {
                    fMessage.ShowDialog();
                }
                // This error row has Value -1 like the placeholder, but it sits at an index
                // greater than 0. btnYes_Click does not treat it as "nothing chosen".
                DataRow _newRow = dt.NewRow();
                _newRow["Text"] = rm.GetString("Error_Load_List");
                _newRow["Value"] = -1;
                _newRow["Selected"] = false;
                dt.Rows.Add(_newRow);
                log.Error("", ex);
            }


            // BeginUpdate and EndUpdate hold back repainting while the combo box is unbound,
            // cleared and rebound.
            cmbCertificate.BeginUpdate();
            // Items cannot be cleared while a DataSource is bound, so the binding is removed
            // first.
            this.cmbCertificate.DataSource = null;
            this.cmbCertificate.Items.Clear();
            this.cmbCertificate.DataSource = dt;
            this.cmbCertificate.DisplayMember = "Text";
            this.cmbCertificate.ValueMember = "Value";

            // Picks the first row flagged Selected. Every row is added with Selected false, so the
            // blank placeholder ends up selected.
            iSign = 0;
            try
            {
                // Selected is stored as a boxed bool. Its string form, "True" or "False", converts
                // back through Convert.ToBoolean.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (Convert.ToBoolean(dt.Rows[i]["Selected"].ToString()))
                    {
                        iSign = i;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("", ex);
            }
            // A preselected row past the placeholder locks the combo box, so the user cannot
            // change that choice.
            cmbCertificate.SelectedIndex = iSign;
            if (iSign > 0)
                cmbCertificate.Enabled = false;


            cmbCertificate.EndUpdate();
        }

        /// <summary>
        /// Runs from the constructor, so rm is set before the Load or click handlers can read
        /// messages from it.
        /// </summary>
        private void InitializeLanguageManager()
        {
            // The interface language comes from the application settings.
            rm = CApplication.InitializaLanguageManager(Properties.Settings.Default.Language, Assembly.GetExecutingAssembly());
            // Overwrites the designer's fixed title and button captions with localized text. The
            // designer's values show only if this step is skipped.
            Text = "EasySign ( " + rm.GetString("SelectCertificateTitle") + " )";
            lblSelectareCertificatSemnareCerereOCSP.Text = rm.GetString("lblSelectCertificate");
            btnYes.Text = rm.GetString("btnAccept");
            btnNo.Text = rm.GetString("btnCancel");
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Releases the designer container when it has been assigned, then lets the base form
        /// dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Builds the fixed-size dialog, 480 by 346 with no maximize or minimize. It uses a Courier
        /// New drop-down list, whose monospaced font the padding in GetCertificatesList depends on.
        /// It also wires the Load and button Click handlers, and Cancel on btnNo lets Escape-style
        /// cancel paths close the form.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FCertificateSelector));
            this.grpUserInfo = new System.Windows.Forms.GroupBox();
            this.lblSelectareCertificatSemnareCerereOCSP = new System.Windows.Forms.Label();
            this.cmbCertificate = new System.Windows.Forms.ComboBox();
            this.grpBottom = new System.Windows.Forms.GroupBox();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.stbMain = new System.Windows.Forms.StatusBar();
            this.stpMain = new System.Windows.Forms.StatusBarPanel();
            this.grpUserInfo.SuspendLayout();
            this.grpBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).BeginInit();
           
            this.SuspendLayout();
            // 
            // grpUserInfo
            // 
            this.grpUserInfo.Controls.Add(this.lblSelectareCertificatSemnareCerereOCSP);
            this.grpUserInfo.Controls.Add(this.cmbCertificate);
            this.grpUserInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpUserInfo.Location = new System.Drawing.Point(0, 0);
            this.grpUserInfo.Name = "grpUserInfo";
            this.grpUserInfo.Size = new System.Drawing.Size(462, 204);
            this.grpUserInfo.TabIndex = 1;
            this.grpUserInfo.TabStop = false;
            // 
            // lblSelectareCertificatSemnareCerereOCSP
            // 
            this.lblSelectareCertificatSemnareCerereOCSP.AutoSize = true;
            this.lblSelectareCertificatSemnareCerereOCSP.Location = new System.Drawing.Point(14, 18);
            this.lblSelectareCertificatSemnareCerereOCSP.Name = "lblSelectareCertificatSemnareCerereOCSP";
            this.lblSelectareCertificatSemnareCerereOCSP.Size = new System.Drawing.Size(337, 17);
            this.lblSelectareCertificatSemnareCerereOCSP.TabIndex = 7;
            this.lblSelectareCertificatSemnareCerereOCSP.Text = "Selectati un certificat pentru a semna cererea OCSP";
            // 
            // cmbCertificate
            // 
            this.cmbCertificate.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.cmbCertificate.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmbCertificate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCertificate.Font = new System.Drawing.Font("Courier New", 8.5F);
            this.cmbCertificate.Location = new System.Drawing.Point(10, 38);
            this.cmbCertificate.Name = "cmbCertificate";
            this.cmbCertificate.Size = new System.Drawing.Size(443, 25);
            this.cmbCertificate.TabIndex = 5;
            // 
            // grpBottom
            // 
            this.grpBottom.Controls.Add(this.btnYes);
            this.grpBottom.Controls.Add(this.btnNo);
            this.grpBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.grpBottom.Location = new System.Drawing.Point(0, 204);
            this.grpBottom.Name = "grpBottom";
            this.grpBottom.Size = new System.Drawing.Size(462, 70);
            this.grpBottom.TabIndex = 2;
            this.grpBottom.TabStop = false;
            // 
            // btnYes
            // 
            this.btnYes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnYes.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnYes.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnYes.Image = ((System.Drawing.Image)(resources.GetObject("btnYes.Image")));
            this.btnYes.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnYes.Location = new System.Drawing.Point(161, 23);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(133, 35);
            this.btnYes.TabIndex = 5;
            this.btnYes.Text = "Accepta";
            this.btnYes.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // btnNo
            // 
            this.btnNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnNo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnNo.Image = ((System.Drawing.Image)(resources.GetObject("btnNo.Image")));
            this.btnNo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnNo.Location = new System.Drawing.Point(314, 23);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(134, 35);
            this.btnNo.TabIndex = 6;
            this.btnNo.Text = "Anuleaza";
            this.btnNo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // stbMain
            // 
            this.stbMain.Location = new System.Drawing.Point(0, 274);
            this.stbMain.Name = "stbMain";
            this.stbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.stpMain});
            this.stbMain.ShowPanels = true;
            this.stbMain.Size = new System.Drawing.Size(462, 25);
            this.stbMain.TabIndex = 4;
            // 
            // stpMain
            // 
            this.stpMain.Name = "stpMain";
            this.stpMain.Width = 400;
            // 
            // FCertificateSelector
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.ClientSize = new System.Drawing.Size(462, 299);
            this.Controls.Add(this.grpUserInfo);
            this.Controls.Add(this.grpBottom);
            this.Controls.Add(this.stbMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(480, 346);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(480, 346);
            this.Name = "FCertificateSelector";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EasySign (Selectare certificat)";
            this.Load += new System.EventHandler(this.FCertificateSelector_Load);
            this.grpUserInfo.ResumeLayout(false);
            this.grpUserInfo.PerformLayout();
            this.grpBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
            
            this.ResumeLayout(false);

        }

     
        #endregion
    }
}
