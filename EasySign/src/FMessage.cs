/*
 * Shows a fixed-size dialog with a message, one of three button sets and an optional text box,
 * then reports which button closed it and what was typed. The constructors only store their
 * arguments, and InitializeComponent builds every optional control hidden. FMessage_Load then
 * reveals controls according to the stored strings and flag. A Yes or OK click sets Result and
 * InputText before closing, so callers read those properties only after the form closes. The file
 * also holds data-contract classes for error, token, credential, key, certificate, OTP, PIN and
 * signature records.
 */
namespace EasySign
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Windows.Forms;
 

public class FMessage : Form
{
    private string SMessage;
    private string SButtons;
    private string SControls;
    private string SInputText;
    private bool BResult;
    private bool textbox;
    private bool UsePasswordChar;
    private GroupBox grpUserInfo;
    private IContainer Components;
    private GroupBox grpBottom;
    private Label lblMessage;
    private Button btnOK;
    private Button btnYes;
    private TextBox txtText;
    private StatusBar stbMain;
    private StatusBarPanel stpMain;
    private RichTextBox messageBox;
    private Button btnNo;
    
    [DllImport("user32", EntryPoint="SetForegroundWindow")]
    public static extern int SetForegroundWindow(IntPtr hwnd);
    
    [DllImport("user32.dll", EntryPoint="HideCaret")]
    public static extern long HideCaret(IntPtr hwnd);
    public string InputText
    {
        get
        {
            return this.SInputText;
        }
    }
    public bool Result
    {
        get
        {
            return this.BResult;
        }
    }

    /// <summary>
    /// UsePasswordChar has an effect only when Controls is exactly "TextBox"; otherwise the input
    /// box stays hidden.
    /// </summary>
    public FMessage(string Message, string Buttons, string Controls, bool UsePasswordChar)
    {
        this.SMessage = Message;
        this.SButtons = Buttons;
        this.SControls = Controls;
        this.UsePasswordChar = UsePasswordChar;
        this.InitializeComponent();
    }

    public FMessage(string Message, string Buttons, string Controls)
    {
        this.SMessage = Message;
        this.SButtons = Buttons;
        this.SControls = Controls;
        this.InitializeComponent();
    }

    /// <summary>
    /// SControls stays null and textbox stays false, so this form never shows the input box and
    /// puts the message in the label.
    /// </summary>
    public FMessage(string Message, string Buttons)
    {
        this.SMessage = Message;
        this.SButtons = Buttons;
        this.InitializeComponent();
    }

    /// <summary>
    /// textbox is assigned after InitializeComponent, which is enough because it is first read in
    /// FMessage_Load, which runs when the form is shown. SControls is left null, so no input box
    /// appears.
    /// </summary>
    public FMessage(string Message, string Buttons, bool textBox)
    {
        this.SMessage = Message;
        this.SButtons = Buttons;
        this.InitializeComponent();
        this.textbox = textBox;
    }

