namespace PELTENOR.DataHub.Interop.OPCUA
{
  partial class QWOPCUAConfigurationDialog
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.LabelConnections = new System.Windows.Forms.Label();
      this.ListConnections = new System.Windows.Forms.ListBox();
      this.LabelServerName = new System.Windows.Forms.Label();
      this.TextServerName = new System.Windows.Forms.TextBox();
      this.LabelConnectionType = new System.Windows.Forms.Label();
      this.ComboConnectionType = new System.Windows.Forms.ComboBox();
      this.LabelUserName = new System.Windows.Forms.Label();
      this.TextUserName = new System.Windows.Forms.TextBox();
      this.LabelPassword = new System.Windows.Forms.Label();
      this.TextPassword = new System.Windows.Forms.TextBox();
      this.LabelCertificatePath = new System.Windows.Forms.Label();
      this.TextCertificatePath = new System.Windows.Forms.TextBox();
      this.LabelCertificatePassword = new System.Windows.Forms.Label();
      this.TextCertificatePassword = new System.Windows.Forms.TextBox();
      this.LabelSecurityMode = new System.Windows.Forms.Label();
      this.ComboSecurityMode = new System.Windows.Forms.ComboBox();
      this.LabelSecurityPolicy = new System.Windows.Forms.Label();
      this.ComboSecurityPolicy = new System.Windows.Forms.ComboBox();
      this.BtnAdd = new System.Windows.Forms.Button();
      this.BtnUpdate = new System.Windows.Forms.Button();
      this.BtnRemove = new System.Windows.Forms.Button();
      this.BtnDiscover = new System.Windows.Forms.Button();
      this.BtnSave = new System.Windows.Forms.Button();
      this.BtnCancel = new System.Windows.Forms.Button();
      this.LabelSaveNote = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // LabelConnections
      // 
      this.LabelConnections.AutoSize = true;
      this.LabelConnections.Location = new System.Drawing.Point(12, 9);
      this.LabelConnections.Name = "LabelConnections";
      this.LabelConnections.TabIndex = 0;
      this.LabelConnections.Text = "Connections";
      // 
      // ListConnections
      // 
      this.ListConnections.DisplayMember = "ServerName";
      this.ListConnections.FormattingEnabled = true;
      this.ListConnections.Location = new System.Drawing.Point(12, 27);
      this.ListConnections.Name = "ListConnections";
      this.ListConnections.Size = new System.Drawing.Size(300, 289);
      this.ListConnections.TabIndex = 1;
      this.ListConnections.SelectedIndexChanged += new System.EventHandler(ListConnections_SelectedIndexChanged);
      // 
      // LabelServerName
      // 
      this.LabelServerName.AutoSize = true;
      this.LabelServerName.Location = new System.Drawing.Point(330, 30);
      this.LabelServerName.Name = "LabelServerName";
      this.LabelServerName.TabIndex = 2;
      this.LabelServerName.Text = "Server URL";
      // 
      // TextServerName
      // 
      this.TextServerName.Location = new System.Drawing.Point(470, 27);
      this.TextServerName.Name = "TextServerName";
      this.TextServerName.Size = new System.Drawing.Size(262, 23);
      this.TextServerName.TabIndex = 3;
      // 
      // LabelConnectionType
      // 
      this.LabelConnectionType.AutoSize = true;
      this.LabelConnectionType.Location = new System.Drawing.Point(330, 59);
      this.LabelConnectionType.Name = "LabelConnectionType";
      this.LabelConnectionType.TabIndex = 4;
      this.LabelConnectionType.Text = "Connection type";
      // 
      // ComboConnectionType
      // 
      this.ComboConnectionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.ComboConnectionType.Location = new System.Drawing.Point(470, 56);
      this.ComboConnectionType.Name = "ComboConnectionType";
      this.ComboConnectionType.Size = new System.Drawing.Size(262, 23);
      this.ComboConnectionType.TabIndex = 5;
      this.ComboConnectionType.SelectedIndexChanged += new System.EventHandler(ComboConnectionType_SelectedIndexChanged);
      // 
      // LabelUserName
      // 
      this.LabelUserName.AutoSize = true;
      this.LabelUserName.Location = new System.Drawing.Point(330, 88);
      this.LabelUserName.Name = "LabelUserName";
      this.LabelUserName.TabIndex = 6;
      this.LabelUserName.Text = "User name";
      // 
      // TextUserName
      // 
      this.TextUserName.Location = new System.Drawing.Point(470, 85);
      this.TextUserName.Name = "TextUserName";
      this.TextUserName.Size = new System.Drawing.Size(262, 23);
      this.TextUserName.TabIndex = 7;
      // 
      // LabelPassword
      // 
      this.LabelPassword.AutoSize = true;
      this.LabelPassword.Location = new System.Drawing.Point(330, 117);
      this.LabelPassword.Name = "LabelPassword";
      this.LabelPassword.TabIndex = 8;
      this.LabelPassword.Text = "Password";
      // 
      // TextPassword
      // 
      this.TextPassword.UseSystemPasswordChar = true;
      this.TextPassword.Location = new System.Drawing.Point(470, 114);
      this.TextPassword.Name = "TextPassword";
      this.TextPassword.Size = new System.Drawing.Size(262, 23);
      this.TextPassword.TabIndex = 9;
      // 
      // LabelCertificatePath
      // 
      this.LabelCertificatePath.AutoSize = true;
      this.LabelCertificatePath.Location = new System.Drawing.Point(330, 146);
      this.LabelCertificatePath.Name = "LabelCertificatePath";
      this.LabelCertificatePath.TabIndex = 10;
      this.LabelCertificatePath.Text = "Certificate (.pfx)";
      // 
      // TextCertificatePath
      // 
      this.TextCertificatePath.Location = new System.Drawing.Point(470, 143);
      this.TextCertificatePath.Name = "TextCertificatePath";
      this.TextCertificatePath.Size = new System.Drawing.Size(262, 23);
      this.TextCertificatePath.TabIndex = 11;
      // 
      // LabelCertificatePassword
      // 
      this.LabelCertificatePassword.AutoSize = true;
      this.LabelCertificatePassword.Location = new System.Drawing.Point(330, 175);
      this.LabelCertificatePassword.Name = "LabelCertificatePassword";
      this.LabelCertificatePassword.TabIndex = 12;
      this.LabelCertificatePassword.Text = "Certificate password";
      // 
      // TextCertificatePassword
      // 
      this.TextCertificatePassword.UseSystemPasswordChar = true;
      this.TextCertificatePassword.Location = new System.Drawing.Point(470, 172);
      this.TextCertificatePassword.Name = "TextCertificatePassword";
      this.TextCertificatePassword.Size = new System.Drawing.Size(262, 23);
      this.TextCertificatePassword.TabIndex = 13;
      // 
      // LabelSecurityMode
      // 
      this.LabelSecurityMode.AutoSize = true;
      this.LabelSecurityMode.Location = new System.Drawing.Point(330, 204);
      this.LabelSecurityMode.Name = "LabelSecurityMode";
      this.LabelSecurityMode.TabIndex = 14;
      this.LabelSecurityMode.Text = "Security mode";
      // 
      // ComboSecurityMode
      // 
      this.ComboSecurityMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.ComboSecurityMode.Location = new System.Drawing.Point(470, 201);
      this.ComboSecurityMode.Name = "ComboSecurityMode";
      this.ComboSecurityMode.Size = new System.Drawing.Size(262, 23);
      this.ComboSecurityMode.TabIndex = 15;
      // 
      // LabelSecurityPolicy
      // 
      this.LabelSecurityPolicy.AutoSize = true;
      this.LabelSecurityPolicy.Location = new System.Drawing.Point(330, 233);
      this.LabelSecurityPolicy.Name = "LabelSecurityPolicy";
      this.LabelSecurityPolicy.TabIndex = 16;
      this.LabelSecurityPolicy.Text = "Security policy";
      // 
      // ComboSecurityPolicy
      // 
      this.ComboSecurityPolicy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.ComboSecurityPolicy.Location = new System.Drawing.Point(470, 230);
      this.ComboSecurityPolicy.Name = "ComboSecurityPolicy";
      this.ComboSecurityPolicy.Size = new System.Drawing.Size(262, 23);
      this.ComboSecurityPolicy.TabIndex = 17;
      // 
      // BtnAdd
      // 
      this.BtnAdd.Location = new System.Drawing.Point(470, 262);
      this.BtnAdd.Name = "BtnAdd";
      this.BtnAdd.Size = new System.Drawing.Size(82, 30);
      this.BtnAdd.TabIndex = 18;
      this.BtnAdd.Text = "Add";
      this.BtnAdd.UseVisualStyleBackColor = true;
      this.BtnAdd.Click += new System.EventHandler(this.BtnAdd_Click);
      // 
      // BtnUpdate
      // 
      this.BtnUpdate.Enabled = false;
      this.BtnUpdate.Location = new System.Drawing.Point(560, 262);
      this.BtnUpdate.Name = "BtnUpdate";
      this.BtnUpdate.Size = new System.Drawing.Size(82, 30);
      this.BtnUpdate.TabIndex = 19;
      this.BtnUpdate.Text = "Update";
      this.BtnUpdate.UseVisualStyleBackColor = true;
      this.BtnUpdate.Click += new System.EventHandler(this.BtnUpdate_Click);
      // 
      // BtnRemove
      // 
      this.BtnRemove.Enabled = false;
      this.BtnRemove.Location = new System.Drawing.Point(650, 262);
      this.BtnRemove.Name = "BtnRemove";
      this.BtnRemove.Size = new System.Drawing.Size(82, 30);
      this.BtnRemove.TabIndex = 20;
      this.BtnRemove.Text = "Remove";
      this.BtnRemove.UseVisualStyleBackColor = true;
      this.BtnRemove.Click += new System.EventHandler(this.BtnRemove_Click);
      // 
      // BtnDiscover
      // 
      this.BtnDiscover.Location = new System.Drawing.Point(12, 336);
      this.BtnDiscover.Name = "BtnDiscover";
      this.BtnDiscover.Size = new System.Drawing.Size(100, 30);
      this.BtnDiscover.TabIndex = 21;
      this.BtnDiscover.Text = "Discover...";
      this.BtnDiscover.UseVisualStyleBackColor = true;
      this.BtnDiscover.Click += new System.EventHandler(this.BtnDiscover_Click);
      // 
      // BtnSave
      // 
      this.BtnSave.Location = new System.Drawing.Point(558, 370);
      this.BtnSave.Name = "BtnSave";
      this.BtnSave.Size = new System.Drawing.Size(82, 30);
      this.BtnSave.TabIndex = 22;
      this.BtnSave.Text = "Save";
      this.BtnSave.UseVisualStyleBackColor = true;
      this.BtnSave.Click += new System.EventHandler(this.BtnSave_Click);
      // 
      // BtnCancel
      // 
      this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.BtnCancel.Location = new System.Drawing.Point(650, 370);
      this.BtnCancel.Name = "BtnCancel";
      this.BtnCancel.Size = new System.Drawing.Size(82, 30);
      this.BtnCancel.TabIndex = 23;
      this.BtnCancel.Text = "Cancel";
      this.BtnCancel.UseVisualStyleBackColor = true;
      // 
      // LabelSaveNote
      // 
      this.LabelSaveNote.AutoSize = true;
      this.LabelSaveNote.Location = new System.Drawing.Point(12, 378);
      this.LabelSaveNote.Name = "LabelSaveNote";
      this.LabelSaveNote.TabIndex = 24;
      this.LabelSaveNote.Text = "Saving closes all open OPC UA connections.";
      // 
      // QWOPCUAConfigurationDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.BtnCancel;
      this.ClientSize = new System.Drawing.Size(748, 412);
      this.Controls.Add(this.LabelConnections);
      this.Controls.Add(this.ListConnections);
      this.Controls.Add(this.LabelServerName);
      this.Controls.Add(this.TextServerName);
      this.Controls.Add(this.LabelConnectionType);
      this.Controls.Add(this.ComboConnectionType);
      this.Controls.Add(this.LabelUserName);
      this.Controls.Add(this.TextUserName);
      this.Controls.Add(this.LabelPassword);
      this.Controls.Add(this.TextPassword);
      this.Controls.Add(this.LabelCertificatePath);
      this.Controls.Add(this.TextCertificatePath);
      this.Controls.Add(this.LabelCertificatePassword);
      this.Controls.Add(this.TextCertificatePassword);
      this.Controls.Add(this.LabelSecurityMode);
      this.Controls.Add(this.ComboSecurityMode);
      this.Controls.Add(this.LabelSecurityPolicy);
      this.Controls.Add(this.ComboSecurityPolicy);
      this.Controls.Add(this.BtnAdd);
      this.Controls.Add(this.BtnUpdate);
      this.Controls.Add(this.BtnRemove);
      this.Controls.Add(this.BtnDiscover);
      this.Controls.Add(this.BtnSave);
      this.Controls.Add(this.BtnCancel);
      this.Controls.Add(this.LabelSaveNote);
      this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "QWOPCUAConfigurationDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "OPC UA Connections";
      this.Load += new System.EventHandler(QWOPCUAConfigurationDialog_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Label LabelConnections;
    private System.Windows.Forms.ListBox ListConnections;
    private System.Windows.Forms.Label LabelServerName;
    private System.Windows.Forms.TextBox TextServerName;
    private System.Windows.Forms.Label LabelConnectionType;
    private System.Windows.Forms.ComboBox ComboConnectionType;
    private System.Windows.Forms.Label LabelUserName;
    private System.Windows.Forms.TextBox TextUserName;
    private System.Windows.Forms.Label LabelPassword;
    private System.Windows.Forms.TextBox TextPassword;
    private System.Windows.Forms.Label LabelCertificatePath;
    private System.Windows.Forms.TextBox TextCertificatePath;
    private System.Windows.Forms.Label LabelCertificatePassword;
    private System.Windows.Forms.TextBox TextCertificatePassword;
    private System.Windows.Forms.Label LabelSecurityMode;
    private System.Windows.Forms.ComboBox ComboSecurityMode;
    private System.Windows.Forms.Label LabelSecurityPolicy;
    private System.Windows.Forms.ComboBox ComboSecurityPolicy;
    private System.Windows.Forms.Button BtnAdd;
    private System.Windows.Forms.Button BtnUpdate;
    private System.Windows.Forms.Button BtnRemove;
    private System.Windows.Forms.Button BtnDiscover;
    private System.Windows.Forms.Button BtnSave;
    private System.Windows.Forms.Button BtnCancel;
    private System.Windows.Forms.Label LabelSaveNote;
  }
}
