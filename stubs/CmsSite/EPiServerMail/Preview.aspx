<%@ Page Language="C#" %>
<%-- The mail core's preview window (a stand-in): shows the content of the opener's field ?a=<field ID>. --%>
<!DOCTYPE html>
<html>
<head><title>Preview</title></head>
<body>
    <script type="text/javascript">
        var field = window.opener && window.opener.document.getElementById(new URLSearchParams(location.search).get('a'));
        document.open();
        document.write(field ? field.value : '');
        document.close();
    </script>
</body>
</html>
