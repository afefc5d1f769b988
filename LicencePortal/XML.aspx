<%@ Page Language="C#" Inherits="XML" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <title>Licence file</title>
</head>
<body>
    <form id="fmXML" runat="server">
        <asp:ScriptManager ID="smXML" runat="server" />
        <asp:UpdatePanel ID="upXML" runat="server">
            <ContentTemplate>
                <asp:Timer ID="tmReload" runat="server" Interval="3000" OnTick="tmReload_OnTick" />
                <asp:Label ID="lbWaitXML" runat="server" Text="Please wait: the licence file is being prepared." />
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
