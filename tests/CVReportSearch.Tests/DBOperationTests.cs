/*
 * Exercises DBOperation on the report rows table: adding then updating a row, marking and deleting
 * reports, setting federation ids, listing metrics reports and reading back a federation row.
 * Report builds the metadata these tests store, and Rows() reads the table back. Every assertion
 * on a sequence depends on the order in which Rows() returns the rows.
 */
using System.Collections.Generic;
using System.Linq;
using CVGuiMsg;
using Xunit;

namespace CVReportSearch.Tests
{
    public class DBOperationTests : StandInTest
    {
        /// <summary>
        /// The data source id is reportId * 10, so a stored id shows which report it came from:
        /// report 2 gives 20.
        /// </summary>
        private static ReportMetadata Report(int reportId, string name, CVReportSearchMsgType type)
        {
            return new ReportMetadata { reportId = reportId, dataSourceName = name, datasourceId = reportId * 10, type = type };
        }

        [Fact]
        public void AddUpdateDB_AddsARow_ThenUpdatesIt()
        {
            ReportMetadata report = Report(1, "Jobs_2_CustomReport_1", CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS);
            Assert.True(DBOperation.AddUpdateDB(report));
            report.datasourceId = 77;
            report.error = reportStatusFlags.SendCSVFAILED;
            // The second call has the same report id, name and type, so it is expected to update
            // the existing row; Assert.Single below confirms no second row was added.
            Assert.True(DBOperation.AddUpdateDB(report));

            var row = Assert.Single(Rows());
            Assert.Equal(77, row.DataSourceId);
            Assert.Equal((int)reportStatusFlags.SendCSVFAILED, row.Status);
            ReportMetadata synced = Report(1, "Jobs_2_CustomReport_1", CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS);
            // SyncWithDB fills the passed metadata from the stored row, so 77 replaces the 10 that
            // Report set.
            Assert.True(DBOperation.SyncWithDB(ref synced));
            Assert.Equal(77, synced.datasourceId);
        }

        [Fact]
        public void DeleteStatus_IsTen_AndReportZeroMeansEveryReportOfTheType()
        {
            DBOperation.AddCVReportSearchRow(Report(1, "A", CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS));
            DBOperation.AddCVReportSearchRow(Report(2, "B", CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS));
            DBOperation.AddCVReportSearchRow(Report(3, "C", CVReportSearchMsgType.Metric));
            DBOperation.AddCVReportSearchRow(Report(4, "D", CVReportSearchMsgType.Metric));

            Assert.True(DBOperation.MarkDeletedReport(0, CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS));
            // Row D was added as Metric but is marked through RPT_METRICS_TYPE. Both type values
            // are expected to reach the same rows, while C keeps status 0.
            Assert.True(DBOperation.MarkDeletedReport(4, CVReportSearchMsgType.RPT_METRICS_TYPE));
            Assert.Equal(new[] { 10, 10, 0, 10 }, Rows().Select(row => row.Status));

            List<KeyValuePair<int, int>> deleted = new List<KeyValuePair<int, int>>();
            DBOperation.GetReportWithDeleteStatus(CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS, ref deleted);
            // Each pair is report id and data source id, for example (2, 20) from Report(2, ...).
            // The pairs are sorted because their order is not part of the expectation.
            Assert.Equal(new[] { new KeyValuePair<int, int>(1, 10), new KeyValuePair<int, int>(2, 20) }, deleted.OrderBy(pair => pair.Key));

            DBOperation.DeletedReports(0, CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS);
            // Report id 0 deletes every custom report row; the two metrics rows remain.
            Assert.Equal(new[] { "C", "D" }, Rows().Select(row => row.Name));
        }

        [Fact]
        public void UpdateFederationIDs_SetsTheListedReportsOfTheTypeOnly()
        {
            DBOperation.AddCVReportSearchRow(Report(1, "A", CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS));
            DBOperation.AddCVReportSearchRow(Report(2, "B", CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS));
            DBOperation.AddCVReportSearchRow(Report(3, "C", CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS));
            DBOperation.AddCVReportSearchRow(Report(1, "M", CVReportSearchMsgType.Metric));

            Assert.True(DBOperation.UpdateFederationIDs(42, CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS,
                new List<ReportMetadata> { Report(1, "A", 0), Report(3, "C", 0) }));
            Assert.Equal(new[] { 42, 0, 42, 0 }, Rows().Select(row => row.FederationId));
        }

        [Fact]
        public void GetMetricsReportInfo_KeepsEnabledReports_NamedAfterTheCloud()
        {
            List<ReportMetadata> reports = DBOperation.GetMetricsReportInfo(5);

            Assert.Equal(new[] { 1001, 1002 }, reports.Select(report => report.reportId));
            // Each name is the report name with its spaces removed, then _5_MetricsReport: "SLA
            // Summary" becomes "SLASummary_5_MetricsReport".
            Assert.Equal(new[] { "SLASummary_5_MetricsReport", "DiskLibraryGrowth_5_MetricsReport" }, reports.Select(report => report.dataSourceName));
            // The description is expected exactly as stored, with its doubled and trailing spaces.
            Assert.Equal("Met their  SLA ", reports[0].description);
            Assert.All(reports, report => Assert.Equal(CVReportSearchMsgType.Metric, report.type));
        }

        [Fact]
        public void GetFederationDetail_ReadsBackTheStoredHandlerName()
        {
            CVReportSearchRow row = null;
            // With no row of this type in the table, the call returns false.
            Assert.False(DBOperation.GetFederationDetail(ref row, CVReportSearchMsgType.CVREPORTSEARCHSVR));

            ReportMetadata federation = Report(0, "CustomReportFederatedDS", CVReportSearchMsgType.CVREPORTSEARCHSVR);
            federation.federationId = 9;
            federation.handlerName = "CustomReportFederatedHandler";
            DBOperation.AddCVReportSearchRow(federation);

            Assert.True(DBOperation.GetFederationDetail(ref row, CVReportSearchMsgType.CVREPORTSEARCHSVR));
            Assert.Equal(9, row.FederationId);
            Assert.Equal("CustomReportFederatedDS", row.DataSourceName);
            // The handler name given to AddCVReportSearchRow is read back into the row's metaData.
            Assert.Equal("CustomReportFederatedHandler", row.metaData.handlerName);
        }
    }
}
