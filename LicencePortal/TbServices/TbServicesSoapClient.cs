namespace TbServices {
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    using System.ComponentModel;
    using System.Diagnostics;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class TbServicesSoapClient : System.ServiceModel.ClientBase<TbServices.TbServicesSoap>, TbServices.TbServicesSoap {
        public TbServicesSoapClient() {
        }
        public TbServicesSoapClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }
        public TbServicesSoapClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }
        public TbServicesSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }
        public TbServicesSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }
        
        public void Init() {
            base.Channel.Init();
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.CloseTBResponse TbServices.TbServicesSoap.CloseTB(TbServices.CloseTBRequest request) {
            return base.Channel.CloseTB(request);
        }
        
        public void CloseTB(string authenticationToken) {
            TbServices.CloseTBRequest inValue = new TbServices.CloseTBRequest();
            inValue.Body = new TbServices.CloseTBRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            ((TbServices.TbServicesSoap)(this)).CloseTB(inValue);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.CreateTBResponse TbServices.TbServicesSoap.CreateTB(TbServices.CreateTBRequest request) {
            return base.Channel.CreateTB(request);
        }
        
        public int CreateTB(string authenticationToken, System.DateTime applicationDate, bool checkDate, out string easyToken) {
            TbServices.CreateTBRequest inValue = new TbServices.CreateTBRequest();
            inValue.Body = new TbServices.CreateTBRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.applicationDate = applicationDate;
            inValue.Body.checkDate = checkDate;
            TbServices.CreateTBResponse retVal = ((TbServices.TbServicesSoap)(this)).CreateTB(inValue);
            easyToken = retVal.Body.easyToken;
            return retVal.Body.CreateTBResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.CreateTBExResponse TbServices.TbServicesSoap.CreateTBEx(TbServices.CreateTBExRequest request) {
            return base.Channel.CreateTBEx(request);
        }
        
        public int CreateTBEx(string authenticationToken, System.DateTime applicationDate, bool checkDate, out string easyToken, out string server) {
            TbServices.CreateTBExRequest inValue = new TbServices.CreateTBExRequest();
            inValue.Body = new TbServices.CreateTBExRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.applicationDate = applicationDate;
            inValue.Body.checkDate = checkDate;
            TbServices.CreateTBExResponse retVal = ((TbServices.TbServicesSoap)(this)).CreateTBEx(inValue);
            easyToken = retVal.Body.easyToken;
            server = retVal.Body.server;
            return retVal.Body.CreateTBExResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.CreateTBTaggedResponse TbServices.TbServicesSoap.CreateTBTagged(TbServices.CreateTBTaggedRequest request) {
            return base.Channel.CreateTBTagged(request);
        }
        
        public int CreateTBTagged(string authenticationToken, System.DateTime applicationDate, bool checkDate, string tbloaderTag, out string easyToken, out string server) {
            TbServices.CreateTBTaggedRequest inValue = new TbServices.CreateTBTaggedRequest();
            inValue.Body = new TbServices.CreateTBTaggedRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.applicationDate = applicationDate;
            inValue.Body.checkDate = checkDate;
            inValue.Body.tbloaderTag = tbloaderTag;
            TbServices.CreateTBTaggedResponse retVal = ((TbServices.TbServicesSoap)(this)).CreateTBTagged(inValue);
            easyToken = retVal.Body.easyToken;
            server = retVal.Body.server;
            return retVal.Body.CreateTBTaggedResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.CreateTBTaggedExResponse TbServices.TbServicesSoap.CreateTBTaggedEx(TbServices.CreateTBTaggedExRequest request) {
            return base.Channel.CreateTBTaggedEx(request);
        }
        
        public int CreateTBTaggedEx(string authenticationToken, System.DateTime applicationDate, bool checkDate, string tbloaderTag, out string easyToken, out string server, out int processId) {
            TbServices.CreateTBTaggedExRequest inValue = new TbServices.CreateTBTaggedExRequest();
            inValue.Body = new TbServices.CreateTBTaggedExRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.applicationDate = applicationDate;
            inValue.Body.checkDate = checkDate;
            inValue.Body.tbloaderTag = tbloaderTag;
            TbServices.CreateTBTaggedExResponse retVal = ((TbServices.TbServicesSoap)(this)).CreateTBTaggedEx(inValue);
            easyToken = retVal.Body.easyToken;
            server = retVal.Body.server;
            processId = retVal.Body.processId;
            return retVal.Body.CreateTBTaggedExResult;
        }
        
        public TbServices.WCFBinding GetWCFBinding() {
            return base.Channel.GetWCFBinding();
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.ReleaseTBResponse TbServices.TbServicesSoap.ReleaseTB(TbServices.ReleaseTBRequest request) {
            return base.Channel.ReleaseTB(request);
        }
        
        public void ReleaseTB(string easyToken) {
            TbServices.ReleaseTBRequest inValue = new TbServices.ReleaseTBRequest();
            inValue.Body = new TbServices.ReleaseTBRequestBody();
            inValue.Body.easyToken = easyToken;
            ((TbServices.TbServicesSoap)(this)).ReleaseTB(inValue);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetTbLoaderInstantiatedListXMLResponse TbServices.TbServicesSoap.GetTbLoaderInstantiatedListXML(TbServices.GetTbLoaderInstantiatedListXMLRequest request) {
            return base.Channel.GetTbLoaderInstantiatedListXML(request);
        }
        
        public string GetTbLoaderInstantiatedListXML(string authenticationToken) {
            TbServices.GetTbLoaderInstantiatedListXMLRequest inValue = new TbServices.GetTbLoaderInstantiatedListXMLRequest();
            inValue.Body = new TbServices.GetTbLoaderInstantiatedListXMLRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            TbServices.GetTbLoaderInstantiatedListXMLResponse retVal = ((TbServices.TbServicesSoap)(this)).GetTbLoaderInstantiatedListXML(inValue);
            return retVal.Body.GetTbLoaderInstantiatedListXMLResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.IsTbLoaderInstantiatedResponse TbServices.TbServicesSoap.IsTbLoaderInstantiated(TbServices.IsTbLoaderInstantiatedRequest request) {
            return base.Channel.IsTbLoaderInstantiated(request);
        }
        
        public bool IsTbLoaderInstantiated(string authenticationToken) {
            TbServices.IsTbLoaderInstantiatedRequest inValue = new TbServices.IsTbLoaderInstantiatedRequest();
            inValue.Body = new TbServices.IsTbLoaderInstantiatedRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            TbServices.IsTbLoaderInstantiatedResponse retVal = ((TbServices.TbServicesSoap)(this)).IsTbLoaderInstantiated(inValue);
            return retVal.Body.IsTbLoaderInstantiatedResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.KillThreadResponse TbServices.TbServicesSoap.KillThread(TbServices.KillThreadRequest request) {
            return base.Channel.KillThread(request);
        }
        
        public void KillThread(int threadID, int processId, string authenticationToken) {
            TbServices.KillThreadRequest inValue = new TbServices.KillThreadRequest();
            inValue.Body = new TbServices.KillThreadRequestBody();
            inValue.Body.threadID = threadID;
            inValue.Body.processId = processId;
            inValue.Body.authenticationToken = authenticationToken;
            ((TbServices.TbServicesSoap)(this)).KillThread(inValue);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.StopThreadResponse TbServices.TbServicesSoap.StopThread(TbServices.StopThreadRequest request) {
            return base.Channel.StopThread(request);
        }
        
        public bool StopThread(int threadID, int processId, string authenticationToken) {
            TbServices.StopThreadRequest inValue = new TbServices.StopThreadRequest();
            inValue.Body = new TbServices.StopThreadRequestBody();
            inValue.Body.threadID = threadID;
            inValue.Body.processId = processId;
            inValue.Body.authenticationToken = authenticationToken;
            TbServices.StopThreadResponse retVal = ((TbServices.TbServicesSoap)(this)).StopThread(inValue);
            return retVal.Body.StopThreadResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.KillProcessResponse TbServices.TbServicesSoap.KillProcess(TbServices.KillProcessRequest request) {
            return base.Channel.KillProcess(request);
        }
        
        public void KillProcess(int processId, string authenticationToken) {
            TbServices.KillProcessRequest inValue = new TbServices.KillProcessRequest();
            inValue.Body = new TbServices.KillProcessRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.authenticationToken = authenticationToken;
            ((TbServices.TbServicesSoap)(this)).KillProcess(inValue);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.KillTaggedProcessesResponse TbServices.TbServicesSoap.KillTaggedProcesses(TbServices.KillTaggedProcessesRequest request) {
            return base.Channel.KillTaggedProcesses(request);
        }
        
        public void KillTaggedProcesses(string authenticationToken, string tag) {
            TbServices.KillTaggedProcessesRequest inValue = new TbServices.KillTaggedProcessesRequest();
            inValue.Body = new TbServices.KillTaggedProcessesRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.tag = tag;
            ((TbServices.TbServicesSoap)(this)).KillTaggedProcesses(inValue);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.StopProcessResponse TbServices.TbServicesSoap.StopProcess(TbServices.StopProcessRequest request) {
            return base.Channel.StopProcess(request);
        }
        
        public bool StopProcess(int processId, string authenticationToken) {
            TbServices.StopProcessRequest inValue = new TbServices.StopProcessRequest();
            inValue.Body = new TbServices.StopProcessRequestBody();
            inValue.Body.processId = processId;
            inValue.Body.authenticationToken = authenticationToken;
            TbServices.StopProcessResponse retVal = ((TbServices.TbServicesSoap)(this)).StopProcess(inValue);
            return retVal.Body.StopProcessResult;
        }
        
        public void SetForceApplicationDate(bool force) {
            base.Channel.SetForceApplicationDate(force);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.SetDataResponse TbServices.TbServicesSoap.SetData(TbServices.SetDataRequest request) {
            return base.Channel.SetData(request);
        }
        
        public bool SetData(string authenticationToken, string data, System.DateTime applicationDate, int postingAction, bool useApproximation, out string result) {
            TbServices.SetDataRequest inValue = new TbServices.SetDataRequest();
            inValue.Body = new TbServices.SetDataRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.data = data;
            inValue.Body.applicationDate = applicationDate;
            inValue.Body.postingAction = postingAction;
            inValue.Body.useApproximation = useApproximation;
            TbServices.SetDataResponse retVal = ((TbServices.TbServicesSoap)(this)).SetData(inValue);
            result = retVal.Body.result;
            return retVal.Body.SetDataResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.SetDataTaggedResponse TbServices.TbServicesSoap.SetDataTagged(TbServices.SetDataTaggedRequest request) {
            return base.Channel.SetDataTagged(request);
        }
        
        public bool SetDataTagged(string authenticationToken, string data, System.DateTime applicationDate, int postingAction, bool useApproximation, string tbloaderTag, out string result) {
            TbServices.SetDataTaggedRequest inValue = new TbServices.SetDataTaggedRequest();
            inValue.Body = new TbServices.SetDataTaggedRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.data = data;
            inValue.Body.applicationDate = applicationDate;
            inValue.Body.postingAction = postingAction;
            inValue.Body.useApproximation = useApproximation;
            inValue.Body.tbloaderTag = tbloaderTag;
            TbServices.SetDataTaggedResponse retVal = ((TbServices.TbServicesSoap)(this)).SetDataTagged(inValue);
            result = retVal.Body.result;
            return retVal.Body.SetDataTaggedResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetDataResponse TbServices.TbServicesSoap.GetData(TbServices.GetDataRequest request) {
            return base.Channel.GetData(request);
        }
        
        public TbServices.ArrayOfString GetData(string authenticationToken, string parameters, System.DateTime applicationDate, int loadAction, int resultType, int formatType, bool useApproximation) {
            TbServices.GetDataRequest inValue = new TbServices.GetDataRequest();
            inValue.Body = new TbServices.GetDataRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.parameters = parameters;
            inValue.Body.applicationDate = applicationDate;
            inValue.Body.loadAction = loadAction;
            inValue.Body.resultType = resultType;
            inValue.Body.formatType = formatType;
            inValue.Body.useApproximation = useApproximation;
            TbServices.GetDataResponse retVal = ((TbServices.TbServicesSoap)(this)).GetData(inValue);
            return retVal.Body.GetDataResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetDataTaggedResponse TbServices.TbServicesSoap.GetDataTagged(TbServices.GetDataTaggedRequest request) {
            return base.Channel.GetDataTagged(request);
        }
        
        public TbServices.ArrayOfString GetDataTagged(string authenticationToken, string parameters, System.DateTime applicationDate, int loadAction, int resultType, int formatType, bool useApproximation, string tbloaderTag) {
            TbServices.GetDataTaggedRequest inValue = new TbServices.GetDataTaggedRequest();
            inValue.Body = new TbServices.GetDataTaggedRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.parameters = parameters;
            inValue.Body.applicationDate = applicationDate;
            inValue.Body.loadAction = loadAction;
            inValue.Body.resultType = resultType;
            inValue.Body.formatType = formatType;
            inValue.Body.useApproximation = useApproximation;
            inValue.Body.tbloaderTag = tbloaderTag;
            TbServices.GetDataTaggedResponse retVal = ((TbServices.TbServicesSoap)(this)).GetDataTagged(inValue);
            return retVal.Body.GetDataTaggedResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.ExistDataResponse TbServices.TbServicesSoap.ExistData(TbServices.ExistDataRequest request) {
            return base.Channel.ExistData(request);
        }
        
        public int ExistData(string authenticationToken, string parameters) {
            TbServices.ExistDataRequest inValue = new TbServices.ExistDataRequest();
            inValue.Body = new TbServices.ExistDataRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.parameters = parameters;
            TbServices.ExistDataResponse retVal = ((TbServices.TbServicesSoap)(this)).ExistData(inValue);
            return retVal.Body.ExistDataResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.XmlGetParametersResponse TbServices.TbServicesSoap.XmlGetParameters(TbServices.XmlGetParametersRequest request) {
            return base.Channel.XmlGetParameters(request);
        }
        
        public string XmlGetParameters(string authenticationToken, string parameters, System.DateTime applicationDate, bool useApproximation) {
            TbServices.XmlGetParametersRequest inValue = new TbServices.XmlGetParametersRequest();
            inValue.Body = new TbServices.XmlGetParametersRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.parameters = parameters;
            inValue.Body.applicationDate = applicationDate;
            inValue.Body.useApproximation = useApproximation;
            TbServices.XmlGetParametersResponse retVal = ((TbServices.TbServicesSoap)(this)).XmlGetParameters(inValue);
            return retVal.Body.XmlGetParametersResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.XmlGetParametersTaggedResponse TbServices.TbServicesSoap.XmlGetParametersTagged(TbServices.XmlGetParametersTaggedRequest request) {
            return base.Channel.XmlGetParametersTagged(request);
        }
        
        public string XmlGetParametersTagged(string authenticationToken, string parameters, System.DateTime applicationDate, bool useApproximation, string tbloaderTag) {
            TbServices.XmlGetParametersTaggedRequest inValue = new TbServices.XmlGetParametersTaggedRequest();
            inValue.Body = new TbServices.XmlGetParametersTaggedRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.parameters = parameters;
            inValue.Body.applicationDate = applicationDate;
            inValue.Body.useApproximation = useApproximation;
            inValue.Body.tbloaderTag = tbloaderTag;
            TbServices.XmlGetParametersTaggedResponse retVal = ((TbServices.TbServicesSoap)(this)).XmlGetParametersTagged(inValue);
            return retVal.Body.XmlGetParametersTaggedResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetXMLHotLinkResponse TbServices.TbServicesSoap.GetXMLHotLink(TbServices.GetXMLHotLinkRequest request) {
            return base.Channel.GetXMLHotLink(request);
        }
        
        public string GetXMLHotLink(string authenticationToken, string docNamespace, string nsUri, string fieldXPath) {
            TbServices.GetXMLHotLinkRequest inValue = new TbServices.GetXMLHotLinkRequest();
            inValue.Body = new TbServices.GetXMLHotLinkRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.docNamespace = docNamespace;
            inValue.Body.nsUri = nsUri;
            inValue.Body.fieldXPath = fieldXPath;
            TbServices.GetXMLHotLinkResponse retVal = ((TbServices.TbServicesSoap)(this)).GetXMLHotLink(inValue);
            return retVal.Body.GetXMLHotLinkResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetDocumentSchemaResponse TbServices.TbServicesSoap.GetDocumentSchema(TbServices.GetDocumentSchemaRequest request) {
            return base.Channel.GetDocumentSchema(request);
        }
        
        public string GetDocumentSchema(string authenticationToken, string documentNamespace, string profileName, string forUser) {
            TbServices.GetDocumentSchemaRequest inValue = new TbServices.GetDocumentSchemaRequest();
            inValue.Body = new TbServices.GetDocumentSchemaRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.documentNamespace = documentNamespace;
            inValue.Body.profileName = profileName;
            inValue.Body.forUser = forUser;
            TbServices.GetDocumentSchemaResponse retVal = ((TbServices.TbServicesSoap)(this)).GetDocumentSchema(inValue);
            return retVal.Body.GetDocumentSchemaResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetReportSchemaResponse TbServices.TbServicesSoap.GetReportSchema(TbServices.GetReportSchemaRequest request) {
            return base.Channel.GetReportSchema(request);
        }
        
        public string GetReportSchema(string authenticationToken, string reportNamespace, string forUser) {
            TbServices.GetReportSchemaRequest inValue = new TbServices.GetReportSchemaRequest();
            inValue.Body = new TbServices.GetReportSchemaRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.reportNamespace = reportNamespace;
            inValue.Body.forUser = forUser;
            TbServices.GetReportSchemaResponse retVal = ((TbServices.TbServicesSoap)(this)).GetReportSchema(inValue);
            return retVal.Body.GetReportSchemaResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetXMLEnumResponse TbServices.TbServicesSoap.GetXMLEnum(TbServices.GetXMLEnumRequest request) {
            return base.Channel.GetXMLEnum(request);
        }
        
        public string GetXMLEnum(string authenticationToken, int enumID, string userLanguage) {
            TbServices.GetXMLEnumRequest inValue = new TbServices.GetXMLEnumRequest();
            inValue.Body = new TbServices.GetXMLEnumRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.enumID = enumID;
            inValue.Body.userLanguage = userLanguage;
            TbServices.GetXMLEnumResponse retVal = ((TbServices.TbServicesSoap)(this)).GetXMLEnum(inValue);
            return retVal.Body.GetXMLEnumResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetEnumsXmlResponse TbServices.TbServicesSoap.GetEnumsXml(TbServices.GetEnumsXmlRequest request) {
            return base.Channel.GetEnumsXml(request);
        }
        
        public string GetEnumsXml(string userLanguage) {
            TbServices.GetEnumsXmlRequest inValue = new TbServices.GetEnumsXmlRequest();
            inValue.Body = new TbServices.GetEnumsXmlRequestBody();
            inValue.Body.userLanguage = userLanguage;
            TbServices.GetEnumsXmlResponse retVal = ((TbServices.TbServicesSoap)(this)).GetEnumsXml(inValue);
            return retVal.Body.GetEnumsXmlResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetXMLHotLinkDefResponse TbServices.TbServicesSoap.GetXMLHotLinkDef(TbServices.GetXMLHotLinkDefRequest request) {
            return base.Channel.GetXMLHotLinkDef(request);
        }
        
        public string GetXMLHotLinkDef(string authenticationToken, string docNameSpace, string nsUri, string fieldXPath, string companyName) {
            TbServices.GetXMLHotLinkDefRequest inValue = new TbServices.GetXMLHotLinkDefRequest();
            inValue.Body = new TbServices.GetXMLHotLinkDefRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.docNameSpace = docNameSpace;
            inValue.Body.nsUri = nsUri;
            inValue.Body.fieldXPath = fieldXPath;
            inValue.Body.companyName = companyName;
            TbServices.GetXMLHotLinkDefResponse retVal = ((TbServices.TbServicesSoap)(this)).GetXMLHotLinkDef(inValue);
            return retVal.Body.GetXMLHotLinkDefResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.RunFunctionResponse TbServices.TbServicesSoap.RunFunction(TbServices.RunFunctionRequest request) {
            return base.Channel.RunFunction(request);
        }
        
        public string RunFunction(string authenticationToken, string request, string nameSpace, string functionName, out string errorMsg) {
            TbServices.RunFunctionRequest inValue = new TbServices.RunFunctionRequest();
            inValue.Body = new TbServices.RunFunctionRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.request = request;
            inValue.Body.nameSpace = nameSpace;
            inValue.Body.functionName = functionName;
            TbServices.RunFunctionResponse retVal = ((TbServices.TbServicesSoap)(this)).RunFunction(inValue);
            errorMsg = retVal.Body.errorMsg;
            return retVal.Body.RunFunctionResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetCachedFileResponse TbServices.TbServicesSoap.GetCachedFile(TbServices.GetCachedFileRequest request) {
            return base.Channel.GetCachedFile(request);
        }
        
        public string GetCachedFile(string authenticationToken, string nameSpace, string user, string company) {
            TbServices.GetCachedFileRequest inValue = new TbServices.GetCachedFileRequest();
            inValue.Body = new TbServices.GetCachedFileRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.nameSpace = nameSpace;
            inValue.Body.user = user;
            inValue.Body.company = company;
            TbServices.GetCachedFileResponse retVal = ((TbServices.TbServicesSoap)(this)).GetCachedFile(inValue);
            return retVal.Body.GetCachedFileResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetFilePathFromNamespaceResponse TbServices.TbServicesSoap.GetFilePathFromNamespace(TbServices.GetFilePathFromNamespaceRequest request) {
            return base.Channel.GetFilePathFromNamespace(request);
        }
        
        public string GetFilePathFromNamespace(string authenticationToken, string nameSpace, string user, string company) {
            TbServices.GetFilePathFromNamespaceRequest inValue = new TbServices.GetFilePathFromNamespaceRequest();
            inValue.Body = new TbServices.GetFilePathFromNamespaceRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.nameSpace = nameSpace;
            inValue.Body.user = user;
            inValue.Body.company = company;
            TbServices.GetFilePathFromNamespaceResponse retVal = ((TbServices.TbServicesSoap)(this)).GetFilePathFromNamespace(inValue);
            return retVal.Body.GetFilePathFromNamespaceResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetFileStreamResponse TbServices.TbServicesSoap.GetFileStream(TbServices.GetFileStreamRequest request) {
            return base.Channel.GetFileStream(request);
        }
        
        public byte[] GetFileStream(string authenticationToken, string nameSpace, string user, string company) {
            TbServices.GetFileStreamRequest inValue = new TbServices.GetFileStreamRequest();
            inValue.Body = new TbServices.GetFileStreamRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.nameSpace = nameSpace;
            inValue.Body.user = user;
            inValue.Body.company = company;
            TbServices.GetFileStreamResponse retVal = ((TbServices.TbServicesSoap)(this)).GetFileStream(inValue);
            return retVal.Body.GetFileStreamResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetFileStreamByFileNameResponse TbServices.TbServicesSoap.GetFileStreamByFileName(TbServices.GetFileStreamByFileNameRequest request) {
            return base.Channel.GetFileStreamByFileName(request);
        }
        
        public byte[] GetFileStreamByFileName(string authenticationToken, string fileName) {
            TbServices.GetFileStreamByFileNameRequest inValue = new TbServices.GetFileStreamByFileNameRequest();
            inValue.Body = new TbServices.GetFileStreamByFileNameRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.fileName = fileName;
            TbServices.GetFileStreamByFileNameResponse retVal = ((TbServices.TbServicesSoap)(this)).GetFileStreamByFileName(inValue);
            return retVal.Body.GetFileStreamByFileNameResult;
        }
        
        public bool IsAlive() {
            return base.Channel.IsAlive();
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetDiagnosticItemsResponse TbServices.TbServicesSoap.GetDiagnosticItems(TbServices.GetDiagnosticItemsRequest request) {
            return base.Channel.GetDiagnosticItems(request);
        }
        
        public TbServices.DiagnosticSimpleItem[] GetDiagnosticItems(string authenticationToken, bool clear) {
            TbServices.GetDiagnosticItemsRequest inValue = new TbServices.GetDiagnosticItemsRequest();
            inValue.Body = new TbServices.GetDiagnosticItemsRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.clear = clear;
            TbServices.GetDiagnosticItemsResponse retVal = ((TbServices.TbServicesSoap)(this)).GetDiagnosticItems(inValue);
            return retVal.Body.GetDiagnosticItemsResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetServerPrinterNamesResponse TbServices.TbServicesSoap.GetServerPrinterNames(TbServices.GetServerPrinterNamesRequest request) {
            return base.Channel.GetServerPrinterNames(request);
        }
        
        public bool GetServerPrinterNames(out TbServices.ArrayOfString printers) {
            TbServices.GetServerPrinterNamesRequest inValue = new TbServices.GetServerPrinterNamesRequest();
            inValue.Body = new TbServices.GetServerPrinterNamesRequestBody();
            TbServices.GetServerPrinterNamesResponse retVal = ((TbServices.TbServicesSoap)(this)).GetServerPrinterNames(inValue);
            printers = retVal.Body.printers;
            return retVal.Body.GetServerPrinterNamesResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.GetInstalledCulturesResponse TbServices.TbServicesSoap.GetInstalledCultures(TbServices.GetInstalledCulturesRequest request) {
            return base.Channel.GetInstalledCultures(request);
        }
        
        public TbServices.ArrayOfString GetInstalledCultures() {
            TbServices.GetInstalledCulturesRequest inValue = new TbServices.GetInstalledCulturesRequest();
            inValue.Body = new TbServices.GetInstalledCulturesRequestBody();
            TbServices.GetInstalledCulturesResponse retVal = ((TbServices.TbServicesSoap)(this)).GetInstalledCultures(inValue);
            return retVal.Body.GetInstalledCulturesResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.ResolvePathResponse TbServices.TbServicesSoap.ResolvePath(TbServices.ResolvePathRequest request) {
            return base.Channel.ResolvePath(request);
        }
        
        public string ResolvePath(string image) {
            TbServices.ResolvePathRequest inValue = new TbServices.ResolvePathRequest();
            inValue.Body = new TbServices.ResolvePathRequestBody();
            inValue.Body.image = image;
            TbServices.ResolvePathResponse retVal = ((TbServices.TbServicesSoap)(this)).ResolvePath(inValue);
            return retVal.Body.ResolvePathResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        TbServices.ResolvePathIMSResponse TbServices.TbServicesSoap.ResolvePathIMS(TbServices.ResolvePathIMSRequest request) {
            return base.Channel.ResolvePathIMS(request);
        }
        
        public string ResolvePathIMS(string company, string image) {
            TbServices.ResolvePathIMSRequest inValue = new TbServices.ResolvePathIMSRequest();
            inValue.Body = new TbServices.ResolvePathIMSRequestBody();
            inValue.Body.company = company;
            inValue.Body.image = image;
            TbServices.ResolvePathIMSResponse retVal = ((TbServices.TbServicesSoap)(this)).ResolvePathIMS(inValue);
            return retVal.Body.ResolvePathIMSResult;
        }
    }
}
