using System.Linq;
using CVGuiMsg;
using WebReportMsg;
using Xunit;

namespace CVReportSearch.Tests
{
    public class MetricsReportTests : StandInTest
    {
        [Fact]
        public void PushMetricsReports_OneSummaryEach_ThenCleansUpRemovedOnes()
        {
            Assert.Equal(AdvanceReportStatus.CV_RPT_OK, Push(2));

            Assert.Equal("SLA Summary", Analytics.DataSource("SLASummary_2_MetricsReport_DUMMY").Rows[0]["NAME"]);
            Assert.NotNull(Analytics.DataSource("DiskLibraryGrowth_2_MetricsReport_DUMMY"));
            // Report 1003 is seeded as Disabled, so no LicenseUsage data source is made, while
            // 1002's upper-case ENABLED still counts.
            Assert.DoesNotContain(Analytics.DataSources.Values, ds => ds.Name.StartsWith("LicenseUsage"));
            var federation = Assert.Single(Analytics.FederatedSearches.Values);
            Assert.Equal("MetricsReportFederatedDS", federation.dataSourceName);
            var metrics = Rows().Where(row => row.Type == (int)CVReportSearchMsgType.Metric).ToArray();
            // Rows sorts by data source name, so DiskLibraryGrowth (1002) comes ahead of
            // SLASummary (1001).
            Assert.Equal(new[] { 1002, 1001 }, metrics.Select(row => row.ReportId));
            Assert.All(metrics, row => Assert.Equal(federation.federateSearchId, row.FederationId));

            Sql("DELETE FROM StandInMetricsReport WHERE ReportId = 1002");
            Assert.Equal(AdvanceReportStatus.CV_RPT_OK, Push(2));

            Assert.Null(Analytics.DataSource("DiskLibraryGrowth_2_MetricsReport_DUMMY"));
            Assert.DoesNotContain(Rows(), row => row.ReportId == 1002);
        }

        [Fact]
        public void MetricsNotInstalled_MarksTheMetricsRowsDeleted()
        {
            Assert.Equal(AdvanceReportStatus.CV_RPT_OK, Push(2));
            Sql("UPDATE StandInSetting SET Value = '0' WHERE Name = 'MetricsInstalled'");

            Assert.Equal(AdvanceReportStatus.CV_RPT_OK, Push(1));

            // Metric rows left over from the first push get status 10 once metrics are not
            // installed; the rest stay 0.
            Assert.All(Rows().Where(row => row.Type == (int)CVReportSearchMsgType.Metric), row => Assert.Equal(10, row.Status));
            Assert.All(Rows().Where(row => row.Type != (int)CVReportSearchMsgType.Metric), row => Assert.Equal(0, row.Status));
        }
    }
}
