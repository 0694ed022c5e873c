using System;
using System.Collections.Generic;
using CVGuiMsg;
using ManagedLogging;

namespace CVReportSearch
{
    /// <summary>
    /// Pushes the enabled metrics reports of the cloud database, one searchable summary data
    /// source each, then their own federation.
    /// </summary>
    public class MetricsReport : Report
    {
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// Metrics reports come from the cloud database, so the web console address is not used.
        /// </summary>
        public MetricsReport(string reportWebConsoleURL, string analyticwebserverurl, int cloudId, string userGUID)
        {
            _analyticwebserverurl = analyticwebserverurl;
            _cloudId = cloudId;
            _userGUID = userGUID;
            IsSuccessful = false;
        }

        /// <summary>
        /// Returns the result of saving federation info, or false if the report list could not be
        /// read or an exception escaped.
        /// </summary>
        public bool GetAllReports()
        {
            bool ret = false;
            string _mName = "MetricsReport.GetAllReports";
            try
            {
                List<ReportMetadata> reports = DBOperation.GetMetricsReportInfo(_cloudId);
                if (reports == null)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Unable to get the metrics report list.");
                    return ret;
                }
                // As for custom reports, every metrics row is marked deleted first; the reports
                // pushed below are written back, so only those gone from the list stay marked.
                DBOperation.MarkDeletedReport(0, CVReportSearchMsgType.RPT_METRICS_TYPE);

                List<ReportMetadata> list = new List<ReportMetadata>();
                foreach (ReportMetadata report in reports)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, _mName, "Pushing metrics report [{0}].", report.reportDisplayName);
                    list.Add(SendDummyReport(report));
                }

                ret = SaveFederationInfo(list, "MetricsReportFederatedDS", "MetricsReportFederatedHandler",
                    CVReportSearchMsgType.INDEXFEDERATION_FOR_CLOUDREPORTS, CVReportSearchMsgType.Metric);
                if (ret == true)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, _mName, "Successfully saved federated info");
                }
                else
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Error while saving federated Info.");
                }
            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Exception {0}.", ex.Message);
            }
            return ret;
        }
    }
}
