namespace PELTENOR.DataHub.OPCUA
{
    using System;

    /// <summary>
    ///     Represents an OPCUA Node.
    /// </summary>
    public class OPCUANode
    {
        #region Public Properties

        /// <summary>
        ///     Gets or sets the display name.
        /// </summary>
        public String DisplayName { get; set; }

        /// <summary>
        ///     Gets or sets the node id.
        /// </summary>
        public String NodeId { get; set; }

        /// <summary>
        ///     Gets or sets the node class.
        /// </summary>
        public String Class { get; set; }
        #endregion

    }
}
