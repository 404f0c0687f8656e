/*
 * Runs the community recipient sources against a seeded database and the served site. Each test
 * gets a fresh instance, so the constructor clears the database before every test and seeds four
 * users, two member attributes, subscription and Interest values, and module access for user 4.
 * Source looks up a source in the mail module by its ID. Lists reads all of a source's containers
 * for a site, and Describe flattens recipients into one string that can be compared. Save drives
 * the search pages' postbacks to store a mailing list, which the DalviNex source then serves back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EPiServer.Common.Sorting;
using EPiServer.Mail.Core;
using EPiServer.Mail.Core.Site;
using EPiServer.Mail.Core.Sources;
using EPiServer.Mail.Sources.TalriLio;
using Xunit;

namespace EPiServerMail.Tests
{
    /// <summary>The community recipient sources (TalriLio, DalviNex) and the save-search controls.</summary>
    [Collection("Database")]
    public class CommunitySourceTests : IClassFixture<ServedSite>
    {
        /// <summary>
        /// The mail module resolves this ID to the TalriLio recipient source, and the next field
        /// does the same for DalviNex.
        /// </summary>
        private static readonly Guid TalriLioId = new Guid("07A3CA4C-EA15-444F-9569-C8B9916E31A2");
        private static readonly Guid DalviNexId = new Guid("41CE7091-A10A-46F6-B6F0-049E52480DFD");
        /// <summary>
        /// The shared served-site fixture, which Save uses to post the search pages.
        /// </summary>
        private readonly ServedSite m_site;

        public CommunitySourceTests(ServedSite site)
        {
            m_site = site;
            // Later rows refer to these users by IDs 1 to 4 in insert order, and a user added by a
            // test gets ID 5, so the users must be inserted first.
            Database.Clear();
            Database.Execute("INSERT INTO tblEPiServerCommonUser (strUserName, strGivenName, strSurName, strAlias, strEMail) VALUES ('a', 'Ann', 'Ash', 'annie', 'a@example.com'), ('b', 'Bob', 'Birch', NULL, 'b@example.com'), ('c', 'Cid', 'Cole', 'cc', 'c@example.com'), ('admin', 'Ada', 'Admin', NULL, 'admin@example.com')");
            Database.Execute("INSERT INTO tblEPiServerCommonAttribute (strName, strOwnerType, strValueType, blnHidden) VALUES ('EPiServerMailUserGuid', 'EPiServer.Common.Security.IUser', 'System.String', true), ('EPiServerMailSubscription', 'EPiServer.Common.Security.IUser', 'System.Boolean', false)");
            // Users 1 and 3 are subscribed and have Interest Reading, user 2 is not subscribed and
            // has Golf, and user 4 has neither value; the tests below depend on this split.
            Database.Execute("INSERT INTO tblEPiServerCommonUserAttributeValue VALUES (1, 'EPiServerMailSubscription', 'True'), (2, 'EPiServerMailSubscription', 'False'), (3, 'EPiServerMailSubscription', 'True'), (1, 'Interest', 'Reading'), (3, 'Interest', 'Reading'), (2, 'Interest', 'Golf')");
            // Gives user 4 every flag on the mail module; one test later clears the administrate
            // flag to check that saving is blocked.
            Database.Execute("INSERT INTO tblEPiServerCommonModuleAccess VALUES (4, 'EPiServerMail', true, true, true, true)");
        }

        private static IRecipientSource Source(Guid id)
        {
            return EPiServerMailModule.GetRecipientSource(id);
        }

        private static RecipientContainerCollection Lists(IRecipientSource source, ISite site, params RecipientContainerSortOrder[] order)
        {
            // The interface requires the total, but it is not used here; page 1 with int.MaxValue
            // as the size returns every container at once.
            int total;
            return source.GetRecipientContainers(site, 1, int.MaxValue, out total, order);
        }

        private static string Describe(RecipientCollection recipients)
        {
            // Writes each recipient as its email, an unsubscribed marker when flagged, then its
            // attributes as name=value pairs, and joins recipients with a bar, so a whole result
            // set compares as one string.
            return string.Join(" | ", recipients.Select(r => r.Email + (r.IsUnsubscribed ? " (unsubscribed)" : "") + ": " + string.Join(", ", r.Attributes.Select(a => a.Name + "=" + a.Value))));
        }

        [Fact]
        public void TalriLioListsOptedInMembersPerSite()
        {
            IRecipientSource source = Source(TalriLioId);
            // Without a site the source offers exactly one list, holding only users 1 and 3, since
            // user 2's subscription value is False and user 4 has none.
            RecipientContainer all = Lists(source, null).Single();
            Assert.Equal("All users", all.Name);
            Assert.Equal("a@example.com: First name=Ann, Last name=Ash | c@example.com: First name=Cid, Last name=Cole", Describe(source.GetRecipients(all)));

            // Unsubscribing the first recipient must drop them from later reads, leaving only user
            // 3.
            source.UnsubscribeRecipient(source.GetRecipients(all)[0], true);
            Assert.Equal("c@example.com", source.GetRecipients(all).Single().Email);

            // With the site-source row in place, a newly added site gets its own list named after
            // it, and removing the site takes that list away again.
            Database.Execute("INSERT INTO tblEPiServerMailTalriLioSiteSource (intSiteID) VALUES (0)");
            Site intranet = SiteHandler.Instance.AddSite("Intranet");
            Assert.Equal("All users on Intranet", Lists(source, intranet).Single().Name);
            SiteHandler.Instance.RemoveSite(intranet);
            Assert.Empty(Lists(source, intranet));
        }

        [Fact]
        public void TalriLioCreatesTheMemberAttributesItNeeds()
        {
            // After every attribute row is deleted, constructing the source alone must recreate
            // both: the subscription flag as a visible Boolean and the user GUID as a hidden
            // String.
            Database.Execute("DELETE FROM tblEPiServerCommonAttribute");
            new TalriLioSource();
            // initcap turns the boolean text true into True, and ordering by name keeps the joined
            // result stable.
            Assert.Equal("EPiServerMailSubscription System.Boolean False, EPiServerMailUserGuid System.String True",
                Database.Execute("SELECT string_agg(strName || ' ' || strValueType || ' ' || initcap(blnHidden::text), ', ' ORDER BY strName) FROM tblEPiServerCommonAttribute"));
        }

        /// <summary>
        /// Loads the page, then posts twice. The first post runs the search and yields the radio
        /// buttons as name=value strings. The second resends the same search fields with the list
        /// name, the global site (-1), the radio chosen by option and the save button. Tags in the
        /// reply become spaces and runs of whitespace collapse, so callers can search it for plain
        /// messages.
        /// </summary>
        private string Save(string page, string name, int option, params KeyValuePair<string, string>[] search)
        {
            m_site.Get(page);
            Dictionary<string, string> fields = search.ToDictionary(f => f.Key, f => f.Value);
            fields["buttonSearch"] = "Search";
            string html = m_site.Post(page, fields);
            // Radio buttons come in page order: index 1 stores a fixed list and index 0 one that
            // reruns the search, as the static and dynamic test shows.
            string[] options = Regex.Matches(html, "type=\"radio\" name=\"([^\"]+)\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value).ToArray();
            fields = search.ToDictionary(f => f.Key, f => f.Value);
            fields["saveExtension$textBoxSaveName"] = name;
            fields["saveExtension$dropDownSite"] = "-1";
            fields[options[option].Split('=')[0]] = options[option].Split('=')[1];
            fields["saveExtension$buttonSaveList"] = "Save as mailing list";
            return Regex.Replace(Regex.Replace(m_site.Post(page, fields), "<[^>]+>", " "), "\\s+", " ");
        }

        private string SaveMembers(string name, int option)
        {
            // Searches for members whose Interest attribute is Reading, which matches users 1 and
            // 3 of the seed.
            return Save("/Community/MemberSearch.aspx", name, option, new KeyValuePair<string, string>("textBoxAttribute", "Interest"), new KeyValuePair<string, string>("textBoxValue", "Reading"));
        }

        [Fact]
        public void MemberSearchesSaveStaticAndDynamicLists()
        {
            // Option 1 saves a fixed snapshot and option 0 a search that is rerun; the user added
            // next, ID 5 with Interest Reading, tells the two apart.
            Assert.Contains("The list is saved.", SaveMembers("Readers", 1));
            Assert.Contains("The list is saved.", SaveMembers("Readers dyn", 0));
            Database.Execute("INSERT INTO tblEPiServerCommonUser (strUserName, strGivenName, strEMail) VALUES ('d', 'Dee', 'd@example.com'); INSERT INTO tblEPiServerCommonUserAttributeValue VALUES (5, 'Interest', 'Reading')");

            IRecipientSource source = Source(DalviNexId);
            // DalviNex prefixes member-search lists with [User], and both saved lists are global,
            // so a read with no site returns them.
            Dictionary<string, RecipientContainer> lists = Lists(source, null).ToDictionary(l => l.Name);
            Assert.Equal(new[] { "[User] - Readers", "[User] - Readers dyn" }, lists.Keys);
            string found = "a@example.com: Given name=Ann, Surname=Ash, Alias=annie, User ID=1, Username=a | c@example.com: Given name=Cid, Surname=Cole, Alias=cc, User ID=3, Username=c";
            Assert.Equal(found, Describe(source.GetRecipients(lists["[User] - Readers"])));
            // Only the rerun list picks up user 5, whose missing surname and alias come out as
            // empty values.
            Assert.Equal(found + " | d@example.com: Given name=Dee, Surname=, Alias=, User ID=5, Username=d", Describe(source.GetRecipients(lists["[User] - Readers dyn"])));

            // A duplicate name and an empty name are both refused, so the count stays at two.
            Assert.Contains("There's already a list with the name 'Readers'", SaveMembers("Readers", 1));
            Assert.Contains("Give the list a name.", SaveMembers("", 1));
            Assert.Equal(2, Lists(source, null).Count);
            // Without the administrate flag, the page renders the save button disabled.
            Database.Execute("UPDATE tblEPiServerCommonModuleAccess SET blnAdministrate = false");
            m_site.Get("/Community/MemberSearch.aspx");
            Assert.Matches("buttonSaveList\" value=\"[^\"]*\" disabled=\"disabled\"", m_site.Post("/Community/MemberSearch.aspx", new Dictionary<string, string> { { "buttonSearch", "Search" } }));
        }

        [Fact]
        public void AClubSearchListHoldsEachApprovedMemberOnce()
        {
            // Two clubs share the name Chess, so the search matches clubs 1 and 2 but not Golf.
            Database.Execute("INSERT INTO tblEPiServerCommunityClub (strName) VALUES ('Chess'), ('Chess'), ('Golf')");
            // Each row is a club, a user and two flags: user 1 is in both Chess clubs, user 2 is
            // in club 1, every row for user 3 has one flag set, and user 4 is only in Golf.
            Database.Execute("INSERT INTO tblEPiServerCommunityClubMembership VALUES (1, 1, 0, 0), (1, 2, 0, 0), (2, 1, 0, 0), (2, 3, 1, 0), (1, 3, 0, 1), (3, 4, 0, 0)");
            Assert.Contains("The list is saved.", Save("/Community/ClubSearch.aspx", "Chess players", 1, new KeyValuePair<string, string>("textBoxName", "Chess")));

            IRecipientSource source = Source(DalviNexId);
            RecipientContainer list = Lists(source, null).Single();
            Assert.Equal("[Club] - Chess players", list.Name);
            // User 1 appears once despite two memberships, user 3 is left out because of the set
            // flags, and the list gets the [Club] label.
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, source.GetRecipients(list).Select(r => r.Email));
        }

        /// <summary>Static lists stored as the source stores them: Alpha (global, 2 members), Beta (site 1), Gamma (site 2, 1 member).</summary>
        private static void SeedLists()
        {
            // In these rows intSiteID -1 marks the global list, search type 1 gives a [Club] label
            // and 0 a [User] label, and the timestamps rise from Alpha to Gamma.
            Database.Execute("INSERT INTO tblEPiServerMailDalviNexRecipientList (strName, intSiteID, intSearchType, intListType, intRecipients, datTimeStamp) VALUES ('Alpha', -1, 0, 1, 2, '2026-01-01'), ('Beta', 1, 1, 1, 0, '2026-02-01'), ('Gamma', 2, 0, 1, 1, '2026-03-01')");
            // unnest adds users 1 and 3 to Alpha and the second query adds user 1 to Gamma; Beta
            // stays empty, which matches the stored counts 2, 0 and 1.
            Database.Execute("INSERT INTO tblEPiServerMailDalviNexRecipient (unqListID, intUserID) SELECT unqID, u FROM tblEPiServerMailDalviNexRecipientList, unnest(ARRAY[1, 3]) u WHERE strName = 'Alpha' UNION ALL SELECT unqID, 1 FROM tblEPiServerMailDalviNexRecipientList WHERE strName = 'Gamma'");
        }

        [Theory]
        [InlineData(RecipientContainerSortField.Name, SortingDirection.Ascending, "[Club] - Beta,[User] - Alpha,[User] - Gamma")]
        [InlineData(RecipientContainerSortField.NumOfRecipients, SortingDirection.Descending, "[Club] - Beta,[User] - Alpha,[User] - Gamma")]
        [InlineData(RecipientContainerSortField.ModifiedDate, SortingDirection.Descending, "[Club] - Beta,[User] - Gamma,[User] - Alpha")]
        public void DalviNexSortsClubListsFirstThenByTheField(RecipientContainerSortField field, SortingDirection direction, string expected)
        {
            // Whatever the field, the club list comes first. By name ascending, Alpha comes before
            // Gamma; by recipients descending, 2 comes before 1; by newest first, Gamma comes
            // before Alpha.
            SeedLists();
            Assert.Equal(expected, string.Join(",", Lists(Source(DalviNexId), null, new RecipientContainerSortOrder(field, direction)).Select(l => l.Name)));
        }

        [Fact]
        public void DalviNexPagesAndKeepsSiteListsApart()
        {
            SeedLists();
            IRecipientSource source = Source(DalviNexId);
            int total;
            // Page 2 of size 2 over three lists sorted by name holds only the third, Gamma, and
            // total still counts all three; a Random key after Name is accepted.
            RecipientContainerCollection page = source.GetRecipientContainers(null, 2, 2, out total, new RecipientContainerSortOrder(RecipientContainerSortField.Name, SortingDirection.Ascending),
                new RecipientContainerSortOrder(RecipientContainerSortField.Random, SortingDirection.Ascending));
            Assert.Equal(new object[] { 3, "[User] - Gamma" }, new object[] { total, page.Single().Name });
            // For site 2 only the global Alpha and Gamma are offered, because Beta belongs to site
            // 1.
            Assert.Equal(new[] { "[User] - Alpha", "[User] - Gamma" }, Lists(source, new Site(2, "Two"), new RecipientContainerSortOrder(RecipientContainerSortField.Name, SortingDirection.Ascending)).Select(l => l.Name));
        }

        [Fact]
        public void DalviNexUnsubscribeBounceAndRemovalPersist()
        {
            SeedLists();
            IRecipientSource source = Source(DalviNexId);
            // Reads the container again by its ID; ann is its first recipient.
            RecipientContainer alpha = source.GetRecipientContainer(Lists(source, null).Single(l => l.Name == "[User] - Alpha").ID);
            Recipient ann = source.GetRecipients(alpha)[0];

            // The unsubscribe flag, the bounced address and the removal are each read back from
            // storage to show they persisted.
            source.UnsubscribeRecipient(ann, true);
            Assert.True(source.GetRecipient(ann.ID).IsUnsubscribed);
            source.AddBouncedAddress(alpha, "a@example.com");
            Assert.Equal("a@example.com", Database.Execute("SELECT strAddress FROM tblEPiServerMailDalviNexBouncedAddress"));
            ((IRecipientStore)source).RemoveRecipientContainer(alpha.ID);
            Assert.Null(source.GetRecipientContainer(alpha.ID));
            Assert.Null(source.GetRecipient(ann.ID));
        }
    }
}
