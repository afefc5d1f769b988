namespace ValidationServices {
    using System.ServiceModel;


    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.vendor.example/QR_DocumentsValidations", ConfigurationName="ValidationServices.ValidatationServicesSoap")]
    public interface ValidatationServicesSoap {

        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/QR_DocumentsValidations/GetValidations", ReplyAction="*")]
        System.Data.DataTable GetValidations(string EMail_WorkerID, bool All);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ValidatationServicesSoapClient : System.ServiceModel.ClientBase<ValidationServices.ValidatationServicesSoap>, ValidationServices.ValidatationServicesSoap {
        public ValidatationServicesSoapClient() {
        }

        public System.Data.DataTable GetValidations(string EMail_WorkerID, bool All) {
            return base.Channel.GetValidations(EMail_WorkerID, All);
        }
    }
}
