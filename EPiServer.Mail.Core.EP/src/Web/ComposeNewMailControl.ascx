<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.Mail.Core.EP.Web.ComposeNewMailControl" %>
<%@ Register TagPrefix="mail" Namespace="EPiServer.Mail.Core.Web" Assembly="EPiServer.Mail.Core" %>
<script type="text/javascript">
    function insertAtCursor(field, value) {
        if (field.selectionStart || field.selectionStart === 0) {
            var start = field.selectionStart;
            field.value = field.value.substring(0, start) + value + field.value.substring(field.selectionEnd);
            field.selectionStart = field.selectionEnd = start + value.length;
        } else {
            field.value += value;
        }
        field.focus();
    }
</script>
<asp:PlaceHolder ID="phScriptManager" runat="server" />
<asp:UpdatePanel ID="updatePanel" runat="server" OnInit="updatePanelOnInit">
    <ContentTemplate>
        <asp:PlaceHolder ID="panelActivationInformation" runat="server" Visible="false">
            <p class="activation"><asp:Label ID="labelActivationInformation" runat="server" />
                <asp:LinkButton ID="linkButtonResetActivation" runat="server" Text="Reset activation" OnClick="LinkButtonResetActivation_Click" CausesValidation="false" /></p>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="placeHolderSendMessage" runat="server">
            <fieldset>
                <legend>Recipients</legend>
                <p>Source <asp:DropDownList ID="dropDownListSources" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListSources_SelectedIndexChanged" />
                    <asp:RequiredFieldValidator ID="validatorSource" runat="server" ControlToValidate="dropDownListSources" ValidationGroup="send" ErrorMessage="Pick a source." Display="Dynamic" /></p>
                <p>Site <asp:DropDownList ID="dropDownListSite" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListSite_SelectedIndexChanged" />
                    <asp:RequiredFieldValidator ID="validatorSite" runat="server" ControlToValidate="dropDownListSite" ValidationGroup="send" ErrorMessage="Pick a site." Display="Dynamic" /></p>
                <p>Recipient list <asp:DropDownList ID="dropDownListRecipients" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListRecipients_SelectedIndexChanged" />
                    <asp:RequiredFieldValidator ID="validatorRecipient" runat="server" ControlToValidate="dropDownListRecipients" ValidationGroup="send" ErrorMessage="Pick a recipient list." Display="Dynamic" /></p>
                <p>Category <asp:DropDownList ID="dropDownListCategories" runat="server" OnSelectedIndexChanged="DropDownListCategories_SelectedIndexChanged" />
                    <asp:RequiredFieldValidator ID="validatorCategory" runat="server" ControlToValidate="dropDownListCategories" ValidationGroup="send" ErrorMessage="Pick a category." Display="Dynamic" />
                    <asp:TextBox ID="textBoxCategory" runat="server" /> <asp:Button ID="buttonAddCategory" runat="server" OnClick="ButtonAddCategory_Click" CausesValidation="false" /></p>
            </fieldset>
            <fieldset>
                <legend>Header</legend>
                <p>Sender name <asp:TextBox ID="textBoxSenderName" runat="server" />
                    <asp:RequiredFieldValidator ID="validatorSenderName" runat="server" ControlToValidate="textBoxSenderName" ValidationGroup="send" ErrorMessage="Give the sender's name." Display="Dynamic" /></p>
                <p>Sender address <asp:TextBox ID="textBoxSenderAddress" runat="server" />
                    <asp:RequiredFieldValidator ID="validatorSenderAddress" runat="server" ControlToValidate="textBoxSenderAddress" ValidationGroup="send" ErrorMessage="Give the sender's address." Display="Dynamic" /></p>
                <p>Subject <asp:TextBox ID="textBoxSubject" runat="server" />
                    <asp:RequiredFieldValidator ID="validatorSubject" runat="server" ControlToValidate="textBoxSubject" ValidationGroup="send" ErrorMessage="Give the subject." Display="Dynamic" />
                    <asp:DropDownList ID="dropDownListSubjectAttributes" runat="server" onchange="insertAtCursor(document.getElementById(this.id.replace('dropDownListSubjectAttributes', 'textBoxSubject')), this.value); this.value = '';" /></p>
            </fieldset>
            <fieldset>
                <legend>Text</legend>
                <p><asp:TextBox ID="textBoxTextSource" runat="server" TextMode="MultiLine" Rows="8" Columns="60" /></p>
                <p><asp:DropDownList ID="dropDownListAttributes" runat="server" /></p>
            </fieldset>
            <fieldset>
                <legend>Advanced settings</legend>
                <p><asp:CheckBox ID="checkBoxSpamFilterOptimize" runat="server" Text="Optimize for spam filters" /></p>
                <p><asp:CheckBox ID="checkBoxAddParametersToRedirectedLinks" runat="server" Text="Add parameters to redirected links" /></p>
                <p><asp:CheckBox ID="checkBoxRemoveScriptTags" runat="server" Text="Remove scripts, objects and forms" /></p>
            </fieldset>
            <fieldset>
                <legend>Preview</legend>
                <asp:HiddenField ID="hiddenFieldHTML" runat="server" />
                <asp:HiddenField ID="hiddenFieldText" runat="server" />
                <p><input type="button" value="HTML preview" onclick="openHtmlPreviewWindow();" />
                    <input type="button" value="Text preview" onclick="document.getElementById('<%= hiddenFieldText.ClientID %>').value = document.getElementById('<%= textBoxTextSource.ClientID %>').value; openTextPreviewWindow();" /></p>
                <p>Send a test copy to <asp:TextBox ID="textBoxPreviewMailToEmail" runat="server" />
                    <asp:RequiredFieldValidator ID="textBoxPreviewMailToEmailValidator" runat="server" ControlToValidate="textBoxPreviewMailToEmail" ValidationGroup="preview" ErrorMessage="Give an address." Display="Dynamic" />
                    <span id="spanSendPreviewButton" runat="server"><asp:Button ID="buttonSendPreview" runat="server" Text="Send test copy" ValidationGroup="preview" OnClick="ButtonSendPreview_Click" /></span></p>
                <p><asp:Label ID="labelSendPreviewStatus" runat="server" Visible="false" CssClass="status" /></p>
            </fieldset>
            <fieldset>
                <legend>Send</legend>
                <p><asp:RadioButton ID="radioButtonSendNow" runat="server" GroupName="sendOptions" Text="Send now" AutoPostBack="true" OnCheckedChanged="RadioButtonListSendOptions_CheckedChanged" />
                    <asp:RadioButton ID="radioButtonScheduleSend" runat="server" GroupName="sendOptions" Text="Send at" AutoPostBack="true" OnCheckedChanged="RadioButtonListSendOptions_CheckedChanged" />
                    <mail:DateTimePicker ID="dateTimePickerSchedule" runat="server" Visible="false" /></p>
                <p><asp:Button ID="buttonRequestRestrictionInfo" runat="server" Text="Sending limits" OnClick="ButtonRequestRestrictionInfo_Click" CausesValidation="false" />
                    <span id="spanRestrictionInfo" style="display: none;"></span><asp:Literal ID="DummyLiteral" runat="server" /></p>
                <p><span id="spanSendButton" runat="server"><asp:Button ID="buttonSend" runat="server" Text="Send" ValidationGroup="send" OnClick="ButtonSend_Click" /></span></p>
                <p><asp:Label ID="labelOnSendMessageStatus" runat="server" Visible="false" CssClass="status" /></p>
            </fieldset>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="placeHolderReciept" runat="server" Visible="false">
            <p class="receipt"><asp:Label ID="labelSentMessageStatus" runat="server" /></p>
            <p><asp:LinkButton ID="linkButtonMessageHistory" runat="server" Text="Message history" OnClick="GoToMessageHistory_Click" CausesValidation="false" /></p>
        </asp:PlaceHolder>
    </ContentTemplate>
</asp:UpdatePanel>