    protected override void Dispose(bool Disposing)
    {
        if (Disposing && this.Components != null)
        {
            this.Components.Dispose();
        }
        base.Dispose(Disposing);
    }

    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(FMessage));
        this.grpUserInfo = new GroupBox();
        this.messageBox = new RichTextBox();
        this.txtText = new TextBox();
        this.lblMessage = new Label();
        this.btnYes = new Button();
        this.btnNo = new Button();
        this.grpBottom = new GroupBox();
        this.btnOK = new Button();
        this.stbMain = new StatusBar();
        this.stpMain = new StatusBarPanel();
        this.grpUserInfo.SuspendLayout();
        this.grpBottom.SuspendLayout();
        ((ISupportInitialize) this.stpMain).BeginInit();
        base.SuspendLayout();
        this.grpUserInfo.Controls.Add(this.messageBox);
        this.grpUserInfo.Controls.Add(this.txtText);
        this.grpUserInfo.Controls.Add(this.lblMessage);
        this.grpUserInfo.Dock = DockStyle.Fill;
        this.grpUserInfo.Location = new System.Drawing.Point(0, 0);
        this.grpUserInfo.Name = "grpUserInfo";
        this.grpUserInfo.Size = new System.Drawing.Size(0x1ce, 0xcc);
        this.grpUserInfo.TabIndex = 1;
        this.grpUserInfo.TabStop = false;
        this.messageBox.BorderStyle = BorderStyle.None;
        this.messageBox.Font = new Font("Times New Roman", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.messageBox.Location = new System.Drawing.Point(0x10, 0x2e);
        this.messageBox.Name = "messageBox";
        this.messageBox.ReadOnly = true;
        this.messageBox.ScrollBars = RichTextBoxScrollBars.Vertical;
        this.messageBox.Size = new System.Drawing.Size(0x1ba, 0xa6);
        this.messageBox.TabIndex = 2;
        this.messageBox.Text = "";
        this.messageBox.Visible = false;
        this.txtText.Location = new System.Drawing.Point(0x12, 0xad);
        this.txtText.Name = "txtText";
        this.txtText.Size = new System.Drawing.Size(0x1bc, 0x16);
        this.txtText.TabIndex = 1;
        this.txtText.Visible = false;
        this.lblMessage.Font = new Font("Times New Roman", 12f);
        this.lblMessage.Location = new System.Drawing.Point(0x12, 0x17);
        this.lblMessage.Name = "lblMessage";
        this.lblMessage.Size = new System.Drawing.Size(0x1bc, 0x8b);
        this.lblMessage.TabIndex = 0;
        this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
        this.btnYes.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.btnYes.Cursor = Cursors.Hand;
        this.btnYes.DialogResult = DialogResult.OK;
        this.btnYes.Font = new Font("Microsoft Sans Serif", 10f);
        this.btnYes.Image = (System.Drawing.Image) resources.GetObject("btnYes.Image");
        this.btnYes.ImageAlign = ContentAlignment.MiddleLeft;
        this.btnYes.Location = new System.Drawing.Point(0x9c, 0x17);
        this.btnYes.Name = "btnYes";
        this.btnYes.Size = new System.Drawing.Size(0x86, 0x23);
        this.btnYes.TabIndex = 2;
        this.btnYes.Text = "Yes";
        this.btnYes.TextAlign = ContentAlignment.MiddleRight;
        this.btnYes.Visible = false;
        this.btnYes.Click += new EventHandler(this.btnYes_Click);
        this.btnNo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.btnNo.Cursor = Cursors.Hand;
        this.btnNo.DialogResult = DialogResult.Cancel;
        this.btnNo.Font = new Font("Microsoft Sans Serif", 10f);
        this.btnNo.Image = (System.Drawing.Image) resources.GetObject("btnNo.Image");
        this.btnNo.ImageAlign = ContentAlignment.MiddleLeft;
        this.btnNo.Location = new System.Drawing.Point(0x138, 0x17);
        this.btnNo.Name = "btnNo";
        this.btnNo.Size = new System.Drawing.Size(0x86, 0x23);
        this.btnNo.TabIndex = 3;
        this.btnNo.Text = "No";
        this.btnNo.TextAlign = ContentAlignment.MiddleRight;
        this.btnNo.Visible = false;
        this.btnNo.Click += new EventHandler(this.btnNo_Click);
        this.grpBottom.Controls.Add(this.btnYes);
        this.grpBottom.Controls.Add(this.btnNo);
        this.grpBottom.Controls.Add(this.btnOK);
        this.grpBottom.Dock = DockStyle.Bottom;
        this.grpBottom.Location = new System.Drawing.Point(0, 0xcc);
        this.grpBottom.Name = "grpBottom";
        this.grpBottom.Size = new System.Drawing.Size(0x1ce, 70);
        this.grpBottom.TabIndex = 2;
        this.grpBottom.TabStop = false;
        this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.btnOK.Cursor = Cursors.Hand;
        this.btnOK.Font = new Font("Microsoft Sans Serif", 10f);
        this.btnOK.Image = (System.Drawing.Image) resources.GetObject("btnOK.Image");
        this.btnOK.ImageAlign = ContentAlignment.MiddleLeft;
        this.btnOK.Location = new System.Drawing.Point(0x138, 0x17);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(0x86, 0x23);
        this.btnOK.TabIndex = 4;
        this.btnOK.Text = "Ok";
        this.btnOK.TextAlign = ContentAlignment.MiddleRight;
        this.btnOK.Visible = false;
        this.btnOK.Click += new EventHandler(this.btnOK_Click);
        this.stbMain.Location = new System.Drawing.Point(0, 0x112);
        this.stbMain.Name = "stbMain";
        this.stbMain.Panels.AddRange(new StatusBarPanel[] { this.stpMain });
        this.stbMain.ShowPanels = true;
        this.stbMain.Size = new System.Drawing.Size(0x1ce, 0x19);
        this.stbMain.TabIndex = 4;
        this.stpMain.Name = "stpMain";
        this.stpMain.Width = 400;
        base.AcceptButton = this.btnYes;
        base.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
        this.AutoScroll = true;
        base.CancelButton = this.btnNo;
        base.ClientSize = new System.Drawing.Size(0x1ce, 0x12b);
        base.Controls.Add(this.grpUserInfo);
        base.Controls.Add(this.grpBottom);
        base.Controls.Add(this.stbMain);
        base.FormBorderStyle = FormBorderStyle.FixedDialog;
        base.Icon = (System.Drawing.Icon) resources.GetObject("$this.Icon");
        base.MaximizeBox = false;
        this.MaximumSize = new System.Drawing.Size(480, 0x15a);
        base.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(480, 0x15a);
        base.Name = "FMessage_IT";
        base.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Contoso Digital Certificate";
        base.Load += new EventHandler(this.FMessage_Load);
        base.Shown += new EventHandler(this.FMessage_Shown);
        this.grpUserInfo.ResumeLayout(false);
        this.grpUserInfo.PerformLayout();
        this.grpBottom.ResumeLayout(false);
        ((ISupportInitialize) this.stpMain).EndInit();
        base.ResumeLayout(false);
    }
    
    /// <summary>
    /// Runs base handling first, then hides the rich text box caret after every window message, so
    /// the read-only message never shows a blinking cursor even after redraws.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
        base.WndProc(ref m);
        HideCaret(this.messageBox.Handle);
    }

    /// <summary>
    /// Matches are exact and case-sensitive. A Buttons value that matches none of the three strings
    /// leaves every button hidden, so only the title-bar close box ends the dialog, and Result
    /// keeps its default false. For example, "Da/Nu" shows btnYes labelled "Yes" and btnNo labelled
    /// "No".
    /// </summary>
    private void FMessage_Load(object Sender, EventArgs E)
    {
        if (this.SButtons == "Accepta")
        {
            this.btnOK.Text = "OK";
            this.btnOK.Visible = true;
        }
        if (this.SButtons == "Accepta/Renunta")
        {
            this.btnYes.Text = "OK";
            this.btnYes.Visible = true;
            this.btnNo.Text = "Cancel";
            this.btnNo.Visible = true;
        }
        if (this.SButtons == "Da/Nu")
        {
            this.btnYes.Text = "Yes";
            this.btnYes.Visible = true;
            this.btnNo.Text = "No";
            this.btnNo.Visible = true;
        }
        if (this.SControls == "TextBox")
        {
            this.txtText.Visible = true;
            if (this.UsePasswordChar)
            {
                this.txtText.PasswordChar = '*';
            }
        }
        // Selecting all text before setting SelectionAlignment centers every paragraph rather than
        // only the first. TabStop false keeps the box out of tab navigation, and the GotFocus
        // handler hides the caret again whenever focus reaches it.
        if (this.textbox)
        {
            this.messageBox.Visible = true;
            this.messageBox.Text = this.SMessage;
            this.messageBox.Select(0, 0);
            this.messageBox.TabStop = false;
            this.messageBox.GotFocus += new EventHandler(this.messageBox_GotFocus);
            this.messageBox.SelectAll();
            this.messageBox.SelectionAlignment = HorizontalAlignment.Center;
            HideCaret(this.messageBox.Handle);
        }
        else
        {
            this.lblMessage.Text = this.SMessage;
        }
    }

    /// <summary>
    /// Copies the input text even when the box is hidden; in that case InputText is the text box's
    /// default empty string.
    /// </summary>
    private void btnYes_Click(object Sender, EventArgs E)
    {
        this.BResult = true;
        this.SInputText = this.txtText.Text;
        base.Close();
    }
    
    /// <summary>
    /// InputText is left unassigned, so it stays null unless an earlier Yes or OK click set it.
    /// </summary>
    private void btnNo_Click(object Sender, EventArgs E)
    {
        this.BResult = false;
        base.Close();
    }
    
    private void btnOK_Click(object Sender, EventArgs E)
    {
        this.BResult = true;
        this.SInputText = this.txtText.Text;
        base.Close();
    }

    private void messageBox_GotFocus(object sender, EventArgs e)
    {
        HideCaret(this.messageBox.Handle);
    }

    /// <summary>
    /// Brings the dialog to the foreground once it is first displayed.
    /// </summary>
    private void FMessage_Shown(object sender, EventArgs e)
    {
        SetForegroundWindow(this.Handle);
    }
}

