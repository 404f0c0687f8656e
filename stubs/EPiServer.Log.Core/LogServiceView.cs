// Stand-in for EPiServer.Log.Core.LogServiceView of the log core: starts the ILogServer registered
// in the ClassFactory and logs (through log4net) every message it receives. The running server is
// kept for the process, so Stop on any instance stops it.
using System;
using EPiServer.BaseLibrary;
using log4net;

namespace EPiServer.Log.Core
{
    public class LogServiceView
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(LogServiceView));
        private static readonly object s_lock = new object();
        private static ILogServer s_server;

        public void Start()
        {
            lock (s_lock)
            {
                ILogServer server = (ILogServer)ClassFactory.CreateInstance(typeof(ILogServer));
                server.Start(Show);
                s_server = server;
            }
        }

        public void Stop()
        {
            lock (s_lock)
            {
                if (s_server == null)
                    return;
                s_server.Stop();
                s_server = null;
            }
        }

        private static void Show(IMessage message)
        {
            s_log.Info(message.Text);
        }
    }
}
