<%@ Page Language="C#" AutoEventWireup="true" Inherits="CmsSite.Community.MemberSearch" %>
<%@ Register TagPrefix="mail" TagName="SaveSearch" Src="~/DalviNex/EPiServerMailDalviNexSource.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Member search</title></head>
<body>
    <form id="form" runat="server">
        <p>Attribute <asp:TextBox ID="textBoxAttribute" runat="server" /> value <asp:TextBox ID="textBoxValue" runat="server" />
            <asp:Button ID="buttonSearch" runat="server" Text="Search" OnClick="buttonSearch_Click" CausesValidation="false" /></p>
        <p>Found: <asp:Literal ID="literalResult" runat="server" /></p>
        <asp:Panel ID="panelSave" runat="server" Visible="false"><mail:SaveSearch ID="saveExtension" runat="server" /></asp:Panel>
    </form>
</body>
</html>
