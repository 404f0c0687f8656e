// Stand-in for the mail core's site types (EPiServer.Mail.Core.Site).
namespace EPiServer.Mail.Core.Site
{
    public interface ISite
    {
        int ID { get; }

        string Name { get; }
    }

    public class Site : ISite
    {
        public Site(int id, string name)
        {
            ID = id;
            Name = name;
        }

        public int ID { get; private set; }

        public string Name { get; private set; }
    }
}
