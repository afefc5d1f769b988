<%@ Page Title="Notes" Language="C#" MasterPageFile="~/Site.master" Inherits="Notes" %>
<asp:Content ID="BodyContent" runat="server" ContentPlaceHolderID="MainContent">
    <h2>Licence notes</h2>
    <asp:Panel ID="pnLicenceNotes" runat="server">
        <asp:TreeView ID="tvLicenceNotes" runat="server" OnSelectedNodeChanged="tvLicenceNotes_SelectedNodeChanged" OnTreeNodeDataBound="tvLicenceNotes_TreeNodeDataBound">
            <DataBindings>
                <asp:TreeNodeBinding DataMember="Table" ValueField="Code" />
                <asp:TreeNodeBinding DataMember="Sub" ValueField="Sub" />
                <asp:TreeNodeBinding DataMember="Order" ValueField="Order" />
                <asp:TreeNodeBinding DataMember="Note" ValueField="Description" />
                <asp:TreeNodeBinding DataMember="File" ValueField="FileName" />
            </DataBindings>
        </asp:TreeView>
    </asp:Panel>
</asp:Content>
