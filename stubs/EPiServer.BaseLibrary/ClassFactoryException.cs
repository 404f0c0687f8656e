// Stand-in for EPiServer.BaseLibrary.ClassFactoryException of the base library: a class could not
// be registered, found or loaded.
using System;

namespace EPiServer.BaseLibrary
{
    [Serializable]
    public class ClassFactoryException : Exception
    {
        public ClassFactoryException(string message)
            : base(message)
        {
        }

        public ClassFactoryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
