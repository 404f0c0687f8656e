// Stand-in for the common framework's members (EPiServer.Common.Security): a member with its
// attribute values and module access rights, kept in PostgreSQL.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using EPiServer.Common.Attributes;
using EPiServer.Common.Data;
using EPiServer.Common.Queries;

namespace EPiServer.Common.Security
{
    public interface IUser
    {
        int ID { get; }
        string UserName { get; }
        string GivenName { get; }
        string SurName { get; }
        string Alias { get; }
        string EMail { get; }
        T GetAttributeValue<T>(string name);
        void SetAttributeValue<T>(string name, T value);
        IAttribute GetAttribute(string name);
        IModuleAccessRights GetTotalModuleAccessRights(string moduleName);
    }

    public interface IModuleAccessRights
    {
        bool Read { get; }
        bool Administrate { get; }
    }

    public class UserCollection : List<IUser>
    {
    }

    public class User : IUser
    {
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

        public int ID { get; private set; }
        public string UserName { get; set; }
        public string GivenName { get; set; }
        public string SurName { get; set; }
        public string Alias { get; set; }
        public string EMail { get; set; }

        public T GetAttributeValue<T>(string name)
        {
            string value;
            return m_values.TryGetValue(name, out value) && value != null ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : default(T);
        }

        public void SetAttributeValue<T>(string name, T value)
        {
            m_values[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The member attribute of this name, or null when members have none.</summary>
        public IAttribute GetAttribute(string name)
        {
            return AttributeHandler.Instance.GetAttributes(typeof(IUser)).FirstOrDefault(attribute => attribute.Name == name);
        }

        public IModuleAccessRights GetTotalModuleAccessRights(string moduleName)
        {
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerCommonGetModuleAccessRights", ID, moduleName))
                return AccessRights.FromReader<AccessRights>(reader);
        }

        /// <summary>Stores the member's names and attribute values.</summary>
        public void Save()
        {
            DatabaseHandler.Instance.ExecuteNonQuery("spEPiServerCommonUpdateUser", ID, GivenName, SurName, Alias, EMail);
            foreach (KeyValuePair<string, string> value in m_values)
                DatabaseHandler.Instance.ExecuteNonQuery("spEPiServerCommonSetUserAttributeValue", ID, value.Key, value.Value);
        }

        public override bool Equals(object obj)
        {
            User other = obj as User;
            return other != null && other.ID == ID;
        }

        public override int GetHashCode()
        {
            return ID;
        }

        /// <summary>The members a procedure returns (ID, user name, given name, surname, alias, e-mail), with their attribute values.</summary>
        public static UserCollection Load(string procedure, params object[] args)
        {
            UserCollection users = new UserCollection();
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader(procedure, args))
            {
                while (reader.Read())
                {
                    users.Add(new User
                    {
                        ID = reader.GetInt32(0),
                        UserName = reader.GetString(1),
                        GivenName = reader.IsDBNull(2) ? null : reader.GetString(2),
                        SurName = reader.IsDBNull(3) ? null : reader.GetString(3),
                        Alias = reader.IsDBNull(4) ? null : reader.GetString(4),
                        EMail = reader.IsDBNull(5) ? null : reader.GetString(5)
                    });
                }
            }
            foreach (User user in users)
            {
                using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerCommonGetUserAttributeValues", user.ID))
                {
                    while (reader.Read())
                        user.m_values[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
                }
            }
            return users;
        }
    }

    /// <summary>Access rights read from a row of Read, Create, Change, Administrate; none without a row.</summary>
    public class AccessRights : IModuleAccessRights
    {
        public bool Read { get; private set; }
        public bool Create { get; private set; }
        public bool Change { get; private set; }
        public bool Administrate { get; private set; }

        public static T FromReader<T>(DbDataReader reader) where T : AccessRights, new()
        {
            T rights = new T();
            if (reader.Read())
            {
                rights.Read = reader.GetBoolean(0);
                rights.Create = reader.GetBoolean(1);
                rights.Change = reader.GetBoolean(2);
                rights.Administrate = reader.GetBoolean(3);
            }
            return rights;
        }
    }

    /// <summary>Selects the members whose attributes meet every criterion.</summary>
    [Serializable]
    public class UserQuery : IQuery
    {
        private readonly Dictionary<string, CriterionBase> m_criteria = new Dictionary<string, CriterionBase>();

        public CriterionBase this[string attributeName]
        {
            get { return m_criteria[attributeName]; }
            set { m_criteria[attributeName] = value; }
        }

        public System.Collections.IEnumerable Execute()
        {
            return User.Load("spEPiServerCommonUserQuery", m_criteria.Keys.ToArray(), m_criteria.Values.Select(c => c.StoredValue).ToArray());
        }
    }
}
