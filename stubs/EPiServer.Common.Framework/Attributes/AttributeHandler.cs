// Stand-in for the common framework's attributes (EPiServer.Common.Attributes): named, typed values
// that an owner type (such as a member) carries, kept in PostgreSQL.
using System;
using System.Collections.Generic;
using System.Data.Common;
using EPiServer.Common.Data;

namespace EPiServer.Common.Attributes
{
    public interface IAttribute
    {
        string Name { get; }
    }

    public class Attribute : IAttribute
    {
        public Attribute(string name, Type ownerType, Type valueType)
        {
            Name = name;
            OwnerType = ownerType;
            ValueType = valueType;
        }

        public string Name { get; private set; }

        public Type OwnerType { get; private set; }

        public Type ValueType { get; private set; }

        public bool IsHidden { get; set; }
    }

    public class AttributeHandler
    {
        private static readonly AttributeHandler s_instance = new AttributeHandler();

        public static AttributeHandler Instance
        {
            get { return s_instance; }
        }

        public IList<IAttribute> GetAttributes(Type ownerType)
        {
            List<IAttribute> attributes = new List<IAttribute>();
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader("spEPiServerCommonGetAttributes", ownerType.FullName))
            {
                while (reader.Read())
                    attributes.Add(new Attribute(reader.GetString(0), ownerType, Type.GetType(reader.GetString(1))) { IsHidden = reader.GetBoolean(2) });
            }
            return attributes;
        }

        public void AddAttribute(Attribute attribute)
        {
            DatabaseHandler.Instance.ExecuteNonQuery("spEPiServerCommonAddAttribute", attribute.Name, attribute.OwnerType.FullName, attribute.ValueType.FullName, attribute.IsHidden);
        }
    }
}
