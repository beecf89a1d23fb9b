namespace PELTENOR.DataHub.OPCUA
{
    /// <summary>
    ///     A node to monitor in a subscription. TagPath is the node id text; an empty DisplayName
    ///     falls back to it, and a ClientHandle above 0 comes back with each change.
    /// </summary>
    public class OPCUATag
    {
        public OPCUATag(string tagPath, string displayName, uint clientHandle)
        {
            TagPath = tagPath;
            DisplayName = displayName;
            ClientHandle = clientHandle;
        }

        public string TagPath { get; }

        public string DisplayName { get; }

        public uint ClientHandle { get; }
    }
}
