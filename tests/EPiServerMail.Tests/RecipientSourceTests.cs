/*
 * Tests two recipient sources, fetched by id from EPiServerMailModule.GetRecipientSource, against
 * the shared test database. The class is in the "Database" collection, so xUnit runs it apart from
 * the other tests that use that database. Before each test the constructor clears the database and
 * seeds two sample mailing lists with three subscribers, plus two CMS users. The tests then check
 * list counts, sort orders, paging, recipient attributes, switching unsubscribe on and off, and
 * how unsubscribe behaves with transactions, both when the stored procedure fails and when the
 * caller already holds a transaction open.
 */
using System;
using System.Linq;
using EPiServer.Common.Data;
using EPiServer.Common.Sorting;
using EPiServer.Mail.Core;
using EPiServer.Mail.Core.Site;
using EPiServer.Mail.Core.Sources;
using Npgsql;
using Xunit;

namespace EPiServerMail.Tests
{
    /// <summary>SampleSource and EPiServerSource, loaded through the mail core's registry.</summary>
    [Collection("Database")]
    public class RecipientSourceTests
    {
        /// <summary>
        /// Ids the registry uses to look up the sample source and the CMS-user source, and the id
        /// that source gives its single list.
        /// </summary>
        private static readonly Guid SampleSourceId = new Guid("F05111FB-D850-4EC8-ACB0-5E1A66DC81C8");
        private static readonly Guid EPiServerSourceId = new Guid("70B89FBE-3224-4BF6-B978-BF684C6087FB");
        private static readonly Guid AllUsersId = new Guid("99C0B4C0-81F1-43E2-B4E8-B05F2F90F861");
        /// <summary>
        /// Static, so these are fixed for a whole run, while the rows that use them are inserted
        /// again for each test after Database.Clear.
        /// </summary>
        private static readonly Guid News = Guid.NewGuid(), Alerts = Guid.NewGuid();

        public RecipientSourceTests()
        {
            Database.Clear();
            // $1 and $2 take News and Alerts in that order; News gets the earlier creation date,
            // which the CreateDate sort cases depend on.
            Database.Execute("INSERT INTO tblEPiServerMailSampleRecipientSourceMailingLists (unqID, strName, datCreateDate) VALUES ($1, 'News', '2026-01-02'), ($2, 'Alerts', '2026-03-04')", News, Alerts);
            // Bo has a NULL surname; the subscriptions below refer to these subscribers by ids 1,
            // 2 and 3, following insert order.
            Database.Execute("INSERT INTO tblEPiServerMailSampleRecipientSourceSubscribers (strGivenName, strSurname, strEmail) VALUES ('Ann', 'Ash', 'ann@example.com'), ('Bo', NULL, 'bo@example.com'), ('Cy', 'Cole', 'cy@example.com')");
            // News gets all three subscribers and Alerts only subscriber 1, giving counts of 3 and
            // 1.
            Database.Execute("INSERT INTO tblEPiServerMailSampleRecipientSourceSubscriptions (unqMailingListID, intSubscriberID) VALUES ($1, 1), ($1, 2), ($1, 3), ($2, 1)", News, Alerts);
            // The admin user has a NULL last name, which shows up as nothing after "Last name=".
            Database.Execute("INSERT INTO tblCMSUser (strUserName, strEmail, strFirstName, strLastName) VALUES ('admin', 'admin@example.com', 'Ada', NULL), ('ed', 'ed@example.com', 'Ed', 'Editor')");
        }

        private static RecipientContainerCollection Lists(IRecipientSource source, ISite site, out int total, params RecipientContainerSortOrder[] order)
        {
            // Page 1 with int.MaxValue as the page size returns every list in one page, so the
            // total should equal the count returned.
            return source.GetRecipientContainers(site, 1, int.MaxValue, out total, order);
        }

