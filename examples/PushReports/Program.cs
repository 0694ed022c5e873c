// Plays the host program: PushReports [client id] [report type] [report id]
// Report type 1 pushes custom reports, 2 metrics reports, 3 (or 0) both.
using System;
using CVReportSearch;

namespace PushReports
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A missing argument takes its default (client 0, type 3 for both kinds, report 0); an
            // argument that is not a whole number makes int.Parse throw before the search is
            // built.
            int clientId = args.Length > 0 ? int.Parse(args[0]) : 0;
            int reportType = args.Length > 1 ? int.Parse(args[1]) : 3;
            int reportId = args.Length > 2 ? int.Parse(args[2]) : 0;

            CVRptSearch search = new CVRptSearch(clientId, reportType, reportId);
            WebReportMsg.AdvanceReportStatus status = (WebReportMsg.AdvanceReportStatus)search.Init();
            Console.WriteLine("Init: {0} ({1})", status, (int)status);
            Console.WriteLine("web console: {0}", search.GetBaseURL());
            Console.WriteLine("analytics server: {0}", search.GetAnalyticWebServerURL());

            // PushReportsData fills these two by ref, but they are not printed; only the returned
            // status is shown.
            int errorCode = 0;
            string errorMessage = "";
            status = (WebReportMsg.AdvanceReportStatus)search.PushReportsData(ref errorCode, ref errorMessage);
            Console.WriteLine("PushReportsData: {0} ({1})", status, (int)status);
            // The Init status is printed but never stops the push, so the exit code depends only
            // on PushReportsData: 0 for CV_RPT_OK, otherwise 1.
            return status == WebReportMsg.AdvanceReportStatus.CV_RPT_OK ? 0 : 1;
        }
    }
}
