/*
 * Checks CVRptSearch's setup steps and push results against the servers and settings tables that
 * StandInTest provides. Init and the address lookups read the StandInSetting and StandInWebConsole
 * tables. PushReportsData is taken through its precondition failures one by one, and the combined
 * push is made to fail for metrics reports, custom reports or both. Each step changes one table
 * row, environment variable or server, then expects one AdvanceReportStatus value.
 */
using System;
using WebReportMsg;
using Xunit;

namespace CVReportSearch.Tests
{
    public class CVRptSearchTests : StandInTest
    {
        [Fact]
        public void Init_LoadsTheAdminUser_AndFailsWithoutOne()
        {
            Assert.Equal((int)AdvanceReportStatus.CV_RPT_OK, new CVRptSearch().Init());

            Sql("DELETE FROM StandInSetting WHERE Name = 'AdminUser'");
            Assert.Equal((int)AdvanceReportStatus.CV_RPT_WS_LOGIN_USER_ERROR, new CVRptSearch().Init());
        }

        [Fact]
        public void AddressLookups_CutTheWebConsoleUrl_AndKeepTheFirstFound()
        {
            CVRptSearch search = new CVRptSearch();
            Assert.Equal(WebConsole.Url, search.GetBaseURL());
            Assert.Equal(Analytics.Url, search.GetAnalyticWebServerURL());

            // The same instance still returns the web console server's URL after WebURL is
            // rewritten, so the lookup is expected to keep the first value it found.
            Sql("UPDATE StandInWebConsole SET WebURL = 'http://elsewhere/webconsole'");
            Assert.Equal(WebConsole.Url, search.GetBaseURL());
        }

        [Fact]
        public void PushReportsData_ReturnsEachPreconditionsStatus_BeforeAnyPush()
        {
            CVRptSearch search = new CVRptSearch(0, 3, 0);
            int errorCode = 0;
            string message = "";
            Assert.Equal((int)AdvanceReportStatus.CV_RPT_WS_LOGIN_USER_ERROR, search.PushReportsData(ref errorCode, ref message));

            Assert.Equal(0, search.Init());
            // The web console rows stay deleted for the rest of the test. The later steps still
            // expect the host name and analytics statuses, so those checks are expected to come
            // before the web console URL check.
            Sql("DELETE FROM StandInWebConsole");
            Assert.Equal((int)AdvanceReportStatus.CV_RPT_WS_APACHEURL_ERROR, search.PushReportsData(ref errorCode, ref message));

            string hostName = Environment.GetEnvironmentVariable("CV_COMMSERV_HOSTNAME");
            Environment.SetEnvironmentVariable("CV_COMMSERV_HOSTNAME", null);
            try
            {
                Assert.Equal((int)AdvanceReportStatus.CV_RPT_WS_CS_NAME_ERROR, search.PushReportsData(ref errorCode, ref message));
            }
            finally
            {
                // The variable belongs to the whole process, so it is restored in finally even
                // when the assertion fails.
                Environment.SetEnvironmentVariable("CV_COMMSERV_HOSTNAME", hostName);
            }

            Sql("UPDATE StandInSetting SET Value = '0' WHERE Name = 'CloudId'");
            Assert.Equal((int)AdvanceReportStatus.CV_RPT_WS_AWS_URL_ERROR, search.PushReportsData(ref errorCode, ref message));

            Sql("DELETE FROM StandInSetting WHERE Name = 'AnalyticsURL'");
            Assert.Equal((int)AdvanceReportStatus.CV_RPT_WS_AWS_URL_ERROR, search.PushReportsData(ref errorCode, ref message));
            // Each failing precondition is expected to stop the push before any data source
            // reaches the analytics server.
            Assert.Empty(Analytics.DataSources);
        }

        [Fact]
        public void PushBoth_TellsWhichKindFailed()
        {
            // Report type 0 means both kinds.
            Assert.Equal(AdvanceReportStatus.CV_RPT_OK, Push(0));
            Assert.Contains(Rows(), row => row.Name == "CustomReportFederatedDS");
            Assert.Contains(Rows(), row => row.Name == "MetricsReportFederatedDS");

            Sql("DELETE FROM StandInMetricsReport");
            // With the metrics report table empty, only the metrics kind fails, and the status
            // names that kind alone.
            Assert.Equal(AdvanceReportStatus.CV_RPT_WS_METRICS_ERROR, Push(3));

            // Closing the web console's listener makes the custom kind fail as well, and with both
            // kinds failing the status is CV_RPT_WS_ALL_ERROR.
            WebConsole.Dispose();
            Assert.Equal(AdvanceReportStatus.CV_RPT_WS_ALL_ERROR, Push(3));

            // The web console stays closed, so restoring a metrics report leaves only the custom
            // kind failing.
            Sql("INSERT INTO StandInMetricsReport (ReportId, ReportName, Status) VALUES (1001, 'SLA Summary', 'Enabled')");
            Assert.Equal(AdvanceReportStatus.CV_RPT_WS_CUS_ERROR, Push(3));
        }
    }
}
