<%@ Page Title="Users" Language="C#" MasterPageFile="~/Site.master" Inherits="Users" %>
<asp:Content ID="BodyContent" runat="server" ContentPlaceHolderID="MainContent">
    <h2>Users</h2>
    <asp:XmlDataSource ID="xdsUsers" runat="server" EnableCaching="false" DataFile="~/App_Data/Users.xml" XPath="/Users/User" />
    <asp:XmlDataSource ID="xdsISO" runat="server" EnableCaching="false" XPath="/Rows/Row" />
    <asp:Panel ID="pnUsers" runat="server">
        <asp:GridView ID="gvUsers" runat="server" DataSourceID="xdsUsers" AutoGenerateColumns="false" AllowPaging="true"
            OnPageIndexChanging="gvUsers_PageIndexChanging" OnSelectedIndexChanged="gvUsers_SelectedIndexChanged">
            <Columns>
                <asp:CommandField ShowSelectButton="true" />
                <asp:TemplateField HeaderText="User"><ItemTemplate><%# XPath("@Name") %></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Role"><ItemTemplate><%# XPath("@Role") %></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="ISO"><ItemTemplate><%# XPath("@ISO") %></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Partner"><ItemTemplate><%# XPath("@Partner") %></ItemTemplate></asp:TemplateField>
            </Columns>
        </asp:GridView>
        <table>
            <tr><th>User</th><td><asp:TextBox ID="tbUser" runat="server" /></td></tr>
            <tr><th>Password</th><td><asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></td></tr>
            <tr><th>Confirm password</th><td><asp:TextBox ID="tbConfirmPassword" runat="server" TextMode="Password" /></td></tr>
            <tr>
                <th>Role</th>
                <td>
                    <asp:DropDownList ID="ddRole" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddRole_SelectedIndexChanged">
                        <asp:ListItem Value="webAdmin" Text="Administrator" />
                        <asp:ListItem Value="webDistributor" Text="Distributor" />
                        <asp:ListItem Value="webPartner" Text="Partner" />
                    </asp:DropDownList>
                </td>
            </tr>
            <tr><th>ISO</th><td><asp:DropDownList ID="ddISO" runat="server" DataSourceID="xdsISO" DataValueField="ISO" DataTextField="ISO" /></td></tr>
            <tr>
                <th>Partner</th>
                <td><asp:TextBox ID="tbPartner" runat="server" /> <asp:Button ID="btPartnerSearch" runat="server" Text="Search" OnClick="btPartnerSearch_Click" /></td>
            </tr>
            <tr><th>Customer code</th><td><asp:CheckBox ID="cbCustomerCode" runat="server" /></td></tr>
            <tr><th>Users management</th><td><asp:CheckBox ID="cbUsersManagement" runat="server" /></td></tr>
        </table>
        <p>
            <asp:Button ID="btNew" runat="server" Text="New" OnClick="btNew_Click" />
            <asp:Button ID="btSave" runat="server" Text="Save" OnClick="btSave_Click" />
            <asp:Button ID="btDelete" runat="server" Text="Delete" OnClick="btDelete_Click" />
            <asp:Button ID="btClearCache" runat="server" Text="Clear the lookup caches" OnClick="btClearCache_Click" />
        </p>
    </asp:Panel>
</asp:Content>
