// Stand-in for the CMS's pages (EPiServer.Core, EPiServer.DataAbstraction): pages and their
// published versions, kept in PostgreSQL (sql/Pages.sql). Each page serves its HTML at its
// StaticLinkURL in the host site.
using System;
using System.Collections.Generic;
using System.Data.Common;
using EPiServer.Common.Data;
using EPiServer.Core;

namespace EPiServer.Core
{
    public class PageReference
    {
        public PageReference(int id)
            : this(id, 0)
        {
        }

        public PageReference(int id, int workId)
        {
            ID = id;
            WorkID = workId;
        }

        /// <summary>The root above the top pages.</summary>
        public static readonly PageReference RootPage = new PageReference(0);

        public int ID { get; private set; }

        /// <summary>The version, 0 for the published one.</summary>
        public int WorkID { get; private set; }
    }

    public class PageData
    {
        public PageReference PageLink { get; internal set; }

        public string PageName { get; internal set; }

        /// <summary>True while the page has changes waiting to be published.</summary>
        public bool PendingPublish { get; internal set; }

        public string StaticLinkURL
        {
            get { return "/Page.aspx?id=" + PageLink.ID; }
        }
    }

    public class PageDataCollection : List<PageData>
    {
    }

    public class PageNotFoundException : Exception
    {
        public PageNotFoundException(PageReference page)
            : base("No page has the ID " + page.ID + ".")
        {
        }
    }
}

namespace EPiServer
{
    public class DataFactory
    {
        private static readonly DataFactory s_instance = new DataFactory();

        public static DataFactory Instance
        {
            get { return s_instance; }
        }

        /// <summary>The page; PageNotFoundException when there is none.</summary>
        public PageData GetPage(PageReference pageLink)
        {
            PageDataCollection pages = Load("spCMSGetPage", pageLink.ID);
            if (pages.Count == 0)
                throw new PageNotFoundException(pageLink);
            return pages[0];
        }

        public PageDataCollection GetChildren(PageReference pageLink)
        {
            return Load("spCMSGetChildren", pageLink.ID);
        }

        /// <summary>The page's published HTML, or null.</summary>
        public string GetPageHtml(PageReference pageLink)
        {
            return DatabaseHandler.Instance.GetScalar("spCMSGetPageHtml", pageLink.ID) as string;
        }

        private static PageDataCollection Load(string procedure, int id)
        {
            PageDataCollection pages = new PageDataCollection();
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader(procedure, id))
            {
                while (reader.Read())
                    pages.Add(new PageData { PageLink = new PageReference(reader.GetInt32(0)), PageName = reader.GetString(1), PendingPublish = reader.GetBoolean(2) });
            }
            return pages;
        }
    }
}

namespace EPiServer.DataAbstraction
{
    public class PageVersion
    {
        private PageVersion(PageReference id)
        {
            ID = id;
        }

        /// <summary>The page and the version's work ID.</summary>
        public PageReference ID { get; private set; }

        /// <summary>The page's published version, or null when it has none.</summary>
        public static PageVersion LoadPublishedVersion(PageReference pageLink)
        {
            object workId = DatabaseHandler.Instance.GetScalar("spCMSGetPublishedVersion", pageLink.ID);
            return workId == null || workId is DBNull ? null : new PageVersion(new PageReference(pageLink.ID, Convert.ToInt32(workId)));
        }
    }
}
