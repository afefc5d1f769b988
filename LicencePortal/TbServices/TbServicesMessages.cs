namespace TbServices {
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [MessageContract(IsWrapped=false)]
    public partial class CloseTBRequest {
        [MessageBodyMember(Name="CloseTB", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public CloseTBRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class CloseTBRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
    }

    [MessageContract(IsWrapped=false)]
    public partial class CloseTBResponse {
        [MessageBodyMember(Name="CloseTBResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public CloseTBResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class CloseTBResponseBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class CreateTBRequest {
        [MessageBodyMember(Name="CreateTB", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public CreateTBRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class CreateTBRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1)]
        public System.DateTime applicationDate;
        [DataMember(Order=2)]
        public bool checkDate;
    }

    [MessageContract(IsWrapped=false)]
    public partial class CreateTBResponse {
        [MessageBodyMember(Name="CreateTBResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public CreateTBResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class CreateTBResponseBody {
        [DataMember(Order=0)]
        public int CreateTBResult;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string easyToken;
    }

    [MessageContract(IsWrapped=false)]
    public partial class CreateTBExRequest {
        [MessageBodyMember(Name="CreateTBEx", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public CreateTBExRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class CreateTBExRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1)]
        public System.DateTime applicationDate;
        [DataMember(Order=2)]
        public bool checkDate;
    }

    [MessageContract(IsWrapped=false)]
    public partial class CreateTBExResponse {
        [MessageBodyMember(Name="CreateTBExResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public CreateTBExResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class CreateTBExResponseBody {
        [DataMember(Order=0)]
        public int CreateTBExResult;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string easyToken;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string server;
    }

    [MessageContract(IsWrapped=false)]
    public partial class CreateTBTaggedRequest {
        [MessageBodyMember(Name="CreateTBTagged", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public CreateTBTaggedRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class CreateTBTaggedRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1)]
        public System.DateTime applicationDate;
        [DataMember(Order=2)]
        public bool checkDate;
        [DataMember(Order=3, EmitDefaultValue=false)]
        public string tbloaderTag;
    }

    [MessageContract(IsWrapped=false)]
    public partial class CreateTBTaggedResponse {
        [MessageBodyMember(Name="CreateTBTaggedResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public CreateTBTaggedResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class CreateTBTaggedResponseBody {
        [DataMember(Order=0)]
        public int CreateTBTaggedResult;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string easyToken;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string server;
    }

    [MessageContract(IsWrapped=false)]
    public partial class CreateTBTaggedExRequest {
        [MessageBodyMember(Name="CreateTBTaggedEx", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public CreateTBTaggedExRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class CreateTBTaggedExRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1)]
        public System.DateTime applicationDate;
        [DataMember(Order=2)]
        public bool checkDate;
        [DataMember(Order=3, EmitDefaultValue=false)]
        public string tbloaderTag;
    }

    [MessageContract(IsWrapped=false)]
    public partial class CreateTBTaggedExResponse {
        [MessageBodyMember(Name="CreateTBTaggedExResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public CreateTBTaggedExResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class CreateTBTaggedExResponseBody {
        [DataMember(Order=0)]
        public int CreateTBTaggedExResult;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string easyToken;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string server;
        [DataMember(Order=3)]
        public int processId;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ReleaseTBRequest {
        [MessageBodyMember(Name="ReleaseTB", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public ReleaseTBRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class ReleaseTBRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string easyToken;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ReleaseTBResponse {
        [MessageBodyMember(Name="ReleaseTBResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public ReleaseTBResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class ReleaseTBResponseBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetTbLoaderInstantiatedListXMLRequest {
        [MessageBodyMember(Name="GetTbLoaderInstantiatedListXML", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetTbLoaderInstantiatedListXMLRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetTbLoaderInstantiatedListXMLRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetTbLoaderInstantiatedListXMLResponse {
        [MessageBodyMember(Name="GetTbLoaderInstantiatedListXMLResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetTbLoaderInstantiatedListXMLResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetTbLoaderInstantiatedListXMLResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string GetTbLoaderInstantiatedListXMLResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class IsTbLoaderInstantiatedRequest {
        [MessageBodyMember(Name="IsTbLoaderInstantiated", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public IsTbLoaderInstantiatedRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class IsTbLoaderInstantiatedRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
    }

    [MessageContract(IsWrapped=false)]
    public partial class IsTbLoaderInstantiatedResponse {
        [MessageBodyMember(Name="IsTbLoaderInstantiatedResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public IsTbLoaderInstantiatedResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class IsTbLoaderInstantiatedResponseBody {
        [DataMember(Order=0)]
        public bool IsTbLoaderInstantiatedResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class KillThreadRequest {
        [MessageBodyMember(Name="KillThread", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public KillThreadRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class KillThreadRequestBody {
        [DataMember(Order=0)]
        public int threadID;
        [DataMember(Order=1)]
        public int processId;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string authenticationToken;
    }

    [MessageContract(IsWrapped=false)]
    public partial class KillThreadResponse {
        [MessageBodyMember(Name="KillThreadResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public KillThreadResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class KillThreadResponseBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class StopThreadRequest {
        [MessageBodyMember(Name="StopThread", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public StopThreadRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class StopThreadRequestBody {
        [DataMember(Order=0)]
        public int threadID;
        [DataMember(Order=1)]
        public int processId;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string authenticationToken;
    }

    [MessageContract(IsWrapped=false)]
    public partial class StopThreadResponse {
        [MessageBodyMember(Name="StopThreadResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public StopThreadResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class StopThreadResponseBody {
        [DataMember(Order=0)]
        public bool StopThreadResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class KillProcessRequest {
        [MessageBodyMember(Name="KillProcess", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public KillProcessRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class KillProcessRequestBody {
        [DataMember(Order=0)]
        public int processId;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string authenticationToken;
    }

    [MessageContract(IsWrapped=false)]
    public partial class KillProcessResponse {
        [MessageBodyMember(Name="KillProcessResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public KillProcessResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class KillProcessResponseBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class KillTaggedProcessesRequest {
        [MessageBodyMember(Name="KillTaggedProcesses", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public KillTaggedProcessesRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class KillTaggedProcessesRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string tag;
    }

    [MessageContract(IsWrapped=false)]
    public partial class KillTaggedProcessesResponse {
        [MessageBodyMember(Name="KillTaggedProcessesResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public KillTaggedProcessesResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class KillTaggedProcessesResponseBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class StopProcessRequest {
        [MessageBodyMember(Name="StopProcess", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public StopProcessRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class StopProcessRequestBody {
        [DataMember(Order=0)]
        public int processId;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string authenticationToken;
    }

    [MessageContract(IsWrapped=false)]
    public partial class StopProcessResponse {
        [MessageBodyMember(Name="StopProcessResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public StopProcessResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class StopProcessResponseBody {
        [DataMember(Order=0)]
        public bool StopProcessResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class SetDataRequest {
        [MessageBodyMember(Name="SetData", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public SetDataRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class SetDataRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string data;
        [DataMember(Order=2)]
        public System.DateTime applicationDate;
        [DataMember(Order=3)]
        public int postingAction;
        [DataMember(Order=4)]
        public bool useApproximation;
    }

    [MessageContract(IsWrapped=false)]
    public partial class SetDataResponse {
        [MessageBodyMember(Name="SetDataResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public SetDataResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class SetDataResponseBody {
        [DataMember(Order=0)]
        public bool SetDataResult;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string result;
    }

    [MessageContract(IsWrapped=false)]
    public partial class SetDataTaggedRequest {
        [MessageBodyMember(Name="SetDataTagged", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public SetDataTaggedRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class SetDataTaggedRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string data;
        [DataMember(Order=2)]
        public System.DateTime applicationDate;
        [DataMember(Order=3)]
        public int postingAction;
        [DataMember(Order=4)]
        public bool useApproximation;
        [DataMember(Order=5, EmitDefaultValue=false)]
        public string tbloaderTag;
    }

    [MessageContract(IsWrapped=false)]
    public partial class SetDataTaggedResponse {
        [MessageBodyMember(Name="SetDataTaggedResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public SetDataTaggedResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class SetDataTaggedResponseBody {
        [DataMember(Order=0)]
        public bool SetDataTaggedResult;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string result;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetDataRequest {
        [MessageBodyMember(Name="GetData", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetDataRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetDataRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string parameters;
        [DataMember(Order=2)]
        public System.DateTime applicationDate;
        [DataMember(Order=3)]
        public int loadAction;
        [DataMember(Order=4)]
        public int resultType;
        [DataMember(Order=5)]
        public int formatType;
        [DataMember(Order=6)]
        public bool useApproximation;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetDataResponse {
        [MessageBodyMember(Name="GetDataResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetDataResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetDataResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public ArrayOfString GetDataResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetDataTaggedRequest {
        [MessageBodyMember(Name="GetDataTagged", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetDataTaggedRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetDataTaggedRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string parameters;
        [DataMember(Order=2)]
        public System.DateTime applicationDate;
        [DataMember(Order=3)]
        public int loadAction;
        [DataMember(Order=4)]
        public int resultType;
        [DataMember(Order=5)]
        public int formatType;
        [DataMember(Order=6)]
        public bool useApproximation;
        [DataMember(Order=7, EmitDefaultValue=false)]
        public string tbloaderTag;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetDataTaggedResponse {
        [MessageBodyMember(Name="GetDataTaggedResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetDataTaggedResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetDataTaggedResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public ArrayOfString GetDataTaggedResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ExistDataRequest {
        [MessageBodyMember(Name="ExistData", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public ExistDataRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class ExistDataRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string parameters;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ExistDataResponse {
        [MessageBodyMember(Name="ExistDataResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public ExistDataResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class ExistDataResponseBody {
        [DataMember(Order=0)]
        public int ExistDataResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class XmlGetParametersRequest {
        [MessageBodyMember(Name="XmlGetParameters", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public XmlGetParametersRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class XmlGetParametersRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string parameters;
        [DataMember(Order=2)]
        public System.DateTime applicationDate;
        [DataMember(Order=3)]
        public bool useApproximation;
    }

    [MessageContract(IsWrapped=false)]
    public partial class XmlGetParametersResponse {
        [MessageBodyMember(Name="XmlGetParametersResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public XmlGetParametersResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class XmlGetParametersResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string XmlGetParametersResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class XmlGetParametersTaggedRequest {
        [MessageBodyMember(Name="XmlGetParametersTagged", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public XmlGetParametersTaggedRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class XmlGetParametersTaggedRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string parameters;
        [DataMember(Order=2)]
        public System.DateTime applicationDate;
        [DataMember(Order=3)]
        public bool useApproximation;
        [DataMember(Order=4, EmitDefaultValue=false)]
        public string tbloaderTag;
    }

    [MessageContract(IsWrapped=false)]
    public partial class XmlGetParametersTaggedResponse {
        [MessageBodyMember(Name="XmlGetParametersTaggedResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public XmlGetParametersTaggedResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class XmlGetParametersTaggedResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string XmlGetParametersTaggedResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetXMLHotLinkRequest {
        [MessageBodyMember(Name="GetXMLHotLink", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetXMLHotLinkRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetXMLHotLinkRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string docNamespace;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string nsUri;
        [DataMember(Order=3, EmitDefaultValue=false)]
        public string fieldXPath;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetXMLHotLinkResponse {
        [MessageBodyMember(Name="GetXMLHotLinkResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetXMLHotLinkResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetXMLHotLinkResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string GetXMLHotLinkResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetDocumentSchemaRequest {
        [MessageBodyMember(Name="GetDocumentSchema", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetDocumentSchemaRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetDocumentSchemaRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string documentNamespace;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string profileName;
        [DataMember(Order=3, EmitDefaultValue=false)]
        public string forUser;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetDocumentSchemaResponse {
        [MessageBodyMember(Name="GetDocumentSchemaResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetDocumentSchemaResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetDocumentSchemaResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string GetDocumentSchemaResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetReportSchemaRequest {
        [MessageBodyMember(Name="GetReportSchema", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetReportSchemaRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetReportSchemaRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string reportNamespace;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string forUser;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetReportSchemaResponse {
        [MessageBodyMember(Name="GetReportSchemaResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetReportSchemaResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetReportSchemaResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string GetReportSchemaResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetXMLEnumRequest {
        [MessageBodyMember(Name="GetXMLEnum", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetXMLEnumRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetXMLEnumRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1)]
        public int enumID;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string userLanguage;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetXMLEnumResponse {
        [MessageBodyMember(Name="GetXMLEnumResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetXMLEnumResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetXMLEnumResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string GetXMLEnumResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetEnumsXmlRequest {
        [MessageBodyMember(Name="GetEnumsXml", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetEnumsXmlRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetEnumsXmlRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string userLanguage;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetEnumsXmlResponse {
        [MessageBodyMember(Name="GetEnumsXmlResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetEnumsXmlResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetEnumsXmlResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string GetEnumsXmlResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetXMLHotLinkDefRequest {
        [MessageBodyMember(Name="GetXMLHotLinkDef", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetXMLHotLinkDefRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetXMLHotLinkDefRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string docNameSpace;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string nsUri;
        [DataMember(Order=3, EmitDefaultValue=false)]
        public string fieldXPath;
        [DataMember(Order=4, EmitDefaultValue=false)]
        public string companyName;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetXMLHotLinkDefResponse {
        [MessageBodyMember(Name="GetXMLHotLinkDefResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetXMLHotLinkDefResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetXMLHotLinkDefResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string GetXMLHotLinkDefResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class RunFunctionRequest {
        [MessageBodyMember(Name="RunFunction", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public RunFunctionRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class RunFunctionRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string request;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string nameSpace;
        [DataMember(Order=3, EmitDefaultValue=false)]
        public string functionName;
    }

    [MessageContract(IsWrapped=false)]
    public partial class RunFunctionResponse {
        [MessageBodyMember(Name="RunFunctionResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public RunFunctionResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class RunFunctionResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string RunFunctionResult;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string errorMsg;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetCachedFileRequest {
        [MessageBodyMember(Name="GetCachedFile", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetCachedFileRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetCachedFileRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string nameSpace;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string user;
        [DataMember(Order=3, EmitDefaultValue=false)]
        public string company;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetCachedFileResponse {
        [MessageBodyMember(Name="GetCachedFileResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetCachedFileResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetCachedFileResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string GetCachedFileResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetFilePathFromNamespaceRequest {
        [MessageBodyMember(Name="GetFilePathFromNamespace", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetFilePathFromNamespaceRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetFilePathFromNamespaceRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string nameSpace;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string user;
        [DataMember(Order=3, EmitDefaultValue=false)]
        public string company;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetFilePathFromNamespaceResponse {
        [MessageBodyMember(Name="GetFilePathFromNamespaceResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetFilePathFromNamespaceResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetFilePathFromNamespaceResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string GetFilePathFromNamespaceResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetFileStreamRequest {
        [MessageBodyMember(Name="GetFileStream", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetFileStreamRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetFileStreamRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string nameSpace;
        [DataMember(Order=2, EmitDefaultValue=false)]
        public string user;
        [DataMember(Order=3, EmitDefaultValue=false)]
        public string company;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetFileStreamResponse {
        [MessageBodyMember(Name="GetFileStreamResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetFileStreamResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetFileStreamResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public byte[] GetFileStreamResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetFileStreamByFileNameRequest {
        [MessageBodyMember(Name="GetFileStreamByFileName", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetFileStreamByFileNameRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetFileStreamByFileNameRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string fileName;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetFileStreamByFileNameResponse {
        [MessageBodyMember(Name="GetFileStreamByFileNameResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetFileStreamByFileNameResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetFileStreamByFileNameResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public byte[] GetFileStreamByFileNameResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetDiagnosticItemsRequest {
        [MessageBodyMember(Name="GetDiagnosticItems", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetDiagnosticItemsRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetDiagnosticItemsRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1)]
        public bool clear;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetDiagnosticItemsResponse {
        [MessageBodyMember(Name="GetDiagnosticItemsResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetDiagnosticItemsResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetDiagnosticItemsResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public DiagnosticSimpleItem[] GetDiagnosticItemsResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetServerPrinterNamesRequest {
        [MessageBodyMember(Name="GetServerPrinterNames", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetServerPrinterNamesRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetServerPrinterNamesRequestBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetServerPrinterNamesResponse {
        [MessageBodyMember(Name="GetServerPrinterNamesResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetServerPrinterNamesResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetServerPrinterNamesResponseBody {
        [DataMember(Order=0)]
        public bool GetServerPrinterNamesResult;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public ArrayOfString printers;
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetInstalledCulturesRequest {
        [MessageBodyMember(Name="GetInstalledCultures", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetInstalledCulturesRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetInstalledCulturesRequestBody {
    }

    [MessageContract(IsWrapped=false)]
    public partial class GetInstalledCulturesResponse {
        [MessageBodyMember(Name="GetInstalledCulturesResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public GetInstalledCulturesResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class GetInstalledCulturesResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public ArrayOfString GetInstalledCulturesResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ResolvePathRequest {
        [MessageBodyMember(Name="ResolvePath", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public ResolvePathRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class ResolvePathRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string image;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ResolvePathResponse {
        [MessageBodyMember(Name="ResolvePathResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public ResolvePathResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class ResolvePathResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string ResolvePathResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ResolvePathIMSRequest {
        [MessageBodyMember(Name="ResolvePathIMS", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public ResolvePathIMSRequestBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class ResolvePathIMSRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string company;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string image;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ResolvePathIMSResponse {
        [MessageBodyMember(Name="ResolvePathIMSResponse", Namespace="http://alrorel.it/TbServices/", Order=0)]
        public ResolvePathIMSResponseBody Body;
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class ResolvePathIMSResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string ResolvePathIMSResult;
    }

    [CollectionDataContract(Name="ArrayOfString", Namespace="http://alrorel.it/TbServices/", ItemName="string")]
    public class ArrayOfString : System.Collections.Generic.List<string> {
    }

    [DataContract(Namespace="http://alrorel.it/TbServices/")]
    public partial class DiagnosticSimpleItem {
    }
}
