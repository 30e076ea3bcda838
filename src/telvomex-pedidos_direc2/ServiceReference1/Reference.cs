namespace OBVOLIA.ServiceReference1 {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="ImportarXML", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class ImportarXMLRequest {
        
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
}
