<%@ Page Language="C#" AutoEventWireup="false" Inherits="CmsSite.PageView" %>
