/*
 * Drives the CMS edit panel's compose tab and the mail source page on the served site, checking
 * what they render, store and send. The constructor clears the database and seeds an admin with
 * read access, and page 100 with HTML full of parts a mailing must drop. It also seeds the sample
 * source's list of four subscribers, one of them unsubscribed, then empties the pickup folder so
 * each test sees only its own mails. Compose opens the tab, and Submit posts fields under the
 * compose control's prefix. Options, Text and Mails read back select lists, status labels and the
 * mails written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EPiServer.Mail.Core;
using Xunit;

namespace EPiServerMail.Tests
{
    /// <summary>Composing and sending a mailing from a CMS page (the edit-panel plug-in's compose tab), and the "EPiServer CMS" mail source control.</summary>
    [Collection("Database")]
    public class ComposeTests : IClassFixture<ServedSite>
    {
        /// <summary>
        /// The edit panel for the seeded page 100, which receives every compose postback.
        /// </summary>
        private const string Panel = "/EditPanel.aspx?id=100";
        /// <summary>
        /// Prefix of the compose control's posted field names; Submit adds it to every name that
        /// does not start with two underscores.
        /// </summary>
        private const string Field = "ctl03$composeNewMailControl$";
        /// <summary>
        /// Folder the site writes its mail to, which Mails reads and empties.
        /// </summary>
        private const string PickupDirectory = "/tmp/episerver-site-8090/mail";
        private readonly ServedSite m_site;

        public ComposeTests(ServedSite site)
        {
            m_site = site;
            Database.Clear();
            Database.Execute("INSERT INTO tblEPiServerCommonUser (strUserName, strEMail) VALUES ('admin', 'admin@example.com'); INSERT INTO tblEPiServerCommonModuleAccess (intUserID, strModule, blnRead) VALUES (1, 'EPiServerMail', true)");
            // Holds a script, event handlers, object, embed, applet and form elements, and
            // relative links; the test-copy check shows which parts survive.
            Database.Execute("INSERT INTO tblCMSPage (intID, strName, strHtml) VALUES (100, 'News', $1)",
                "<html><head><script>alert(1)</script></head><body onload=\"go()\"><h1 onclick=\"x()\">News</h1><img src=\"/img/a.png\"><object data=\"o\"></object><embed src=\"e\"><applet code=\"a\"></applet><form action=\"/f\"><a href=\"more.html\">More</a></form></body></html>");
            // One unpublished and one published version of the page.
            Database.Execute("INSERT INTO tblCMSPageVersion (intPageID, blnPublished) VALUES (100, false), (100, true)");
            Database.Execute("INSERT INTO tblEPiServerMailSampleRecipientSourceMailingLists (strName) VALUES ('Readers'); INSERT INTO tblEPiServerMailSampleRecipientSourceSubscribers (strGivenName, strSurname, strEmail) VALUES ('Ann', 'Ash', 'ann@example.com'), ('Bo', 'Birch', 'bo@example.com'), ('Cy', 'Cole', 'cy@example.com'), ('Di', 'Dunn', 'di@example.com')");
            // Each subscriber joins the single list, and all but the fourth are subscribed, so a
            // send delivers three mails.
            Database.Execute("INSERT INTO tblEPiServerMailSampleRecipientSourceSubscriptions (unqMailingListID, intSubscriberID, blnSubscribed) SELECT l.unqID, s.intID, s.strEmail <> 'di@example.com' FROM tblEPiServerMailSampleRecipientSourceMailingLists l, tblEPiServerMailSampleRecipientSourceSubscribers s");
            // Sending needs accepted activation; one test sets the status back to pending.
            EPiServerMailHandler.AccountActivationStatus = ActivationStatus.Accepted;
            // Removes mails left by earlier tests.
            Mails();
        }

        /// <summary>The mails written since the last call (To, Subject, then the decoded body), removed.</summary>
        private static string[] Mails()
        {
            if (!Directory.Exists(PickupDirectory))
                return new string[0];
            // Oldest first by write time.
            string[] files = Directory.GetFiles(PickupDirectory).OrderBy(File.GetLastWriteTimeUtc).ToArray();
            // Undoes quoted-printable soft line breaks and the encoded equals sign, so the HTML
            // can be matched as written.
            string[] mails = files.Select(file => Regex.Replace(File.ReadAllText(file), "=\\r?\\n", "").Replace("=3D", "=")).ToArray();
            // Deleting the files makes the next call return only newer mails.
            foreach (string file in files)
                File.Delete(file);
            return mails;
        }

        private string Compose()
        {
            m_site.Get(Panel);
            // Loads the panel, then raises the tab strip's event that selects the compose tab.
            return m_site.Submit(Panel, new Dictionary<string, string> { { "__EVENTTARGET", "ctl03$mailActionTab" }, { "__EVENTARGUMENT", "composeNewMailTab" } });
        }

        private string Submit(params string[] fieldsAndValues)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            // Takes name and value pairs; names starting with __ are ASP.NET's hidden postback
            // fields and stay unprefixed.
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
                fields[fieldsAndValues[i].StartsWith("__") ? fieldsAndValues[i] : Field + fieldsAndValues[i]] = fieldsAndValues[i + 1];
            return m_site.Submit(Panel, fields);
        }

        private static string[] Options(string html, string list)
        {
            // Cuts out the select with the given name and returns each option's text, with *
            // appended when it is selected, for example Sample Source* for the default source.
            return Regex.Matches(Regex.Match(html, "<select name=\"ctl03\\$composeNewMailControl\\$" + list + "\".*?</select>", RegexOptions.Singleline).Value, "<option( selected=\"selected\")? value=\"[^\"]*\">([^<]*)")
                .Cast<Match>().Select(m => m.Groups[2].Value + (m.Groups[1].Success ? "*" : "")).ToArray();
        }

        private static string Text(string html, string id)
        {
            // Inner HTML of the span with that control ID, or null when the page does not render
            // the label.
            Match label = Regex.Match(html, "id=\"ctl03_composeNewMailControl_" + id + "\"[^>]*>(.*?)</span>", RegexOptions.Singleline);
            return label.Success ? label.Groups[1].Value : null;
        }

        [Fact]
        public void ComposeListsTheChoicesAndAddsACategoryOnce()
        {
            string html = Compose();
            // The sample source is the default, it offers its Readers list, and its attributes
            // supply the given-name and surname placeholders.
            Assert.Equal(new[] { "Sample Source*", "EPiServer", "EPiServer Community", "EPiServer Community Search" }, Options(html, "dropDownListSources"));
            Assert.Equal(new[] { "All sites (global)*" }, Options(html, "dropDownListSite"));
            Assert.Equal("Readers", Options(html, "dropDownListRecipients").Single().TrimEnd('*'));
            Assert.Equal(new[] { "Insert recipient attribute*", "Givenname", "Surname" }, Options(html, "dropDownListAttributes"));
            Assert.Contains("value=\"news@example.com\"", html);

            Assert.Equal(new[] { "Weekly*" }, Options(Submit("textBoxCategory", "Weekly", "buttonAddCategory", "Add category"), "dropDownListCategories"));
            Submit("textBoxCategory", "Monthly", "buttonAddCategory", "Add category");
            // Adding an existing category keeps a single entry and selects it, and the entries are
            // listed alphabetically.
            Assert.Equal(new[] { "Monthly", "Weekly*" }, Options(Submit("textBoxCategory", "Weekly", "buttonAddCategory", "Add category"), "dropDownListCategories"));
        }

        [Fact]
        public void ATestCopyAndASendReachTheirRecipientsAndTheSentMailTab()
        {
            Compose();
            Submit("textBoxCategory", "Weekly", "buttonAddCategory", "Add category");
            // The subject and body hold placeholders that a real send fills in for each recipient.
            string html = Submit("textBoxPreviewMailToEmail", "test@example.com", "textBoxSubject", "News for {Givenname}", "textBoxTextSource", "Hello {Givenname} {Surname}", "buttonSendPreview", "Send test copy");
            Assert.Equal("A test copy was sent to test@example.com.", Text(html, "labelSendPreviewStatus"));
            string copy = Mails().Single();
            Assert.Contains("To: test@example.com", copy);
            // The test copy leaves the placeholders as written.
            Assert.Contains("Hello {Givenname} {Surname}", copy);
            // The HTML part loses the script, the handlers, the object, embed and applet elements
            // and the form wrapper, and its relative links become absolute against the site.
            Assert.Contains("<html><head></head><body><h1>News</h1><img src=\"http://127.0.0.1:8090/img/a.png\"><a href=\"http://127.0.0.1:8090/more.html\">More</a></body></html>", copy);

            html = Submit("textBoxPreviewMailToEmail", "", "buttonSend", "Send");
            // The status counts all four subscribers, but only the three subscribed ones receive
            // mail, each with the placeholders filled.
            Assert.Equal("The mailing was sent to 4 recipients.", Text(html, "labelSentMessageStatus"));
            Assert.Equal(new[] { "ann@example.com: News for Ann / Hello Ann Ash", "bo@example.com: News for Bo / Hello Bo Birch", "cy@example.com: News for Cy / Hello Cy Cole" },
                Mails().Select(mail => Regex.Match(mail, "To: (.*)").Groups[1].Value.Trim() + ": " + Regex.Match(mail, "Subject: (.*)").Groups[1].Value.Trim() + " / " + Regex.Match(mail, "Hello .*").Value.Trim()).OrderBy(s => s));
            // Expects work ID 2 after the test copy and the send.
            Assert.Equal(2, (int)Database.Execute("SELECT intWorkID FROM tblEPiServerMailCMSContentSource"));

            // The history link switches the panel to the sent-mail tab, which lists the subject
            // with its placeholder.
            m_site.Submit(Panel, new Dictionary<string, string> { { "__EVENTTARGET", Field + "linkButtonMessageHistory" } });
            Assert.Matches("<li class=\"selected\"><a id=\"ctl03_sentMailTab\"", m_site.Html);
            Assert.Contains("<td>News for {Givenname}</td>", m_site.Html);
        }

        [Fact]
        public void AScheduledSendKeepsItsTime()
        {
            Compose();
            Submit("textBoxCategory", "Weekly", "buttonAddCategory", "Add category");
            // Choosing a scheduled send is a postback that renders the date picker.
            Assert.Contains("dateTimePickerSchedule$date", Submit("__EVENTTARGET", Field + "radioButtonScheduleSend", "sendOptions", "radioButtonScheduleSend"));
            string html = Submit("dateTimePickerSchedule$date", "2030-05-06 07:08", "textBoxSubject", "Later", "buttonSend", "Send");
            Assert.Matches("The mailing is scheduled for .*2030", Text(html, "labelSentMessageStatus"));
            // A scheduled send writes no mail, and the chosen time is stored as entered.
            Assert.Empty(Mails());
            Assert.Equal(new DateTime(2030, 5, 6, 7, 8, 0), Database.Execute("SELECT datScheduledTime FROM tblEPiServerMailMessage"));
        }

        [Fact]
        public void SendingWaitsForActivationASubjectAndThePage()
        {
            // While activation is pending, both send buttons render disabled inside spans whose
            // click shows an alert.
            EPiServerMailHandler.AccountActivationStatus = ActivationStatus.Pending;
            string html = Compose();
            Assert.Contains("Your activation request is waiting for an answer.", html);
            Assert.Matches("spanSendButton\" onClick=\"alert\\(&#39;Mailings can be sent once the mail account is activated.&#39;\\);\"><input [^>]*disabled=\"disabled\"", html);
            Assert.Matches("spanSendPreviewButton\" onClick=\"alert\\(&#39;Test copies can be sent once the mail account is activated.&#39;\\);\"><input [^>]*disabled=\"disabled\"", html);
            // The reset link sets the status back to not requested.
            Assert.Contains("Your mail account is not activated.", Submit("__EVENTTARGET", Field + "linkButtonResetActivation"));
            Assert.Equal(ActivationStatus.NotRequested, EPiServerMailHandler.AccountActivationStatus);

            EPiServerMailHandler.AccountActivationStatus = ActivationStatus.Accepted;
            Compose();
            Submit("textBoxCategory", "Weekly", "buttonAddCategory", "Add category");
            // An empty subject trips the validator, and nothing is sent.
            html = Submit("textBoxSubject", "", "buttonSend", "Send");
            Assert.Matches("id=\"ctl03_composeNewMailControl_validatorSubject\" style=\"color:Red;\">Give the subject.", html);
            Assert.Empty(Mails());

            // Once the page HTML is gone, the send is refused with its own message.
            Database.Execute("UPDATE tblCMSPage SET strHtml = NULL WHERE intID = 100");
            html = Submit("textBoxSubject", "Gone", "buttonSend", "Send");
            Assert.Equal("This page has no HTML content to send.", Text(html, "labelOnSendMessageStatus"));
            Assert.Empty(Mails());
        }

        [Fact]
        public void RestrictionInfoIncludesTheBrokersScriptAndTheLimitsText()
        {
            Compose();
            string html = Submit("buttonRequestRestrictionInfo", "Sending limits");
            // The limits button adds the broker's Restrictions script with the site name and a
            // data parameter; the ampersand may be HTML-encoded.
            Assert.Matches("<script src=\"https://127.0.0.1:8091/Public/Restrictions\\?bn=site&(amp;)?d=[^\"]+\"", html);
            Assert.Contains("innerHTML = 'No sending limits apply on ", html);
        }

        [Fact]
        public void TheMailSourceControlGivesThePickedPageAndRecordsTheMessage()
        {
            const string page = "/EPiServerMail/Mailing.aspx";
            m_site.Get(page);
            // Picking page 100 by its ID sends to the three subscribed readers with absolute image
            // links and records the page ID.
            Assert.Contains("Sent to 3 recipients.", m_site.Submit(page, new Dictionary<string, string> { { "textBoxSubject", "From a page" }, { "ctl02$hiddenPageUrl", "100" }, { "buttonSend", "Send" } }));
            Assert.All(Mails(), mail => Assert.Contains("<img src=\"http://127.0.0.1:8090/img/a.png\">", mail));
            Assert.Equal(100, (int)Database.Execute("SELECT intPageID FROM tblEPiServerMailCMSContentSource"));

            // A non-numeric page value cannot be read, while an empty one gives no body and no
            // read error; neither one sends mail.
            Assert.Contains("The picked page can't be read.</span>", m_site.Submit(page, new Dictionary<string, string> { { "ctl02$hiddenPageUrl", "abc" }, { "buttonSend", "Send" } }));
            string html = m_site.Submit(page, new Dictionary<string, string> { { "ctl02$hiddenPageUrl", "" }, { "buttonSend", "Send" } });
            Assert.Contains("EPiServer CMS gave no body to send.", html);
            Assert.DoesNotContain("The picked page can't be read.</span>", html);
            Assert.Empty(Mails());
        }
    }
}
