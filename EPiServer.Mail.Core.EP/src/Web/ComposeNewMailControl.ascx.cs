/*
 * Composes a mailing from the current CMS page and sends it to a recipient container, or sends a
 * test copy to one address. Page_Init checks access on every request and registers the preview
 * popup scripts. On the first request only, it fills the activation notice, the source, site,
 * container and category lists, and the defaults. Selection handlers rebind the dependent lists.
 * Pre-render fetches the page's HTML into a hidden field for the preview popups. The send handlers
 * call BuildMessage, which fetches the HTML again and cleans it, then SendMessage. The fields
 * m_message and sendMessageStatus carry their results between these calls within one request.
 */
namespace EPiServer.Mail.Core.EP.Web
{
    using System;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.Compilation;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using EPiServer.Common;
    using EPiServer.Common.Cache;
    using EPiServer.Common.Categories;
    using EPiServer.Common.Globalization;
    using EPiServer.DataAbstraction;
    using EPiServer.Mail.Core;
    using EPiServer.Mail.Core.Managers.UtilityManager;
    using EPiServer.Mail.Core.Sources;
    using EPiServer.Mail.Core.Site;
    using EPiServer.Mail.Core.Web;
    using EPiServer.Mail.Core.Web.Administration;
    using EPiServer.UI.WebControls;

    public class ComposeNewMailControl : UserControlBase
    {
        /// <summary>
        /// Three-letter ISO language name of the thread culture current when the control instance
        /// is constructed.
        /// </summary>
        private readonly string m_cultureabb = System.Globalization.CultureInfo.CurrentCulture.ThreeLetterISOLanguageName;
        /// <summary>
        /// Holds the message from BuildMessage, then the value SendMessage returns; null means the
        /// build or the send failed, and MessageSent reads it afterwards.
        /// </summary>
        Message m_message;
        /// <summary>
        /// Collects warning and error text during one request; SendMessage overwrites it with an
        /// exception message, and ButtonSend_Click shows it only when it is non-empty.
        /// </summary>
        string sendMessageStatus = string.Empty;

        int m_remainingOrderMails;
        int m_allowedOrderMails;
        int m_remainingRecipients;
        int m_allowedRecipients;

        protected PlaceHolder phScriptManager;
        protected UpdatePanel updatePanel;
        protected PlaceHolder panelActivationInformation;
        protected Label labelActivationInformation;
        protected LinkButton linkButtonResetActivation;

        protected PlaceHolder placeHolderSendMessage;

        protected DropDownList dropDownListSources;
        protected RequiredFieldValidator validatorSource;
        protected DropDownList dropDownListSite;
        protected RequiredFieldValidator validatorSite;
        protected DropDownList dropDownListRecipients;
        protected RequiredFieldValidator validatorRecipient;
        protected DropDownList dropDownListCategories;
        protected RequiredFieldValidator validatorCategory;
        protected TextBox textBoxCategory;
        protected Button buttonAddCategory;

        protected TextBox textBoxSenderName;
        protected RequiredFieldValidator validatorSenderName;
        protected TextBox textBoxSenderAddress;
        protected RequiredFieldValidator validatorSenderAddress;

        protected TextBox textBoxSubject;
        protected RequiredFieldValidator validatorSubject;
        protected DropDownList dropDownListSubjectAttributes;

        protected TextBox textBoxTextSource;
        protected DropDownList dropDownListAttributes;

        protected CheckBox checkBoxSpamFilterOptimize;
        protected CheckBox checkBoxAddParametersToRedirectedLinks;
        protected CheckBox checkBoxRemoveScriptTags;

        protected HiddenField hiddenFieldHTML;
        protected HiddenField hiddenFieldText;

        protected Label labelSendPreviewStatus;
        protected TextBox textBoxPreviewMailToEmail;
        protected RequiredFieldValidator textBoxPreviewMailToEmailValidator;
        protected HtmlGenericControl spanSendPreviewButton;
        protected Button buttonSendPreview;

        protected Label labelOnSendMessageStatus;

        protected Literal DummyLiteral;
        protected RadioButton radioButtonSendNow;
        protected RadioButton radioButtonScheduleSend;
        /// <summary>
        /// Declared as a plain UserControl but always cast to DateTimePicker; its Visible flag
        /// doubles as the "scheduled send" switch for RestrictionDateTime and ButtonSend_Click.
        /// </summary>
        protected UserControl dateTimePickerSchedule;
        protected Button buttonRequestRestrictionInfo;

        protected HtmlGenericControl spanSendButton;
        protected Button buttonSend;

        protected PlaceHolder placeHolderReciept;
        protected Label labelSentMessageStatus;

        protected int RemainingRecipients
        {
            get { return m_remainingRecipients; }
        }

        protected int AllowedRecipients
        {
            get { return m_allowedRecipients; }
        }

        protected int RemainingOrderMails
        {
            get { return m_remainingOrderMails; }
        }

        protected int AllowedOrderMails
        {
            get { return m_allowedOrderMails; }
        }

