<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.Mail.Core.EP.Web.CMSContentSourceTrendsControl" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Charting" Assembly="ComponentArt.Charting" %>
<%@ Register TagPrefix="mail" TagName="MailList" Src="CMSContentSourceMailListControl.ascx" %>
<p><asp:DropDownList ID="dropDownListTrendMode" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListTrendMode_OnSelectedIndexChanged" /></p>
<asp:PlaceHolder ID="chartHolder" runat="server" Visible="false">
    <ComponentArt:WebChart ID="chartTrends" runat="server" />
</asp:PlaceHolder>
<mail:MailList ID="mailListControl" runat="server" />
