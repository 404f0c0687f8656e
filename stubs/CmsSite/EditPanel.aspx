<%@ Page Language="C#" AutoEventWireup="false" ValidateRequest="false" Inherits="CmsSite.EditPanel" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Edit panel</title></head>
<body>
    <form id="form" runat="server">
        <h1>Edit: <asp:Literal ID="literalPageName" runat="server" /></h1>
        <EPiServerUI:TabStrip ID="actionTab" runat="server" TargetID="panelPlugIns" />
        <asp:Panel ID="panelPlugIns" runat="server" />
    </form>
</body>
</html>
