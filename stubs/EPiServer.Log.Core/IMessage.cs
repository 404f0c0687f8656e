// Stand-in for EPiServer.Log.Core.IMessage of the log core: one log message a log server received.
namespace EPiServer.Log.Core
{
    public interface IMessage
    {
        string Text { get; set; }
    }
}
