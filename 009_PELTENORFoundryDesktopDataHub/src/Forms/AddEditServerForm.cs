using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Shared.Primitives;
using PELTENOR.Foundry.Core.Windows.Forms;
using Syncfusion.WinForms.Controls;

namespace PELTENOR.Foundry.Desktop.DataHub.Forms;

/// <summary>
/// Dialog for adding/editing server connection details
/// </summary>
public partial class AddEditServerForm : SfForm
{
    /// <summary>
    /// Every endpoint built by this dialog gets this encoding name.
    /// </summary>
    private const string LegacyDataHubEncoding = "windows-1252";
    public bool UpdateMode { get; private set; }
    public string InitialName { get; private set; } = string.Empty;
    /// <summary>
    /// Assigned just before the save is attempted, so it is only set once every validation check
    /// has passed.
    /// </summary>
    public DataHubEndpointOptions? Result { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AddEditServerForm"/> class.
    /// </summary>
    public AddEditServerForm()
    {
        InitializeComponent();
        this.SetFormRuntimeStyle();

        this.Text = ApplicationStrings.TitleAddServerConnection;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AddEditServerForm"/> class.
    /// </summary>
    /// <param name="name">name</param>
    /// <param name="host">host</param>
    /// <param name="port">port</param>
    public AddEditServerForm(string name, string host, int port) : this()
    {
        InitialName = name;
        _txtName.Text = name;
        _txtHost.Text = host;
        // The designer limits this control to 1 through 65535, and `NumericUpDown` throws
        // `ArgumentOutOfRangeException` for a port outside that range.
        _portNumber.Value = port;
        UpdateMode = true;

        this.Text = ApplicationStrings.TitleEditServerConnection;
    }

    private void BtnConnect_Click(object sender, EventArgs e)
    {
        var name = _txtName.Text.Trim();
        var host = _txtHost.Text.Trim();
        // The control's 1 to 65535 range keeps this cast exact.
        var port = (int)_portNumber.Value;
        var encodingName = LegacyDataHubEncoding;

        if (string.IsNullOrWhiteSpace(name))
        {
            MessageBox.Show(
                ApplicationStrings.DataHubNameIsRequired,
                ApplicationStrings.TitleValidation,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
            // The connect button sets no result of its own, so the dialog stays open for correction
            // until a save succeeds. Each failed check below leaves it the same way.
            this.DialogResult = DialogResult.None;
            return;
        }

        // Validate URL format
        var fullUrl = $"tcp://{host}:{port}";
        if (
            !Uri.TryCreate(
                fullUrl,
                UriKind.Absolute,
                out var parsedUrl
            )
        )
        {
            MessageBox.Show(
                ApplicationStrings.ConnectionStringMustBeValidUri,
                ApplicationStrings.TitleValidation,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
            this.DialogResult = DialogResult.None;
            return;
        }

        if (string.IsNullOrWhiteSpace(parsedUrl.Host))
        {
            MessageBox.Show(
                ApplicationStrings.ConnectionStringMustHaveHost,
                ApplicationStrings.TitleValidation,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
            this.DialogResult = DialogResult.None;
            return;
        }

        // The numeric control already limits the port, so this check applies to the port that the
        // URI parser actually read from the string.
        if (parsedUrl.Port is < 1 or > 65535)
        {
            MessageBox.Show(
                ApplicationStrings.ConnectionStringMustHaveValidPort,
                ApplicationStrings.TitleValidation,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
            this.DialogResult = DialogResult.None;
            return;
        }

        Result = new DataHubEndpointOptions
        {
            Name = name,
            Address = fullUrl,
            EncodingName = string.IsNullOrWhiteSpace(encodingName) ? null : encodingName,
        };

        // In edit mode the name the dialog opened with is passed along with the endpoint, even if
        // the user renamed it, and in add mode null is passed.
        OperationResult saveConnectionResult = ApplicationSettings.SaveToAppSettings(
            Result,
            UpdateMode ? InitialName : null
        );
        if (!saveConnectionResult.IsSuccess)
        {
            MessageBox.Show(
                ApplicationStrings.FailedToSaveServerConnection(
                    saveConnectionResult.Error ?? ApplicationStrings.UnknownError
                ),
                ApplicationStrings.TitleErrorSavingServerConnection,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
            this.DialogResult = DialogResult.None;
            return;
        }

        // Only this path reports success, and it closes the modal dialog.
        this.DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Disposes the designer's component container before the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components is not null)
            components.Dispose();
        base.Dispose(disposing);
    }
}