        [Fact]
        public void SampleSourceListsRecipientsAndUnsubscribes()
        {
            IRecipientSource source = EPiServerMailModule.GetRecipientSource(SampleSourceId);
            int total;
            // Ascending by name gives Alerts then News, so lists[1] is News in the lines below.
            RecipientContainerCollection lists = Lists(source, null, out total, new RecipientContainerSortOrder(RecipientContainerSortField.Name, SortingDirection.Ascending));
            Assert.Equal(2, total);
            Assert.Equal(new[] { "Alerts", "News" }, lists.Select(l => l.Name));
            Assert.Equal(new[] { 1, 3 }, lists.Select(l => l.NumOfRecipients));
            Assert.Equal(new DateTime(2026, 1, 2), lists[1].CreateDate);

            // Bo is subscribed only to News.
            Recipient bo = source.GetRecipients(lists[1]).Single(r => r.Email == "bo@example.com");
            // Attributes come in the order Givenname then Surname; the NULL surname leaves nothing
            // after "=".
            Assert.Equal(new[] { "Givenname=Bo", "Surname=" }, bo.Attributes.Select(a => a.Name + "=" + a.Value));
            Assert.False(bo.IsUnsubscribed);

            // Unsubscribe is switched on and then off again; each step is read back, once through
            // the list and once by id.
            source.UnsubscribeRecipient(bo, true);
            Assert.True(source.GetRecipients(lists[1]).Single(r => r.ID == bo.ID).IsUnsubscribed);
            source.UnsubscribeRecipient(bo, false);
            Assert.False(source.GetRecipient(bo.ID).IsUnsubscribed);
        }

        [Fact]
        public void EPiServerSourceListsAllCmsUsersAndUnsubscribes()
        {
            IRecipientSource source = EPiServerMailModule.GetRecipientSource(EPiServerSourceId);
            int total;
            RecipientContainer all = Lists(source, null, out total).Single();
            // The CMS-user source shows all users as one list: two recipients in it, and a total
            // of 1 list.
            Assert.Equal(new object[] { AllUsersId, "All users", 2, 1 }, new object[] { all.ID, all.Name, all.NumOfRecipients, total });

            RecipientCollection users = source.GetRecipients(all);
            Assert.Equal(new[] { "First name=Ada; Last name=", "First name=Ed; Last name=Editor" },
                users.Select(r => string.Join("; ", r.Attributes.Select(a => a.Name + "=" + a.Value))));
            // A container this source does not know yields no recipients rather than an error.
            Assert.Empty(source.GetRecipients(new RecipientContainer(Guid.NewGuid(), "Other", 0, EPiServerSourceId, DateTime.Now, -1)));

            // Only the chosen user is marked, so the flag is kept per recipient.
            source.UnsubscribeRecipient(users[1], true);
            Assert.True(source.GetRecipient(users[1].ID).IsUnsubscribed);
            Assert.False(source.GetRecipient(users[0].ID).IsUnsubscribed);
        }

        [Theory]
        [InlineData(RecipientContainerSortField.Name, SortingDirection.Descending, "News,Alerts")]
        [InlineData(RecipientContainerSortField.RecipientCount, SortingDirection.Ascending, "Alerts,News")]
        [InlineData(RecipientContainerSortField.RecipientCount, SortingDirection.Descending, "News,Alerts")]
        [InlineData(RecipientContainerSortField.CreateDate, SortingDirection.Ascending, "News,Alerts")]
        [InlineData(RecipientContainerSortField.CreateDate, SortingDirection.Descending, "Alerts,News")]
        public void SampleSourceSortsByEachFieldAndDirection(RecipientContainerSortField field, SortingDirection direction, string expected)
        {
            int total;
            RecipientContainerCollection lists = Lists(EPiServerMailModule.GetRecipientSource(SampleSourceId), null, out total, new RecipientContainerSortOrder(field, direction));
            Assert.Equal(expected, string.Join(",", lists.Select(l => l.Name)));
        }

        [Fact]
        public void SampleSourceSortsAtRandomAndByTwoFieldsAndPages()
        {
            IRecipientSource source = EPiServerMailModule.GetRecipientSource(SampleSourceId);
            int total;
            // A random order still has to return both lists.
            Assert.Equal(2, Lists(source, null, out total, new RecipientContainerSortOrder(RecipientContainerSortField.Random, SortingDirection.Ascending)).Count);
            // Page 2 with a size of 1, sorted by count ascending, gives Alerts then News, so the
            // page holds only News; the name order only breaks ties, and there are none.
            RecipientContainerCollection page = source.GetRecipientContainers(null, 2, 1, out total,
                new RecipientContainerSortOrder(RecipientContainerSortField.RecipientCount, SortingDirection.Ascending),
                new RecipientContainerSortOrder(RecipientContainerSortField.Name, SortingDirection.Descending));
            Assert.Equal("News", page.Single().Name);
            // The total counts every list, not only those on the page.
            Assert.Equal(2, total);
        }

