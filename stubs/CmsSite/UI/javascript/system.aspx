<%@ Page Language="C#" ContentType="text/javascript" %>
// The CMS's edit-mode settings script (a stand-in): nothing to set here.
