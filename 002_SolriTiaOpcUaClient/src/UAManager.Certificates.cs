/*
 * Turns a caller's plain .NET values into typed OPC UA input arguments for a method node, and
 * manages the client's certificates: it loads one from a file as the application certificate, adds
 * certificates to the trusted peer store and removes them, and releases the manager. Update reads
 * the method's InputArguments property through the session's node cache and server reads, then
 * converts each caller value to the declared built-in type. The certificate methods share the
 * manager's m_configuration. They return OPC UA status codes as uint instead of throwing. Failures
 * are logged through ExceptionMessage and mapped to the ServiceResultException's own code, or else
 * to Bad.
 */
using System;
using SolriTia.Logger.SDK;
using System.Threading.Tasks;

using Opc.Ua;
using Opc.Ua.Client;
using System.Security.Cryptography.X509Certificates;

using ApplicationConfiguration = Opc.Ua.ApplicationConfiguration;


namespace SolriTia.Opc.Ua.Client
{
    public partial class UAManager
    {
        /// <summary>
        /// Builds the Variant list for a method call, with one entry per declared input argument in
        /// declaration order. It returns null when the method node or its InputArguments property
        /// can't be found, and an empty collection when that property's value isn't an
        /// ExtensionObject array.
        /// </summary>
        private VariantCollection Update(Session session, NodeId methodId, object[] objValues)
        {
            // One reusable Variant per target type; each switch case below casts into its own
            // local before adding it.
            Variant valBool = new Variant(), valByte = new Variant(), valSByte = new Variant(), valInt16 = new Variant(), valUInt16 = new Variant(), valInt32 = new Variant(), valUInt32 = new Variant(), valDouble = new Variant(), valInt64 = new Variant(), valUInt64 = new Variant(), valDateTime = new Variant(), valString = new Variant();

            // Both checks throw before any node cache lookup or server read takes place.
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (NodeId.IsNull(methodId))
            {
                throw new ArgumentNullException("methodId");
            }

            // find the method.
            if (session.NodeCache.Find((methodId)) == null)
            {
                return null;
            }

            QualifiedName inputArgumentsProperty = QualifiedName.Null;
            inputArgumentsProperty = new QualifiedName("InputArguments");

            // Looks for a forward HasProperty reference (subtypes included) from the method to a
            // node whose browse name is InputArguments, which is how a method declares its
            // argument list.
            VariableNode inputArgumentsNode = session.NodeCache.Find(methodId, ReferenceTypeIds.HasProperty, false, true, inputArgumentsProperty) as VariableNode;

            if (inputArgumentsNode == null)
            {
                return null;
            }
            // This is a live read from the server; if the value isn't an ExtensionObject array,
            // the loop is skipped and an empty collection is returned.
            ExtensionObject[] inputArguments = session.ReadValue(inputArgumentsNode.NodeId).Value as ExtensionObject[];

            // initialize the input arguments.
            VariantCollection inputValues = new VariantCollection();

            if (inputArguments != null)
            {
                for (int ii = 0; ii < inputArguments.Length; ii++)
                {
                    // get the description.

                    Argument argument = inputArguments[ii].Body as Argument;
                    // The argument's DataType is resolved through the node cache so the
                    // description can show the type node; otherwise it falls back to the raw
                    // NodeId.
                    INode node = session.NodeCache.Find(argument.DataType);

                    string description = String.Empty;

                    if (node != null)
                    {
                        description = Utils.Format("{0}", node);
                    }
                    else
                    {
                        description = Utils.Format("{0}", argument.DataType);
                    }

                    // ValueRank -1 means scalar, and 0 or more means an array, so those get the
                    // "[]" suffix.
                    if (argument.ValueRank >= 0)
                    {
                        description += "[]";
                    }

                    if (argument.DefaultValue == null)
                    {
                        argument.DefaultValue = TypeInfo.GetDefaultValue(argument.DataType, argument.ValueRank, session.TypeTree);

                        if (argument.DefaultValue == null)
                        {
                            Type type = session.MessageContext.Factory.GetSystemType(argument.DataType);

                            if (type == typeof(Array))
                            {
                                if (argument.ValueRank == -1)
                                {
                                    argument.DefaultValue = Activator.CreateInstance(type.GetElementType());
                                }
                                else
                                {
                                    argument.DefaultValue = Array.CreateInstance(type.GetElementType(), 0);
                                }
                            }
                        }
                    }

                    // The caller's value replaces whatever default was found, so objValues is
                    // matched by position and must have at least as many entries as there are
                    // declared arguments, or the index throws.
                    argument.DefaultValue = objValues[ii];

                    if (argument != null)
                    {

                        // lookup the built in type.
                        BuiltInType builtInType = TypeInfo.GetBuiltInType(argument.DataType, session.TypeTree);

                        // determine the value rank.
                        TypeInfo typeInfo = new TypeInfo(builtInType, argument.ValueRank);

                        // process scalar values.
                        switch (builtInType)
                        {
                            // Each case converts the caller's value with System.Convert, then
                            // Casts it into the Variant with typeInfo, which is built from the
                            // declared built-in type and value rank. For example, an Int32
                            // argument given the string "42" becomes 42. Conversion errors such as
                            // FormatException or OverflowException are not caught here and leave
                            // Update.
                            case BuiltInType.Boolean:
                                {
                                    TypeInfo.Cast(ref valBool, Convert.ToBoolean(argument.DefaultValue), typeInfo);
                                    inputValues.Add(valBool);

                                    break;
                                }
                            case BuiltInType.Byte:
                                {
                                    TypeInfo.Cast(ref valByte, Convert.ToByte(argument.DefaultValue), typeInfo);
                                    inputValues.Add(valByte);

                                    break;
                                }
                            case BuiltInType.SByte:
                                {
                                    TypeInfo.Cast(ref valSByte, Convert.ToSByte(argument.DefaultValue), typeInfo);
                                    inputValues.Add(valSByte);

                                    break;
                                }
                            case BuiltInType.Int16:
                                {
                                    TypeInfo.Cast(ref valInt16, Convert.ToInt16(argument.DefaultValue), typeInfo);
                                    inputValues.Add(valInt16);

                                    break;
                                }
                            case BuiltInType.UInt16:
                                {
                                    TypeInfo.Cast(ref valUInt16, Convert.ToUInt16(argument.DefaultValue), typeInfo);
                                    inputValues.Add(valUInt16);

                                    break;
                                }
                            case BuiltInType.Int32:
                                {
                                    TypeInfo.Cast(ref valInt32, Convert.ToInt32(argument.DefaultValue), typeInfo);
                                    inputValues.Add(valInt32);

                                    break;
                                }
                            case BuiltInType.UInt32:
                                {
                                    TypeInfo.Cast(ref valUInt32, Convert.ToUInt32(argument.DefaultValue), typeInfo);
                                    inputValues.Add(valUInt32);

                                    break;
                                }
                            case BuiltInType.Float:
                            case BuiltInType.Double:
                            case BuiltInType.Number:
                                {
                                    TypeInfo.Cast(ref valDouble, Convert.ToDouble(argument.DefaultValue), typeInfo);
                                    inputValues.Add(valDouble);

                                    break;
                                }
                            // Int64 and the abstract Integer share the Int64 path; a value above
                            // long.MaxValue, such as a large ulong, makes Convert.ToInt64 throw
                            // OverflowException.
                            case BuiltInType.Int64:
                            case BuiltInType.Integer:
                                {
                                    TypeInfo.Cast(ref valInt64, Convert.ToInt64(argument.DefaultValue), typeInfo);
                                    inputValues.Add(valInt64);

                                    break;
                                }
                            case BuiltInType.UInt64:
                            case BuiltInType.UInteger:
                                {
                                    TypeInfo.Cast(ref valUInt64, Convert.ToUInt64(argument.DefaultValue), typeInfo);
                                    inputValues.Add(valUInt64);

                                    break;
                                }
                            // Convert.ToDateTime parses a string with the current culture's date
                            // format, so "03/04" can mean different days on different machines.
                            case BuiltInType.DateTime:
                                {
                                    TypeInfo.Cast(ref valDateTime, Convert.ToDateTime(argument.DefaultValue), typeInfo);
                                    inputValues.Add(valDateTime);

                                    break;
                                }
                            case BuiltInType.String:
                                {
                                    TypeInfo.Cast(ref valString, Convert.ToString(argument.DefaultValue), typeInfo);
                                    inputValues.Add(valString);

                                    break;
                                }
                            // Any other type (a byte string, a Guid, a NodeId...) takes the
                            // caller's value as it is, so every argument keeps its place.
                            default:
                                {
                                    inputValues.Add(new Variant(argument.DefaultValue));

                                    break;
                                }
                        }
                    }

                    // Writes the updated Argument object back into its ExtensionObject slot in the
                    // array that was read.
                    inputArguments[ii].Body = argument;
                }
            }

            // The collection's order matches the InputArguments order, which a method call relies
            // on to pair values with parameters.
            return inputValues;
        }

