namespace ValidadorMIDERIO.WebServiceVALIOS {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.valios.com.ar/ValidarReceta", ConfigurationName="WebServiceVALIOS.ValidarRecetaHandler")]
    public interface ValidarRecetaHandler {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="validarRecetaReturn")]
        string validarReceta(string xml);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="anularRecetaReturn")]
        string anularReceta(string xml);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ValidarRecetaHandlerClient : System.ServiceModel.ClientBase<ValidadorMIDERIO.WebServiceVALIOS.ValidarRecetaHandler>, ValidadorMIDERIO.WebServiceVALIOS.ValidarRecetaHandler {
        
        public ValidarRecetaHandlerClient() {
        }
        
        public string validarReceta(string xml) {
            return base.Channel.validarReceta(xml);
        }
        
        public string anularReceta(string xml) {
            return base.Channel.anularReceta(xml);
        }
    }
}