        /// <summary>
        /// The moment the restriction query asks about: the scheduled date when one is shown and
        /// still in the future, otherwise the current time.
        /// </summary>
        protected DateTime RestrictionDateTime
        {
            get
            {
                // A visible picker with a date already in the past also falls back to
                // DateTime.Now, so the query never asks about a past moment.
                if (dateTimePickerSchedule.Visible && ((EPiServer.Mail.Core.Web.DateTimePicker)dateTimePickerSchedule).SelectedDate > DateTime.Now)
                    return ((EPiServer.Mail.Core.Web.DateTimePicker)dateTimePickerSchedule).SelectedDate;
                else
                    return DateTime.Now;
            }
        }

        protected string BrokerName
        {
            // Turns a missing broker name into an empty string so it can go straight into the
            // restrictions query string.
            get { return EPiServerMailModule.Settings.BrokerName == null ? string.Empty : EPiServerMailModule.Settings.BrokerName; }
        }

        protected string EncryptedUTCSendDate
        {
            // Converts the restriction time to UTC, formats it with the universal sortable "u"
            // pattern, encrypts the UTF-8 bytes and returns Base64. Base64 can contain '+', '/'
            // and '=', so the caller URL-encodes it. This needs a CryptoService, which is why
            // InitializeSendSection disables the restriction button when none is configured.
            get { return Convert.ToBase64String(EPiServerMailModule.Settings.CryptoService.Encrypt(Encoding.UTF8.GetBytes(this.RestrictionDateTime.ToUniversalTime().ToString("u")), false)); }
        }

        /// <summary>
        /// Runs on every request, postbacks included, so access is checked before any handler acts
        /// and the popup scripts are always registered.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            CheckAccess();
            InjectOpenWindowScript();

            // Lists and defaults are filled only on the first request; postbacks keep what the
            // previous response rendered, together with the user's selections.
            if (!IsPostBack)
            {
                InitializeActivationControls();
                InitializeRecipientsSection();
                InitializeHeaderSection();
                InitializeAdvancedSettingsSection();
                InitializeSendSection();
            }

            // Set on every request because it needs the text box's ClientID; the client script
            // inserts the chosen attribute at the cursor through insertAtCursor, then resets the
            // list to its blank first item.
            dropDownListAttributes.Attributes["onchange"] = "var textBox = document.getElementById('" + textBoxTextSource.ClientID + "'); insertAtCursor(textBox, this.value); this.value = '';";
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Binds the control tree once on the first load; skipping it on postbacks keeps
                // rebinding from wiping the user's selections.
                DataBind();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Runs after the click handlers, so the status labels they set already exist when
            // InitializePreviewSection decides what stays visible; the page HTML is therefore
            // fetched on every request.
            base.OnPreRender(e);

            InitializePreviewSection();
        }

        /// <summary>
        /// The update panel needs a ScriptManager; if the hosting page has none, one is added with
        /// a 600-second async postback timeout, long enough for slow sends.
        /// </summary>
        protected void updatePanelOnInit(object sender, EventArgs e)
        {
            // Use the current page manager if there is one.
            if((ScriptManager.GetCurrent(Page) == null))
            {
                // Generate a script manager.
                phScriptManager.Controls.Add(new ScriptManager() {AsyncPostBackTimeout=600});
            }
        }
        
        /// <summary>
        /// The notice is changed only when no broker address is set or a temporary configuration is
        /// in use; otherwise the panel keeps its markup visibility.
        /// </summary>
        private void InitializeActivationControls()
        {
            // The reset link starts hidden and is shown only in the Pending branch.
            if (String.IsNullOrEmpty(EPiServerMailModule.Settings.BrokerAddress) || EPiServerMailModule.Settings.UsingTemporaryConfiguration)
            {
                panelActivationInformation.Visible = true;
                linkButtonResetActivation.Visible = false;

                if (EPiServerMailHandler.AccountActivationStatus == ActivationStatus.NotRequested)
                {
                    // The translated text takes {0} and {1} as the opening and closing anchor tags
                    // that wrap the link to the activation control.
                    labelActivationInformation.Text = string.Format(
                        GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelActivationInformationNotRequested"), 
                        "<a href=\"" + ResolveUrl("~/EPiServerMail/ControlWrapper.aspx?control=~/EPiServerMail/ActivateAccount.ascx") + "\">",
                        "</a>");
                }
                else if (EPiServerMailHandler.AccountActivationStatus == ActivationStatus.Pending)
                {
                    labelActivationInformation.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelActivationInformationPending");
                    linkButtonResetActivation.Visible = true;
                }
                else if (EPiServerMailHandler.AccountActivationStatus == ActivationStatus.Accepted && EPiServerMailModule.Settings.UsingTemporaryConfiguration)
                {
                    labelActivationInformation.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelActivationInformationGranted");
                }
                else if (EPiServerMailHandler.AccountActivationStatus == ActivationStatus.Accepted)
                {
                    labelActivationInformation.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelActivationInformationGranted");
                }
                else if (EPiServerMailHandler.AccountActivationStatus == ActivationStatus.Failed)
                {
                    labelActivationInformation.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelActivationInformationDenied");
                }
            }
        }

