// Stand-in for the community platform's clubs (EPiServer.Community.Club): clubs and their
// memberships, kept in PostgreSQL, and the club query.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using EPiServer.Common.Data;
using EPiServer.Common.Queries;
using EPiServer.Common.Security;

namespace EPiServer.Community.Club
{
    public class Club
    {
        public Club(int id, string name)
        {
            ID = id;
            Name = name;
        }

        public int ID { get; private set; }

        public string Name { get; private set; }
    }

    public class ClubCollection : List<Club>
    {
    }

    public enum MembershipApproval
    {
        Approved,
        Pending
    }

    public enum MembershipType
    {
        Member,
        Moderator
    }

    public class Membership
    {
        public Membership(IUser user, MembershipType membershipType)
        {
            User = user;
            MembershipType = membershipType;
        }

        public IUser User { get; private set; }

        public MembershipType MembershipType { get; private set; }
    }

    public class ClubHandler
    {
        private static readonly ClubHandler s_instance = new ClubHandler();

        public static ClubHandler Instance
        {
            get { return s_instance; }
        }

        /// <summary>One page (numbered from 1) of the club's memberships with this approval.</summary>
        public IList<Membership> GetMembers(Club club, MembershipApproval approval, int page, int pageSize, out int totalItems)
        {
            List<Tuple<int, MembershipType>> rows = new List<Tuple<int, MembershipType>>();
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerCommunityGetClubMembers", club.ID, approval))
            {
                while (reader.Read())
                    rows.Add(Tuple.Create(reader.GetInt32(0), (MembershipType)reader.GetInt32(1)));
            }
            totalItems = rows.Count;
            return rows.Skip((int)Math.Min(int.MaxValue, (page - 1L) * pageSize)).Take(pageSize)
                .Select(row => new Membership(User.Load("spEPiServerCommunityGetUser", row.Item1).Single(), row.Item2)).ToList();
        }
    }
}

namespace EPiServer.Community.Club.Queries
{
    /// <summary>Selects the clubs whose name is the criterion's value, or all clubs without one.</summary>
    [Serializable]
    public class ClubQuery : IQuery
    {
        public StringCriterion Name { get; set; }

        public System.Collections.IEnumerable Execute()
        {
            ClubCollection clubs = new ClubCollection();
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerCommunityClubQuery", Name == null ? null : Name.Value))
            {
                while (reader.Read())
                    clubs.Add(new Club(reader.GetInt32(0), reader.GetString(1)));
            }
            return clubs;
        }
    }
}
