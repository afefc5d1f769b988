namespace EasyLook {
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ComponentModel;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class EasyLookServiceSoapClient : System.ServiceModel.ClientBase<EasyLook.EasyLookServiceSoap>, EasyLook.EasyLookServiceSoap {
        public EasyLookServiceSoapClient() {
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        EasyLook.XmlExecuteReportResponse EasyLook.EasyLookServiceSoap.XmlExecuteReport(EasyLook.XmlExecuteReportRequest request) {
            return base.Channel.XmlExecuteReport(request);
        }

        public EasyLook.ArrayOfString XmlExecuteReport(string authenticationToken, string parameters, System.DateTime applicationDate, string user, bool useApproximation) {
            EasyLook.XmlExecuteReportRequest inValue = new EasyLook.XmlExecuteReportRequest();
            inValue.Body = new EasyLook.XmlExecuteReportRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.parameters = parameters;
            inValue.Body.applicationDate = applicationDate;
            inValue.Body.user = user;
            inValue.Body.useApproximation = useApproximation;
            EasyLook.XmlExecuteReportResponse retVal = ((EasyLook.EasyLookServiceSoap)(this)).XmlExecuteReport(inValue);
            return retVal.Body.XmlExecuteReportResult;
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        EasyLook.PdfExecuteReportResponse EasyLook.EasyLookServiceSoap.PdfExecuteReport(EasyLook.PdfExecuteReportRequest request) {
            return base.Channel.PdfExecuteReport(request);
        }

        public byte[] PdfExecuteReport(string authenticationToken, string parameters, System.DateTime applicationDate, string user, bool useApproximation, ref string xml64) {
            EasyLook.PdfExecuteReportRequest inValue = new EasyLook.PdfExecuteReportRequest();
            inValue.Body = new EasyLook.PdfExecuteReportRequestBody();
            inValue.Body.authenticationToken = authenticationToken;
            inValue.Body.parameters = parameters;
            inValue.Body.applicationDate = applicationDate;
            inValue.Body.user = user;
            inValue.Body.useApproximation = useApproximation;
            inValue.Body.xml64 = xml64;
            EasyLook.PdfExecuteReportResponse retVal = ((EasyLook.EasyLookServiceSoap)(this)).PdfExecuteReport(inValue);
            xml64 = retVal.Body.xml64;
            return retVal.Body.PdfExecuteReportResult;
        }

        EasyLook.XmlExecuteReportWithNotValidFieldsResponse EasyLook.EasyLookServiceSoap.XmlExecuteReportWithNotValidFields(EasyLook.XmlExecuteReportWithNotValidFieldsRequest request) {
            return base.Channel.XmlExecuteReportWithNotValidFields(request);
        }

        EasyLook.XmlExecuteReportEIResponse EasyLook.EasyLookServiceSoap.XmlExecuteReportEI(EasyLook.XmlExecuteReportEIRequest request) {
            return base.Channel.XmlExecuteReportEI(request);
        }

        EasyLook.XmlGetParametersResponse EasyLook.EasyLookServiceSoap.XmlGetParameters(EasyLook.XmlGetParametersRequest request) {
            return base.Channel.XmlGetParameters(request);
        }

        EasyLook.PdfExecuteReportRSResponse EasyLook.EasyLookServiceSoap.PdfExecuteReportRS(EasyLook.PdfExecuteReportRSRequest request) {
            return base.Channel.PdfExecuteReportRS(request);
        }
    }

    [CollectionDataContract(Name="ArrayOfString", Namespace="http://tempuri.org/", ItemName="string")]
    public class ArrayOfString : System.Collections.Generic.List<string> {
    }

    [MessageContract(IsWrapped=false)]
    public partial class XmlExecuteReportRequest {
        [MessageBodyMember(Name="XmlExecuteReport", Namespace="http://tempuri.org/", Order=0)]
        public XmlExecuteReportRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class XmlExecuteReportRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string parameters;
        [DataMember(Order=2)]
        public System.DateTime applicationDate;
        [DataMember(Order=3, EmitDefaultValue=false)]
        public string user;
        [DataMember(Order=4)]
        public bool useApproximation;
    }

    [MessageContract(IsWrapped=false)]
    public partial class XmlExecuteReportResponse {
        [MessageBodyMember(Name="XmlExecuteReportResponse", Namespace="http://tempuri.org/", Order=0)]
        public XmlExecuteReportResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class XmlExecuteReportResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public ArrayOfString XmlExecuteReportResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class PdfExecuteReportRequest {
        [MessageBodyMember(Name="PdfExecuteReport", Namespace="http://tempuri.org/", Order=0)]
        public PdfExecuteReportRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class PdfExecuteReportRequestBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public string authenticationToken;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string parameters;
        [DataMember(Order=2)]
        public System.DateTime applicationDate;
        [DataMember(Order=3, EmitDefaultValue=false)]
        public string user;
        [DataMember(Order=4)]
        public bool useApproximation;
        [DataMember(Order=5, EmitDefaultValue=false)]
        public string xml64;
    }

    [MessageContract(IsWrapped=false)]
    public partial class PdfExecuteReportResponse {
        [MessageBodyMember(Name="PdfExecuteReportResponse", Namespace="http://tempuri.org/", Order=0)]
        public PdfExecuteReportResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class PdfExecuteReportResponseBody {
        [DataMember(Order=0, EmitDefaultValue=false)]
        public byte[] PdfExecuteReportResult;
        [DataMember(Order=1, EmitDefaultValue=false)]
        public string xml64;
    }

    [MessageContract(IsWrapped=false)]
    public partial class XmlExecuteReportWithNotValidFieldsRequest {
    }

    [MessageContract(IsWrapped=false)]
    public partial class XmlExecuteReportWithNotValidFieldsResponse {
    }

    [MessageContract(IsWrapped=false)]
    public partial class XmlExecuteReportEIRequest {
    }

    [MessageContract(IsWrapped=false)]
    public partial class XmlExecuteReportEIResponse {
    }

    [MessageContract(IsWrapped=false)]
    public partial class XmlGetParametersRequest {
    }

    [MessageContract(IsWrapped=false)]
    public partial class XmlGetParametersResponse {
    }

    [MessageContract(IsWrapped=false)]
    public partial class PdfExecuteReportRSRequest {
    }

    [MessageContract(IsWrapped=false)]
    public partial class PdfExecuteReportRSResponse {
    }
}
