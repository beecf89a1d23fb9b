namespace PELTENOR.Foundry.Desktop.DataHub.Forms;

partial class AddEditServerForm
{
    private System.ComponentModel.IContainer? components = null;

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddEditServerForm));
        _tlpMain = new TableLayoutPanel();
        _lblName = new Label();
        _txtName = new TextBox();
        _lblHost = new Label();
        _txtHost = new TextBox();
        _flpButtons = new FlowLayoutPanel();
        _btnCancel = new Button();
        _btnConnect = new Button();
        _lblPort = new Label();
        _portNumber = new NumericUpDown();
        _tlpMain.SuspendLayout();
        _flpButtons.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)_portNumber).BeginInit();
        SuspendLayout();
        // 
        // _tlpMain
        // 
        resources.ApplyResources(_tlpMain, "_tlpMain");
        _tlpMain.Controls.Add(_lblName, 0, 0);
        _tlpMain.Controls.Add(_txtName, 1, 0);
        _tlpMain.Controls.Add(_lblHost, 0, 1);
        _tlpMain.Controls.Add(_txtHost, 1, 1);
        _tlpMain.Controls.Add(_flpButtons, 0, 3);
        _tlpMain.Controls.Add(_lblPort, 0, 2);
        _tlpMain.Controls.Add(_portNumber, 1, 2);
        _tlpMain.Name = "_tlpMain";
        // 
        // _lblName
        // 
        resources.ApplyResources(_lblName, "_lblName");
        _lblName.Name = "_lblName";
        // 
        // _txtName
        // 
        resources.ApplyResources(_txtName, "_txtName");
        _txtName.Name = "_txtName";
        // 
        // _lblHost
        // 
        resources.ApplyResources(_lblHost, "_lblHost");
        _lblHost.Name = "_lblHost";
        // 
        // _txtHost
        // 
        resources.ApplyResources(_txtHost, "_txtHost");
        _txtHost.Name = "_txtHost";
        // 
        // _flpButtons
        // 
        resources.ApplyResources(_flpButtons, "_flpButtons");
        _tlpMain.SetColumnSpan(_flpButtons, 2);
        _flpButtons.Controls.Add(_btnCancel);
        _flpButtons.Controls.Add(_btnConnect);
        _flpButtons.Name = "_flpButtons";
        // 
        // _btnCancel
        // 
        resources.ApplyResources(_btnCancel, "_btnCancel");
        _btnCancel.DialogResult = DialogResult.Cancel;
        _btnCancel.Name = "_btnCancel";
        // 
        // _btnConnect
        // 
        resources.ApplyResources(_btnConnect, "_btnConnect");
        _btnConnect.Name = "_btnConnect";
        _btnConnect.Click += BtnConnect_Click;
        // 
        // _lblPort
        // 
        resources.ApplyResources(_lblPort, "_lblPort");
        _lblPort.Name = "_lblPort";
        // 
        // _portNumber
        // 
        resources.ApplyResources(_portNumber, "_portNumber");
        _portNumber.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
        _portNumber.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        _portNumber.Name = "_portNumber";
        _portNumber.Value = new decimal(new int[] { 6000, 0, 0, 0 });
        // 
        // AddEditServerForm
        // 
        AcceptButton = _btnConnect;
        resources.ApplyResources(this, "$this");
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = _btnCancel;
        Controls.Add(_tlpMain);
        IconSize = new Size(20, 20);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "AddServerForm";
        SizeGripStyle = SizeGripStyle.Hide;
        Style.MdiChild.IconHorizontalAlignment = HorizontalAlignment.Center;
        Style.MdiChild.IconVerticalAlignment = System.Windows.Forms.VisualStyles.VerticalAlignment.Center;
        _tlpMain.ResumeLayout(false);
        _tlpMain.PerformLayout();
        _flpButtons.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)_portNumber).EndInit();
        ResumeLayout(false);
    }

    private TableLayoutPanel _tlpMain;
    private Label _lblName;
    private TextBox _txtName;
    private Label _lblHost;
    private TextBox _txtHost;
    private FlowLayoutPanel _flpButtons;
    private Button _btnCancel;
    private Button _btnConnect;
    private Label _lblPort;
    private NumericUpDown _portNumber;
}
