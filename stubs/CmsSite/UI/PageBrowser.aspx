<%@ Page Language="C#" AutoEventWireup="false" Inherits="CmsSite.UI.PageBrowser" %>
<!DOCTYPE html>
<html>
<head><title>Pick a page</title></head>
<body>
    <script type="text/javascript">
        function pick(id, name) {
            var query = new URLSearchParams(location.search);
            window.opener.document.getElementById(query.get('idField')).value = id;
            window.opener.document.getElementById(query.get('nameField')).value = name;
            window.close();
        }
    </script>
    <asp:Literal ID="literalTree" runat="server" />
</body>
</html>
