/*
 * Describes one OPC UA server connection: its name, transport protocol, message encoding, security
 * mode and policy, and how the user is identified (anonymous, user name and password, or
 * certificate with path, password and store). UAServer is a plain data holder. Its default
 * constructor fills every string with empty text, and its copy constructor duplicates each
 * setting. Only its marked properties take part in DataContract serialization.
 */
using System.Runtime.Serialization;
namespace SolriTia.Opc.Ua.Client
{
    /// <summary>
    /// How a session identifies its user to the server.
    /// </summary>
    public enum UserIdentityType { Anonymous, UserName, Certificate }

    /// <summary>
    /// DataContractSerializer does not run the constructor, so after deserialization any member
    /// absent from the data is null, and IsSecurityStoreEnabled is false.
    /// </summary>
    [DataContract]
    public class UAServer
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public UAServer()
        {
            // Every string starts as empty text rather than null, and the identity starts as
            // Anonymous.
            ServerName = string.Empty;
            Protocol = string.Empty;
            MessageEncoding = string.Empty;
            SecurityMode = string.Empty;
            SecurityPolicy = string.Empty;
            UserIdentity = UserIdentityType.Anonymous;
            UserIdentityString = string.Empty;
            CertificationPath = string.Empty;
            CertificationPassword = string.Empty;
            CertificationStore = string.Empty;
            UserName = string.Empty;
            UserPassword = string.Empty;
            IsSecurityStoreEnabled = false;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public UAServer(UAServer copy)
        {
            // Copies member by member; a null copy argument throws NullReferenceException. Both
            // instances then share string objects, which cannot change.
            ServerName = copy.ServerName;
            Protocol = copy.Protocol;
            SecurityMode = copy.SecurityMode;
            MessageEncoding = copy.MessageEncoding;
            SecurityPolicy = copy.SecurityPolicy;
            UserIdentity = copy.UserIdentity;
            UserIdentityString = copy.UserIdentityString;
            CertificationPath = copy.CertificationPath;
            CertificationPassword = copy.CertificationPassword;
            CertificationStore = copy.CertificationStore;
            UserName = copy.UserName;
            UserPassword = copy.UserPassword;
            IsSecurityStoreEnabled = copy.IsSecurityStoreEnabled;
        }

        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public string Protocol { get; set; }

        [DataMember]
        public string MessageEncoding { get; set; }

        [DataMember]
        public string SecurityMode { get; set; }

        [DataMember]
        public string SecurityPolicy { get; set; }

        [DataMember]
        public UserIdentityType UserIdentity { get; set; }

        [DataMember]
        public string UserIdentityString { get; set; }

        [DataMember]
        public string CertificationPath { get; set; }

        [DataMember]
        public string CertificationPassword { get; set; }

        [DataMember]
        public string CertificationStore { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string UserPassword { get; set; }

        /// <summary>
        /// This property has no DataMember attribute, so it is left out of serialized data and
        /// reads false after a round trip.
        /// </summary>
        public bool IsSecurityStoreEnabled { get; set; }
    }
}
