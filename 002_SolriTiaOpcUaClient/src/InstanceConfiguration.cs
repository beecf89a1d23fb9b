using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Opc.Ua;
using Opc.Ua.Configuration;

namespace SolriTia.Opc.Ua.Client
{
    /// <summary>
    /// The toolkit's client application instance: its configuration file and its certificate.
    /// </summary>
    public class InstanceConfiguration : ApplicationInstance
    {
        public string ConfigurationFilePath { get; set; }

        /// <summary>
        /// Loads ConfigurationFilePath when set; otherwise the defaults of ApplicationType.
        /// </summary>
        public Task<ApplicationConfiguration> Build(bool silent)
        {
            if (string.IsNullOrEmpty(ConfigurationFilePath))
            {
                return Task.FromResult(ApplicationConfiguration = new ApplicationConfiguration { ApplicationType = ApplicationType });
            }
            return LoadApplicationConfiguration(ConfigurationFilePath, silent);
        }

        /// <summary>
        /// The configured application certificate, or null when none is found.
        /// </summary>
        public Task<X509Certificate2> CreateApplicationInstanceCertificateAsync()
        {
            return ApplicationConfiguration?.SecurityConfiguration.ApplicationCertificate.Find(true) ?? Task.FromResult<X509Certificate2>(null);
        }
    }
}
