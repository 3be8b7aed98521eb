/*
 * Shows a fixed-size modal prompt where the user types a masked signing password and an unmasked
 * OTP. The prompt texts are chosen at Load from the Language setting and the alias given to the
 * constructor. When shown, the window calls the Win32 SetForegroundWindow on its own handle. The
 * OK button (also the Enter key) runs btnYes_Click, which sets Result to true and copies both
 * fields; the Cancel button runs btnNo_Click, which sets it to false.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EasySign
{
    /// <summary>
    /// Modal dialog that asks for the signing password (masked) and the OTP. The caller reads
    /// Result and then the two input properties.
    /// </summary>
    public class FMessage_Password_OTP : Form
    {
        private string FirstInputText;
        private string SecondInputText;
        /// <summary>
        /// Defaults to false, so closing the window with the title-bar close box, which runs
        /// neither button handler, reports Result as false.
        /// </summary>
        private bool BResult;
        private string Alias;

        private GroupBox grpUserInfo;
        private System.ComponentModel.IContainer Components = null;
        private GroupBox grpBottom;
        private Label lblMessage;
        private Button btnOK;
        private Button btnYes;
        private StatusBar stbMain;
        private StatusBarPanel stpMain;
        private Label lblFirstInputText;
        private Label lblSecondInputText;
        private TextBox txtFirstInputText;
        private TextBox txtSecondInputText;
        private Button btnNo;

        /// <summary>
        /// Win32 import used by the Shown handler to raise this window; the returned value is
        /// ignored.
        /// </summary>
        [DllImport("user32", EntryPoint = "SetForegroundWindow")]
        public static extern int SetForegroundWindow(IntPtr hwnd);
        [DllImport("user32.dll")]
        public static extern Int64 HideCaret(IntPtr hwnd);

        /// <summary>
        /// Stays null unless the user confirms with OK, because only btnYes_Click copies the text
        /// fields.
        /// </summary>
        public string First_InputText
        {
            get { return FirstInputText; }
        }

        /// <summary>
        /// Holds the OTP exactly as typed: nothing trims it or checks its format, so confirming
        /// with the box blank returns an empty string.
        /// </summary>
        public string Second_InputText
        {
            get { return SecondInputText; }
        }

        /// <summary>
        /// True only after btnYes_Click has run; false after Cancel or any other way of closing.
        /// </summary>
        public bool Result
        {
            get { return BResult; }
        }

        /// <summary>
        /// Alias is kept and inserted into the prompt text in the Load handler, after construction.
        /// </summary>
        public FMessage_Password_OTP(string alias)
        {
            this.InitializeComponent();
            this.Alias = alias;
        }

        /// <summary>
        /// Disposes the designer container only on an explicit Dispose call, not from a finalizer,
        /// then lets the base Form release its controls and window handle.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (Disposing)
            {
                if (this.Components != null)
                {
                    this.Components.Dispose();
                }
            }

            base.Dispose(Disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FMessage_Password_OTP));
            this.grpUserInfo = new System.Windows.Forms.GroupBox();
            this.txtSecondInputText = new System.Windows.Forms.TextBox();
            this.txtFirstInputText = new System.Windows.Forms.TextBox();
            this.lblSecondInputText = new System.Windows.Forms.Label();
            this.lblFirstInputText = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.grpBottom = new System.Windows.Forms.GroupBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.stbMain = new System.Windows.Forms.StatusBar();
            this.stpMain = new System.Windows.Forms.StatusBarPanel();
            this.grpUserInfo.SuspendLayout();
            this.grpBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).BeginInit();
            this.SuspendLayout();
            // 
            // grpUserInfo
            // 
            this.grpUserInfo.Controls.Add(this.txtSecondInputText);
            this.grpUserInfo.Controls.Add(this.txtFirstInputText);
            this.grpUserInfo.Controls.Add(this.lblSecondInputText);
            this.grpUserInfo.Controls.Add(this.lblFirstInputText);
            this.grpUserInfo.Controls.Add(this.lblMessage);
            this.grpUserInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpUserInfo.Location = new System.Drawing.Point(0, 0);
            this.grpUserInfo.Name = "grpUserInfo";
            this.grpUserInfo.Size = new System.Drawing.Size(462, 204);
            this.grpUserInfo.TabIndex = 1;
            this.grpUserInfo.TabStop = false;
            // 
            // txtSecondInputText
            // 
            this.txtSecondInputText.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSecondInputText.Location = new System.Drawing.Point(229, 144);
            this.txtSecondInputText.Name = "txtSecondInputText";
            this.txtSecondInputText.Size = new System.Drawing.Size(217, 30);
            this.txtSecondInputText.TabIndex = 4;
            // 
            // txtFirstInputText
            // 
            this.txtFirstInputText.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtFirstInputText.Location = new System.Drawing.Point(229, 105);
            this.txtFirstInputText.Name = "txtFirstInputText";
            this.txtFirstInputText.Size = new System.Drawing.Size(217, 30);
            this.txtFirstInputText.TabIndex = 3;
            this.txtFirstInputText.UseSystemPasswordChar = true;
            // 
            // lblSecondInputText
            // 
            this.lblSecondInputText.AutoSize = true;
            this.lblSecondInputText.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSecondInputText.Location = new System.Drawing.Point(12, 147);
            this.lblSecondInputText.Name = "lblSecondInputText";
            this.lblSecondInputText.Size = new System.Drawing.Size(47, 22);
            this.lblSecondInputText.TabIndex = 2;
            this.lblSecondInputText.Text = "OTP";
            // 
            // lblFirstInputText
            // 
            this.lblFirstInputText.AutoSize = true;
            this.lblFirstInputText.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFirstInputText.Location = new System.Drawing.Point(12, 108);
            this.lblFirstInputText.Name = "lblFirstInputText";
            this.lblFirstInputText.Size = new System.Drawing.Size(186, 22);
            this.lblFirstInputText.TabIndex = 1;
            this.lblFirstInputText.Text = "Parola pentru semnare";
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Times New Roman", 12F);
            this.lblMessage.Location = new System.Drawing.Point(12, 18);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(434, 63);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Insert the signature Password () and the OTP:";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnYes
            // 
            this.btnYes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnYes.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnYes.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnYes.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnYes.Image = ((System.Drawing.Image)(resources.GetObject("btnYes.Image")));
            this.btnYes.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnYes.Location = new System.Drawing.Point(156, 23);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(134, 35);
            this.btnYes.TabIndex = 2;
            this.btnYes.Text = "OK";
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
            this.btnNo.Location = new System.Drawing.Point(312, 23);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(134, 35);
            this.btnNo.TabIndex = 3;
            this.btnNo.Text = "Cancel";
            this.btnNo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // grpBottom
            // 
            this.grpBottom.Controls.Add(this.btnYes);
            this.grpBottom.Controls.Add(this.btnNo);
            this.grpBottom.Controls.Add(this.btnOK);
            this.grpBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.grpBottom.Location = new System.Drawing.Point(0, 204);
            this.grpBottom.Name = "grpBottom";
            this.grpBottom.Size = new System.Drawing.Size(462, 71);
            this.grpBottom.TabIndex = 2;
            this.grpBottom.TabStop = false;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnOK.Image = ((System.Drawing.Image)(resources.GetObject("btnOK.Image")));
            this.btnOK.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOK.Location = new System.Drawing.Point(312, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(134, 35);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "Ok";
            this.btnOK.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnOK.Visible = false;
            // 
            // stbMain
            // 
            this.stbMain.Location = new System.Drawing.Point(0, 275);
            this.stbMain.Name = "stbMain";
            this.stbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.stpMain});
            this.stbMain.ShowPanels = true;
            this.stbMain.Size = new System.Drawing.Size(462, 24);
            this.stbMain.TabIndex = 4;
            // 
            // stpMain
            // 
            this.stpMain.Name = "stpMain";
            this.stpMain.Width = 400;
            // 
            // FMessage_Password_OTP
            // 
            this.AcceptButton = this.btnYes;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.AutoScroll = true;
            this.CancelButton = this.btnNo;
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
            this.Name = "FMessage_Password_OTP";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Trans Sped Digital Certificate";
            this.Load += new System.EventHandler(this.FMessage_Password_OTP_Load);
            this.Shown += new System.EventHandler(this.FMessage_Password_OTP_Shown);
            this.grpUserInfo.ResumeLayout(false);
            this.grpUserInfo.PerformLayout();
            this.grpBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.stpMain)).EndInit();
            this.ResumeLayout(false);

        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
        }

        /// <summary>
        /// Values are copied before Close, so they remain readable after the form has been closed
        /// and disposed.
        /// </summary>
        private void btnYes_Click(object Sender, EventArgs E)
        {
            // The flag and both values are set before Close, so they are already in place when the
            // caller's ShowDialog call returns.
            BResult = true;
            this.FirstInputText = this.txtFirstInputText.Text;
            this.SecondInputText = this.txtSecondInputText.Text;
            this.Close();
        }

        private void btnNo_Click(object Sender, EventArgs E)
        {
            BResult = false;
            this.Close();
        }

        /// <summary>
        /// Settings other than "EN" or "RO" leave the texts set in InitializeComponent, which mix
        /// English and Romanian.
        /// </summary>
        private void FMessage_Password_OTP_Load(object sender, EventArgs e)
        {
            // Both tests are exact, case-sensitive comparisons, so a setting of "en" matches
            // neither and the designer texts remain.
            if (EasySign.Properties.Settings.Default.Language == "EN")
            {
                this.btnYes.Text = "OK";
                this.btnNo.Text = "Cancel";
                // With alias "key1" this reads "Insert the signature password (key1) and the
                // OTP:"; a null alias concatenates as empty, giving "()".
                this.lblMessage.Text = "Insert the signature password (" + this.Alias + ") and the OTP:";
                this.lblFirstInputText.Text = "Signature Password";
            }

            if (EasySign.Properties.Settings.Default.Language == "RO")
            {
                this.btnYes.Text = "Accepta";
                this.btnNo.Text = "Renunta";
                this.lblMessage.Text = "Introduceti parola pentru semnare (" + this.Alias + ") si OTP-ul:";
                this.lblFirstInputText.Text = "Parola pentru semnare";
            }
        }

        private void FMessage_Password_OTP_Shown(object sender, EventArgs e)
        {
            // Brings the dialog in front, because a modal form opened from a background flow can
            // otherwise appear behind other windows.
            SetForegroundWindow(this.Handle);
        }
    }
}
