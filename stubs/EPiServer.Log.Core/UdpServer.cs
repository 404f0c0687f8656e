// Stand-in for EPiServer.Log.Core.UdpServer of the log core: receives log messages as UDP
// datagrams (UTF-8 text, one message each, as a log4net UdpAppender sends them) on the address and
// port of the appSettings "EPiServer.Log.Core.UdpServer.Address" and "…Port".
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EPiServer.BaseLibrary;

namespace EPiServer.Log.Core
{
    public class UdpServer : ILogServer
    {
        private UdpClient _client;
        private Thread _thread;

        public void Start(Action<IMessage> received)
        {
            string address = ConfigurationManager.AppSettings["EPiServer.Log.Core.UdpServer.Address"];
            string port = ConfigurationManager.AppSettings["EPiServer.Log.Core.UdpServer.Port"];
            if (String.IsNullOrEmpty(address) || String.IsNullOrEmpty(port))
                throw new LogServiceException("The appSettings EPiServer.Log.Core.UdpServer.Address and EPiServer.Log.Core.UdpServer.Port are not set.");

            UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Parse(address), Int32.Parse(port)));
            _client = client;
            _thread = new Thread(() => Receive(client, received));
            _thread.IsBackground = true;
            _thread.Start();
        }

        public void Stop()
        {
            _client.Close();
            _thread.Join();
        }

        private static void Receive(UdpClient client, Action<IMessage> received)
        {
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] datagram;
                try
                {
                    datagram = client.Receive(ref sender);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                IMessage message = (IMessage)ClassFactory.CreateInstance(typeof(IMessage));
                message.Text = Encoding.UTF8.GetString(datagram).TrimEnd('\r', '\n');
                received(message);
            }
        }
    }
}