        /// <summary>
        /// Loads a certificate file (with its password) as the application's own certificate, adds
        /// it to both the application store and the trusted peer store, and returns Good on
        /// success.
        /// </summary>
        public uint AssignCertificate(string strCertificatePath, string strCertificatePassword)
        {
            try
            {
                // Exportable keeps the private key exportable, and MachineKeySet stores it in the
                // machine key container rather than the user's profile. A missing file or a wrong
                // password throws here and ends in the catch.
                X509Certificate2 originalCertificate = new X509Certificate2(strCertificatePath, strCertificatePassword, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet);

                ICertificateStore store = m_configuration.SecurityConfiguration.ApplicationCertificate.OpenStore();
                if (originalCertificate != null)
                {
                    // SaveCertificate waits for the add and logs any failure at Error level; it
                    // returns false instead of throwing.
                    if (!SaveCertificate(store, originalCertificate))
                    {
                        store.Add(originalCertificate, String.Empty);
                    }

                    // Changes only the in-memory configuration; sessions use it from this point
                    // on.
                    m_configuration.SecurityConfiguration.ApplicationCertificate.Certificate = originalCertificate;
                    // The same certificate also goes into the trusted peer store, so a peer
                    // presenting it passes trust checks.
                    ICertificateStore tempStore = m_configuration.SecurityConfiguration.TrustedPeerCertificates.OpenStore();
                    if (originalCertificate != null)
                    {
                        if (!SaveCertificate(tempStore, originalCertificate))
                        {
                            tempStore.Add(originalCertificate, String.Empty);
                        }
                    }

                    m_configuration.SecurityConfiguration.TrustedIssuerCertificates = m_configuration.SecurityConfiguration.TrustedIssuerCertificates;

                    return StatusCodes.Good;
                }

                return StatusCodes.Bad;
            }
            catch (Exception exAssignCert)
            {
                // The exception text and all of its inner messages go to the log at Inform level.
                string strException = Utils.Format("Failed to assign a certificate. Exception : {0}", ExceptionMessage(exAssignCert));
                WriteLog(MessageType.Inform, strException);
                //Return specific status codes here based on existing condition.
                if ((exAssignCert as ServiceResultException) != null)
                {
                    // A stack-level ServiceResultException keeps its precise status code, so the
                    // caller can tell, for example, a bad certificate apart from a general
                    // failure.
                    return ((ServiceResultException)exAssignCert).StatusCode;
                }
                return StatusCodes.Bad;
            }

        }


