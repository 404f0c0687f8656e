<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.Mail.SampleSource.SubscribeControl" %>
<asp:Panel ID="panelSubscribe" runat="server">
    <h2 id="panelTitle" runat="server">Subscribe to our newsletters</h2>
    <p><asp:Label AssociatedControlID="textBoxGivenName" runat="server" Text="Given name" /> <asp:TextBox ID="textBoxGivenName" runat="server" /></p>
    <p><asp:Label AssociatedControlID="textBoxSurname" runat="server" Text="Surname" /> <asp:TextBox ID="textBoxSurname" runat="server" /></p>
    <p><asp:Label AssociatedControlID="textBoxEmail" runat="server" Text="E-mail" /> <asp:TextBox ID="textBoxEmail" runat="server" /></p>
    <asp:CheckBoxList ID="cblMailingLists" runat="server" />
    <p>
        <asp:Button ID="buttonSubscribe" runat="server" Text="Subscribe" />
        <asp:Button ID="buttonUnsubscribe" runat="server" Text="Unsubscribe" Visible="false" />
    </p>
</asp:Panel>
<asp:Panel ID="panelThanks" runat="server" Visible="false">
    <asp:Literal ID="litSubscriptions" runat="server" />
</asp:Panel>
