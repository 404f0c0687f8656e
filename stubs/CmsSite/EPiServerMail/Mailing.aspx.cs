// The mail core's mailing page, in the host site (a stand-in of the mail core's own page): loads the
// "EPiServer CMS" mail source control and, on send, asks it for the body, sends the mailing to the
// chosen recipient list, and tells the control the message was sent. Sending needs the mail
// service's account activation, as the mail core's compose page does.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Mail.Core;
using EPiServer.Mail.Core.Site;
using EPiServer.Mail.Core.Sources;
using EPiServer.Mail.Core.Web;

namespace CmsSite.EPiServerMail
{
    public class Mailing : Page
    {
        protected DropDownList dropDownListRecipients;
        protected TextBox textBoxSubject;
        protected PlaceHolder placeHolderSource;
        protected Label labelStatus;
        private IMailSourceControl m_source;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Control source = LoadControl("~/EPiServerMail/PlugIns/EPiServerMailSource.ascx");
            placeHolderSource.Controls.Add(source);
            m_source = (IMailSourceControl)source;
            if (IsPostBack)
                return;
            foreach (IRecipientSource recipientSource in EPiServerMailModule.Sources)
            {
                int total;
                foreach (RecipientContainer container in recipientSource.GetRecipientContainers(null, 1, int.MaxValue, out total))
                    dropDownListRecipients.Items.Add(new ListItem(recipientSource.Name + ": " + container.Name, recipientSource.ID + "|" + container.ID));
            }
        }

        protected void buttonSend_Click(object sender, EventArgs e)
        {
            if (EPiServerMailHandler.AccountActivationStatus != ActivationStatus.Accepted)
            {
                labelStatus.Text = "Mailings can be sent once the mail account is activated.";
                return;
            }
            string[] ids = dropDownListRecipients.SelectedValue.Split('|');
            IRecipientSource source = EPiServerMailModule.GetRecipientSource(new Guid(ids[0]));
            RecipientContainer container = source.GetRecipientContainer(new Guid(ids[1]));
            m_source.InitializeMailSource(source, container);
            string body = m_source.GetMailBody();
            if (!IsValid || body.Length == 0)
            {
                labelStatus.Text = m_source.Title + " gave no body to send.";
                return;
            }
            Message message = EPiServerMailHandler.Send(new Message(textBoxSubject.Text, "", body, container, EPiServerMailModule.Settings.DefaultFromAddress,
                EPiServerMailModule.Settings.DefaultFromName, false, null, SiteHandler.Instance.CurrentSite), false);
            m_source.MessageSent(message);
            labelStatus.Text = string.Format("Sent to {0} recipients.", message.NumOfRecipients);
        }
    }
}
