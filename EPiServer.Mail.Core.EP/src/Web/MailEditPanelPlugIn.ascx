<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.Mail.Core.EP.Web.MailEditPanelPlugIn" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<%@ Register TagPrefix="mail" TagName="MailList" Src="CMSContentSourceMailListControl.ascx" %>
<%@ Register TagPrefix="mail" TagName="Trends" Src="CMSContentSourceTrendsControl.ascx" %>
<%@ Register TagPrefix="mail" TagName="Compose" Src="ComposeNewMailControl.ascx" %>
<EPiServerUI:TabStrip ID="mailActionTab" runat="server" TargetID="mailTabView">
    <EPiServerUI:Tab ID="sentMailTab" runat="server" Text='<%# EPiServer.Common.Globalization.GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.CMSContentSource.tabSentMail") %>' />
    <EPiServerUI:Tab ID="trendsTab" runat="server" Text='<%# EPiServer.Common.Globalization.GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.CMSContentSource.tabTrends") %>' />
    <EPiServerUI:Tab ID="composeNewMailTab" runat="server" Text='<%# EPiServer.Common.Globalization.GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.CMSContentSource.tabComposeNewMail") %>' />
</EPiServerUI:TabStrip>
<asp:Panel ID="mailTabView" runat="server">
    <asp:Panel ID="sentMailPanel" runat="server"><mail:MailList ID="cmsContentSourceMailListControl" runat="server" /></asp:Panel>
    <asp:Panel ID="trendsPanel" runat="server"><mail:Trends ID="cmsContentSourceTrendsControl" runat="server" /></asp:Panel>
    <asp:Panel ID="composeNewMailPanel" runat="server"><mail:Compose ID="composeNewMailControl" runat="server" /></asp:Panel>
</asp:Panel>
