// Stand-in for the host's DM2WebDB report handler: the calls DBOperation makes, as SQL over the
// SqlClient stand-in on the CommServ database. The CVReportSearch table is the product's own
// (src/CVReportSearch/CVReportSearch.sql); the settings that the host keeps elsewhere (admin user,
// web console URL per client, analytics URL, cloud id, metrics installed, excluded reports) are
// in the stand-in tables of stubs/db/standin.sql.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using DM2WebLib;

namespace DM2WebDB.WebReports
{
    public class dmReportHandler
    {
        private static SqlConnection Open()
        {
            SqlConnection conn = new SqlConnection(dmConf.GetCommServDBConnectionString(null));
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Builds a command from pairs of parameter name and value; a null value is sent as NULL.
        /// </summary>
        private static SqlCommand Command(SqlConnection conn, string sql, params object[] namesAndValues)
        {
            SqlCommand cmd = new SqlCommand(sql, conn);
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        private static bool Execute(string sql, params object[] namesAndValues)
        {
            using (SqlConnection conn = Open())
            {
                Command(conn, sql, namesAndValues).ExecuteNonQuery();
            }
            return true;
        }

        private static string Setting(string name)
        {
            using (SqlConnection conn = Open())
            {
                return Command(conn, "SELECT Value FROM StandInSetting WHERE Name = @Name", "@Name", name).ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// Sets value and returns true when the setting is recorded.
        /// </summary>
        private static bool Setting(string name, ref string value)
        {
            string recorded = Setting(name);
            if (recorded == null)
            {
                return false;
            }
            value = recorded;
            return true;
        }

        /// <summary>
        /// Sets each argument that has a recorded value and leaves the other as it is.
        /// </summary>
        public void GetAdminCredentials(ref string userName, ref string userGUID)
        {
            Setting("AdminUser", ref userName);
            Setting("AdminUserGUID", ref userGUID);
        }

        public bool GetWebURL(ref string weburl, int webserverClient)
        {
            using (SqlConnection conn = Open())
            {
                string url = Command(conn, "SELECT WebURL FROM StandInWebConsole WHERE ClientId = @ClientId", "@ClientId", webserverClient).ExecuteScalar() as string;
                if (url == null)
                {
                    return false;
                }
                weburl = url;
                return true;
            }
        }

        public bool GetAnalyticWebServerURL(ref string weburl)
        {
            return Setting("AnalyticsURL", ref weburl);
        }

        public int GetCloudId()
        {
            int cloudId;
            return int.TryParse(Setting("CloudId"), out cloudId) ? cloudId : 0;
        }

        public bool GetExcludedReportInfo(ref string xml)
        {
            return Setting("ExcludedReports", ref xml);
        }

        /// <summary>
        /// The stand-in database records one CommServ, so the id does not narrow the answer.
        /// </summary>
        public bool isMetricInstalled(int commCellId)
        {
            return Setting("MetricsInstalled") == "1";
        }

        public bool GetFederationDetail(int type, ref int federationId, ref int datasourceId, ref string datasourceName, ref string metaData)
        {
            using (SqlConnection conn = Open())
            {
                using (SqlDataReader reader = Command(conn,
                    "SELECT FederationID, SlrDataSourceID, SlrDataSourceName, MetaData FROM CVReportSearch WHERE Type = @Type",
                    "@Type", type).ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return false;
                    }
                    federationId = (int)reader["FederationID"];
                    datasourceId = (int)reader["SlrDataSourceID"];
                    datasourceName = reader["SlrDataSourceName"].ToString();
                    metaData = reader["MetaData"].ToString();
                    return true;
                }
            }
        }

        /// <summary>
        /// A report id of 0 selects every report of the type.
        /// </summary>
        public bool UpdateReportsWithStatus(int reportId, int type, int status)
        {
            return Execute("UPDATE CVReportSearch SET Status = @Status WHERE Type = @Type AND (@ReportID = 0 OR ReportID = @ReportID)",
                "@Status", status, "@Type", type, "@ReportID", reportId);
        }

        /// <summary>
        /// Fills the list with (report id, data source id) pairs.
        /// </summary>
        public bool GetReportsWithStatus(int type, int status, ref List<KeyValuePair<int, int>> reports)
        {
            using (SqlConnection conn = Open())
            {
                using (SqlDataReader reader = Command(conn,
                    "SELECT ReportID, SlrDataSourceID FROM CVReportSearch WHERE Type = @Type AND Status = @Status",
                    "@Type", type, "@Status", status).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        reports.Add(new KeyValuePair<int, int>((int)reader["ReportID"], (int)reader["SlrDataSourceID"]));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A report id of 0 selects every report of the type.
        /// </summary>
        public bool DeleteReportWithStatus(int reportId, int type, int status)
        {
            return Execute("DELETE FROM CVReportSearch WHERE Type = @Type AND Status = @Status AND (@ReportID = 0 OR ReportID = @ReportID)",
                "@Type", type, "@Status", status, "@ReportID", reportId);
        }

        public bool UpdateCVReportSearch(int reportId, string dataSourceName, int dataSourceId, int federationId, int type,
            string handlerName, string metaData, int flags, int status)
        {
            return Execute("UPDATE CVReportSearch SET SlrDataSourceID = @SlrDataSourceID, FederationID = @FederationID, Type = @Type, " +
                "HandlerName = @HandlerName, MetaData = @MetaData, Flags = @Flags, Status = @Status " +
                "WHERE ReportID = @ReportID AND SlrDataSourceName = @SlrDataSourceName",
                "@SlrDataSourceID", dataSourceId, "@FederationID", federationId, "@Type", type, "@HandlerName", handlerName,
                "@MetaData", metaData, "@Flags", flags, "@Status", status, "@ReportID", reportId, "@SlrDataSourceName", dataSourceName);
        }

        /// <summary>
        /// reports lists report ids joined with commas, such as "4 , 7 , 9".
        /// </summary>
        public bool UpdateFederationIDs(int federationId, int type, string reports)
        {
            int[] reportIds = reports.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => int.Parse(id.Trim())).ToArray();
            return Execute("UPDATE CVReportSearch SET FederationID = @FederationID WHERE Type = @Type AND ReportID = ANY(@ReportIDs)",
                "@FederationID", federationId, "@Type", type, "@ReportIDs", reportIds);
        }

        public bool UpdateFederationInfo(int dataSourceId, int federationId, int type, string metaData)
        {
            return Execute("UPDATE CVReportSearch SET SlrDataSourceID = @SlrDataSourceID, FederationID = @FederationID, MetaData = @MetaData WHERE Type = @Type",
                "@SlrDataSourceID", dataSourceId, "@FederationID", federationId, "@MetaData", metaData, "@Type", type);
        }

        public bool AddCVReportSearchRow(int reportId, string dataSourceName, int dataSourceId, int federationId, int type,
            string metaData, int flags, int status)
        {
            return Execute("INSERT INTO CVReportSearch (ReportID, SlrDataSourceName, SlrDataSourceID, FederationID, Type, MetaData, Flags, Status) " +
                "VALUES (@ReportID, @SlrDataSourceName, @SlrDataSourceID, @FederationID, @Type, @MetaData, @Flags, @Status)",
                "@ReportID", reportId, "@SlrDataSourceName", dataSourceName, "@SlrDataSourceID", dataSourceId, "@FederationID", federationId,
                "@Type", type, "@MetaData", metaData, "@Flags", flags, "@Status", status);
        }

        /// <summary>
        /// The table keeps no core id, so coreId is left as it is.
        /// </summary>
        public bool GetDataSourceId(string dataSourceName, ref int datasourceId, ref int coreId)
        {
            using (SqlConnection conn = Open())
            {
                object id = Command(conn, "SELECT SlrDataSourceID FROM CVReportSearch WHERE SlrDataSourceName = @SlrDataSourceName",
                    "@SlrDataSourceName", dataSourceName).ExecuteScalar();
                if (id == null)
                {
                    return false;
                }
                datasourceId = (int)id;
                return true;
            }
        }

        /// <summary>
        /// The request that associates one entity with the user; the caller puts the entity's id
        /// in place of @CUSTOM_ENTITY.
        /// </summary>
        public string GetReportUserSecurityAssocicationRequest(string userGUID, string entityXml)
        {
            return "<SecurityAssociationReq userGUID=\"" + System.Security.SecurityElement.Escape(userGUID) +
                "\" entityId=\"@CUSTOM_ENTITY\">" + entityXml + "</SecurityAssociationReq>";
        }
    }
}