        /// <summary>
        /// Initilization of the 'recipients' section.
        /// </summary>
        private void InitializeRecipientsSection()
        {
            // List values are source IDs as strings; later code turns them back into Guids with
            // new Guid(...), so this binding must keep the ID field.
            dropDownListSources.DataTextField = "Name";
            dropDownListSources.DataValueField = "ID";
            dropDownListSources.DataSource = EPiServerMailModule.Sources;
            dropDownListSources.DataBind();

            // Outside SaaS mode, the first and default entry is a global site with value "-1",
            // which later code passes as -1 to SiteHandler.GetSite.
            if (!EPiServerMailModule.Settings.SaaSMode)
                dropDownListSite.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_globalSite"), "-1"));

            foreach (Site s in SiteHandler.Instance.GetSiteList())
            {
                // Only sites where the current user has Create rights are offered.
                if (SiteHandler.Instance.GetTotalUserSiteAccessRights(EPiServer.Common.Settings.DefaultSecurity.CurrentUser, s).Create)
                    dropDownListSite.Items.Add(new ListItem(s.Name, s.ID.ToString()));
            }

            buttonAddCategory.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail.ComposeNewMailControl.AddCategoryButton");
            // Order matters: BindRecipientContainers reads the selected source and site filled
            // above, FillSubjectAttributes reads the container it just bound, and BindCategoryList
            // reads the site.
            BindRecipientContainers();
            FillSubjectAttributes();
            BindCategoryList();
        }

        /// <summary>
        /// Initilization of the 'header' section.
        /// </summary>
        private void InitializeHeaderSection()
        {
            textBoxSenderAddress.Text = EPiServerMailModule.Settings.DefaultFromAddress;
            textBoxSenderName.Text = EPiServerMailModule.Settings.DefaultFromName;
        }

        /// <summary>
        /// Initilization of the 'advanced settings' section.
        /// </summary>
        private void InitializeAdvancedSettingsSection()
        {
            // Defaults for a new mailing: no spam-filter optimisation, no extra link parameters,
            // and script and active-content stripping switched on.
            checkBoxSpamFilterOptimize.Checked = false;
            checkBoxAddParametersToRedirectedLinks.Checked = false;
            checkBoxRemoveScriptTags.Checked = true;
        }

