// Stand-in for the OPC UA stack: application configuration, certificates, endpoints, identities
// and discovery. No security: certificates are only kept, never checked. See StandInServer.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Opc.Ua
{
    public enum ApplicationType { Server, Client, ClientAndServer, DiscoveryServer }

    public class ApplicationConfiguration
    {
        public ApplicationType ApplicationType { get; set; }
        public SecurityConfiguration SecurityConfiguration { get; set; } = new SecurityConfiguration();
        public ClientConfiguration ClientConfiguration { get; set; } = new ClientConfiguration();

        public ServiceMessageContext CreateMessageContext() => new ServiceMessageContext();

        /// <summary>Reads the configuration file's certificate stores and session timeout.</summary>
        public static ApplicationConfiguration Load(string filePath, ApplicationType applicationType)
        {
            XElement root = XDocument.Load(filePath).Root;
            XElement Find(XElement parent, string name) => parent?.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            string Text(XElement parent, string name) => Find(parent, name)?.Value.Trim();
            XElement security = Find(root, "SecurityConfiguration");
            var configuration = new ApplicationConfiguration { ApplicationType = applicationType };
            configuration.SecurityConfiguration.ApplicationCertificate = new CertificateIdentifier
            {
                StoreType = Text(Find(security, "ApplicationCertificate"), "StoreType"),
                StorePath = ExpandPath(Text(Find(security, "ApplicationCertificate"), "StorePath")),
                SubjectName = Text(Find(security, "ApplicationCertificate"), "SubjectName"),
            };
            configuration.SecurityConfiguration.TrustedPeerCertificates.StorePath = ExpandPath(Text(Find(security, "TrustedPeerCertificates"), "StorePath"));
            configuration.SecurityConfiguration.TrustedIssuerCertificates.StorePath = ExpandPath(Text(Find(security, "TrustedIssuerCertificates"), "StorePath"));
            if (int.TryParse(Text(Find(root, "ClientConfiguration"), "DefaultSessionTimeout"), out int timeout))
                configuration.ClientConfiguration.DefaultSessionTimeout = timeout;
            return configuration;
        }

        static string ExpandPath(string path) => path?
            .Replace("%CommonApplicationData%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))
            .Replace('\\', Path.DirectorySeparatorChar);
    }

    public class ClientConfiguration
    {
        public int DefaultSessionTimeout { get; set; } = 60000;
    }

    public class SecurityConfiguration
    {
        public CertificateIdentifier ApplicationCertificate { get; set; } = new CertificateIdentifier();
        public CertificateTrustList TrustedPeerCertificates { get; set; } = new CertificateTrustList();
        public CertificateTrustList TrustedIssuerCertificates { get; set; } = new CertificateTrustList();
    }

    public class CertificateStoreIdentifier
    {
        public string StoreType { get; set; } = "Directory";
        public string StorePath { get; set; }

        public ICertificateStore OpenStore() => new DirectoryCertificateStore(StorePath);

        /// <summary>Loads a certificate file (PFX) with its password.</summary>
        public static X509Certificate2 LoadCertificate(string filePath, string password, X509KeyStorageFlags flags) =>
            File.Exists(filePath) ? new X509Certificate2(filePath, password, flags) : null;
    }

    public class CertificateIdentifier : CertificateStoreIdentifier
    {
        public string SubjectName { get; set; }
        public X509Certificate2 Certificate { get; set; }

        /// <summary>The certificate set here, or the one in the store whose subject names SubjectName.</summary>
        public Task<X509Certificate2> Find(bool needPrivateKey)
        {
            X509Certificate2 found = Certificate ?? (StorePath == null ? null : ((DirectoryCertificateStore)OpenStore()).Enumerate()
                .FirstOrDefault(c => SubjectName != null && c.Subject.Contains(SubjectName.Replace("CN=", string.Empty))));
            return Task.FromResult(found != null && (!needPrivateKey || found.HasPrivateKey) ? found : null);
        }
    }

    public class CertificateTrustList : CertificateStoreIdentifier
    {
        /// <summary>Removes the certificate from the list; false when it was not in it.</summary>
        public bool Delete(X509Certificate2 certificate)
        {
            string file = Path.Combine(StorePath, certificate.Thumbprint + ".der");
            if (!File.Exists(file)) return false;
            File.Delete(file);
            File.Delete(Path.ChangeExtension(file, ".pfx"));
            return true;
        }
    }

    public interface ICertificateStore
    {
        Task Add(X509Certificate2 certificate, string password = null);
    }

    /// <summary>A folder of certificate files, one per thumbprint; a private key is kept beside its certificate in a .pfx file (no password: no security here).</summary>
    class DirectoryCertificateStore : ICertificateStore
    {
        readonly string m_path;
        public DirectoryCertificateStore(string path) { m_path = path; }

        public Task Add(X509Certificate2 certificate, string password = null)
        {
            Directory.CreateDirectory(m_path);
            File.WriteAllBytes(Path.Combine(m_path, certificate.Thumbprint + ".der"), certificate.RawData);
            if (certificate.HasPrivateKey) File.WriteAllBytes(Path.Combine(m_path, certificate.Thumbprint + ".pfx"), certificate.Export(X509ContentType.Pkcs12, string.Empty));
            return Task.CompletedTask;
        }

        public IEnumerable<X509Certificate2> Enumerate() => Directory.Exists(m_path)
            ? Directory.GetFiles(m_path, "*.der").Select(file => File.Exists(Path.ChangeExtension(file, ".pfx"))
                ? new X509Certificate2(Path.ChangeExtension(file, ".pfx"), string.Empty, X509KeyStorageFlags.Exportable) : new X509Certificate2(file)).ToList()
            : new List<X509Certificate2>();
    }

    public class ServiceMessageContext
    {
        public EncodeableFactory Factory { get; } = new EncodeableFactory();
    }

    public class EncodeableFactory
    {
        /// <summary>The system type of a built-in data type id; null for other types.</summary>
        public Type GetSystemType(ExpandedNodeId typeId)
        {
            BuiltInType builtInType = TypeInfo.GetBuiltInType((NodeId)typeId, null);
            return builtInType == BuiltInType.Null ? null : TypeInfo.GetSystemType(builtInType, -1);
        }
    }

    public class EndpointConfiguration
    {
        public int OperationTimeout { get; set; } = 120000;
        public bool UseBinaryEncoding { get; set; } = true;
        public static EndpointConfiguration Create() => new EndpointConfiguration();
        public static EndpointConfiguration Create(ApplicationConfiguration configuration) => new EndpointConfiguration();
    }

    public class ApplicationDescription
    {
        public string ApplicationUri { get; set; }
        public LocalizedText ApplicationName { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public StringCollection DiscoveryUrls { get; set; } = new StringCollection();
    }

    public class ApplicationDescriptionCollection : List<ApplicationDescription> { }
    public class EndpointDescriptionCollection : List<EndpointDescription> { }
    public class UserTokenPolicyCollection : List<UserTokenPolicy> { }

    public class EndpointDescription
    {
        public string EndpointUrl { get; set; }
        public ApplicationDescription Server { get; set; }
        public UserTokenPolicyCollection UserIdentityTokens { get; set; } = new UserTokenPolicyCollection();
        public byte[] ServerCertificate { get; set; }
    }

    public class ConfiguredEndpointCollection { }

    public class ConfiguredEndpoint
    {
        public ConfiguredEndpoint(ConfiguredEndpointCollection collection, EndpointDescription description, EndpointConfiguration configuration)
        {
            Description = description;
            Configuration = configuration;
        }
        public EndpointDescription Description { get; }
        public EndpointConfiguration Configuration { get; }
        public bool UpdateBeforeConnect { get; set; } = true;
    }

    public enum UserTokenType { Anonymous, UserName, Certificate, IssuedToken }

    public class UserTokenPolicy
    {
        public UserTokenPolicy() { }
        public UserTokenPolicy(UserTokenType tokenType) { TokenType = tokenType; }
        public UserTokenType TokenType { get; set; }
    }

    public interface IUserIdentity
    {
        UserTokenType TokenType { get; }
    }

    public class UserIdentity : IUserIdentity
    {
        public UserIdentity() { TokenType = UserTokenType.Anonymous; }
        public UserIdentity(string userName, string password) { TokenType = UserTokenType.UserName; UserName = userName; Password = password; }
        public UserIdentity(X509Certificate2 certificate) { TokenType = UserTokenType.Certificate; Certificate = certificate; }
        public UserTokenType TokenType { get; }
        public string UserName { get; }
        internal string Password { get; }
        public X509Certificate2 Certificate { get; }
    }

    /// <summary>The link from a session to a server.</summary>
    public interface ITransportChannel
    {
        string EndpointUrl { get; }
    }

    public static class SessionChannel
    {
        class Channel : ITransportChannel { public string EndpointUrl { get; set; } }

        /// <summary>A channel to the server registered at the endpoint's URL; fails when none is.</summary>
        public static ITransportChannel Create(ApplicationConfiguration configuration, EndpointDescription description, EndpointConfiguration endpointConfiguration, X509Certificate2 clientCertificate, ServiceMessageContext messageContext)
        {
            StandInServer.Connect(description.EndpointUrl);
            return new Channel { EndpointUrl = description.EndpointUrl };
        }
    }

    /// <summary>Asks a server, or the discovery server of a host (port 4840), what it offers.</summary>
    public class DiscoveryClient : IDisposable
    {
        readonly Uri m_url;
        DiscoveryClient(Uri url) { m_url = url; }

        public static DiscoveryClient Create(Uri discoveryUrl, EndpointConfiguration configuration) => new DiscoveryClient(discoveryUrl);

        /// <summary>The server at the URL; at port 4840, every server registered on that host.</summary>
        public ApplicationDescriptionCollection FindServers(StringCollection serverUris)
        {
            var servers = new ApplicationDescriptionCollection();
            servers.AddRange(StandInServer.FindServers(m_url).Select(server => server.Description));
            return servers;
        }

        public EndpointDescriptionCollection GetEndpoints(StringCollection profileUris)
        {
            var endpoints = new EndpointDescriptionCollection();
            endpoints.Add(StandInServer.Connect(m_url.ToString()).Endpoint);
            return endpoints;
        }

        public void Dispose() { }
    }
}

namespace Opc.Ua.Configuration
{
    /// <summary>A client application's instance: loads its configuration and finds its certificate.</summary>
    public class ApplicationInstance
    {
        public ApplicationType ApplicationType { get; set; }
        public ApplicationConfiguration ApplicationConfiguration { get; protected set; }

        public Task<ApplicationConfiguration> LoadApplicationConfiguration(string filePath, bool silent) =>
            Task.Run(() => ApplicationConfiguration = ApplicationConfiguration.Load(filePath, ApplicationType));

        /// <summary>Whether the configured application certificate is present; the stand-in has no security and makes none.</summary>
        public Task<bool> CheckApplicationInstanceCertificate(bool silent, ushort minimumKeySize) =>
            Task.FromResult(ApplicationConfiguration?.SecurityConfiguration.ApplicationCertificate.Find(true).Result != null);
    }
}
