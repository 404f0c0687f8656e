// Stand-in for the installer framework's unique naming: names (database, logins) that a wizard
// makes unique by appending a number until the name's check accepts it.
using System.Collections.Generic;

namespace EPiServer.Install.Common
{
    public delegate bool IsUniqueNameDelegate(string name);

    public class UniqueNameEntry
    {
        public UniqueNameEntry(VersionedReferenceTypeValue<string> value, int maxLength, IsUniqueNameDelegate isUniqueName)
        {
            Value = value;
            MaxLength = maxLength;
            IsUniqueName = isUniqueName;
        }

        public VersionedReferenceTypeValue<string> Value { get; private set; }

        public int MaxLength { get; private set; }

        public IsUniqueNameDelegate IsUniqueName { get; private set; }
    }

    public static class UniqueNaming
    {
        public static void MakeNamesUnique(List<UniqueNameEntry> entries)
        {
            foreach (UniqueNameEntry entry in entries)
            {
                string name = entry.Value.Value;
                if (string.IsNullOrEmpty(name))
                    continue;
                string candidate = name;
                for (int i = 1; !entry.IsUniqueName(candidate); i++)
                {
                    string suffix = i.ToString();
                    candidate = (name.Length + suffix.Length > entry.MaxLength ? name.Substring(0, entry.MaxLength - suffix.Length) : name) + suffix;
                }
                entry.Value.Value = candidate;
            }
        }
    }
}
