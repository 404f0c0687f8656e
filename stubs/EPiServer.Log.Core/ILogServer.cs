// Stand-in for EPiServer.Log.Core.ILogServer of the log core: a source of log messages, which it
// hands to the given handler as they come in.
using System;

namespace EPiServer.Log.Core
{
    public interface ILogServer
    {
        void Start(Action<IMessage> received);

        void Stop();
    }
}