        /// <summary>
        /// Adds the given certificate to the trusted peer store and blocks until the add finishes.
        /// </summary>
        public uint TrustCertificate(X509Certificate2 objCertificateToTrust)
        {
            try
            {
                // Task.Wait reports a failure as an AggregateException; ExceptionMessage then adds
                // the wrapped exception's message to the log line.
                MoveCertificate(m_configuration, objCertificateToTrust).Wait();
                return StatusCodes.Good;
            }
            catch (Exception exTrustCert)
            {
                string strException = Utils.Format("An error occurred when trying to trust a certificate. Exception : {0}", ExceptionMessage(exTrustCert));
                WriteLog(MessageType.Inform, strException);
                //Return specific status codes here based on existing condition.
                if ((exTrustCert as ServiceResultException) != null)
                {
                    return ((ServiceResultException)exTrustCert).StatusCode;
                }
                return StatusCodes.Bad;
            }

        }

        /// <summary>
        /// Removes the given certificate from the trusted peer list held in the configuration and
        /// returns Good unless the call throws.
        /// </summary>
        public uint RejectCertificate(X509Certificate2 objCertificateToReject)
        {
            try
            {
                m_configuration.SecurityConfiguration.TrustedPeerCertificates.Delete(objCertificateToReject);
                return StatusCodes.Good;
            }
            catch (Exception exRejectCert)
            {
                string strException = Utils.Format("An error occurred when trying to trust a certificate. Exception : {0}", ExceptionMessage(exRejectCert));
                WriteLog(MessageType.Inform, strException);
                //Return specific status codes here based on existing condition.
                if ((exRejectCert as ServiceResultException) != null)
                {
                    return ((ServiceResultException)exRejectCert).StatusCode;
                }
                return StatusCodes.Bad;
            }

        }

