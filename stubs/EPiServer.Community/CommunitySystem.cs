// Stand-in for the community platform's entry point (EPiServer.Community.CommunitySystem) and its
// security handler over the stored members, and for its search extension contracts.
using EPiServer.Common.Queries;
using EPiServer.Common.Security;

namespace EPiServer.Community
{
    public class CommunitySystem
    {
        private static readonly CommunityContext s_context = new CommunityContext();

        public static CommunityContext CurrentContext
        {
            get { return s_context; }
        }
    }

    public class CommunityContext
    {
        private readonly SecurityHandler m_security = new SecurityHandler();

        public SecurityHandler DefaultSecurity
        {
            get { return m_security; }
        }
    }

    public class SecurityHandler
    {
        /// <summary>A member not yet stored.</summary>
        public IUser NewUser
        {
            get { return new User(); }
        }

        public UserCollection GetQueryResult(UserQuery query)
        {
            return QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(query);
        }

        public UserCollection GetQueryResult(UserQuery query, int page, int pageSize, out int totalItems)
        {
            return QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(query, System.TimeSpan.Zero, page, pageSize, out totalItems);
        }

        public void UpdateUser(IUser user)
        {
            ((User)user).Save();
        }
    }
}

namespace EPiServer.Community.Web.Extension
{
    /// <summary>A search page that hands itself to its extensions; its query is the search's.</summary>
    public interface IExtendableSearch
    {
        IQuery SearchExtensionQuery { get; }
    }

    public interface ISearchExtension
    {
        void InitializeSearchExtension(IExtendableSearch search);
    }
}
