<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.Mail.Core.EP.Web.CMSContentSourceMailListControl" %>
<asp:Repeater ID="repeaterSentMails" runat="server">
    <HeaderTemplate><table class="sentMails"><tr><th>Subject</th><th>Created</th><th>Scheduled</th><th>Recipients</th><th>Opened</th><th>Link clicks</th></tr></HeaderTemplate>
    <ItemTemplate>
        <tr>
            <td><%# Server.HtmlEncode((string)Eval("Subject")) %></td>
            <td title="<%# FormatDateTime((DateTime)Eval("CreateDate")) %>"><%# FormatDateTimeShort((DateTime)Eval("CreateDate")) %></td>
            <td><%# GetScheduleImage(Eval("ScheduledTime")) %></td>
            <td><%# Eval("NumOfRecipients") %></td>
            <td><%# Eval("NumOfOpened") %></td>
            <td><%# Eval("NumOfClicks") %></td>
        </tr>
    </ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
</asp:Repeater>
