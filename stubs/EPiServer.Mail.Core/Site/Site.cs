// Stand-in for the mail core's sites (EPiServer.Mail.Core.Site): the sites kept in PostgreSQL, each
// user's rights on them, and the events raised when a site is added or removed.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using EPiServer.Common.Data;
using EPiServer.Common.Security;
using EPiServer.Framework.Initialization;

namespace EPiServer.Mail.Core.Site
{
    public interface ISite
    {
        int ID { get; }

        string Name { get; }
    }

    public class Site : ISite
    {
        public Site(int id, string name)
        {
            ID = id;
            Name = name;
        }

        public int ID { get; private set; }

        public string Name { get; private set; }
    }

    public class SiteCollection : List<Site>
    {
    }

    public class SiteEventArgs : EventArgs
    {
        public SiteEventArgs(ISite site)
        {
            Site = site;
        }

        public ISite Site { get; private set; }
    }

    public delegate void SiteEventHandler(SiteEventArgs args);

    public interface IUserSiteAccessRights
    {
        bool Read { get; }
        bool Create { get; }
        bool Change { get; }
        bool Administrate { get; }
    }

    public class UserSiteAccessRights : AccessRights, IUserSiteAccessRights
    {
    }

    public class SiteHandler
    {
        private static readonly SiteHandler s_instance = new SiteHandler();

        public static SiteHandler Instance
        {
            get { return s_instance; }
        }

        public event SiteEventHandler SiteAdded;

        public event SiteEventHandler SiteRemoved;

        /// <summary>The site this application runs as (the appSettings key "SiteId"), or null.</summary>
        public ISite CurrentSite
        {
            get
            {
                int id;
                return int.TryParse(SiteMappingConfiguration.Instance.SiteId, out id) ? GetSite(id) : null;
            }
        }

        public SiteCollection GetSiteList()
        {
            SiteCollection sites = new SiteCollection();
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerMailGetSites"))
            {
                while (reader.Read())
                    sites.Add(new Site(reader.GetInt32(0), reader.GetString(1)));
            }
            return sites;
        }

        /// <summary>The site with this ID; null for -1 and unknown IDs.</summary>
        public ISite GetSite(int id)
        {
            return GetSiteList().FirstOrDefault(site => site.ID == id);
        }

        public IUserSiteAccessRights GetTotalUserSiteAccessRights(IUser user, ISite site)
        {
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerMailGetSiteAccessRights", site.ID, user.ID))
                return AccessRights.FromReader<UserSiteAccessRights>(reader);
        }

        public Site AddSite(string name)
        {
            Site site = new Site(Convert.ToInt32(DatabaseHandler.Instance.GetScalar("spEPiServerMailAddSite", name)), name);
            if (SiteAdded != null)
                SiteAdded(new SiteEventArgs(site));
            return site;
        }

        public void RemoveSite(ISite site)
        {
            DatabaseHandler.Instance.ExecuteNonQuery("spEPiServerMailRemoveSite", site.ID);
            if (SiteRemoved != null)
                SiteRemoved(new SiteEventArgs(site));
        }
    }
}
