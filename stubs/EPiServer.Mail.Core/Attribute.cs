// Stand-in for the mail core's recipient attribute types (EPiServer.Mail.Core): a name and a value.
using System.Collections.Generic;

namespace EPiServer.Mail.Core
{
    public class Attribute
    {
        public Attribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }

    public class AttributeCollection : List<Attribute>
    {
    }
}
