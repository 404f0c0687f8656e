/*
 * Exposes the links between mail messages and CMS pages as public static methods, each of which
 * hands off to CMSContentSourceFactory for the database work. The one method with its own logic
 * collects the links of a page's children and reuses the list lookup to fetch the messages sent
 * from any of those child pages.
 */
using EPiServer.Core;
using EPiServer.Mail.Core.EP.Data;
using System.Collections;

namespace EPiServer.Mail.Core.EP
{
    /// <summary>
    /// Used to handle which CMS content the mail is sent from
    /// </summary>
    public class CMSContentSourceHandler
    {
        public static void AddPageContentSource(Message message, int pageId, int workId)
        {
            CMSContentSourceFactory.AddPageContentSource(message, pageId, workId);
        }

        public static PageReference GetPageReferenceByMessage(Message message)
        {
            return CMSContentSourceFactory.GetPageReferenceByMessage(message);
        }

        public static MessageCollection GetMessagesByPageReference(PageReference pageReference)
        {
            return CMSContentSourceFactory.GetMessagesByPageReference(pageReference);
        }

        public static MessageCollection GetMessagesByPageReferenceList(ArrayList pageReferenceList)
        {
            return CMSContentSourceFactory.GetMessagesByPageReferenceList(pageReferenceList);
        }

        public static MessageCollection GetMessagesChildrenByPageReference(PageReference pageReference)
        {
            // Stays null when no page reference is given, so callers get null rather than an empty
            // collection.
            MessageCollection messageCollection = null;
            if (pageReference != null)
            {
                PageDataCollection pdc = DataFactory.Instance.GetChildren(pageReference);
                ArrayList pageIDs = new ArrayList();
                foreach (PageData pd in pdc)
                {
                    pageIDs.Add(pd.PageLink);
                }
                // A page with no children gives an empty list, which still goes through the list
                // lookup.
                messageCollection = GetMessagesByPageReferenceList(pageIDs);
            }
            return messageCollection;
        }
    }
}
