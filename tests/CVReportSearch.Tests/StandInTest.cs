using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Data.SqlClient;
using StandInServers;
using Xunit;

// The tests share one database and the static state of HttpConnect and SolrStorage.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CVReportSearch.Tests
{
    /// <summary>
    /// Each test starts with an empty CVReportSearch table, the sample settings and metrics
    /// reports, and its own stand-in servers serving a copy of stubs/sample/webconsole.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" form gives every test instance its own folder, so File.Copy below
        /// never meets an existing file.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "cvreportsearch-test-" + Guid.NewGuid().ToString("N"));
        protected readonly WebConsoleServer WebConsole;
        protected readonly AnalyticsServer Analytics;

        protected StandInTest()
        {
            string root = AppContext.BaseDirectory;
            // Walks up from the build output until an ancestor holds stubs/sample; if none does,
            // root ends up null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(root, "stubs", "sample")))
            {
                root = Path.GetDirectoryName(root);
            }
            string sample = Path.Combine(root, "stubs", "sample", "webconsole");
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path relative to the sample root, creating nested directories
                // as needed.
                string copy = Path.Combine(Folder, Path.GetRelativePath(sample, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The servers are built before seeding because the AnalyticsURL setting needs
            // Analytics.Url.
            WebConsole = new WebConsoleServer(Folder, FreePort());
            Analytics = new AnalyticsServer(FreePort());
            WebConsole.Start();
            Analytics.Start();
            // Clears every table the tests read, so rows from an earlier test never leak into the
            // next.
            Sql("TRUNCATE CVReportSearch; DELETE FROM StandInSetting; DELETE FROM StandInWebConsole; DELETE FROM StandInMetricsReport");
            // ExcludedReports lists custom report 3 as excluded; the analytics URL goes in as the
            // @Analytics parameter.
            Sql("INSERT INTO StandInSetting (Name, Value) VALUES ('AdminUser', 'admin'), ('AdminUserGUID', 'guid-1'), " +
                "('AnalyticsURL', @Analytics), ('CloudId', '2'), ('MetricsInstalled', '1'), ('ExcludedReports', " +
                "'<ExcludeReportInfo><customReports><ExcludedReport><ReportId>3</ReportId></ExcludedReport></customReports></ExcludeReportInfo>')",
                "Analytics", Analytics.Url);
            Sql("INSERT INTO StandInWebConsole (ClientId, WebURL) VALUES (0, @Url)", "Url", WebConsole.Url + "/webconsole");
            // Three metrics reports: 1001 and 1002 are enabled in different letter cases, and 1003
            // is disabled.
            Sql("INSERT INTO StandInMetricsReport (ReportId, ReportName, Description, Hyperlink, Status) VALUES " +
                "(1001, 'SLA Summary', 'Met their \"SLA\"', '/reports/sla', 'Enabled'), " +
                "(1002, 'Disk Library Growth', 'Growth', '/reports/growth', 'ENABLED'), " +
                "(1003, 'License Usage', 'Licenses', '/reports/license', 'Disabled')");
        }

        public void Dispose()
        {
            // The servers are disposed before Folder is deleted, since the web console server was
            // given that folder.
            WebConsole.Dispose();
            Analytics.Dispose();
            Directory.Delete(Folder, true);
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the OS pick an unused port, which is read back and released
            // for a server to take.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs SQL on the stand-in database with pairs of parameter name and value.
        /// </summary>
        protected static void Sql(string sql, params object[] namesAndValues)
        {
            // The connection string comes from the CV_COMMSERV_DB environment variable.
            using (SqlConnection conn = new SqlConnection(Environment.GetEnvironmentVariable("CV_COMMSERV_DB")))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn);
                // Names sit at even indexes with the value right after, so ("Url", x) adds @Url =
                // x; an odd count makes the last read go out of range.
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    cmd.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1]);
                }
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The CVReportSearch rows as (report id, data source name, data source id, federation id, type, status), by name.
        /// </summary>
        protected static (int ReportId, string Name, int DataSourceId, int FederationId, int Type, int Status)[] Rows()
        {
            using (SqlConnection conn = new SqlConnection(Environment.GetEnvironmentVariable("CV_COMMSERV_DB")))
            {
                conn.Open();
                using (SqlDataReader reader = new SqlCommand(
                    "SELECT ReportID, SlrDataSourceName, SlrDataSourceID, FederationID, Type, Status FROM CVReportSearch ORDER BY SlrDataSourceName", conn).ExecuteReader())
                {
                    var rows = new System.Collections.Generic.List<(int, string, int, int, int, int)>();
                    while (reader.Read())
                    {
                        // Each column is cast straight to int or string, so a NULL in any of them
                        // throws.
                        rows.Add(((int)reader["ReportID"], (string)reader["SlrDataSourceName"], (int)reader["SlrDataSourceID"],
                            (int)reader["FederationID"], (int)reader["Type"], (int)reader["Status"]));
                    }
                    return rows.ToArray();
                }
            }
        }

        /// <summary>
        /// Init, then PushReportsData for the report type, as the host calls them.
        /// </summary>
        protected static WebReportMsg.AdvanceReportStatus Push(int reportType)
        {
            CVRptSearch search = new CVRptSearch(0, reportType, 0);
            // Init must return 0 before PushReportsData is called; the error code and message it
            // fills are discarded.
            Assert.Equal(0, search.Init());
            int errorCode = 0;
            string message = "";
            return (WebReportMsg.AdvanceReportStatus)search.PushReportsData(ref errorCode, ref message);
        }
    }
}
