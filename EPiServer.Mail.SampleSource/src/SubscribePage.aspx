<%@ Page Language="C#" AutoEventWireup="false" Inherits="EPiServer.Mail.SampleSource.SubscribePage" %>
<%@ Register TagPrefix="mail" TagName="Subscribe" Src="SubscribeControl.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Subscribe</title></head>
<body>
    <form id="form" runat="server">
        <mail:Subscribe ID="subscribeControl" runat="server" />
    </form>
</body>
</html>
