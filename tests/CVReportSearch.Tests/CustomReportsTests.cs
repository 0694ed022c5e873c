/*
 * Pushes custom reports from the web console folder to the analytics server with Push(1). Each
 * test then inspects the analytics server's in-memory data sources and federated searches, along
 * with the report rows returned by Rows(). Some tests first rewrite files under Folder or close a
 * server to steer one case: a report taken off the list, a listed report with no content, a
 * missing description, an unreachable store, or an awkward CSV header.
 */
using System.IO;
using System.Linq;
using CVGuiMsg;
using StandInServers;
using WebReportMsg;
using Xunit;

namespace CVReportSearch.Tests
{
    public class CustomReportsTests : StandInTest
    {
        [Fact]
        public void PushCustomReports_FillsTheStoreAndTheTable()
        {
            Assert.Equal(AdvanceReportStatus.CV_RPT_OK, Push(1));

            StoredDataSource jobs = Analytics.DataSource("BackupJobs_2_CustomReport_1");
            Assert.Single(jobs.Handlers);
            // Each field is compared as name and type together, so a wrong type fails the test as
            // surely as a wrong name.
            Assert.Equal(new[] { "JOBID:int", "CLIENT:string", "STATUS:string", "SIZEGB:float" }, jobs.Fields.Select(f => f.fieldName + ":" + f.type));
            Assert.Equal(new[] { "101", "102", "103" }, jobs.Rows.Select(row => row["JOBID"]));
            // The quoted value keeps its comma because ParseCsv only splits on commas outside
            // quotes.
            Assert.Equal("files, archive", jobs.Rows[2]["CLIENT"]);

            // allColumns: the columns are the dataset's fields.
            StoredDataSource storage = Analytics.DataSource("StorageUsage_2_CustomReport_1");
            Assert.Equal(new[] { "LIBRARY:string", "USEDGB:long", "FREEGB:long", "LASTCHECKED:string" }, storage.Fields.Select(f => f.fieldName + ":" + f.type));
            Assert.Equal(2, storage.Rows.Count);

            StoredDataSource summary = Analytics.DataSource("BackupJobs_2_CustomReport_DUMMY");
            Assert.Equal("Backup Jobs", summary.Rows[0]["NAME"]);
            Assert.Equal("Jobs", summary.Rows[1]["NAME"]);
            Assert.NotNull(Analytics.DataSource("StorageUsage_2_CustomReport_DUMMY"));
            Assert.DoesNotContain(Analytics.DataSources.Values, ds => ds.Name.StartsWith("AuditTrail"));

            // One federated search is expected to carry a handler for each of the four custom
            // report data sources above.
            var federation = Assert.Single(Analytics.FederatedSearches.Values);
            Assert.Equal("CustomReportFederatedDS", federation.dataSourceName);
            Assert.Equal(4, federation.handlerInfos.Count);

            var rows = Rows();
            // Five rows: the four custom report rows, plus the CustomReportFederatedDS row that
            // PushBoth also looks for.
            Assert.Equal(5, rows.Length);
            Assert.DoesNotContain(rows, row => row.ReportId == 3);
            Assert.All(rows, row => Assert.Equal(Analytics.DataSource(row.Name).Id, row.DataSourceId));
            // Only custom report rows are checked for the federation id; the federation's own row
            // is left out of this check.
            Assert.All(rows.Where(row => row.Type == (int)CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS),
                row => Assert.Equal(federation.federateSearchId, row.FederationId));
        }

        [Fact]
        public void SecondPush_DeletesTheReportsTakenOffTheEngine()
        {
            Assert.Equal(AdvanceReportStatus.CV_RPT_OK, Push(1));
            int jobsId = Analytics.DataSource("BackupJobs_2_CustomReport_1").Id;
            // After this rewrite, the next push lists report 1 only, so StorageUsage counts as
            // taken off the engine.
            File.WriteAllText(Path.Combine(Folder, "reports.json"), "{\"reports\":[{\"reportId\":1,\"reportName\":\"Backup Jobs\"}]}");

            Assert.Equal(AdvanceReportStatus.CV_RPT_OK, Push(1));

            Assert.DoesNotContain(Analytics.DataSources.Values, ds => ds.Name.StartsWith("StorageUsage"));
            Assert.DoesNotContain(Rows(), row => row.Name.StartsWith("StorageUsage"));
            // The report still listed keeps its data source, with its rows sent once.
            Assert.Equal(jobsId, Analytics.DataSource("BackupJobs_2_CustomReport_1").Id);
            // post/csv appends to a data source's rows, so 3 rather than 6 shows the second push
            // added no copies.
            Assert.Equal(3, Analytics.DataSource("BackupJobs_2_CustomReport_1").Rows.Count);
        }

