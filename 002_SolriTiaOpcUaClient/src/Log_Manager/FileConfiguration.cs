/*
 * Holds logging settings as plain objects: FileConfiguration wraps one FileLogConfiguration, whose
 * nullable members stay null until they are set, so an absent value differs from false or zero.
 */
namespace SolriTia.Opc.Ua.Client.Log_Manager
{
    public class FileConfiguration
    {
        public FileConfiguration() { }
        public FileLogConfiguration FileLogConfiguration { get; set; }
    }

    public class FileLogConfiguration
    {
        public FileLogConfiguration() { }

        #region Properties

        public bool? AutoAppend { get; set; }
        public int? BufferSize { get; set; }
        public int? MaximumFiles { get; set; }
        public string Level { get; set; }
        public long? FileMaxSize { get; set; }
        public bool? AcceptBadQualityOnWrite { get; set; }
        public bool? AutoConnectHighestSecurityLevel { get; set; }

        #endregion
    }
}