        /// <summary>
        /// Saves the certificate in the store; false when that fails.
        /// </summary>
        private bool SaveCertificate(ICertificateStore store, X509Certificate2 certificate)
        {
            try
            {
                // Waiting makes a failure of the asynchronous add surface here as an exception, so
                // the method can report it as false.
                store.Add(certificate, String.Empty).Wait();
                return true;
            }
            catch (Exception ex)
            {
                WriteLog(MessageType.Error, "Failed to save the certificate. Exception : " + ExceptionMessage(ex));
                return false;
            }
        }

        /// <summary>
        /// Moves the certificate to the trusted peer certificates.
        /// </summary>
        private Task MoveCertificate(ApplicationConfiguration configuration, X509Certificate2 certificate)
        {
            // Opens the trusted peer store on each call and adds the certificate with a null
            // password; the caller waits for the returned task.
            return configuration.SecurityConfiguration.TrustedPeerCertificates.OpenStore().Add(certificate, null);
        }

        /// <summary>
        /// The exception's message followed by those of its inner exceptions.
        /// </summary>
        private static string ExceptionMessage(Exception exception)
        {
            // For an exception "A" wrapping "B", which wraps "C", the loop yields "A B C"; the
            // exception passed in must not be null.
            string strMessage = exception.Message;
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                strMessage += " " + inner.Message;
            }
            return strMessage;
        }

        /// <summary>
        /// Sets the period of the configuration saves; the toolkit schedules none, so there is
        /// nothing to change.
        /// </summary>
        private void SaveConfigTimer(int iPeriod)
        {
        }

        /// <summary>
        /// Finishes the manager by calling SaveConfigTimer and stopping the background thread if
        /// one exists; errors are logged, not thrown.
        /// </summary>
        public void ReleaseManager()
        {
            if (!bExpired)
            {
                // SaveConfigTimer(0) runs only when bExpired is false.
                SaveConfigTimer(0);
            }


            try
            {
                if (MyThread != null)
                {
                    // On runtimes where Thread.Abort is unsupported, it throws
                    // PlatformNotSupportedException. That exception is logged in the catch below,
                    // and the thread is not stopped.
                    MyThread.Abort();
                }
            }
            catch (Exception e)
            {
                // The thread error goes to the log at Error level, and ReleaseManager returns
                // normally.
                string strExceptionMsg = Utils.Format("OPCUANetClient::ReleaseManager()   Exception due to : " + ExceptionMessage(e));
                WriteLog(MessageType.Error, strExceptionMsg);
            }

        }
    }
}
