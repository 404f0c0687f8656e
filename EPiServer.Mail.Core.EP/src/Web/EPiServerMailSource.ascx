<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.Mail.Core.EP.Web.EPiServerMailSource" %>
<p>Page <asp:TextBox ID="textBoxPageName" runat="server" />
    <input type="hidden" id="hiddenPageUrl" runat="server" />
    <input type="button" value="Pick page" onclick="pickPage('<%= hiddenPageUrl.ClientID %>', '<%= textBoxPageName.ClientID %>');" />
    <asp:CustomValidator ID="validatorPage" runat="server" ErrorMessage="The picked page can't be read." Display="Dynamic" /></p>
