<%@ Page Title="Pending orders" Language="C#" MasterPageFile="~/Site.master" Inherits="Pending" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:Content ID="BodyContent" runat="server" ContentPlaceHolderID="MainContent">
    <h2>Pending orders</h2>
    <asp:Panel ID="pnPending" runat="server">
        <asp:GridView ID="gvPending" runat="server" AutoGenerateColumns="false" AllowPaging="true"
            OnPageIndexChanging="gvPending_PageIndexChanging" OnRowDataBound="gvPending_RowDataBound" OnRowCommand="gvPending_RowCommand">
            <Columns>
                <asp:TemplateField><ItemTemplate><asp:Button ID="btShowPDF" runat="server" Text="PDF" UseSubmitBehavior="false" /></ItemTemplate></asp:TemplateField>
                <asp:ButtonField ButtonType="Link" CommandName="ShowLicence" DataTextField="OrderType" HeaderText="Order" />
                <asp:TemplateField HeaderText="Sale order"><ItemTemplate><asp:CheckBox ID="cbHasSaleOrder" runat="server" Checked='<%# Eval("SaleOrder") %>' Enabled="false" /></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="Code" HeaderText="Licence" />
                <asp:BoundField DataField="Sub" HeaderText="Sub" />
                <asp:BoundField DataField="Name" HeaderText="Name" />
                <asp:CheckBoxField DataField="Disabled" HeaderText="Disabled" />
                <asp:CheckBoxField DataField="Demo" HeaderText="Demo" />
                <asp:CheckBoxField DataField="Emb" HeaderText="Embedded" />
                <asp:CheckBoxField DataField="Host" HeaderText="Hosting" />
                <asp:CheckBoxField DataField="SaaS" HeaderText="SaaS" />
                <asp:CheckBoxField DataField="Rent" HeaderText="Rental" />
                <asp:BoundField DataField="DateTime" HeaderText="Date" DataFormatString="{0:yyyy-MM-dd HH:mm}" />
                <asp:BoundField DataField="Login" HeaderText="By" />
                <asp:TemplateField HeaderText="Partner">
                    <ItemTemplate><asp:CheckBox ID="cbConfirmedPartner" runat="server" Text='<%# Eval("Partner") %>' Checked='<%# Eval("ConfirmedPartner") %>' AutoPostBack="true" OnCheckedChanged="cbConfirmedPartner_CheckedChanged" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Distributor">
                    <ItemTemplate><asp:CheckBox ID="cbConfirmedDistributor" runat="server" Text='<%# Eval("Distributor") %>' Checked='<%# Eval("ConfirmedDistributor") %>' AutoPostBack="true" OnCheckedChanged="cbConfirmedDistributor_CheckedChanged" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Admin">
                    <ItemTemplate><asp:CheckBox ID="cbConfirmedAdmin" runat="server" Checked='<%# Eval("ConfirmedAdmin") %>' AutoPostBack="true" OnCheckedChanged="cbConfirmedAdmin_CheckedChanged" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField><ItemTemplate><asp:Button ID="btEditOrder" runat="server" Text="Edit" OnClick="btEditOrder_Click" /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField><ItemTemplate><asp:Button ID="btDeleteOrder" runat="server" Text="Delete" OnClick="btDeleteOrder_Click" /></ItemTemplate></asp:TemplateField>
                <asp:ButtonField CommandName="AddNote" Text="Add note" />
                <asp:TemplateField HeaderText="Notes">
                    <ItemTemplate>
                        <asp:GridView ID="gvNotes" runat="server" AutoGenerateColumns="false" OnRowDataBound="gvNotes_RowDataBound" OnRowCommand="gvNotes_RowCommand">
                            <Columns>
                                <asp:BoundField DataField="Note" HeaderText="Note" />
                                <asp:ButtonField ButtonType="Link" CommandName="DownloadFile" DataTextField="AttachFile" HeaderText="Attachment" />
                                <asp:BoundField DataField="TimeStamp" HeaderText="Time" DataFormatString="{0:s}" />
                                <asp:BoundField DataField="Login" HeaderText="By" />
                                <asp:ButtonField CommandName="RemoveNote" Text="Remove" />
                                <asp:BoundField DataField="AttachPath" HtmlEncode="false" />
                            </Columns>
                        </asp:GridView>
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:BoundField DataField="FilePath" HtmlEncode="false" />
            </Columns>
        </asp:GridView>
    </asp:Panel>
    <asp:UpdatePanel ID="upPanelPopup" runat="server">
        <ContentTemplate>
            <asp:Button ID="btHiddenUpload" runat="server" Style="display: none" />
            <asp:Panel ID="pnUploadPopup" runat="server" CssClass="modal">
                <asp:Panel ID="pnUpload" runat="server" CssClass="dialog">
                    <asp:Table ID="tbUpload" runat="server">
                        <asp:TableRow>
                            <asp:TableHeaderCell ID="phUpload" runat="server" ColumnSpan="2"><asp:Label ID="lbUpload" runat="server" Text="Add a note to the order" /></asp:TableHeaderCell>
                        </asp:TableRow>
                        <asp:TableRow>
                            <asp:TableCell><asp:Label ID="lbUploadFile" runat="server" Text="Attachment" /></asp:TableCell>
                            <asp:TableCell><asp:FileUpload ID="fuAttach" runat="server" /></asp:TableCell>
                        </asp:TableRow>
                        <asp:TableRow>
                            <asp:TableCell><asp:Label ID="lbNote" runat="server" Text="Note" /></asp:TableCell>
                            <asp:TableCell><asp:TextBox ID="tbNote" runat="server" TextMode="MultiLine" /></asp:TableCell>
                        </asp:TableRow>
                    </asp:Table>
                    <asp:Button ID="btUploadOK" runat="server" Text="OK" OnClick="btUploadOK_OnClick" />
                    <asp:Button ID="btUploadCancel" runat="server" Text="Cancel" />
                </asp:Panel>
            </asp:Panel>
            <ajaxToolkit:ModalPopupExtender ID="mpUpload" runat="server" TargetControlID="btHiddenUpload" PopupControlID="pnUploadPopup" CancelControlID="btUploadCancel" />
        </ContentTemplate>
        <Triggers>
            <asp:PostBackTrigger ControlID="btUploadOK" />
        </Triggers>
    </asp:UpdatePanel>
</asp:Content>