        [Fact]
        public void ListedReportWithoutContent_IsRecordedAsFetchFailed()
        {
            File.WriteAllText(Path.Combine(Folder, "reports.json"),
                "{\"reports\":[{\"reportId\":1,\"reportName\":\"Backup Jobs\"},{\"reportId\":9,\"reportName\":\"Lost Report\"}]}");

            Assert.Equal(AdvanceReportStatus.CV_RPT_OK, Push(1));

            var lost = Assert.Single(Rows(), row => row.ReportId == 9);
            Assert.Equal("Lost Report", lost.Name);
            // The web console answers 404 for a report with no reports/<id>.json. The push still
            // returns CV_RPT_OK and records the report with this status.
            Assert.Equal((int)reportStatusFlags.FETCHREPORTCONTENTFAILED, lost.Status);
        }

        [Fact]
        public void ReportWithoutTopLevelDescription_IsStillPushed()
        {
            string path = Path.Combine(Folder, "reports", "1.json");
            // Replace renames every "reportDescription" key in the file, not only the first one.
            File.WriteAllText(path, File.ReadAllText(path).Replace("\"reportDescription\"", "\"summary\""));

            Assert.Equal(AdvanceReportStatus.CV_RPT_OK, Push(1));

            Assert.Equal(3, Analytics.DataSource("BackupJobs_2_CustomReport_1").Rows.Count);
            Assert.Equal("", Analytics.DataSource("BackupJobs_2_CustomReport_DUMMY").Rows[0]["DESCRIPTION"]);
        }

        [Fact]
        public void UnreachableStore_RecordsTheFailedCreation_AndKeepsTheIds()
        {
            Assert.Equal(AdvanceReportStatus.CV_RPT_OK, Push(1));
            var pushed = Rows();
            // Closing the analytics listener makes every store call fail, so creating the data
            // sources fails on this push.
            Analytics.Dispose();

            Assert.Equal(AdvanceReportStatus.CV_RPT_WS_CUS_ERROR, Push(1));

            var reports = Rows().Where(row => row.Type == (int)CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS).ToArray();
            Assert.Equal(4, reports.Length);
            Assert.All(reports, row => Assert.Equal((int)reportStatusFlags.CREATEDATASOURCEFAILED, row.Status));
            // The failed push is expected to leave each row's data source id as the first push
            // stored it.
            Assert.All(reports, row => Assert.Equal(pushed.Single(before => before.Name == row.Name).DataSourceId, row.DataSourceId));
        }

        [Fact]
        public void CsvExport_DropsFourLines_AndCleansTheHeader()
        {
            // The web console adds four lines before this CSV. Here the header becomes keys and
            // only "7,8,web01" is a row. "Job Id" cleans to JOBID; "job id" cleans to the same
            // name and becomes JOBID_1; "Client (Name)" drops its space and parentheses to give
            // CLIENTNAME.
            File.WriteAllText(Path.Combine(Folder, "csv", "1_component1.csv"), "\"Job Id\",\"job id\",\"Client (Name)\"\r\n7,8,\"web01\"\r\n");

            Assert.Equal(AdvanceReportStatus.CV_RPT_OK, Push(1));

            var row = Assert.Single(Analytics.DataSource("BackupJobs_2_CustomReport_1").Rows);
            Assert.Equal(new[] { "JOBID", "JOBID_1", "CLIENTNAME" }, row.Keys);
            Assert.Equal(new[] { "7", "8", "web01" }, row.Values);
        }
    }
}
