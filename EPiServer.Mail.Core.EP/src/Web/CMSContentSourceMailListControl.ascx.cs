/*
 * Web user control that shows mail messages in a repeater and gives the markup helpers for
 * formatting dates and schedule icons. The page must set MessageCollection before Page_Load runs,
 * because binding happens there.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EPiServer.Mail.Core.EP.Web
{
    public class CMSContentSourceMailListControl : UserControl
    {
        private MessageCollection m_messageCollection;
        private bool m_showIndex;
        protected System.Web.UI.WebControls.Repeater repeaterSentMails;

        public MessageCollection MessageCollection
        {
            set { m_messageCollection = value; }
        }

        public bool ShowIndex
        {
            get { return m_showIndex; }
            set { m_showIndex = value; }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // A null or empty collection skips binding, so the repeater gets no data source.
            if (m_messageCollection != null && (m_messageCollection.Count > 0))
            {
                this.repeaterSentMails.DataSource = m_messageCollection;
                this.repeaterSentMails.DataBind();
            }
        }

        #region Protected methods
        protected string FormatDateTime(DateTime dt)
        {
            // DateTime.MinValue means no date and renders as a non-breaking space entity.
            if (dt == DateTime.MinValue)
            {
                // return empty space
                return "&nbsp;";
            }
            return dt.ToShortDateString() + " " + dt.ToShortTimeString();
        }

        // Short version: if today show only the time, otherwise only the date
        protected string FormatDateTimeShort(DateTime dt)
        {
            if (dt == DateTime.MinValue)
            {
                // return empty space
                return "&nbsp;";
            }

            // Compares short date strings in the current culture, so a time from earlier today
            // shows only as a time and one from yesterday only as a date.
            if (dt.ToShortDateString() == DateTime.Now.ToShortDateString())
            {
                return dt.ToShortTimeString();
            }
            return dt.ToShortDateString();
        }

        protected string GetScheduleImage(object o)
        {
            DateTime scheduledTime = DateTime.MinValue;
            if (o is DateTime)
            {
                scheduledTime = (DateTime)o;
                if (scheduledTime != DateTime.MinValue)
                {
                    // A time already past gets the sent clock icon and any later time gets the
                    // plain clock, each with the full date and time as its tooltip; non-DateTime
                    // values and MinValue fall through to an empty string.
                    if (scheduledTime < DateTime.Now)
                    {
                        return "<img src=\"" + ResolveUrl("~/EPiServerMail/Images/icon_clock_sent.png") + "\" title=\"" + this.FormatDateTime(scheduledTime) + "\" />";
                    }
                    return "<img src=\"" + ResolveUrl("~/EPiServerMail/Images/icon_clock.png") + "\" title=\"" + this.FormatDateTime(scheduledTime) + "\" />";
                }
            }
            return "";
        }
        #endregion
    }
}
