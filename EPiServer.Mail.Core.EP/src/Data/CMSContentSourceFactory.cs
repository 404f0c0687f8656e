/*
 * Runs the stored procedures that link a mail message to the CMS page and version it came from,
 * and that look up that link in either direction. Rows read back become PageReference values, or
 * Message objects built through EPiServerMailFactory.ConstructMessage. Every call goes through the
 * shared DatabaseHandler instance.
 */
using System;
using System.Text;
using EPiServer.Common.Data;
using System.Data.Common;
using System.Data;
using EPiServer.Core;
using EPiServer.Mail.Core.Data;
using System.Collections;

namespace EPiServer.Mail.Core.EP.Data
{
    /// <summary>
    /// Used by CMSContentSourceHandler
    /// </summary>
    public class CMSContentSourceFactory
    {
        internal static void AddPageContentSource(Message message, int pageId, int workId)
        {
            // Opens and ends a transaction only when none is active, so an open transaction
            // belonging to the caller is joined and left for the caller to commit or roll back.
            bool createTransaction = !DatabaseHandler.Instance.InTransaction;
            if (createTransaction)
            {
                DatabaseHandler.Instance.BeginTransaction();
            }
            try
            {
                // The scalar result is discarded; message.ID, pageId and workId are passed in that
                // order.
                DatabaseHandler.Instance.GetScalar(true, "spEPiServerMailCMSContentSourceAddMessage", message.ID, pageId, workId);
                if (createTransaction)
                {
                    DatabaseHandler.Instance.Commit();
                }
            }
            catch (Exception)
            {
                if (createTransaction)
                {
                    DatabaseHandler.Instance.Rollback();
                }
                // Rethrows with the original stack trace after any rollback.
                throw;
            }
        }

        internal static PageReference GetPageReferenceByMessage(Message message)
        {
            PageReference retVal = null;
            using (DbDataReader dr = DatabaseHandler.Instance.GetReader("spEPiServerMailCMSContentSourceGetPageByMessageID", message.ID))
            {
                // Only the first column of the first row is read; with no row the result stays
                // null.
                if (dr.Read())
                {
                    retVal = new PageReference(dr.GetInt32(0));
                }
            }
            return retVal;
        }

        internal static MessageCollection GetMessagesByPageReference(PageReference pageReference)
        {
            ArrayList pageIDs = new ArrayList();
            pageIDs.Add(pageReference);
            return GetMessagesByPageReferenceList(pageIDs);
        }

        internal static MessageCollection GetMessagesByPageReferenceList(ArrayList pageReferenceList)
        {
            // Joins the page IDs with commas into one text value, which is the only parameter
            // passed to the procedure.
            StringBuilder list = new StringBuilder();            
            for (int i = 0; i < pageReferenceList.Count; i++)
            {
                list.Append(((PageReference)pageReferenceList[i]).ID);
                if (i < pageReferenceList.Count + 1)
                {
                    list.Append(",");
                }
            }

            using (DbDataReader dr = DatabaseHandler.Instance.GetReader("spEPiServerMailCMSContentSourceGetMessagesByPageID", list.ToString()))
            {
                MessageCollection messages = new MessageCollection();
                while (dr.Read())
                {
                    messages.Add(EPiServerMailFactory.ConstructMessage(dr));
                }
                return messages;
            }
        }
    }
}
