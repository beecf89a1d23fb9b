using System;
using System.Linq;
using System.Windows.Forms;

using PELTENOR.DataHub.OPCUA;

namespace PELTENOR.DataHub.Interop.OPCUA
{
  /// <summary>
  /// A dialog to search for OPC UA servers and let user load these
  /// </summary>
  internal partial class QWOPCUADiscoverServerDialog : Form
  {
    /// <summary>
    /// array of discovered server URLs that are not configured yet. Valid after discovery is done
    /// </summary>
    internal string[] DiscoveredServers { get; private set; } = new string[0];

    /// <summary>
    /// servers that were discovered and selected by the user
    /// </summary>
    internal string[] SelectedServers { get; private set; } = new string[0];

    /// <summary>
    /// create and initialize component
    /// </summary>
    public QWOPCUADiscoverServerDialog()
    {
      InitializeComponent();
      ProgressTimer.Start();
    }

    /// <summary>
    /// perform server discovery in a background task
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ServerDiscoveryWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      QWOPCUAClient opcUAClient = new QWOPCUAClient();

      string[] discoveredURLs = opcUAClient.DiscoverServers();

      PELTENOR.DataHub.OPCUA.OPCUAConnectionConfigurations connections = OPCUAConfigurationManager.LoadConfigurations();

      // Cancellation is seen here, after discovery and config loading have returned. A request
      // made after this check is seen when the worker has completed.
      if (ServerDiscoveryWorker.CancellationPending)
      {
        e.Cancel = true;
        return;
      }

      DiscoveredServers = discoveredURLs.Except(connections.ConnectionConfigurations.Select(c => { return c.ServerName; }), StringComparer.InvariantCultureIgnoreCase).ToArray();
    }

    /// <summary>
    /// on completion of the server discovery worker, update the dialog
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ServerDiscoveryWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
      ProgressTimer.Stop();
      // Cancel is disabled once the user asked to cancel, also after the worker's own check.
      if (e.Cancelled || !BtnCancel.Enabled)
      {
        // IsBusy is already false here, so FormClosing lets this Close through.
        DialogResult = DialogResult.Cancel;
        Close();
        return;
      }

      // e.g. saved connections that cannot be read: reported, and the dialog closes with Cancel
      if (e.Error != null)
      {
        MessageBox.Show(string.Format("Server discovery failed: {0}", e.Error.Message), "Discovery failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
        DialogResult = DialogResult.Cancel;
        Close();
        return;
      }

      OnDiscoveryDone();
    }

    /// <summary>
    /// user clicks on cancel button
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnCancel_Click(object sender, EventArgs e)
    {
      // cancel discovery
      if (ServerDiscoveryWorker.IsBusy)
      {
        // Disabled so the user cannot request cancellation twice while the worker finishes.
        BtnCancel.Enabled = false;
        LabelProgressText.Text = "Cancelling server discovery...";
        LabelProgressText.Font = new System.Drawing.Font(LabelProgressText.Font, System.Drawing.FontStyle.Bold);
        ServerDiscoveryWorker.CancelAsync();
        return;
      }

      // discovery complete
      SelectedServers = new string[0];
      DialogResult = DialogResult.Cancel;
      Close();
    }

    /// <summary>
    /// discovery is done; fill list view with URLs of discovered servers and update dialog
    /// </summary>
    private void OnDiscoveryDone()
    {
      if (ListFoundServers.InvokeRequired)
      {
        ListFoundServers.Invoke((Action)OnDiscoveryDone);
        return;
      }

      // This box is modal, so the list is filled only after the user dismisses it.
      MessageBox.Show(string.Format("Found {0} servers.", DiscoveredServers.Length), "Discovery complete", MessageBoxButtons.OK, MessageBoxIcon.Information);

      foreach (string serverURL in DiscoveredServers)
      {
        ListFoundServers.Items.Add(serverURL);
      }
      ListFoundServers.Enabled = true;
      BtnAdd.Enabled = ListFoundServers.Items.Count > 0;
    }

    /// <summary>
    /// dialog is loaded; start async discovery
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void QWOPCUADiscoverServerDialog_Load(object sender, EventArgs e)
    {
      ProgressDiscovery.Enabled = true;
      ServerDiscoveryWorker.RunWorkerAsync();
    }

    /// <summary>
    /// user is ready with selection, fill SelectedServers array and return OK DialogResult to caller
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnAdd_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.OK;
      // Items were added as strings, so the cast holds.
      SelectedServers = ListFoundServers.CheckedItems.Cast<string>().ToArray();
      Close();
    }

    /// <summary>
    /// checkbox has changed; adjust buttons accordingly
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ListFoundServers_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      // ItemCheck fires before CheckedItems is updated, so the pending change is added here. For
      // example, with one item checked, unchecking it gives 1 + (-1) = 0 and disables Add.
      int selectedCount = ListFoundServers.CheckedItems.Count + (e.NewValue == CheckState.Checked ? 1 : -1);
      BtnAdd.Enabled = selectedCount > 0;
    }

    /// <summary>
    /// dialog is about to close, cancel discovery gracefully
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void QWOPCUADiscoverServerDialog_FormClosing(object sender, FormClosingEventArgs e)
    {
      // if user closes dialog (e.g. on X button) while discovery is running, cancel
      if (ServerDiscoveryWorker.IsBusy)
      {
        LabelProgressText.Text = "Cancelling server discovery...";
        LabelProgressText.Font = new System.Drawing.Font(LabelProgressText.Font, System.Drawing.FontStyle.Bold);
        BtnCancel.Enabled = false;
        ServerDiscoveryWorker.CancelAsync();
        // Keep the form open until the worker finishes. RunWorkerCompleted then closes it with
        // Cancel.
        e.Cancel = true;
      }
    }

    /// <summary>
    /// update progress bar
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ProgressTimer_Tick(object sender, EventArgs e)
    {
      // Steps 0, 5, …, 95 and then wraps to 0, so the bar never shows full. At 2000 ms per tick,
      // one sweep takes 40 s.
      ProgressDiscovery.Value = (ProgressDiscovery.Value + 5) % 100;
    }
  }
}