        /// <summary>
        /// Initilization of the 'preview' section.
        /// </summary>
        private void InitializePreviewSection()
        {
            // HiddenField.Value turns a null into an empty string, so a failed fetch lands in the
            // same branch as a page that is missing or pending publish.
            hiddenFieldHTML.Value = GetPageHTML(CurrentPage.PageLink);

	        if(hiddenFieldHTML.Value == "")
	        {
		        labelOnSendMessageStatus.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelDoesntHaveHtmlContent");
		        labelSendPreviewStatus.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelDoesntHaveHtmlContent");
		        labelOnSendMessageStatus.Visible = true;
		        labelSendPreviewStatus.Visible = true;
	        }
	        else
	        {
		        // Only the no-HTML warning is cleared; a status that this request's send or test copy
		        // set stays visible.
		        string noHtml = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelDoesntHaveHtmlContent");
		        // The &= keeps a label visible only if it already was and its text is not the
		        // no-HTML warning. For example, a send error shown earlier in this request stays
		        // visible.
		        labelOnSendMessageStatus.Visible &= labelOnSendMessageStatus.Text != noHtml;
		        labelSendPreviewStatus.Visible &= labelSendPreviewStatus.Text != noHtml;
	        }

	 
            // While activation is not requested or pending, the test-copy button is disabled and a
            // click on its wrapper shows a translated alert.
            if (EPiServerMailHandler.AccountActivationStatus == ActivationStatus.NotRequested ||
                EPiServerMailHandler.AccountActivationStatus == ActivationStatus.Pending)
            {
                buttonSendPreview.Enabled = false;
                spanSendPreviewButton.Attributes.Add("onClick", "alert('" + GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_spanSendButtonEmailPreviewsNotPossible") + "');");
            }            
        }

        /// <summary>
        /// Initilization of the 'send' section.
        /// </summary>
        private void InitializeSendSection()
        {
            // The restriction button is shown only when a broker address is configured and enabled
            // only when a CryptoService exists, which EncryptedUTCSendDate needs.
            buttonRequestRestrictionInfo.Visible = !String.IsNullOrEmpty(EPiServerMailModule.Settings.BrokerAddress);
            buttonRequestRestrictionInfo.Enabled = EPiServerMailModule.Settings.CryptoService != null;           
            
            // Immediate sending is the default, so the schedule picker starts in whatever state
            // the markup gives it until the radio handler runs.
            radioButtonSendNow.Checked = true;
           

            // Same activation rule as the preview button: sending is blocked client-side with an
            // alert until activation is accepted or failed.
            if (EPiServerMailHandler.AccountActivationStatus == ActivationStatus.NotRequested ||
                EPiServerMailHandler.AccountActivationStatus == ActivationStatus.Pending)
            {
                buttonSend.Enabled = false;
                spanSendButton.Attributes.Add("onClick", "alert('" + GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_spanSendButtonSendingNotAllowed") + "');");
            }            
            else
            
                spanSendButton.Attributes.Add("onClick", "return confirm('" + GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_buttonSendWarning") + "');");
        }

        /// <summary>
        /// If you select to send a message now, the schedule send date time section is hidden, else it is visible.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RadioButtonListSendOptions_CheckedChanged(object sender, EventArgs e)
        {
            // Showing the picker sets it to now, so RestrictionDateTime keeps using the current
            // time until the user picks a later one.
            if (radioButtonScheduleSend.Checked)
            {
                this.dateTimePickerSchedule.Visible=true;
                ((EPiServer.Mail.Core.Web.DateTimePicker)dateTimePickerSchedule).SelectedDate = DateTime.Now;
            }
            else
            {
                this.dateTimePickerSchedule.Visible=false;
            }
        }

        /// <summary>
        /// Fires new data binding methods depending on what recipient source you select. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DropDownListSources_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A new source has different containers and attributes, so both lists are rebuilt in
            // that order, because FillSubjectAttributes reads the freshly bound container.
            BindRecipientContainers();
            FillSubjectAttributes();
        }

        /// <summary>
        /// Fires new data binding methods depending on what site you select. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DropDownListSite_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Site change also rebuilds categories, since the category tree is looked up per site.
            BindRecipientContainers();
            FillSubjectAttributes();
            BindCategoryList();
        }

        protected void DropDownListRecipients_SelectedIndexChanged(object sender, EventArgs e)
        {
            IRecipientSource source = null;
            
            if (!String.IsNullOrEmpty(dropDownListSources.SelectedValue))
                source = EPiServerMailModule.GetRecipientSource(new Guid(dropDownListSources.SelectedValue));

            if (!String.IsNullOrEmpty(dropDownListRecipients.SelectedValue))
                source.GetRecipientContainer(new Guid(dropDownListRecipients.SelectedValue));
            
            // Refills both attribute lists from the newly selected container.
            FillSubjectAttributes();
        }

        protected void DropDownListCategories_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        protected void GoToMessageHistory_Click(object sender, EventArgs e)
        {
            // Redirects to the edit panel with the action tab's current tab selected.
            ReloadTab("actionTab");
        }

        protected void LinkButtonResetActivation_Click(object sender, EventArgs e)
        {
            // Resets the stored activation status, then redraws the notice and rechecks access, so
            // the link to request activation appears again.
            EPiServerMailHandler.AccountActivationStatus = ActivationStatus.NotRequested;

            InitializeActivationControls();
            CheckAccess();
        }

        /// <summary>
        /// This method executes whenever user requestst new information about their restrictions.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonRequestRestrictionInfo_Click(object sender, EventArgs e)
        {
            // Registered through ScriptManager so it also works in async update-panel postbacks.
            // The include loads a script from the broker host with the broker name and the
            // URL-encoded encrypted send date. The "b" and "a" keys plus the control's hash code
            // keep the include and the block apart.
            ScriptManager.RegisterClientScriptInclude(
                DummyLiteral, 
                GetType(),
                "b" + GetHashCode().ToString(), 
                String.Format("https://{0}/Public/Restrictions?bn={1}&d={2}",
                    EPiServerMailModule.Settings.BrokerHostName,
                    BrokerName,
                    Server.UrlEncode(EncryptedUTCSendDate)));

            // Expects the included script to define a global restrictions object in which -1 marks
            // an unlimited count. Translated texts are formatted server-side with literal
            // placeholders, which the client replaces with the live numbers. For example,
            // remainingOrderMails 3 and remainingRecipients -1 selects the order-mails text with
            // "<remainingOrderMails>" replaced by 3. The combined case formats the date with "D"
            // and "T" instead of "U", and the page must contain an element with ID
            // spanRestrictionInfo.
            ScriptManager.RegisterClientScriptBlock(
                DummyLiteral,
                GetType(), 
                "a" + GetHashCode().ToString(), 
                @"
                    if(restrictions.remainingOrderMails == -1 && restrictions.remainingRecipients == -1)
                    {
                        document.getElementById('spanRestrictionInfo').innerHTML = '" + String.Format(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelRestrictionInfoNoRestrictions"), RestrictionDateTime.ToString("U")) + @"';
                    }
                    else if(restrictions.remainingOrderMails != -1 && restrictions.remainingRecipients == -1)
                    {
                        document.getElementById('spanRestrictionInfo').innerHTML = '" + String.Format(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelRestrictionInfoOrderMails"), "<remainingOrderMails>", RestrictionDateTime.ToString("U")) + @"'.replace('<remainingOrderMails>', restrictions.remainingOrderMails);
                    }
                    else if(restrictions.remainingRecipients != -1 && restrictions.remainingOrderMails == -1)
                    {
                        document.getElementById('spanRestrictionInfo').innerHTML = '" + String.Format(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelRestrictionInfoRecipients"), "<remainingRecipients>", RestrictionDateTime.ToString("U")) + @"'.replace('<remainingRecipients>', restrictions.remainingRecipients);
                    }
                    else if(restrictions.remainingOrderMails != -1 && restrictions.remainingRecipients != -1)
                    {
                        document.getElementById('spanRestrictionInfo').innerHTML = '" + String.Format(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelRestrictionInfoRecipientsOrderMails"), "<remainingRecipients>", "<remainingOrderMails>", RestrictionDateTime.ToString("D") + " " + RestrictionDateTime.ToString("T")) + @"'.replace('<remainingOrderMails>', restrictions.remainingOrderMails).replace('<remainingRecipients>', restrictions.remainingRecipients);
                    }
                    document.getElementById('spanRestrictionInfo').style.display = 'block';
            ",
                true);
        }

        /// <summary>
        /// This method sends html and text recieved from page's text fields to the user in the email. 
        /// The user's email is in a temporary textfield named textBoxPreviewMailToEmail.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonSendPreview_Click(object sender, EventArgs e)
        {
            // The outer gate also passes when configuration is complete, so a pending or
            // not-requested status can still reach the inner check and be reported in the label.
            if(Page.IsValid)
            {
                if (EPiServerMailHandler.AccountActivationStatus == ActivationStatus.Accepted ||
                    EPiServerMailModule.Settings.IsConfigurationCompleted)
                {
                    if (EPiServerMailHandler.AccountActivationStatus == ActivationStatus.NotRequested ||
                        EPiServerMailHandler.AccountActivationStatus == ActivationStatus.Pending)
                    {
                        labelSendPreviewStatus.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_spanSendButtonEmailPreviewsNotPossible");
                        labelSendPreviewStatus.Visible = true;
                        return;
                    }
                    else
                        labelSendPreviewStatus.Visible = false;

                    // get the recipient source that was previously stored in the Source field
                    IRecipientSource s = EPiServerMailModule.GetRecipientSource(new Guid(dropDownListSources.SelectedValue));

                    // get the recipient container that was previously stored in the DataSource field
                    RecipientContainer c = s.GetRecipientContainer(new Guid(dropDownListRecipients.SelectedValue));
                    // Requires selections in both the source and the container lists, because both
                    // values are parsed as Guids before the message is built.
                    m_message = this.BuildMessage(c);

                    // A non-empty address makes SendMessage send only to that address instead of
                    // the whole container.
                    if (textBoxPreviewMailToEmail.Text != "")
                    {
                        if (m_message != null)
                        {
                            // SendMessage returns the sent message or null; on null it leaves the
                            // encoded exception text in sendMessageStatus for the error label
                            // below.
                            m_message = SendMessage();

                            if (m_message != null)
                            {
                                labelSendPreviewStatus.Text = String.Format(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelSendPreviewSuccess"), textBoxPreviewMailToEmail.Text);
                            }
                            else
                            {
                                labelSendPreviewStatus.Text = String.Format("{0}: {1}", GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_anErrorOccurred"), sendMessageStatus);
                            }

                            labelSendPreviewStatus.Visible = true;
                        }
                        else
                        {
                            // A null from BuildMessage, which happens when the page HTML could not
                            // be fetched, is reported with the same text as an empty address.
                            labelSendPreviewStatus.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelPreviewAddressNotValid");
                            labelSendPreviewStatus.Visible = true;
                        }
                    }
                    else
                    {
                        labelSendPreviewStatus.Text = GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelPreviewAddressNotValid");
                        labelSendPreviewStatus.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// When send button is pushed, this method builds the message from the draft and sends it. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonSend_Click(object sender, EventArgs e)
        {
            // Status texts accumulate in sendMessageStatus and are shown together at the end of
            // the handler.
            if (EPiServerMailHandler.AccountActivationStatus == ActivationStatus.NotRequested ||
                EPiServerMailHandler.AccountActivationStatus == ActivationStatus.Pending)
            {
                sendMessageStatus += GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_spanSendButtonSendingNotAllowed");
            }
            else if (Page.IsValid &&
                (EPiServerMailHandler.AccountActivationStatus == ActivationStatus.Accepted ||
                    EPiServerMailModule.Settings.IsConfigurationCompleted))
            {
                // Must be cleared before SendMessage, which picks a full send over a test copy
                // only when this box is empty.
                textBoxPreviewMailToEmail.Text = "";

                // A schedule date already in the past only adds a warning; the message is still
                // built and sent with that date.
                if(dateTimePickerSchedule.Visible && ((EPiServer.Mail.Core.Web.DateTimePicker)dateTimePickerSchedule).SelectedDate < DateTime.Now)
                {                      
                    sendMessageStatus += GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelScheduleWarning")+"<br />";
                }

                IRecipientSource s = EPiServerMailModule.GetRecipientSource(new Guid(dropDownListSources.SelectedValue));
                RecipientContainer c = s.GetRecipientContainer(new Guid(dropDownListRecipients.SelectedValue));
                m_message = this.BuildMessage(c);

                if (m_message != null)
                {
                    m_message = SendMessage();

                    if (m_message != null)
                    {
                        // The success text shows either the scheduled date or the container's
                        // recipient count.
                        if (radioButtonScheduleSend.Checked)
                            labelSentMessageStatus.Text = String.Format(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelSendSuccessScheduled"), ((EPiServer.Mail.Core.Web.DateTimePicker)dateTimePickerSchedule).SelectedDate);
                        else
                            labelSentMessageStatus.Text = String.Format(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelSendSuccess"), c.NumOfRecipients);

                        // Runs after m_message holds the value returned by the send, so the
                        // content source is recorded for the sent message.
                        MessageSent();

                        // Swaps the compose form for the receipt view.
                        placeHolderSendMessage.Visible = false;
                        placeHolderReciept.Visible = true;
                    }
                    else
                    {
                        // Puts the translated error prefix in front of the exception text
                        // SendMessage stored.
                        sendMessageStatus = String.Format("{0}: {1}", GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_anErrorOccurred"), sendMessageStatus);
                    }
                }
                else
                    sendMessageStatus += GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelFailure");
            }
            else
                sendMessageStatus += GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_labelFailure");

            // Shown only when something was collected; a past-schedule warning can therefore
            // appear alongside a successful send.
            if (sendMessageStatus.Length > 0)
            {
                labelOnSendMessageStatus.Visible = true;
                labelOnSendMessageStatus.Text = sendMessageStatus;
            }
        }

        private void ReloadTab(string actionTabId)
        {
            // Searches the whole page depth-first; when no tab strip with that ID exists, nothing
            // happens.
            TabStrip tabStrip = FindControl<TabStrip>(Page, actionTabId);

            if (tabStrip != null)
            {
                // Builds a relative URL that keeps the current page id from the query string and
                // adds the tab strip's own query key and selected tab.
                string targetUrl = String.Format("EditPanel.aspx?{0}={1}&{2}={3}", "id", Request.QueryString["id"], tabStrip.SelectedTabQueryString, tabStrip.SelectedTab);
                // Response.Redirect ends the current response, so no code after this runs.
                Response.Redirect(targetUrl);
            }
        }

        /// <summary>
        /// Finds controls recursively.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="control"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private T FindControl<T>(Control control, String id) where T : Control
        {
            // Pre-order, depth-first search: a node matching type T and the ID, or any ID when id
            // is null, is returned before its children are searched; null means no match.
            T foundControl = control as T;
            
            if (foundControl != null)
            {
                if(id == null || foundControl.ID.Equals(id))
                    return foundControl;
            }
            
            foreach (Control child in control.Controls)
            {
                foundControl = FindControl<T>(child, id);

                if (foundControl != null)
                    return foundControl;
            }

            return null;
        }

        private void MessageSent()
        {
            if (m_message != null)
            {
                EPiServer.Core.PageReference pr = this.CurrentPage.PageLink;

                if (pr != null)
                {
                    // Ties the sent message to the page's published version; if there is no
                    // published version, nothing is recorded.
                    PageVersion v = PageVersion.LoadPublishedVersion(pr);

                    if (v != null)
                    {
                        // The stored WorkID fixes which version of the page the mailing came from.
                        CMSContentSourceHandler.AddPageContentSource(m_message, pr.ID, v.ID.WorkID);
                    }
                }
            }
        }

        /// <summary>
        /// When the send button is pushed, this method handles message send etc.
        /// </summary> 
        /// <returns></returns>
        private Message SendMessage()
        {
            try
            {
                // The preview address decides the target: a single test recipient when filled, the
                // message's own container otherwise; both calls pass the spam-filter flag.
                if (textBoxPreviewMailToEmail.Text != "")
                    return EPiServerMailHandler.Send(m_message, textBoxPreviewMailToEmail.Text, checkBoxSpamFilterOptimize.Checked);
                else
                    return EPiServerMailHandler.Send(m_message, checkBoxSpamFilterOptimize.Checked);
            }
            catch (Exception e)
            {
                // Overwrites, rather than appends to, the status with the HTML-encoded exception
                // message, because it is rendered inside a label.
                sendMessageStatus = Server.HtmlEncode(e.Message);

                return null;
            }
        }

        private void InjectOpenWindowScript()
        {
            string openHtmlPreviewWindow;
            string openTextPreviewWindow;

            // Each script is registered once per page under a fixed key.
            if(!Page.ClientScript.IsStartupScriptRegistered(GetType(), "PopupHTMLPreviewScript"))
            {
                // The popup opens the preview page and passes the hidden field's client ID as
                // parameter a; because the field is filled at pre-render, it carries the latest
                // fetched HTML.
                openHtmlPreviewWindow =
                    "function openHtmlPreviewWindow()" + 
                    "{" + 
                    "    window.open('" + ResolveUrl("~/EPiServerMail/Preview.aspx") + "?a=" + hiddenFieldHTML.ClientID + "',null,'height=400, width=600,status=yes,resizable=yes,scrollbars=yes,toolbar=no,location=no,menubar=no'); }";
            
                Page.ClientScript.RegisterStartupScript(GetType(), "PopupHTMLPreviewScript", openHtmlPreviewWindow, true);
            }

            if (!Page.ClientScript.IsStartupScriptRegistered(GetType(), "PopupTextPreviewScript"))
            {
	            // Same as the HTML popup, but it points at the text hidden field.
	            openTextPreviewWindow =
                    "function openTextPreviewWindow()" +
                    "{" +
                    "    window.open('" + ResolveUrl("~/EPiServerMail/Preview.aspx") + "?a=" + hiddenFieldText.ClientID + "',null,'height=400, width=600,status=no,resizable= yes, scrollbars=yes,toolbar=no,location=no,menubar=no'); }";

                Page.ClientScript.RegisterStartupScript(GetType(), "PopupTextPreviewScript", openTextPreviewWindow, true);
            }     
        }

        /// <summary>
        /// This method is responsible for the recipients fields (DropDowndlistSites + DropDownListRecipients) data binding.
        /// </summary>
        private void BindRecipientContainers()
        {
            int totalMatches;
            // The site value may be "-1" (the global entry) and the source value must be a Guid
            // string; both lists need a selection before this runs.
            EPiServer.Mail.Core.Site.Site site = (EPiServer.Mail.Core.Site.Site)SiteHandler.Instance.GetSite(Convert.ToInt32(dropDownListSite.SelectedValue));
            IRecipientSource rs = EPiServerMailModule.GetRecipientSource(new Guid(dropDownListSources.SelectedValue));                           

            // Cleared first so a failed or empty result does not leave containers from the
            // previous source or site.
            dropDownListRecipients.Items.Clear();

            dropDownListRecipients.DataTextField = "Name";
            dropDownListRecipients.DataValueField = "ID";
            // Asks for page 1 with a page size of Int32.MaxValue, which returns every container in
            // one page, sorted by name ascending; the total count is not used.
            dropDownListRecipients.DataSource = rs.GetRecipientContainers(site, 1, Int32.MaxValue, out totalMatches, new RecipientContainerSortOrder(RecipientContainerSortField.Name, EPiServer.Common.Sorting.SortingDirection.Ascending));
            dropDownListRecipients.DataBind();
        }

        /// <summary>
        /// This method Binds the list for categories.
        /// </summary>
        private void BindCategoryList()
        {
            ISite site = SiteHandler.Instance.GetSite(Convert.ToInt32(dropDownListSite.SelectedValue));
            // The mail categories for a site live under the path the module computes; only the
            // direct children of that category are listed.
            ICategory siteCategory = CategoryHandler.Instance.GetCategory(EPiServerMailModule.Instance.GetCategoryPath(site));

            dropDownListCategories.Items.Clear();

            // If the site has no category root yet, the list stays empty.
            if(siteCategory != null)
            {
                foreach (ICategory category in siteCategory.Children)
                {
                    dropDownListCategories.Items.Add(
                        new ListItem(category.Name, category.ID.ToString()));
                }
            }
        }

        /// <summary>
        /// Insert a category in the category list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonAddCategory_Click(object sender, EventArgs e)
        {
            ISite site = SiteHandler.Instance.GetSite(Convert.ToInt32(dropDownListSite.SelectedValue));
            ICategory siteCategory = EPiServerMailModule.Instance.GetSiteCategory(site);
            // Looks up the category by the site path joined with the typed name; for a site path P
            // and the text "News", it looks up "P/News".
            ICategory newCategory = CategoryHandler.Instance.GetCategory(String.Format("{0}/{1}",
                EPiServerMailModule.Instance.GetCategoryPath(site), textBoxCategory.Text));

            // A new category is created under the site category only when the path lookup fails,
            // then the list is rebound so the new item is present.
            if (newCategory == null)
            {
                newCategory = CategoryHandler.Instance.AddCategory(new EPiServer.Common.Categories.Category(textBoxCategory.Text) { Parent = siteCategory });

                BindCategoryList();
            }

            // Selects the new or existing category; if it is not among the listed children,
            // IndexOf returns -1 and the selection is cleared.
            dropDownListCategories.SelectedIndex = dropDownListCategories.Items.IndexOf(
                dropDownListCategories.Items.FindByValue(newCategory.ID.ToString()));
        }

        private void FillSubjectAttributes()
        {
            // The subject list stays hidden unless a container is selected and resolved.
            dropDownListSubjectAttributes.Visible = false;

            IRecipientSource s = null;

            if (!String.IsNullOrEmpty(dropDownListSources.SelectedValue))
                s = EPiServerMailModule.GetRecipientSource(new Guid(dropDownListSources.SelectedValue));

            RecipientContainer rc = null;

            if(!String.IsNullOrEmpty(dropDownListRecipients.SelectedValue))
                rc = s.GetRecipientContainer(new Guid(dropDownListRecipients.SelectedValue));

            dropDownListSubjectAttributes.Items.Clear();
            // The blank first item has an empty value, so the client script that inserts
            // this.value inserts nothing when it is picked.
            dropDownListSubjectAttributes.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_dropDown_recipientAttributes"), String.Empty));

            if(rc != null)
            {
                dropDownListSubjectAttributes.Items.AddRange(WebUtils.GetAttributeListItems(rc));
                dropDownListSubjectAttributes.Visible = true;
            }

            dropDownListAttributes.Items.Clear();
            dropDownListAttributes.Items.Add(new ListItem(GlobalizationHandler.Instance.GetTranslation("EPiServer.Mail_dropDown_recipientAttributes"), String.Empty));

            if(rc != null)
            {
                // Both lists get the same attribute items, one for the subject and one for the
                // body text.
                dropDownListAttributes.Items.AddRange(WebUtils.GetAttributeListItems(rc));
                dropDownListAttributes.Visible = true;
            }
        }

        /// <summary>
        /// Rules: with no user, access is denied. The user needs module Read rights. In SaaS mode
        /// there must also be a current site on which the user has Read rights.
        /// </summary>
        private static void CheckAccess()
        {            
            EPiServer.Common.Security.IUser user = EPiServer.Common.Settings.DefaultSecurity.CurrentUser;
            ISite site = SiteHandler.Instance.CurrentSite;

            if (user != null)
            {
                if (!user.GetTotalModuleAccessRights(EPiServerMailModule.Instance.UniqueName).Read)
                    AdministrationUtils.AccessDenied();

                // checks that the module is used with saas, and 
                // compares to Saas security levels
                if (EPiServerMailModule.Settings.SaaSMode && ((site != null && !SiteHandler.Instance.GetTotalUserSiteAccessRights(user, site).Read) || site == null))
                {
                    AdministrationUtils.AccessDenied();
                }
            }
            else
            {
                AdministrationUtils.AccessDenied();
            }
        }

        private string GetPageHTML(EPiServer.Core.PageReference pageReference)
        {
            // A missing page or one pending publish yields an empty string, which callers treat as
            // "no HTML content".
            if (CurrentPage == null || CurrentPage.PageLink == null || CurrentPage.PendingPublish)
                return "";

            EPiServer.Core.PageData pd = EPiServer.DataFactory.Instance.GetPage(CurrentPage.PageLink);

            // Builds an absolute URL from the request's scheme and host plus the page's static
            // link, and adds the preferred content language so the fetched page matches the
            // editor's language.
            EPiServer.UrlBuilder builder = new EPiServer.UrlBuilder(EPiServer.UriSupport.Combine(Request.Url.Scheme + "://" + Request.Url.Authority, pd.StaticLinkURL));
            builder.QueryCollection.Add("epslanguage", EPiServer.Globalization.ContentLanguage.PreferredCulture.Name);

            EPiServer.Web.UrlRewriteProvider provider = null;
            // Reads the rewrite provider by reflection whether Global exposes it as a static
            // property or as a static field.
            if (null != typeof(EPiServer.Global).GetProperty("UrlRewriteProvider", BindingFlags.Public | BindingFlags.Static))
                provider = (EPiServer.Web.UrlRewriteProvider)typeof(EPiServer.Global).InvokeMember("UrlRewriteProvider", BindingFlags.Public | BindingFlags.Static | BindingFlags.GetProperty, null, null, null);
            else
                provider = (EPiServer.Web.UrlRewriteProvider)typeof(EPiServer.Global).GetField("UrlRewriteProvider", BindingFlags.Public | BindingFlags.Static).GetValue(null);   

            // Turns the internal link into the external friendly URL that a browser would request.
            provider.ConvertToExternal(builder, pd.PageLink, Encoding.UTF8);

            string url = builder.ToString();

            try
            {
                string content = WebUtils.GetHttpText(url);

                // Relative links in the fetched HTML are made absolute against the fetched URL, so
                // images and links still work inside the mail.
                content = WebUtils.MakeUrlsAbsolute(content, url);

                return content;
            }
            catch(Exception e)
            {                
                // A fetch error gives null: the preview section shows it as a page without HTML
                // content, and BuildMessage builds no message from it.
                return null; 
            }            
        }

        private Message BuildMessage(RecipientContainer rc)
        {
            // Fetches the page HTML again rather than using the hidden field, so the sent message
            // reflects the page at send time.
            string html = this.GetPageHTML(CurrentPage.PageLink);
            string text = textBoxTextSource.Text;

            if (text == null)
                text = "";

            if (html == null)
                return null;

            // Removes script, object, embed and applet elements and on* event attributes, then
            // form tags.
            if (checkBoxRemoveScriptTags.Checked)
            {
                if (html != null)
                {
                    html = EPiServerMailHandler.StripTag(html, "script");
                    html = EPiServerMailHandler.StripAttribute(html, @"on\w+");
                    html = EPiServerMailHandler.StripTag(html, "object");
                    html = EPiServerMailHandler.StripTag(html, "embed");
                    html = EPiServerMailHandler.StripTag(html, "applet");
                    // Only the form tags themselves go; their content stays. For example, '<form
                    // action="x"><input></form>' becomes '<input>'.
                    html = Regex.Replace(html, @"</?form[^>]*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                }
            }

            // The category list's value is an integer category ID, parsed here to look the
            // category up.
            ICategory category = CategoryHandler.Instance.GetCategory(Convert.ToInt32(dropDownListCategories.SelectedValue));

            Message msg = null;

            // The two constructors differ only in the scheduled send date passed in from the
            // picker.
            if (radioButtonScheduleSend.Checked)
            {
                msg = new Message(textBoxSubject.Text, text, html,
                        rc,
                        textBoxSenderAddress.Text, textBoxSenderName.Text,
                        ((EPiServer.Mail.Core.Web.DateTimePicker)dateTimePickerSchedule).SelectedDate,
                        checkBoxAddParametersToRedirectedLinks.Checked, category, SiteHandler.Instance.CurrentSite);                                       
            }
            else
            {
                msg = new Message(textBoxSubject.Text, text, html,
                        rc,
                        textBoxSenderAddress.Text, textBoxSenderName.Text,
                        checkBoxAddParametersToRedirectedLinks.Checked, category, SiteHandler.Instance.CurrentSite);
            }

            return msg;
        }
    }
}
