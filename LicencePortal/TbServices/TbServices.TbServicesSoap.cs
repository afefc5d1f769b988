namespace TbServices {
    using System.Runtime.Serialization;
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://alrorel.it/TbServices/", ConfigurationName="TbServices.TbServicesSoap")]
    public interface TbServicesSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/Init", ReplyAction="*")]
        void Init();
        
        // CODEGEN: Generating message contract since the operation CloseTB is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/CloseTB", ReplyAction="*")]
        CloseTBResponse CloseTB(CloseTBRequest request);
        
        // CODEGEN: Generating message contract since the operation CreateTB is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/CreateTB", ReplyAction="*")]
        CreateTBResponse CreateTB(CreateTBRequest request);
        
        // CODEGEN: Generating message contract since the operation CreateTBEx is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/CreateTBEx", ReplyAction="*")]
        CreateTBExResponse CreateTBEx(CreateTBExRequest request);
        
        // CODEGEN: Generating message contract since the operation CreateTBTagged is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/CreateTBTagged", ReplyAction="*")]
        CreateTBTaggedResponse CreateTBTagged(CreateTBTaggedRequest request);
        
        // CODEGEN: Generating message contract since the operation CreateTBTaggedEx is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/CreateTBTaggedEx", ReplyAction="*")]
        CreateTBTaggedExResponse CreateTBTaggedEx(CreateTBTaggedExRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetWCFBinding", ReplyAction="*")]
        WCFBinding GetWCFBinding();
        
        // CODEGEN: Generating message contract since the operation ReleaseTB is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/ReleaseTB", ReplyAction="*")]
        ReleaseTBResponse ReleaseTB(ReleaseTBRequest request);
        
        // CODEGEN: Generating message contract since the operation GetTbLoaderInstantiatedListXML is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetTbLoaderInstantiatedListXML", ReplyAction="*")]
        GetTbLoaderInstantiatedListXMLResponse GetTbLoaderInstantiatedListXML(GetTbLoaderInstantiatedListXMLRequest request);
        
        // CODEGEN: Generating message contract since the operation IsTbLoaderInstantiated is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/IsTbLoaderInstantiated", ReplyAction="*")]
        IsTbLoaderInstantiatedResponse IsTbLoaderInstantiated(IsTbLoaderInstantiatedRequest request);
        
        // CODEGEN: Generating message contract since the operation KillThread is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/KillThread", ReplyAction="*")]
        KillThreadResponse KillThread(KillThreadRequest request);
        
        // CODEGEN: Generating message contract since the operation StopThread is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/StopThread", ReplyAction="*")]
        StopThreadResponse StopThread(StopThreadRequest request);
        
        // CODEGEN: Generating message contract since the operation KillProcess is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/KillProcess", ReplyAction="*")]
       KillProcessResponse KillProcess(KillProcessRequest request);
        
        // CODEGEN: Generating message contract since the operation KillTaggedProcesses is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/KillTaggedProcesses", ReplyAction="*")]
        KillTaggedProcessesResponse KillTaggedProcesses(KillTaggedProcessesRequest request);
        
        // CODEGEN: Generating message contract since the operation StopProcess is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/StopProcess", ReplyAction="*")]
        StopProcessResponse StopProcess(StopProcessRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/SetForceApplicationDate", ReplyAction="*")]
        void SetForceApplicationDate(bool force);
        
        // CODEGEN: Generating message contract since the operation SetData is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/SetData", ReplyAction="*")]
        SetDataResponse SetData(SetDataRequest request);
        
        // CODEGEN: Generating message contract since the operation SetDataTagged is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/SetDataTagged", ReplyAction="*")]
        SetDataTaggedResponse SetDataTagged(SetDataTaggedRequest request);
        
        // CODEGEN: Generating message contract since the operation GetData is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetData", ReplyAction="*")]
        GetDataResponse GetData(GetDataRequest request);
        
        // CODEGEN: Generating message contract since the operation GetDataTagged is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetDataTagged", ReplyAction="*")]
        GetDataTaggedResponse GetDataTagged(GetDataTaggedRequest request);
        
        // CODEGEN: Generating message contract since the operation ExistData is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/ExistData", ReplyAction="*")]
        ExistDataResponse ExistData(ExistDataRequest request);
        
        // CODEGEN: Generating message contract since the operation XmlGetParameters is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/XmlGetParameters", ReplyAction="*")]
        XmlGetParametersResponse XmlGetParameters(XmlGetParametersRequest request);
        
        // CODEGEN: Generating message contract since the operation XmlGetParametersTagged is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/XmlGetParametersTagged", ReplyAction="*")]
        XmlGetParametersTaggedResponse XmlGetParametersTagged(XmlGetParametersTaggedRequest request);
        
        // CODEGEN: Generating message contract since the operation GetXMLHotLink is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetXMLHotLink", ReplyAction="*")]
        GetXMLHotLinkResponse GetXMLHotLink(GetXMLHotLinkRequest request);
        
        // CODEGEN: Generating message contract since the operation GetDocumentSchema is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetDocumentSchema", ReplyAction="*")]
        GetDocumentSchemaResponse GetDocumentSchema(GetDocumentSchemaRequest request);
        
        // CODEGEN: Generating message contract since the operation GetReportSchema is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetReportSchema", ReplyAction="*")]
        GetReportSchemaResponse GetReportSchema(GetReportSchemaRequest request);
        
        // CODEGEN: Generating message contract since the operation GetXMLEnum is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetXMLEnum", ReplyAction="*")]
        GetXMLEnumResponse GetXMLEnum(GetXMLEnumRequest request);
        
        // CODEGEN: Generating message contract since the operation GetEnumsXml is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetEnumsXml", ReplyAction="*")]
        GetEnumsXmlResponse GetEnumsXml(GetEnumsXmlRequest request);
        
        // CODEGEN: Generating message contract since the operation GetXMLHotLinkDef is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetXMLHotLinkDef", ReplyAction="*")]
        GetXMLHotLinkDefResponse GetXMLHotLinkDef(GetXMLHotLinkDefRequest request);
        
        // CODEGEN: Generating message contract since the operation RunFunction is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/RunFunction", ReplyAction="*")]
        RunFunctionResponse RunFunction(RunFunctionRequest request);
        
        // CODEGEN: Generating message contract since the operation GetCachedFile is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetCachedFile", ReplyAction="*")]
        GetCachedFileResponse GetCachedFile(GetCachedFileRequest request);
        
        // CODEGEN: Generating message contract since the operation GetFilePathFromNamespace is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetFilePathFromNamespace", ReplyAction="*")]
        GetFilePathFromNamespaceResponse GetFilePathFromNamespace(GetFilePathFromNamespaceRequest request);
        
        // CODEGEN: Generating message contract since the operation GetFileStream is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetFileStream", ReplyAction="*")]
        GetFileStreamResponse GetFileStream(GetFileStreamRequest request);
        
        // CODEGEN: Generating message contract since the operation GetFileStreamByFileName is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetFileStreamByFileName", ReplyAction="*")]
        GetFileStreamByFileNameResponse GetFileStreamByFileName(GetFileStreamByFileNameRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/IsAlive", ReplyAction="*")]
        bool IsAlive();
        
        // CODEGEN: Generating message contract since the operation GetDiagnosticItems is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetDiagnosticItems", ReplyAction="*")]
        GetDiagnosticItemsResponse GetDiagnosticItems(GetDiagnosticItemsRequest request);
        
        // CODEGEN: Generating message contract since the operation GetServerPrinterNames is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetServerPrinterNames", ReplyAction="*")]
        GetServerPrinterNamesResponse GetServerPrinterNames(GetServerPrinterNamesRequest request);
        
        // CODEGEN: Generating message contract since the operation GetInstalledCultures is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/GetInstalledCultures", ReplyAction="*")]
        GetInstalledCulturesResponse GetInstalledCultures(GetInstalledCulturesRequest request);
        
        // CODEGEN: Generating message contract since the operation ResolvePath is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/ResolvePath", ReplyAction="*")]
        ResolvePathResponse ResolvePath(ResolvePathRequest request);
        
        // CODEGEN: Generating message contract since the operation ResolvePathIMS is neither  RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://alrorel.it/TbServices/ResolvePathIMS", ReplyAction="*")]
        ResolvePathIMSResponse ResolvePathIMS(ResolvePathIMSRequest request);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFBinding", Namespace="http://alrorel.it/TbServices/")]
    public enum WCFBinding {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BasicHttp = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NetTcp = 2,
    }
}
