<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.Mail.Sources.DalviNex.Web.EPiServerMailDalviNexSource" %>
<fieldset>
    <asp:Label AssociatedControlID="textBoxSaveName" runat="server" Text="List name" />
    <asp:TextBox ID="textBoxSaveName" runat="server" />
    <asp:RequiredFieldValidator ID="validatorName" runat="server" ControlToValidate="textBoxSaveName" ErrorMessage="Give the list a name." Display="Dynamic" />
    <asp:DropDownList ID="dropDownSite" runat="server" AutoPostBack="true" />
    <asp:RadioButtonList ID="radioListSearchSaveOptions" runat="server" />
    <asp:Button ID="buttonSaveList" runat="server" OnClick="buttonSaveList_Click" />
    <asp:Panel ID="panelMessage" runat="server"><asp:Label ID="labelMessage" runat="server" /></asp:Panel>
    <asp:Panel ID="panelErrorMessage" runat="server"><asp:Label ID="labelErrorMessage" runat="server" /></asp:Panel>
</fieldset>
