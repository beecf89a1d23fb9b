namespace PELTENOR.DataHub.Interop.OPCUA
{
  partial class QWOPCUADiscoverServerDialog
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
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QWOPCUADiscoverServerDialog));
      this.ProgressDiscovery = new System.Windows.Forms.ProgressBar();
      this.LabelProgressText = new System.Windows.Forms.Label();
      this.BtnAdd = new System.Windows.Forms.Button();
      this.BtnCancel = new System.Windows.Forms.Button();
      this.ListFoundServers = new System.Windows.Forms.CheckedListBox();
      this.label2 = new System.Windows.Forms.Label();
      this.ServerDiscoveryWorker = new System.ComponentModel.BackgroundWorker();
      this.ProgressTimer = new System.Windows.Forms.Timer(this.components);
      this.SuspendLayout();
      // 
      // ProgressDiscovery
      // 
      this.ProgressDiscovery.Location = new System.Drawing.Point(27, 46);
      this.ProgressDiscovery.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      this.ProgressDiscovery.Name = "ProgressDiscovery";
      this.ProgressDiscovery.Size = new System.Drawing.Size(701, 37);
      this.ProgressDiscovery.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
      this.ProgressDiscovery.TabIndex = 0;
      // 
      // LabelProgressText
      // 
      this.LabelProgressText.AutoSize = true;
      this.LabelProgressText.Location = new System.Drawing.Point(23, 23);
      this.LabelProgressText.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.LabelProgressText.Name = "LabelProgressText";
      this.LabelProgressText.Size = new System.Drawing.Size(331, 15);
      this.LabelProgressText.TabIndex = 1;
      this.LabelProgressText.Text = "Looking for OPC UA Servers you have not already configured.";
      // 
      // BtnAdd
      // 
      this.BtnAdd.Enabled = false;
      this.BtnAdd.Location = new System.Drawing.Point(646, 248);
      this.BtnAdd.Name = "BtnAdd";
      this.BtnAdd.Size = new System.Drawing.Size(82, 43);
      this.BtnAdd.TabIndex = 2;
      this.BtnAdd.Text = "Add Servers";
      this.BtnAdd.UseVisualStyleBackColor = true;
      this.BtnAdd.Click += new System.EventHandler(this.BtnAdd_Click);
      // 
      // BtnCancel
      // 
      this.BtnCancel.Location = new System.Drawing.Point(558, 248);
      this.BtnCancel.Name = "BtnCancel";
      this.BtnCancel.Size = new System.Drawing.Size(82, 43);
      this.BtnCancel.TabIndex = 3;
      this.BtnCancel.Text = "Cancel";
      this.BtnCancel.UseVisualStyleBackColor = true;
      this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
      // 
      // ListFoundServers
      // 
      this.ListFoundServers.Enabled = false;
      this.ListFoundServers.FormattingEnabled = true;
      this.ListFoundServers.Location = new System.Drawing.Point(26, 128);
      this.ListFoundServers.Name = "ListFoundServers";
      this.ListFoundServers.Size = new System.Drawing.Size(702, 94);
      this.ListFoundServers.TabIndex = 4;
      this.ListFoundServers.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(ListFoundServers_ItemCheck);
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(24, 107);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(477, 15);
      this.label2.TabIndex = 5;
      this.label2.Text = "We found the following servers. Select those you want to make available to PELTENOR Dat" +
    "aHub.";
      // 
      // ServerDiscoveryWorker
      // 
      this.ServerDiscoveryWorker.WorkerSupportsCancellation = true;
      this.ServerDiscoveryWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(ServerDiscoveryWorker_DoWork);
      this.ServerDiscoveryWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ServerDiscoveryWorker_RunWorkerCompleted);
      // 
      // ProgressTimer
      // 
      this.ProgressTimer.Interval = 2000;
      this.ProgressTimer.Tick += new System.EventHandler(ProgressTimer_Tick);
      // 
      // QWOPCUADiscoverServerDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(748, 303);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.ListFoundServers);
      this.Controls.Add(this.BtnCancel);
      this.Controls.Add(this.BtnAdd);
      this.Controls.Add(this.LabelProgressText);
      this.Controls.Add(this.ProgressDiscovery);
      this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "QWOPCUADiscoverServerDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Looking for OPC UA Servers";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(QWOPCUADiscoverServerDialog_FormClosing);
      this.Load += new System.EventHandler(QWOPCUADiscoverServerDialog_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.ProgressBar ProgressDiscovery;
    private System.Windows.Forms.Label LabelProgressText;
    private System.Windows.Forms.Button BtnAdd;
    private System.Windows.Forms.Button BtnCancel;
    private System.Windows.Forms.CheckedListBox ListFoundServers;
    private System.Windows.Forms.Label label2;
    private System.ComponentModel.BackgroundWorker ServerDiscoveryWorker;
    private System.Windows.Forms.Timer ProgressTimer;
  }
}
