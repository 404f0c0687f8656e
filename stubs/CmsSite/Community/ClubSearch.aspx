<%@ Page Language="C#" AutoEventWireup="true" Inherits="CmsSite.Community.ClubSearch" %>
<%@ Register TagPrefix="mail" TagName="SaveSearch" Src="~/DalviNex/EPiServerMailTalriLioClubSearchSource.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Club search</title></head>
<body>
    <form id="form" runat="server">
        <p>Club name <asp:TextBox ID="textBoxName" runat="server" />
            <asp:Button ID="buttonSearch" runat="server" Text="Search" OnClick="buttonSearch_Click" CausesValidation="false" /></p>
        <p>Found: <asp:Literal ID="literalResult" runat="server" /></p>
        <asp:Panel ID="panelSave" runat="server" Visible="false"><mail:SaveSearch ID="saveExtension" runat="server" /></asp:Panel>
    </form>
</body>
</html>
