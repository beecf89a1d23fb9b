using System.Collections.Generic;

namespace PELTENOR.DataHub.OPCUA
{
    /// <summary>
    ///     All saved connection settings, as OPCUAConfigurationManager saves and loads them.
    /// </summary>
    public class OPCUAConnectionConfigurations
    {
        public List<OPCUAConnectionConfiguration> ConnectionConfigurations { get; set; }
    }
}
