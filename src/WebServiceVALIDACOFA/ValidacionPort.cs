namespace ValidadorMIDERIO.WebServiceVALIDACOFA {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:Validacion", ConfigurationName="WebServiceVALIDACOFA.ValidacionPort")]
    public interface ValidacionPort {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:Validacion#validarXML", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="respuesta")]
        string validarXML(string version, string empresa, string actividad, string licencia, string mensaje);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ValidacionPortClient : System.ServiceModel.ClientBase<ValidadorMIDERIO.WebServiceVALIDACOFA.ValidacionPort>, ValidadorMIDERIO.WebServiceVALIDACOFA.ValidacionPort {
        
        public ValidacionPortClient() {
        }
        
        public string validarXML(string version, string empresa, string actividad, string licencia, string mensaje) {
            return base.Channel.validarXML(version, empresa, actividad, licencia, mensaje);
        }
    }
}
