/*
 * Stores the OPC UA connection configurations as indented JSON, encrypted with DPAPI in machine
 * scope and written to one file as base64 text. Loading reverses the steps (read, decrypt,
 * deserialize) and always returns a non-null ConnectionConfigurations list. Saving also closes
 * every cached session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace PELTENOR.DataHub.OPCUA
{
    public static class OPCUAConfigurationManager
    {
        #region Private Fields

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };


        #endregion

        #region Public Properties

        /// <summary>
        /// Lives under CommonApplicationData, shared by every user on the machine, which matches
        /// the LocalMachine encryption scope. SaveConfigurations creates the folder.
        /// </summary>
        public static string ConfigurationFilePath
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Lorvilor",
                    "QW6DataHub",
                    "PELTENOR.DataHub.OPCUA.Connections.enc");
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Save configuration to the DataHub path.
        /// </summary>
        public static void SaveConfigurations(OPCUAConnectionConfigurations configurations)
        {
            if (configurations == null)
            {
                throw new ArgumentNullException(nameof(configurations), "Missing configurations.");
            }

            var text = JsonConvert.SerializeObject(configurations, JsonSettings);
            var encrypted = SecureStorage.EncryptToBase64(text);
            // CreateDirectory does nothing when the folder already exists, so the first save on a
            // machine needs no setup. WriteAllText replaces any earlier file.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationFilePath));
            File.WriteAllText(ConfigurationFilePath, encrypted);

            // Runs only after the file is written, and its boolean result is ignored, so the save
            // completes even when some sessions fail to close.
            OPCUASessionCache.Instance.TryCloseAllSessions();
        }

        public static OPCUAConnectionConfigurations LoadConfigurations()
        {
            // A missing file means no servers are configured and is returned as an empty list
            // rather than treated as an error.
            if (!File.Exists(ConfigurationFilePath))
            {
                return new OPCUAConnectionConfigurations
                {
                    ConnectionConfigurations = new List<OPCUAConnectionConfiguration>()
                };
            }

            var encrypted = File.ReadAllText(ConfigurationFilePath);
            var text = SecureStorage.DecryptFromBase64(encrypted);
            // A JSON null literal deserializes to null, which is replaced by a fresh object, and
            // the next check fills in a missing list. Decryption and parse errors are not caught
            // here.
            var config = JsonConvert.DeserializeObject<OPCUAConnectionConfigurations>(text) ?? new OPCUAConnectionConfigurations();

            if (config.ConnectionConfigurations == null)
            {
                config.ConnectionConfigurations = new List<OPCUAConnectionConfiguration>();
            }

            return config;
        }

        #endregion
    }
}
