using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using PELTENOR.DataHub.OPCUA;

namespace PELTENOR.DataHub.Interop.OPCUA
{
  /// <summary>
  /// A dialog to list, add, edit and remove the saved OPC UA connections, find servers through
  /// QWOPCUADiscoverServerDialog and save the connections encrypted
  /// </summary>
  internal partial class QWOPCUAConfigurationDialog : Form
  {
    /// <summary>
    /// create and initialize component
    /// </summary>
    public QWOPCUAConfigurationDialog()
    {
      InitializeComponent();
      ComboConnectionType.Items.AddRange(Enum.GetValues(typeof(OPCUAConnnectionTypes)).Cast<object>().ToArray());
      ComboSecurityMode.Items.AddRange(Enum.GetValues(typeof(OPCUASecurityModes)).Cast<object>().ToArray());
      ComboSecurityPolicy.Items.AddRange(Enum.GetValues(typeof(OPCUASecurityPolicies)).Cast<object>().ToArray());
    }

    /// <summary>
    /// dialog is loaded; list the saved connections
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void QWOPCUAConfigurationDialog_Load(object sender, EventArgs e)
    {
      OPCUAConnectionConfigurations connections;
      try
      {
        connections = OPCUAConfigurationManager.LoadConfigurations();
      }
      catch (Exception ex)
      {
        // e.g. a file saved on another machine, which this machine cannot decrypt
        if (MessageBox.Show(string.Format("The saved connections cannot be read: {0}\nStart with an empty list?", ex.Message), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
        {
          DialogResult = DialogResult.Cancel;
          return;
        }
        connections = new OPCUAConnectionConfigurations { ConnectionConfigurations = new List<OPCUAConnectionConfiguration>() };
      }

      ListConnections.Items.AddRange(connections.ConnectionConfigurations.ToArray());
      ShowConnection(new OPCUAConnectionConfiguration());
    }

    /// <summary>
    /// fill the fields with a connection's settings
    /// </summary>
    private void ShowConnection(OPCUAConnectionConfiguration connection)
    {
      TextServerName.Text = connection.ServerName;
      ComboConnectionType.SelectedItem = connection.ConnectionType;
      TextUserName.Text = connection.UserName;
      TextPassword.Text = connection.Password;
      TextCertificatePath.Text = connection.CertificatePath;
      TextCertificatePassword.Text = connection.CertificatePassword;
      ComboSecurityMode.SelectedItem = connection.SecurityMode;
      ComboSecurityPolicy.SelectedItem = connection.SecurityPolicy;
    }

    /// <summary>
    /// a connection from the fields; only the chosen connection type's credentials are kept
    /// </summary>
    private OPCUAConnectionConfiguration ReadConnection()
    {
      var connectionType = (OPCUAConnnectionTypes)ComboConnectionType.SelectedItem;
      bool userName = connectionType == OPCUAConnnectionTypes.UsernamePassword;
      bool certificate = connectionType == OPCUAConnnectionTypes.Certificate;
      return new OPCUAConnectionConfiguration
      {
        ServerName = TextServerName.Text.Trim(),
        ConnectionType = connectionType,
        UserName = userName ? TextUserName.Text : null,
        Password = userName ? TextPassword.Text : null,
        CertificatePath = certificate ? TextCertificatePath.Text : null,
        CertificatePassword = certificate ? TextCertificatePassword.Text : null,
        SecurityMode = (OPCUASecurityModes)ComboSecurityMode.SelectedItem,
        SecurityPolicy = (OPCUASecurityPolicies)ComboSecurityPolicy.SelectedItem
      };
    }

    /// <summary>
    /// true when serverName is a listed connection's, other than except
    /// </summary>
    private bool IsListed(string serverName, object except = null)
    {
      return ListConnections.Items.Cast<OPCUAConnectionConfiguration>().Any(c => c != except && c.ServerName.Equals(serverName, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// the server name is the session's endpoint URL and must be unique; connecting probes the URL's port first
    /// </summary>
    private bool IsValidConnection(OPCUAConnectionConfiguration connection, object except)
    {
      string error = null;
      if (!Uri.TryCreate(connection.ServerName, UriKind.Absolute, out Uri uri) || !new[] { "opc.tcp", "https", "opc.https" }.Contains(uri.Scheme) || uri.Port < 0)
        error = "Enter the server's endpoint URL with its port, e.g. opc.tcp://host:4840/Server.";
      else if (IsListed(connection.ServerName, except))
        error = string.Format("{0} is already configured.", connection.ServerName);

      if (error != null)
        MessageBox.Show(error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
      return error == null;
    }

    /// <summary>
    /// selection has changed; show the selected connection and adjust buttons accordingly
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ListConnections_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (ListConnections.SelectedItem is OPCUAConnectionConfiguration connection)
        ShowConnection(connection);
      BtnUpdate.Enabled = BtnRemove.Enabled = ListConnections.SelectedItem != null;
    }

    /// <summary>
    /// connection type has changed; enable the fields of its credentials
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ComboConnectionType_SelectedIndexChanged(object sender, EventArgs e)
    {
      TextUserName.Enabled = TextPassword.Enabled = OPCUAConnnectionTypes.UsernamePassword.Equals(ComboConnectionType.SelectedItem);
      TextCertificatePath.Enabled = TextCertificatePassword.Enabled = OPCUAConnnectionTypes.Certificate.Equals(ComboConnectionType.SelectedItem);
    }

    private void BtnAdd_Click(object sender, EventArgs e)
    {
      OPCUAConnectionConfiguration connection = ReadConnection();
      if (IsValidConnection(connection, null))
        ListConnections.SelectedIndex = ListConnections.Items.Add(connection);
    }

    private void BtnUpdate_Click(object sender, EventArgs e)
    {
      int index = ListConnections.SelectedIndex;
      OPCUAConnectionConfiguration connection = ReadConnection();
      if (!IsValidConnection(connection, ListConnections.SelectedItem))
        return;
      ListConnections.Items[index] = connection;
      ListConnections.SelectedIndex = index;
    }

    private void BtnRemove_Click(object sender, EventArgs e)
    {
      ListConnections.Items.RemoveAt(ListConnections.SelectedIndex);
    }

    /// <summary>
    /// look for servers; the selected ones are added with the defaults of an unsaved address
    /// (anonymous, no security)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnDiscover_Click(object sender, EventArgs e)
    {
      using (var discoverDialog = new QWOPCUADiscoverServerDialog())
      {
        if (discoverDialog.ShowDialog(this) != DialogResult.OK)
          return;
        // The discovery dialog leaves out the saved servers only, not the ones added here.
        foreach (string serverURL in discoverDialog.SelectedServers.Where(url => !IsListed(url)))
          ListConnections.Items.Add(new OPCUAConnectionConfiguration { ServerName = serverURL });
      }
    }

    /// <summary>
    /// save the listed connections; saving closes all open connections
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnSave_Click(object sender, EventArgs e)
    {
      try
      {
        OPCUAConfigurationManager.SaveConfigurations(new OPCUAConnectionConfigurations { ConnectionConfigurations = ListConnections.Items.Cast<OPCUAConnectionConfiguration>().ToList() });
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      DialogResult = DialogResult.OK;
    }
  }
}
