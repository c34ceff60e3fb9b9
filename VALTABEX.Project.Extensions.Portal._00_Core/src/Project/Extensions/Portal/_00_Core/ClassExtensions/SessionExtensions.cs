/*
 * Extension methods that keep per-session state in Session2.Data: a dictionary of download tickets
 * keyed by ticket ID and a list of handler IDs, both created on first use, plus reads of the
 * stored operator and password. The ticket creators build a file-system or database ticket, file
 * it under its own ID and hand back that ID, which a later call passes to GetDownloadTicket to get
 * the ticket back. The last two methods convert DateTime to and from JavaScript millisecond
 * timestamps.
 */
using System;
using System.Collections.Generic;
using ExtDirectStack;
using ExtDirectStack.ClassExtensions;
using VALTABEX.Project.Extensions.Portal._00_Core;
using VALTABEX.Project.Extensions.Portal._00_Core.Web;
using VALTABEX.Interface.Project.Configuration.Access;

namespace VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions
{
    public static class SessionExtensions
    {
        internal static Dictionary<string, AbstractDownloadTicket> GetDownloadTicketStore(this Session2 instance)
        {
            Dictionary<string, AbstractDownloadTicket> ret = null;
            var data = instance.Data;

            var ticketsDictIndex = "downloadTickets";

            // The store is created only when the key is absent, so later calls find the existing
            // entry under "downloadTickets".
            if (!data.ContainsKey(ticketsDictIndex))
            {
                data[ticketsDictIndex] = new Dictionary<string, AbstractDownloadTicket>();
            }

            ret = data[ticketsDictIndex].AsType<Dictionary<string, AbstractDownloadTicket>>();
            return ret;
        }

        public static AbstractDownloadTicket GetDownloadTicket(this Session2 instance, string ticketId)
        {
            var instanceAttributes = GetDownloadTicketStore(instance);
            AbstractDownloadTicket ret = null;
            // An unknown ticket ID returns null rather than throwing.
            if (instanceAttributes.ContainsKey(ticketId))
            {
                ret = instanceAttributes[ticketId];
            }

            return ret;
        }

        public static IOperator GetOperator(this Session2 instance)
        {
            // Unlike the ticket store and the handler list, these two read their key without
            // checking for it or creating it.
            return instance.Data["operator"].AsType<IOperator>();
        }

        public static string GetCurrentPwd(this Session2 instance)
        {
            return instance.Data["pwd"].AsType<string>();
        }

        public static List<string> GetOwnCovHandlerIds(this Session2 instance)
        {
            List<String> ret = null;
            var instanceAttributes = instance.Data;
            var covHandlerAttribute = "covHandlerIds";
            // Created on first use so callers always get a list to add to.
            if (!instanceAttributes.ContainsKey(covHandlerAttribute))
            {
                instanceAttributes[covHandlerAttribute] = new List<String>();
            }

            ret = instanceAttributes[covHandlerAttribute].AsType<List<String>>();
            return ret;
        }

        public static string CreateFileSystemDownloadTicket(this Session2 instance, string filePath, bool deleteAfterDownload, string mimeType, string downloadFileName)
        {
            var downloadTicketStore = instance.GetDownloadTicketStore();

            AbstractDownloadTicket downloadTicket
                = new FileSystemDownloadTicket(filePath, deleteAfterDownload, mimeType, downloadFileName);

            // Keyed by the ticket's own ID; a ticket with the same ID would replace the earlier
            // entry.
            downloadTicketStore[downloadTicket.ID] = downloadTicket;
            return downloadTicket.ID;
        }

        public static string CreateFileSystemDownloadTicket(this Session2 instance, string filePath, bool deleteAfterDownload, string mimeType, string downloadFileName, bool forceDownload)
        {
            // Creates the ticket through the basic overload, then looks it up by the returned ID
            // to set ForceDownload.
            var ret = instance.CreateFileSystemDownloadTicket(filePath, deleteAfterDownload, mimeType, downloadFileName);
            instance.GetDownloadTicket(ret).ForceDownload = forceDownload;
            return ret;
        }

        public static string CreateDatabaseDownloadTicket(this Session2 instance, int recordId, string downloadFileName)
        {
            var downloadTicketStore = instance.GetDownloadTicketStore();

            AbstractDownloadTicket downloadTicket
                = new DatabaseDownloadTicket(downloadFileName, recordId);

            downloadTicketStore[downloadTicket.ID] = downloadTicket;
            return downloadTicket.ID;
        }

        public static string CreateDatabaseDownloadTicket(this Session2 instance, int recordId, string downloadFileName, bool forceDownload)
        {
            var ret = instance.CreateDatabaseDownloadTicket(recordId, downloadFileName);
            instance.GetDownloadTicket(ret).ForceDownload = forceDownload;
            return ret;
        }

        public static long ToJavaScriptTicks(this DateTime instance)
        {
            // JavaScript time counts milliseconds from this UTC instant; one DateTime tick is 100
            // ns, hence the division by 10000.
            var dateIn1970 = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
            // Local times are converted to UTC first; Utc and Unspecified values are used as they
            // are. Example: 1970-01-01 00:00:01 UTC is 10,000,000 ticks past the epoch, giving
            // 1000.
            DateTime tmpDate = instance.Kind == DateTimeKind.Local ? instance.ToUniversalTime() : instance;
            return (tmpDate.Ticks - dateIn1970.Ticks) / 10000;
        }

        public static DateTime FromJavaScriptTicks(this DateTime instance, long ticks)
        {
            // The added constant is the tick count of the 1970 epoch from the method above, so
            // 1000 becomes 1970-01-01 00:00:01 UTC.
            instance = new DateTime((ticks * 10000) + 621355968000000000, DateTimeKind.Utc);
            return instance;
        }
    }
}
