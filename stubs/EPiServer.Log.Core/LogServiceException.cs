// Stand-in for EPiServer.Log.Core.LogServiceException of the log core: the log service can not run.
using System;

namespace EPiServer.Log.Core
{
    [Serializable]
    public class LogServiceException : Exception
    {
        public LogServiceException(string message)
            : base(message)
        {
        }

        public LogServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
