/*
 * Drives the sample subscribe page over HTTP through the shared ServedSite fixture and checks both
 * the rendered form and the rows it writes to the database. Each test instance clears the
 * database, seeds three mailing lists, then scrapes the page's checkboxes so tests can tick lists
 * by their label. Submit posts the fixed name and email fields plus a chosen button and the ticked
 * boxes, and Thanks extracts the text of the thanks panel from the response. The "Database"
 * collection keeps these tests from running alongside others that clear the same tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EPiServer.Mail.Core;
using EPiServer.Mail.Core.Sources;
using Xunit;

namespace EPiServerMail.Tests
{
    /// <summary>The sample subscribe page, served by the host site.</summary>
    [Collection("Database")]
    public class SubscribePageTests : IClassFixture<ServedSite>
    {
        private const string Page = "/SampleSource/SubscribePage.aspx";
        /// <summary>
        /// Prefix the page's subscribe control puts on every posted field name.
        /// </summary>
        private const string Field = "subscribeControl$";
        private readonly ServedSite m_site;
        private readonly Dictionary<string, string> m_boxes;

        public SubscribePageTests(ServedSite site)
        {
            m_site = site;
            Database.Clear();
            Database.Execute("INSERT INTO tblEPiServerMailSampleRecipientSourceMailingLists (strName) VALUES ('News'), ('Alerts'), ('Offers')");
            // Maps each list label to its checkbox's "name=value" pair; only names ending in a
            // single digit match, and a repeated label would make ToDictionary throw.
            m_boxes = Regex.Matches(site.Get(Page), "name=\"(subscribeControl\\$cblMailingLists\\$\\d)\" value=\"([^\"]+)\" /><label[^>]*><nobr>(\\w+)</nobr>")
                .Cast<Match>().ToDictionary(m => m.Groups[3].Value, m => m.Groups[1].Value + "=" + m.Groups[2].Value);
        }

        private string Submit(string query, string button, string text, params string[] lists)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>
            {
                { Field + "textBoxGivenName", "Ann" }, { Field + "textBoxSurname", "Ash" }, { Field + "textBoxEmail", "ann@example.com" }, { Field + button, text }
            };
            // Each ticked label adds its checkbox's posted name and value; a label the page did
            // not render throws KeyNotFoundException.
            foreach (string list in lists)
                fields.Add(m_boxes[list].Split('=')[0], m_boxes[list].Split('=')[1]);
            return Thanks(m_site.Post(Page + query, fields));
        }

        private static string Thanks(string html)
        {
            Match thanks = Regex.Match(html, "id=\"subscribeControl_panelThanks\">(.*?)</div>", RegexOptions.Singleline);
            // Null when the panel is absent; otherwise each tag or whitespace run becomes one
            // space, so neighbouring ones can still leave double spaces.
            return thanks.Success ? Regex.Replace(thanks.Groups[1].Value, "<[^>]+>|\\s+", " ").Trim() : null;
        }

        [Fact]
        public void SubscribingToTwoListsMakesARecipientOfBoth()
        {
            // Expects the three seeded lists to be rendered in alphabetical order.
            Assert.Equal(new[] { "Alerts", "News", "Offers" }, m_boxes.Keys);
            Assert.Null(Thanks(m_site.Html));

            string thanks = Submit("", "buttonSubscribe", "Subscribe", "News", "Alerts");
            // Whitespace is collapsed again because Thanks can leave runs of spaces between tags.
            Assert.Equal("You are currently a subscriber of the following mailing lists: Alerts News", Regex.Replace(thanks, "\\s+", " "));

            IRecipientSource source = EPiServerMailModule.GetRecipientSource(new Guid("F05111FB-D850-4EC8-ACB0-5E1A66DC81C8"));
            int total;
            // Page 1 with size int.MaxValue fetches every container, keyed by list name.
            Dictionary<string, RecipientCollection> recipients = source.GetRecipientContainers(null, 1, int.MaxValue, out total).ToDictionary(c => c.Name, source.GetRecipients);
            // Distinct folds the one subscriber, listed under both News and Alerts, into a single
            // string.
            Assert.Equal("ann@example.com Givenname=Ann Surname=Ash", string.Join(" ", recipients["News"].Concat(recipients["Alerts"]).Select(r => r.Email + " " + string.Join(" ", r.Attributes.Select(a => a.Name + "=" + a.Value))).Distinct()));
            // Two entries in total: one recipient in each of the two ticked lists.
            Assert.Equal(2, recipients.Values.Sum(r => r.Count));
        }

        [Fact]
        public void AKnownAddressIsLoadedUpdatedAndUnsubscribed()
        {
            Submit("", "buttonSubscribe", "Subscribe", "News", "Alerts");
            string html = m_site.Get(Page + "?e=ann@example.com");
            Assert.Equal(new[] { "Ann", "Ash", "ann@example.com" }, Regex.Matches(html, "<input type=\"text\"[^>]* value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Equal(new[] { "Alerts", "News" }, Regex.Matches(html, "checked=\"checked\" value=\"[^\"]+\" /><label[^>]*><nobr>(\\w+)").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Contains("value=\"Update subscription\"", html);
            Assert.Contains("value=\"Unsubscribe\"", html);

            Assert.Contains("Offers", Submit("?e=ann@example.com", "buttonSubscribe", "Update subscription", "Offers"));
            // Updating to Offers alone leaves one subscription row, so an update replaces the
            // earlier two rather than adding to them.
            Assert.Equal(1L, Database.Execute("SELECT count(*) FROM tblEPiServerMailSampleRecipientSourceSubscriptions"));

            m_site.Get(Page + "?e=ann@example.com");
            Assert.Equal("You have been removed from our records and are no longer subscribed to any newsletters.", Submit("?e=ann@example.com", "buttonUnsubscribe", "Unsubscribe"));
            // Unsubscribing deletes the subscriber row itself.
            Assert.Equal(0L, Database.Execute("SELECT count(*) FROM tblEPiServerMailSampleRecipientSourceSubscribers"));
        }

        [Fact]
        public void NoListTickedAndAnUnknownAddress()
        {
            Assert.Equal("You are currently not subscribed to any newsletters.", Submit("", "buttonSubscribe", "Subscribe"));
            string html = m_site.Get(Page + "?e=nobody@example.com");
            // An unknown address loads no values into the text boxes and ticks no lists.
            Assert.DoesNotMatch("<input type=\"text\"[^>]* value=", html);
            Assert.DoesNotContain("checked=", html);
        }
    }
}