/// <summary>
/// DataMember without a Name uses the property name as written, so each property name must match
/// its serialized field name exactly.
/// </summary>
[DataContract] public class Error_Response_IT
{
    [DataMember] 
    public string error { get; set; }
    [DataMember] 
    public string error_description { get; set; }
}

[DataContract] public class OAuth2_Token_Response_IT
{
    [DataMember] 
    public int expires_in { get; set; }
    [DataMember] 
    public string refresh_token { get; set; } 
    [DataMember] 
    public string access_token { get; set; } 
}

[DataContract] public class Credentials_List_Response_IT
{
    [DataMember]
    public string[] credentialIDs { get; set; }
}

[DataContract] public class Credentials_Authorize_Response_IT
{
    [DataMember]
    public string SAD { get; set; }
    [DataMember]
    public int expiresIn { get; set; }
}

[DataContract] public class Credentials_Info_Response_IT
{
    /// <summary>
    /// Nested Certificate_IT and Key_IT objects are filled from sub-objects of the same record.
    /// </summary>
    [DataMember]
    public Certificate_IT cert { get; set; }
    [DataMember]
    public bool multisign { get; set; }        
    [DataMember]
    public string authMode { get; set; }
    [DataMember]
    public Key_IT key { get; set; }    
}

[DataContract] public class Key_IT
{
    [DataMember]
    public string[] algo { get; set; }
    [DataMember]
    public string status { get; set; }
    [DataMember]
    public int len { get; set; }            
}

[DataContract] public class Certificate_IT
{
    [DataMember]
    public string status { get; set; }
    [DataMember]
    public string[] certificates { get; set; }
}

/// <summary>
/// OTP_IT and PIN_IT are not referenced by any other type in this file.
/// </summary>
[DataContract] public class OTP_IT
{
    [DataMember]
    public string type { get; set; }
    [DataMember]
    public string presence { get; set; }
    [DataMember]
    public string format { get; set; }
    [DataMember]
    public string label { get; set; }
    [DataMember]
    public string description { get; set; }
    [DataMember]
    public string provider { get; set; }
    [DataMember]
    public string id { get; set; }
}

[DataContract] public class PIN_IT
{
    [DataMember]
    public string presence { get; set; }
    [DataMember]
    public string format { get; set; }
    [DataMember]
    public string label { get; set; }
    [DataMember]
    public string description { get; set; } 
}

/// <summary>
/// Holds one string per returned signature, in the order serialized.
/// </summary>
[DataContract] public class Signatures_SignHash_Response_IT
{
    [DataMember]
    public string[] signatures { get; set; }
}
}
