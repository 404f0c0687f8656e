// Stand-in for EPiServer.Log.Core.FileLoaderServer of the log core: loads the log messages of a
// file, one a line, from the appSetting "EPiServer.Log.Core.FileLoaderServer.File" (a relative path
// is taken from the program's folder). Start returns once the file is read.
using System;
using System.Configuration;
using System.IO;
using EPiServer.BaseLibrary;

namespace EPiServer.Log.Core
{
    public class FileLoaderServer : ILogServer
    {
        public void Start(Action<IMessage> received)
        {
            string file = ConfigurationManager.AppSettings["EPiServer.Log.Core.FileLoaderServer.File"];
            if (String.IsNullOrEmpty(file))
                throw new LogServiceException("The appSetting EPiServer.Log.Core.FileLoaderServer.File is not set.");

            foreach (string line in File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)))
            {
                IMessage message = (IMessage)ClassFactory.CreateInstance(typeof(IMessage));
                message.Text = line;
                received(message);
            }
        }

        public void Stop()
        {
        }
    }
}
