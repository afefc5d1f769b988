<%@ Page Title="Licences" Language="C#" MasterPageFile="~/Site.master" Inherits="_Default" %>
<asp:Content ID="BodyContent" runat="server" ContentPlaceHolderID="MainContent">
    <asp:XmlDataSource ID="xdsLicences" runat="server" EnableCaching="false" XPath="/Rows/Row" />
    <asp:XmlDataSource ID="xdsISO" runat="server" EnableCaching="false" XPath="/Rows/Row" />
    <asp:XmlDataSource ID="xdsCategories" runat="server" EnableCaching="false" XPath="/Rows/Row" />
    <asp:XmlDataSource ID="xdsProducts" runat="server" EnableCaching="false" XPath="/Rows/Row" />
    <asp:XmlDataSource ID="xdsReleases" runat="server" EnableCaching="false" XPath="/Rows/Row" />
    <asp:XmlDataSource ID="xdsDatabases" runat="server" EnableCaching="false" XPath="/Rows/Row" />
    <h2>Licences</h2>
    <table class="filters">
        <tr><th>Licence</th><th>Name</th><th>ISO</th><th>Partner</th><th>Category</th><th>Customer</th><th>Sub-customer</th></tr>
        <tr>
            <td><asp:TextBox ID="tbFltLicence" runat="server" /></td>
            <td><asp:TextBox ID="tbFltName" runat="server" /></td>
            <td><asp:DropDownList ID="ddFltISO" runat="server" DataSourceID="xdsISO" DataValueField="ISO" DataTextField="ISO" /></td>
            <td><asp:TextBox ID="tbFltPartner" runat="server" /></td>
            <td><asp:DropDownList ID="ddFltCategory" runat="server" DataSourceID="xdsCategories" DataValueField="Category" DataTextField="Description" /></td>
            <td><asp:TextBox ID="tbFltCustomer" runat="server" /></td>
            <td><asp:TextBox ID="tbFltSubCustomer" runat="server" /></td>
        </tr>
        <tr><th id="thDisabled" runat="server">Disabled</th><th>Demo</th><th>Embedded</th><th>Hosting</th><th>SaaS</th><th>Rental</th><th>Product</th></tr>
        <tr>
            <td id="tcDisabled" runat="server">
                <asp:DropDownList ID="ddFltDisabled" runat="server"><asp:ListItem Value="" /><asp:ListItem Value="Checked" Text="Yes" /><asp:ListItem Value="Unchecked" Text="No" /></asp:DropDownList>
            </td>
            <td><asp:DropDownList ID="ddFltDemo" runat="server"><asp:ListItem Value="" /><asp:ListItem Value="Checked" Text="Yes" /><asp:ListItem Value="Unchecked" Text="No" /></asp:DropDownList></td>
            <td><asp:DropDownList ID="ddFltEmbedded" runat="server"><asp:ListItem Value="" /><asp:ListItem Value="Checked" Text="Yes" /><asp:ListItem Value="Unchecked" Text="No" /></asp:DropDownList></td>
            <td><asp:DropDownList ID="ddFltHosting" runat="server"><asp:ListItem Value="" /><asp:ListItem Value="Checked" Text="Yes" /><asp:ListItem Value="Unchecked" Text="No" /></asp:DropDownList></td>
            <td><asp:DropDownList ID="ddFltSaaS" runat="server"><asp:ListItem Value="" /><asp:ListItem Value="Checked" Text="Yes" /><asp:ListItem Value="Unchecked" Text="No" /></asp:DropDownList></td>
            <td><asp:DropDownList ID="ddFltRental" runat="server"><asp:ListItem Value="" /><asp:ListItem Value="Checked" Text="Yes" /><asp:ListItem Value="Unchecked" Text="No" /></asp:DropDownList></td>
            <td><asp:DropDownList ID="ddFltProduct" runat="server" DataSourceID="xdsProducts" DataValueField="Product" DataTextField="Description" /></td>
        </tr>
        <tr><th>Release</th><th>Database</th><th>Item</th><th>B code</th></tr>
        <tr>
            <td><asp:DropDownList ID="ddFltRelease" runat="server" DataSourceID="xdsReleases" DataValueField="Release" DataTextField="Release" /></td>
            <td><asp:DropDownList ID="ddFltDatabase" runat="server" DataSourceID="xdsDatabases" DataValueField="Database" DataTextField="Description" /></td>
            <td><asp:TextBox ID="tbFltItemCode" runat="server" /></td>
            <td><asp:TextBox ID="tbFltCodeB" runat="server" /></td>
        </tr>
    </table>
    <p>
        <asp:Button ID="btFltSearch" runat="server" Text="Search" OnClick="btFltSearch_Click" />
        <asp:Button ID="btFltClear" runat="server" Text="Clear" OnClick="btFltClear_Click" />
        <asp:Button ID="btFltShowPDF" runat="server" Text="PDF" OnClick="btFltShowPDF_Click" />
        <asp:Button ID="btFltShowXLS" runat="server" Text="Excel" OnClick="btFltShowXLS_Click" />
        <asp:Button ID="btNewLicence" runat="server" Text="New licence" OnClick="btNewLicence_Click" />
    </p>
    <asp:Label ID="lbNoFilters" runat="server" Visible="false" Text="Set at least one filter to list the licences." />
    <asp:Label ID="lbNoFiltersPartner" runat="server" Visible="false" Text="Set at least one filter besides your partner to list your licences." />
    <asp:Panel ID="pnLicences" runat="server">
        <asp:GridView ID="gvLicences" runat="server" DataSourceID="xdsLicences" AutoGenerateColumns="false" AllowPaging="true"
            OnPageIndexChanging="gvLicences_PageIndexChanging" OnRowCommand="gvLicences_RowCommand">
            <Columns>
                <asp:ButtonField CommandName="ShowLicence" DataTextField="Code" HeaderText="Licence" />
                <asp:BoundField DataField="Sub" HeaderText="Sub" />
                <asp:BoundField DataField="Name" HeaderText="Name" />
                <asp:BoundField DataField="ISO" HeaderText="ISO" />
                <asp:BoundField DataField="Partner" HeaderText="Partner" />
                <asp:BoundField DataField="Category" HeaderText="Category" />
                <asp:BoundField DataField="Customer" HeaderText="Customer" />
                <asp:BoundField DataField="SubCustomer" HeaderText="Sub-customer" />
                <asp:BoundField DataField="Product" HeaderText="Product" />
                <asp:BoundField DataField="Rel" HeaderText="Release" />
                <asp:BoundField DataField="Database" HeaderText="Database" />
                <asp:BoundField DataField="Disabled" HeaderText="Disabled" />
                <asp:ButtonField CommandName="ShowOrders" Text="Orders" />
            </Columns>
        </asp:GridView>
    </asp:Panel>
</asp:Content>
