namespace LoginManager {
    using System.ServiceModel;


    [System.ServiceModel.ServiceContractAttribute(Namespace="http://alrorel.it/LoginManager/", ConfigurationName="LoginManager.AlrorelLoginManagerSoap")]
    public interface AlrorelLoginManagerSoap {

        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/LoginManager/LoginCompact", ReplyAction="*")]
        int LoginCompact(ref string userName, ref string companyName, out string authenticationToken, string password, string askingProcess, bool overWriteLogin);

        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/LoginManager/LogOff", ReplyAction="*")]
        void LogOff(string authenticationToken);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AlrorelLoginManagerSoapClient : System.ServiceModel.ClientBase<LoginManager.AlrorelLoginManagerSoap>, LoginManager.AlrorelLoginManagerSoap {
        public AlrorelLoginManagerSoapClient() {
        }

        public int LoginCompact(ref string userName, ref string companyName, out string authenticationToken, string password, string askingProcess, bool overWriteLogin) {
            return base.Channel.LoginCompact(ref userName, ref companyName, out authenticationToken, password, askingProcess, overWriteLogin);
        }

        public void LogOff(string authenticationToken) {
            base.Channel.LogOff(authenticationToken);
        }
    }
}
