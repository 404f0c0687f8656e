// Stand-in for PowerShell's cmdlet and parameter attributes, and the verb names.
namespace System.Management.Automation
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CmdletAttribute : Attribute
    {
        public CmdletAttribute(string verbName, string nounName)
        {
            VerbName = verbName;
            NounName = nounName;
        }

        public string VerbName { get; private set; }

        public string NounName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class ParameterAttribute : Attribute
    {
        public bool Mandatory { get; set; }

        public bool ValueFromPipelineByPropertyName { get; set; }
    }

    /// <summary>
    /// Refuses a null or empty argument, or an empty collection, when the parameter is bound.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValidateNotNullOrEmptyAttribute : Attribute
    {
        public void Validate(string parameterName, object argument)
        {
            // Only the argument itself and a collection's count are checked here, while
            // PowerShell's attribute also refuses a collection that holds a null or empty element.
            bool empty = argument == null || argument is string s && s.Length == 0
                || argument is Collections.ICollection c && c.Count == 0;
            if (empty)
                throw new ParameterBindingException(string.Format(
                    "Cannot validate argument on parameter '{0}'. The argument is null or empty. Provide an argument that is not null or empty, and then try the command again.",
                    parameterName));
        }
    }

    public static class VerbsCommon
    {
        public const string Get = "Get";
    }

    public class ParameterBindingException : Exception
    {
        public ParameterBindingException(string message)
            : base(message)
        {
        }
    }
}
