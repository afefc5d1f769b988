namespace EasyLook {
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="EasyLook.EasyLookServiceSoap")]
    public interface EasyLookServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/XmlExecuteReport", ReplyAction="*")]
        XmlExecuteReportResponse XmlExecuteReport(XmlExecuteReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/XmlExecuteReportWithNotValidFields", ReplyAction="*")]
        XmlExecuteReportWithNotValidFieldsResponse XmlExecuteReportWithNotValidFields(XmlExecuteReportWithNotValidFieldsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/XmlExecuteReportEI", ReplyAction="*")]
        XmlExecuteReportEIResponse XmlExecuteReportEI(XmlExecuteReportEIRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/PdfExecuteReport", ReplyAction="*")]
        PdfExecuteReportResponse PdfExecuteReport(PdfExecuteReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/XmlGetParameters", ReplyAction="*")]
        XmlGetParametersResponse XmlGetParameters(XmlGetParametersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/PdfExecuteReportRS", ReplyAction="*")]
        PdfExecuteReportRSResponse PdfExecuteReportRS(PdfExecuteReportRSRequest request);
    }
}
