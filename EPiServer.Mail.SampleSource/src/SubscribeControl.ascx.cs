/*
 * Lets a visitor subscribe to mailing lists, change their subscriptions or remove themselves,
 * storing everything through stored procedures called on the shared DatabaseHandler. On the first
 * request it fills the checkbox list with the mailing lists. If the query string key "e" holds an
 * email, it also fills in that subscriber's details and ticks the lists they already belong to.
 * Saving deletes every subscriber record for the email and then adds a new one, so a save replaces
 * the old subscriptions instead of merging with them. Both buttons hide the form and show the
 * thanks panel with a summary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EPiServer.Common.Data;
using EPiServer.Mail.SampleSource;

namespace EPiServer.Mail.SampleSource
{
    /// <summary>
    /// Sample User Control
    /// </summary>
    public class SubscribeControl : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.Panel panelSubscribe;
        protected System.Web.UI.WebControls.TextBox textBoxGivenName;
        protected System.Web.UI.WebControls.TextBox textBoxSurname;
        protected System.Web.UI.WebControls.TextBox textBoxEmail;
        protected System.Web.UI.WebControls.Button buttonSubscribe;
        protected System.Web.UI.WebControls.Button buttonUnsubscribe;
        protected System.Web.UI.HtmlControls.HtmlGenericControl panelTitle;
        protected System.Web.UI.WebControls.CheckBoxList cblMailingLists;
        protected System.Web.UI.WebControls.Panel panelThanks;
        protected System.Web.UI.WebControls.Literal litSubscriptions;
		
		/// <summary>
		/// The form is made visible on every request, postbacks included, because the button
		/// handlers run after Load and hide it again when they finish.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            this.panelSubscribe.Visible = true;
            // The checkbox items are not rebuilt here on a postback. LoadSubscriber depends on
            // BindNewsletters having filled the items first.
            if (!this.Page.IsPostBack)
            {
                this.BindNewsletters();

                string email = Request.QueryString["e"];
                if (!string.IsNullOrEmpty(email))
                {
                    this.LoadSubscriber(email);
                }
            }
		}

        private void BindNewsletters()
        {
            DatabaseHandler dh = DatabaseHandler.Instance;
            // Column 0 of each row is read as the list's Guid and column 1 as its display name.
            using (DbDataReader dr = dh.GetReader("spEPiServerMailSampleRecipientSourceGetMailingLists", 1, int.MaxValue, null))
            {

                this.cblMailingLists.Items.Clear();

                while (dr.Read())
                {
                    Guid mailingListID = dr.GetGuid(0);
                    string name = dr.GetString(1);

                    // The nobr tags keep each label on one line. The value is the Guid string,
                    // which buttonSubscribe_Click parses back and LoadSubscriber compares against.
                    ListItem li = new ListItem(
                        string.Format("<nobr>{0}</nobr>", name),
                        mailingListID.ToString());

                    this.cblMailingLists.Items.Add(li);
                }
            }
        }

        private void LoadSubscriber(string email)
        {
            // A value of 0 means no subscriber was found. If several records share the email, only
            // the first row is read.
            int subscriberID = 0;
            DatabaseHandler dh = DatabaseHandler.Instance;
            using (DbDataReader dr = dh.GetReader("spEPiServerMailSampleRecipientSourceGetSubscribersByEmail", email))
            {
                if (dr.Read())
                {
                    subscriberID = dr.GetInt32(0);

                    this.textBoxGivenName.Text = dr.GetString(1);
                    this.textBoxSurname.Text = dr.GetString(2);
                    this.textBoxEmail.Text = dr.GetString(3);

                }
            }

            // all mailing lists the user belongs to
            if (subscriberID > 0)
            {
                using (DbDataReader dr3 = dh.GetReader("spEPiServerMailSampleRecipientSourceGetSubscriptionsBySubscriberID", subscriberID))
                {
                    while (dr3.Read())
                    {
                        foreach (ListItem li in this.cblMailingLists.Items)
                        {
                            // Each subscription row is compared as a string with every item's
                            // value. The break stops the scan once a match is ticked, and a
                            // subscription with no matching item is ignored.
                            if (li.Value == dr3.GetGuid(0).ToString())
                            {
                                li.Selected = true;
                                break;
                            }
                        }
                    }
                }

                // The unsubscribe button and the relabelled save button appear only for a
                // subscriber that already exists.
                this.buttonUnsubscribe.Visible = true;
                this.buttonSubscribe.Text = "Update subscription";
            }
        }

        
		/// <summary>
		/// The click and Load handlers are attached during Init, so they are in place before Load
		/// and the postback events fire.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Required by ASP.NET Web Form Designer
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.buttonSubscribe.Click += new EventHandler(buttonSubscribe_Click);
            this.buttonUnsubscribe.Click += new EventHandler(buttonUnsubscribe_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

        /// <summary>
        /// Remove given email from subscriber record and all its subscription lists.
        /// </summary>
        /// <param name="email"></param>
        private void DoUnsubscribe(string email)
        {
            DatabaseHandler dh = DatabaseHandler.Instance;
            using (DbDataReader dr = dh.GetReader("spEPiServerMailSampleRecipientSourceGetSubscribersByEmail", email))
            {
                // The loop removes every subscriber row that has this email, not just the first
                // one.
                while (dr.Read())
                {
                    int subscriberID = dr.GetInt32(0);

                    dh.ExecuteNonQuery("spEPiServerMailSampleRecipientSourceRemoveSubscriber", subscriberID);
                }
            }
        }

        private void buttonUnsubscribe_Click(object sender, System.EventArgs e)
        {
            // Uses the email box as it is now, which the user may have edited since the page
            // loaded.
            this.DoUnsubscribe(this.textBoxEmail.Text);

            this.panelSubscribe.Visible = false;
            this.panelThanks.Visible = true;
            this.litSubscriptions.Text = "You have been removed from our records and are no longer subscribed to any newsletters.";
        }

        private void buttonSubscribe_Click(object sender, System.EventArgs e)
        {
            string givenName = this.textBoxGivenName.Text;
            string surname = this.textBoxSurname.Text;
            string email = this.textBoxEmail.Text;

            // Removing first turns an update into delete plus reinsert. For example, a subscriber
            // on lists A and B who ticks only B ends up as a new record with a new ID on B alone.
            this.DoUnsubscribe(email);

            IList<string> subscriptionNames = new List<string>();
            
            // insert mailing recipient detail
            DatabaseHandler dh = DatabaseHandler.Instance;
            int subscriberID = Convert.ToInt32(dh.GetScalar("spEPiServerMailSampleRecipientSourceAddSubscriber", givenName, surname, email));

            // insert subscriber's mailing list subscription records
            foreach(ListItem li in this.cblMailingLists.Items)
            {
                if (li.Selected)
                {
                    try
                    {
                        // A value that is not a Guid throws a FormatException, which the empty
                        // catch swallows. That item is skipped, and because the name is added
                        // after the parse, it is left out of the summary too.
                        Guid mailingListID = new Guid(li.Value);

                        subscriptionNames.Add(li.Text);

                        dh.ExecuteNonQuery("spEPiServerMailSampleRecipientSourceAddSubscription", subscriberID, mailingListID);
                    }
                    catch (FormatException) { }  
                }
            }

            this.panelSubscribe.Visible = false;
            this.panelThanks.Visible = true;

            // The count is zero when nothing was ticked or when no value parsed. The subscriber
            // record added above still exists in that case.
            if (subscriptionNames.Count == 0)
            {
                this.litSubscriptions.Text = "You are currently not subscribed to any newsletters.";
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("You are currently a subscriber of the following mailing lists:").Append(Environment.NewLine);
                sb.Append("<ul>").Append(Environment.NewLine);
                foreach (string name in subscriptionNames)
                {
                    // Each name still carries the nobr markup from BindNewsletters, so it renders
                    // inside its list item as HTML.
                    sb.Append("<li>").Append(name).Append("</li>").Append(Environment.NewLine);
                }
                sb.Append("</ul>").Append(Environment.NewLine);

                this.litSubscriptions.Text = sb.ToString();
            }
        }
	}
}
