// Stand-in for EPiServer.Log.Core.Message of the log core: the default IMessage.
namespace EPiServer.Log.Core
{
    public class Message : IMessage
    {
        public string Text { get; set; }
    }
}
