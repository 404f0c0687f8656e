// The mail core's part as the host of recipient sources (a stand-in, not the mail core): it loads
// the sources configured in App.config through EPiServerMailModule and calls them as the mail
// core does.
//   sources
//   containers <source> [--site ID] [--page N] [--size N] [--sort Field:Ascending|Descending ...]
//   recipients <source> <container ID>
//   unsubscribe|subscribe <source> <recipient ID>
//   add-site <name> | remove-site <site ID>
// <source> is a source's ID or name.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Common.Sorting;
using EPiServer.Mail.Core;
using EPiServer.Mail.Core.Site;
using EPiServer.Mail.Core.Sources;

namespace MailCoreExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                Run(args);
                return 0;
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: sources | containers <source> [--site ID] [--page N] [--size N] [--sort Field:Direction ...] | recipients <source> <container ID> | unsubscribe|subscribe <source> <recipient ID> | add-site <name> | remove-site <site ID>");
                return 2;
            }
        }

        private static void Run(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            if (command == "sources")
            {
                foreach (IRecipientSource source in EPiServerMailModule.Sources)
                    Console.WriteLine("{0}  {1}", source.ID, source.Name);
                return;
            }
            if (args.Length < 2)
                throw new ArgumentException("Name a command and a source.");
            if (command == "add-site" || command == "remove-site")
            {
                // The sources are loaded first, as the mail module is, so that they hear of the change.
                EPiServerMailModule.Sources.Count.ToString();
                if (command == "add-site")
                    Console.WriteLine("added site {0}", SiteHandler.Instance.AddSite(args[1]).ID);
                else
                    SiteHandler.Instance.RemoveSite(SiteHandler.Instance.GetSite(int.Parse(args[1])) ?? throw new ArgumentException("No such site."));
                return;
            }
            IRecipientSource named = FindSource(args[1]);
            switch (command)
            {
                case "containers":
                    ListContainers(named, args.Skip(2).ToArray());
                    break;
                case "recipients":
                    RecipientContainer container = named.GetRecipientContainer(ParseGuid(args, 2));
                    if (container == null)
                        throw new ArgumentException("No such container.");
                    foreach (Recipient recipient in named.GetRecipients(container))
                        Console.WriteLine("{0}  {1}  {2}  {3}", recipient.ID, recipient.Email, recipient.IsUnsubscribed ? "unsubscribed" : "subscribed",
                            string.Join("; ", recipient.Attributes.Select(a => a.Name + "=" + a.Value)));
                    break;
                case "unsubscribe":
                case "subscribe":
                    Recipient found = named.GetRecipient(ParseGuid(args, 2));
                    if (found == null)
                        throw new ArgumentException("No such recipient.");
                    named.UnsubscribeRecipient(found, command == "unsubscribe");
                    Console.WriteLine("{0}d {1}", command, found.Email);
                    break;
                default:
                    throw new ArgumentException("Unknown command: " + command);
            }
        }

        private static void ListContainers(IRecipientSource source, string[] options)
        {
            ISite site = null;
            int page = 1, pageSize = int.MaxValue;
            List<RecipientContainerSortOrder> order = new List<RecipientContainerSortOrder>();
            for (int i = 0; i + 1 < options.Length; i += 2)
            {
                string value = options[i + 1];
                switch (options[i])
                {
                    case "--site": site = SiteHandler.Instance.GetSite(int.Parse(value)) ?? new Site(int.Parse(value), "Site " + value); break;
                    case "--page": page = int.Parse(value); break;
                    case "--size": pageSize = int.Parse(value); break;
                    case "--sort":
                        string[] parts = value.Split(':');
                        order.Add(new RecipientContainerSortOrder(
                            (RecipientContainerSortField)Enum.Parse(typeof(RecipientContainerSortField), parts[0], true),
                            parts.Length > 1 ? (SortingDirection)Enum.Parse(typeof(SortingDirection), parts[1], true) : SortingDirection.Ascending));
                        break;
                    default: throw new ArgumentException("Unknown option: " + options[i]);
                }
            }
            int total;
            RecipientContainerCollection containers = source.GetRecipientContainers(site, page, pageSize, out total, order.ToArray());
            Console.WriteLine("{0} container(s) in all", total);
            foreach (RecipientContainer container in containers)
                Console.WriteLine("{0}  {1}  {2} recipient(s)  created {3:yyyy-MM-dd HH:mm:ss}", container.ID, container.Name, container.NumOfRecipients, container.CreateDate);
        }

        private static IRecipientSource FindSource(string idOrName)
        {
            IRecipientSource source = EPiServerMailModule.Sources.FirstOrDefault(s => s.ID.ToString().Equals(idOrName, StringComparison.OrdinalIgnoreCase) || s.Name == idOrName);
            if (source == null)
                throw new ArgumentException("No configured source is named " + idOrName);
            return source;
        }

        private static Guid ParseGuid(string[] args, int index)
        {
            Guid id;
            if (args.Length <= index || !Guid.TryParse(args[index], out id))
                throw new ArgumentException("Give an ID.");
            return id;
        }
    }
}
