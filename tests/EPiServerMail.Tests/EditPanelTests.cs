using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EPiServer.Core;
using EPiServer.Mail.Core;
using EPiServer.Mail.Core.EP;
using Xunit;

namespace EPiServerMail.Tests
{
    /// <summary>The CMS edit-panel plug-in in the host's edit panel, and CMSContentSourceHandler.</summary>
    [Collection("Database")]
    public class EditPanelTests : IClassFixture<ServedSite>
    {
        private readonly ServedSite m_site;

        public EditPanelTests(ServedSite site)
        {
            m_site = site;
            Database.Clear();
            Database.Execute("INSERT INTO tblEPiServerCommonUser (strUserName, strEMail) VALUES ('admin', 'admin@example.com'); INSERT INTO tblEPiServerCommonModuleAccess (intUserID, strModule, blnRead) VALUES (1, 'EPiServerMail', true)");
            Database.Execute("INSERT INTO tblCMSPage (intID, intParentID, strName) VALUES (100, NULL, 'News'), (101, 100, 'One'), (102, 100, 'Two'), (103, NULL, 'Quiet'), (104, 103, 'Quiet child')");
            Database.Execute("INSERT INTO tblCMSPageVersion (intPageID, blnPublished) VALUES (100, true)");
            Database.Execute(@"INSERT INTO tblEPiServerMailMessage (unqID, strSubject, datCreateDate, datScheduledTime, intRecipients, intOpened, intClicks) VALUES
                ('00000000-0000-0000-0000-000000000001', 'P first', '2026-01-01', NULL, 10, 5, 3), ('00000000-0000-0000-0000-000000000002', 'P second', '2026-01-02', '2999-01-01', 20, 6, 4),
                ('00000000-0000-0000-0000-000000000003', 'One a', '2026-02-01', '2026-02-01 12:00', 30, 7, 11), ('00000000-0000-0000-0000-000000000004', 'Two a', '2026-02-02', NULL, 40, 8, 12),
                ('00000000-0000-0000-0000-000000000005', 'One b', '2026-02-03', NULL, 50, 9, 13), ('00000000-0000-0000-0000-000000000006', 'Unsourced', '2026-03-01', NULL, 1, 1, 1)");
            Database.Execute(@"INSERT INTO tblEPiServerMailCMSContentSource VALUES ('00000000-0000-0000-0000-000000000001', 100, 1), ('00000000-0000-0000-0000-000000000002', 100, 1),
                ('00000000-0000-0000-0000-000000000003', 101, 2), ('00000000-0000-0000-0000-000000000004', 102, 3), ('00000000-0000-0000-0000-000000000005', 101, 2)");
        }

        private static string[] Tabs(string html, string strip)
        {
            return Regex.Matches(Regex.Match(html, "<ul class=\"tabstrip\" id=\"" + strip + "\">.*?</ul>").Value, "<li( class=\"selected\")?><a[^>]*>([^<]*)</a>")
                .Cast<Match>().Select(m => m.Groups[2].Value + (m.Groups[1].Success ? "*" : "")).ToArray();
        }

        private static string Shown(string html)
        {
            return string.Join(",", Regex.Matches(html, "id=\"ctl03_(sentMail|trends|composeNewMail)Panel\"(?! style=\"display:none;\")").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        private static string Chart(string html)
        {
            return Regex.Replace(Regex.Match(html, "<div class=\"chart\".*?</table></div>").Value, "<[^>]+>", " ").Trim();
        }

        [Fact]
        public void APageWithMailingsShowsItsSentMailAndItsChildrensTrends()
        {
            string html = m_site.Get("/EditPanel.aspx?id=100");
            Assert.Equal(new[] { "EPiServer Mail*" }, Tabs(html, "actionTab"));
            Assert.Equal(new[] { "Sent mail*", "Trends", "Compose" }, Tabs(html, "ctl03_mailActionTab"));
            Assert.Equal("sentMail", Shown(html));
            string sent = Regex.Match(html, "id=\"ctl03_sentMailPanel\">.*?</table>", RegexOptions.Singleline).Value;
            Assert.Equal(new[] { "P first", "P second" }, Regex.Matches(sent, "<td>(P \\w+)</td>").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Matches("<td>P second</td>.*?icon_clock.png\" title=\"[^\"]*2999", Regex.Replace(sent, "\\s+", " "));
            Assert.Matches("<td>One a</td>.*?icon_clock_sent.png", Regex.Replace(html, "\\s+", " "));
            Assert.Matches("Opened +Mailing +Quantity +x +1 +2 +3 +y +7 +8 +9", Regex.Replace(Chart(html), "\\s+", " "));

            html = m_site.Submit("/EditPanel.aspx?id=100", new Dictionary<string, string> { { "__EVENTTARGET", "ctl03$mailActionTab" }, { "__EVENTARGUMENT", "trendsTab" } });
            Assert.Equal("trends", Shown(html));
            html = m_site.Submit("/EditPanel.aspx?id=100", new Dictionary<string, string>
            {
                { "__EVENTTARGET", "ctl03$cmsContentSourceTrendsControl$dropDownListTrendMode" }, { "ctl03$cmsContentSourceTrendsControl$dropDownListTrendMode", "3" }
            });
            Assert.Matches("Link clicks +Mailing +Quantity +x +1 +2 +3 +y +11 +12 +13", Regex.Replace(Chart(html), "\\s+", " "));
            Assert.Equal("trends", Shown(html));
        }

        [Fact]
        public void APageWithoutMailingsShowsOnlyCompose()
        {
            string html = m_site.Get("/EditPanel.aspx?id=103");
            Assert.Equal(new[] { "Compose*" }, Tabs(html, "ctl03_mailActionTab"));
            Assert.Equal("composeNewMail", Shown(html));
        }

        [Fact]
        public void AUserWithoutModuleReadRightsIsNotOfferedThePlugIn()
        {
            Database.Execute("UPDATE tblEPiServerCommonModuleAccess SET blnRead = false");
            string html = m_site.Get("/EditPanel.aspx?id=100");
            Assert.Empty(Tabs(html, "actionTab"));
            Assert.DoesNotContain("sentMailPanel", html);
        }

        [Fact]
        public void TheHandlerReturnsWhatWasRecorded()
        {
            Assert.Empty(CMSContentSourceHandler.GetMessagesByPageReferenceList(new ArrayList()));
            Assert.Empty(CMSContentSourceHandler.GetMessagesByPageReference(new PageReference(103)));
            Assert.Null(CMSContentSourceHandler.GetPageReferenceByMessage(new Message("New", "", "", null, "a@example.com", "A", false, null, null)));
            Assert.Equal(100, CMSContentSourceHandler.GetPageReferenceByMessage(CMSContentSourceHandler.GetMessagesByPageReference(new PageReference(100))[0]).ID);

            Message message = CMSContentSourceHandler.GetMessagesByPageReference(new PageReference(101))[0];
            CMSContentSourceHandler.AddPageContentSource(message, 104, 7);
            Assert.Equal(104, CMSContentSourceHandler.GetPageReferenceByMessage(message).ID);
            Assert.Equal(new[] { "One a" }, CMSContentSourceHandler.GetMessagesChildrenByPageReference(new PageReference(103)).Select(m => m.Subject));
            Assert.Equal(new[] { "Two a", "One b" }, CMSContentSourceHandler.GetMessagesByPageReferenceList(new ArrayList { new PageReference(101), new PageReference(102) }).Select(m => m.Subject));
            Assert.Null(CMSContentSourceHandler.GetMessagesChildrenByPageReference(null));
        }
    }
}
