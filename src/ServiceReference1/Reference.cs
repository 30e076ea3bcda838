/*
 * Client for a SOAP import service with two operations. ImportarXML sends a text payload and an
 * error-type integer, and gets back a DataSet and an updated integer. CrearConexionXML sends a
 * string and returns a string. WSUNOEESoapClient builds its binding and its address in code from
 * the WSUNOEESoap setting. Its ImportarXML overload wraps the arguments in an ImportarXMLRequest
 * and sends it over the channel. It then unpacks the ImportarXMLResponse and copies the returned
 * integer back through its ref parameter.
 */
namespace OBVOLIA.ServiceReference1 {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.WSUNOEESoap")]
    public interface WSUNOEESoap {
        
        /// <summary>
        /// The Action value routes the call on the server, and ReplyAction "*" accepts any reply
        /// action. XmlSerializerFormat serializes these messages with XmlSerializer, and
        /// SupportFaults extends that to fault details.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ImportarXML", ReplyAction="*")]
        [global::System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        OBVOLIA.ServiceReference1.ImportarXMLResponse ImportarXML(OBVOLIA.ServiceReference1.ImportarXMLRequest request);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CrearConexionXML", ReplyAction="*")]
        [global::System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CrearConexionXML(string pvstrConexion);
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="ImportarXML", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class ImportarXMLRequest {
        
        /// <summary>
        /// Order fixes where each element sits inside the ImportarXML wrapper: pvstrDatos comes
        /// first, then printTipoError.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string pvstrDatos;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int printTipoError;
        
        public ImportarXMLRequest() {
        }
        
        public ImportarXMLRequest(string pvstrDatos, int printTipoError) {
            this.pvstrDatos = pvstrDatos;
            this.printTipoError = printTipoError;
        }
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="ImportarXMLResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class ImportarXMLResponse {
        
        /// <summary>
        /// The DataSet comes first in the response wrapper, followed by the integer the service
        /// returns under the same name as the request field.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public global::System.Data.DataSet ImportarXMLResult;
        
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int printTipoError;
        
        public ImportarXMLResponse() {
        }
        
        public ImportarXMLResponse(global::System.Data.DataSet ImportarXMLResult, int printTipoError) {
            this.ImportarXMLResult = ImportarXMLResult;
            this.printTipoError = printTipoError;
        }
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface WSUNOEESoapChannel : OBVOLIA.ServiceReference1.WSUNOEESoap, global::System.ServiceModel.IClientChannel {
    }
    
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class WSUNOEESoapClient : global::System.ServiceModel.ClientBase<OBVOLIA.ServiceReference1.WSUNOEESoap>, OBVOLIA.ServiceReference1.WSUNOEESoap {
        
        /// <summary>
        /// A binding and an address are passed explicitly, so no endpoint section in the
        /// configuration file is consulted; only the WSUNOEESoap setting decides the target.
        /// </summary>
        public WSUNOEESoapClient() : 
                base(WSUNOEESoapClient.GetDefaultBinding(), WSUNOEESoapClient.GetDefaultEndpointAddress()) {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        OBVOLIA.ServiceReference1.ImportarXMLResponse OBVOLIA.ServiceReference1.WSUNOEESoap.ImportarXML(OBVOLIA.ServiceReference1.ImportarXMLRequest request) {
            return base.Channel.ImportarXML(request);
        }
        
        /// <summary>
        /// The caller passes printTipoError in and reads the service's value from the same variable
        /// afterwards. If the call throws, the variable keeps its input value, because the
        /// copy-back runs only after a reply.
        /// </summary>
        public global::System.Data.DataSet ImportarXML(string pvstrDatos, ref int printTipoError) {
            OBVOLIA.ServiceReference1.ImportarXMLRequest inValue = new OBVOLIA.ServiceReference1.ImportarXMLRequest();
            inValue.pvstrDatos = pvstrDatos;
            inValue.printTipoError = printTipoError;
            OBVOLIA.ServiceReference1.ImportarXMLResponse retVal = ((OBVOLIA.ServiceReference1.WSUNOEESoap)(this)).ImportarXML(inValue);
            printTipoError = retVal.printTipoError;
            return retVal.ImportarXMLResult;
        }
        
        public string CrearConexionXML(string pvstrConexion) {
            return base.Channel.CrearConexionXML(pvstrConexion);
        }
        
        private static global::System.ServiceModel.Channels.Binding GetDefaultBinding() {
            global::System.ServiceModel.BasicHttpBinding result = new global::System.ServiceModel.BasicHttpBinding();
            // Buffered BasicHttpBinding requires MaxBufferSize to equal MaxReceivedMessageSize, so
            // both are int.MaxValue. The maximum reader quotas let large DataSet replies
            // deserialize.
            result.MaxBufferSize = int.MaxValue;
            result.ReaderQuotas = global::System.Xml.XmlDictionaryReaderQuotas.Max;
            result.MaxReceivedMessageSize = int.MaxValue;
            result.AllowCookies = true;
            // An https address switches the binding to Transport security (TLS). An http address
            // leaves the binding's default mode, None.
            if ((WSUNOEESoapClient.GetDefaultEndpointAddress().Uri.Scheme == global::System.Uri.UriSchemeHttps)) {
                result.Security.Mode = global::System.ServiceModel.BasicHttpSecurityMode.Transport;
            }
            return result;
        }
        
        private static global::System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return new global::System.ServiceModel.EndpointAddress(global::OBVOLIA.Properties.Settings.Default.WSUNOEESoap);
        }
    }
}
