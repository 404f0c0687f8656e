<%@ Page Language="C#" AutoEventWireup="false" Inherits="CmsSite.EPiServerMail.Mailing" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>New mailing</title></head>
<body>
    <form id="form" runat="server">
        <p>Recipient list <asp:DropDownList ID="dropDownListRecipients" runat="server" /></p>
        <p>Subject <asp:TextBox ID="textBoxSubject" runat="server" /></p>
        <asp:PlaceHolder ID="placeHolderSource" runat="server" />
        <p><asp:Button ID="buttonSend" runat="server" Text="Send" OnClick="buttonSend_Click" /> <asp:Label ID="labelStatus" runat="server" /></p>
    </form>
</body>
</html>