        [Theory]
        [InlineData("F05111FB-D850-4EC8-ACB0-5E1A66DC81C8")]
        [InlineData("70B89FBE-3224-4BF6-B978-BF684C6087FB")]
        public void AGivenSiteHasNoLists(string sourceId)
        {
            int total;
            // A site is given here, whereas the other tests pass null; with this seed data neither
            // source returns a list for it, and the total is 0.
            Assert.Empty(Lists(EPiServerMailModule.GetRecipientSource(new Guid(sourceId)), new Site(1, "Site"), out total));
            Assert.Equal(0, total);
        }

        [Theory]
        [InlineData("F05111FB-D850-4EC8-ACB0-5E1A66DC81C8", "spEPiServerMailSampleRecipientSourceUpdateSubscribed", "UPDATE tblEPiServerMailSampleRecipientSourceSubscriptions SET blnSubscribed = NOT blnSubscribed", "EPiServer.Mail.Sources.SampleSource/sql/SampleSource.sql")]
        [InlineData("70B89FBE-3224-4BF6-B978-BF684C6087FB", "spEPiServerMailSetEPiServerRecipientUnsubscribed", "INSERT INTO tblEPiServerMailEPiServerRecipientUnsubscribed SELECT unqID FROM tblCMSUser", "EPiServer.Mail.Sources.EPiServerSource/sql/EPiServerSource.sql")]
        public void AFailingUnsubscribeRollsBackAndReachesTheCaller(string sourceId, string procedure, string change, string schemaFile)
        {
            IRecipientSource source = EPiServerMailModule.GetRecipientSource(new Guid(sourceId));
            int total;
            RecipientContainer list = Lists(source, null, out total).First();
            Recipient recipient = source.GetRecipients(list).First();
            // The procedure is replaced with one that first changes every row and then raises an
            // error; if the source did not roll back, that change would remain.
            Database.Execute("DROP FUNCTION " + procedure + "; CREATE FUNCTION " + procedure + "(id uuid, flag boolean) RETURNS void LANGUAGE plpgsql AS $$ BEGIN " + change + "; RAISE EXCEPTION 'failed'; END $$");
            try
            {
                Assert.Throws<PostgresException>(() => source.UnsubscribeRecipient(recipient, true));
            }
            finally
            {
                // In finally so that the next tests get the real procedure back even when the
                // assertion fails; the schema file creates it again.
                Database.Execute("DROP FUNCTION " + procedure);
                Database.LoadSchemaFile(schemaFile);
            }
            // The source must have closed the transaction it opened, with none left open on the
            // shared handler.
            Assert.False(DatabaseHandler.Instance.InTransaction);
            // No recipient may be left unsubscribed, which shows the change made before the raise
            // was undone.
            Assert.All(source.GetRecipients(list), r => Assert.False(r.IsUnsubscribed));
        }

        [Fact]
        public void UnsubscribeInsideTheCallersTransactionLeavesTheOutcomeToTheCaller()
        {
            IRecipientSource source = EPiServerMailModule.GetRecipientSource(SampleSourceId);
            // Alerts has only one subscriber, so Single is safe.
            Recipient recipient = source.GetRecipients(source.GetRecipientContainer(Alerts)).Single();
            DatabaseHandler.Instance.BeginTransaction();
            source.UnsubscribeRecipient(recipient, true);
            // The source must join the transaction the caller opened, leaving it open rather than
            // committing it.
            Assert.True(DatabaseHandler.Instance.InTransaction);
            DatabaseHandler.Instance.Rollback();
            // The caller's rollback also undoes the source's unsubscribe.
            Assert.False(source.GetRecipient(recipient.ID).IsUnsubscribed);
        }
    }
}
