/*
 * Carries one mail report between the ExtDirect client and MailReportLogic, using the client's
 * lowercase field names. The constructor creates an empty datapoints list, but recipients stays
 * null unless the client or GetReportMailingConfigurations sets it.
 */
using System;
using System.Collections.Generic;
using ExtDirectStack.Attributes;
using VALTABEX.Project.Extensions.AutoMailer;

namespace VALTABEX.Project.Extensions.Portal._90_ReportManagement.WebHelper
{
    public class MailReportData
    {
        public int id { get; set; }
        public string description {get; set; }
        public int sendFrequency { get; set; }
        public DateTime time { get; set; }
        public int range { get; set; }
        public int representation { get; set; }
        public string template { get; set; }
        public string fileFormat { get; set; }
        public List<Recipient> recipients { get; set; }
        public List<Dictionary<string, object>> datapoints { get; set; } 

        public MailReportData()
        {
            datapoints = new List<Dictionary<string, object>>();
        }
    }
}
