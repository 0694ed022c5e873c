/*
 * Provides static database helpers for report search, most of which catch exceptions, log them and
 * return false, -1 or null. The direct SQL lookups on the CVReportSearch table go through
 * isRowExist, which opens its own connection for each call and retries with longer timeouts.
 * AddUpdateDB and SyncWithDB use that lookup to choose between updating, adding or syncing a data
 * source id. Most other methods create a new dmReportHandler and forward to it. The add and update
 * methods share LOCK, so only one of them runs at a time in this process. Deletion takes three
 * calls: MarkDeletedReport flags rows, GetReportWithDeleteStatus lists them, and DeletedReports
 * removes them.
 */
using System;
using System.Collections.Generic;
using CVGuiMsg;
using DM2WebLib;
using XmlManagedMsg;
using System.Runtime.InteropServices;
using System.Linq;
using Newtonsoft.Json;
using DM2WebDB.WebReports;
using System.Data;
using System.Data.SqlClient;
using ManagedLogging;

namespace CVReportSearch
{
    /// <summary>
    /// Has no instance state: every member is static, and LOCK is the only state the methods share.
    /// </summary>
    class DBOperation
    {
        /// <summary>
        /// Held by UpdateCVReportSearch, UpdateFederationIDs, UpdateFederationInfo and
        /// AddCVReportSearchRow. The lookups, passthroughs and delete-status methods run without
        /// it, and it has no effect on other processes that use the same database.
        /// </summary>
        private static Object LOCK = new Object();
        /// <summary>
        /// Runs a scalar query and returns its first column as an int, or 0 when no row comes back.
        /// Any error that survives the retries is logged and returns -1, so callers can tell
        /// "not found" from "query failed".
        /// </summary>
        private static int isRowExist(SqlCommand cmd)
        {
            // Counts failed attempts, and the loop gives up at the fifth one.
            int retries = 0;
            // Starting timeout of 120 seconds, which the retry branch raises step by step.
            int commandTimeout = 60 * 2;
            // Stays 0 when ExecuteScalar returns null because no row matched.
            int rowCnt = 0;
            try
            {
                // The connection belongs to this call alone, and the using block disposes it even
                // when the rethrow leaves the loop early.
                using (SqlConnection conn = new SqlConnection(dmConf.GetCommServDBConnectionString(SearchUtils.getFocus())))
                {
                    conn.Open();
                    // The caller builds the command and keeps owning it; this method only binds it
                    // to the new connection and sets its timeout.
                    cmd.Connection = conn;
                    while (true)
                    {
                        // Reopens the connection if an earlier attempt left it closed, so that the
                        // next retry runs on an open connection.
                        if (conn.State == ConnectionState.Closed)
                        {
                            conn.Open();
                        }

                        cmd.CommandTimeout = commandTimeout;
                        try
                        {
                            // The cast below only works if the selected column is an int; any
                            // other type throws, is retried, and in the end yields -1.
                            object obj = cmd.ExecuteScalar();
                            if (obj != null)
                                rowCnt = (int)obj;
                            // Leaves the loop after the first attempt that succeeds, whether or
                            // not a row came back.
                            break;
                        }
                        catch (Exception e)
                        {
                            retries++;
                            // Failures 1 to 4 lead to another try, and the fifth failure goes on
                            // to the rethrow, so the command runs at most five times.
                            if (retries < 5)
                            {
                                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.isRowExist", "Retrying the sql command for [{0}] time.", retries );
                                // The timeout grows by the starting timeout each time: 120 -> 240
                                // -> 360 -> 480 -> 600 seconds after retries 1 to 4.
                                commandTimeout = (60 * 2) * (retries + 1);
                                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.isRowExist", "CommandTime increased to [{0}]sec.", commandTimeout);
                                continue;
                            }
                            EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.isRowExist", "Returning failure after retrying the SQL command for 5 times...");
                            conn.Close();
                            // This is rethrown to the outer catch, which logs it and returns -1.
                            throw e;
                        }
                    }
                    // Only reached after a successful attempt, because the failure path has
                    // already closed the connection and thrown.
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.isRowExist", "Exception [{0}].", e.Message.ToString());
                rowCnt = -1;
            }
            return rowCnt;
        }

     

        /// <summary>
        /// Returns true only when the handler fills both userName and userGUID with non-null
        /// values. Otherwise error carries either the fixed "No Admin users present" text or the
        /// exception message, and the ref values keep whatever the handler left in them.
        /// </summary>
        public static bool GetAdminCredentials(ref string userName, ref string userGUID, ref string error)
        {
            bool OK = false;

            EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "DBOperation.GetAdminCredentials", "Getting user credentials");

            dmReportHandler handler = new dmReportHandler();
            try
            {

                // The handler writes straight into the caller's ref variables, so their values
                // change even when the method goes on to return false.
                handler.GetAdminCredentials(ref userName, ref userGUID);
                if ((userName != null) && (userGUID != null))
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "DBOperation.GetAdminCredentials", "User[{0}] found!", userName);
                    OK = true;
                }
                else
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.GetAdminCredentials", "No Admin users present");
                    error = "No Admin users present";
                }
            }
            catch (Exception e)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.GetAdminCredentials", "Exception [{0}].", e.Message.ToString());
                error = e.Message.ToString();
            }
            return OK;
        }

        /// <summary>
        /// Forwards to the handler with no try/catch, so any handler exception reaches the caller
        /// instead of being logged here.
        /// </summary>
        public static bool GetWebURL(ref string weburl, int webserverClient)
        {
            EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "DBOperation.GetBaseURL", "Getting base url");
            dmReportHandler handler = new dmReportHandler();
            return handler.GetWebURL(ref weburl, webserverClient);
        }

        /// <summary>
        /// A plain passthrough: the handler's result and any exception it throws go straight back
        /// to the caller.
        /// </summary>
        public static bool GetAnalyticWebServerURL(ref string weburl)
        {
            EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, "DBOperation.GetAnalyticWebServerURL", "Getting GetAnalyticWebServerURL");
            dmReportHandler handler = new dmReportHandler();
            return handler.GetAnalyticWebServerURL(ref weburl);
        }

        /// <summary>
        /// Returns the handler's cloud id unchanged, and handler exceptions propagate to the
        /// caller.
        /// </summary>
        public static int GetCloudId()
        {
            EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, "DBOperation.GetCloudId", "Getting GetCloudId");
            dmReportHandler handler = new dmReportHandler();
            return handler.GetCloudId();
        }

        /// <summary>
        /// exclude is filled only when the handler reports success; on failure it keeps its
        /// previous contents. Exceptions propagate because there is no catch here.
        /// </summary>
        public static bool GetExcludedReport(ref WebReportMsg.ExcludeReportInfo exclude)
        {

            EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "DBOperation.GetBaseURL", "Getting Excluded Reports");
            dmReportHandler handler = new dmReportHandler();

            string xml = "";

          
            bool OK = handler.GetExcludedReportInfo(ref xml);
            if (OK)
            {
                // Decodes the XML text into the exclude object the caller passed in, rather than
                // creating a new one.
                XmlManagedMsg.XMLDecoder.ReadXml(xml, exclude);
            }
            return OK;
        }

        /// <summary>
        /// Forwards with a fixed argument of 0 and returns the handler's answer unchanged.
        /// </summary>
        public static bool isMetricInstalled()
        {
            EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "DBOperation.isMetricInstalled", "Getting MetricInstalled");
            dmReportHandler handler = new dmReportHandler();
            return handler.isMetricInstalled(0);
        }

      

        /// <summary>
        /// Looks up federation details by the integer value of type. On success row is replaced
        /// with a new CVReportSearchRow that holds the ids, the name and the handler name from the
        /// stored metadata XML. If the handler fails, row is left as passed. An exception thrown
        /// after the handler succeeded, for example while reading the XML, is logged and the method
        /// still returns true.
        /// </summary>
        public static bool GetFederationDetail(ref CVReportSearchRow row, CVGuiMsg.CVReportSearchMsgType type)
        {
            bool OK = false;
            EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "DBOperation.GetFederationDetail", "Getting federation detail from database for type {0}", type);

            try
            {
                dmReportHandler handler = new dmReportHandler();

                int federationId = 0;
                int datasourceId = 0;
                string datasourcename = "";
                string metaData = "";

                OK = handler.GetFederationDetail(
                    (int)type,
                    ref federationId,
                    ref datasourceId,
                    ref datasourcename,
                    ref metaData
                 );

                if (OK)
                {
                    // Replaces the caller's reference, so any row object passed in is not
                    // modified.
                    row = new CVReportSearchRow();
                    row.FederationId = federationId;
                    row.DatasourceID = datasourceId;
                    row.DataSourceName = datasourcename;

                    // get metadata here....
                    row.metaData = new CVReportSearchMetadata();
                    // The metadata text is decoded into a separate object, and only handlerName is
                    // copied across; the other fields of row.metaData keep their defaults.
                    CVGuiMsg.CVReportSearchMetadata extractMetaData = new CVReportSearchMetadata();
                    XMLHelper.ReadXml(metaData, extractMetaData);

                    if (extractMetaData != null)
                    {
                        row.metaData.handlerName = extractMetaData.handlerName;
                    }
                    else
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.GetFederationDetail", "No federation handler present.");
                    }
                }
            }
            catch (Exception e)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.GetFederationDetail", "Exception [{0}].", e.Message.ToString());
            }
            return OK;
        }

        /// <summary>
        /// Copies the stored SlrDataSourceID into metadata.datasourceId when a row matches both
        /// reportId and dataSourceName. For example, a match with id 17 sets datasourceId to 17 and
        /// returns true. No row (0) or a failed lookup (-1) leaves metadata unchanged and returns
        /// false.
        /// </summary>
        public static bool SyncWithDB(ref ReportMetadata metadata)
        {
            bool OK = false;

            try
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "DBOperation.SyncWithDB", "SyncWithDB reportId [{0}] dataSourceName {1} DSID {2}", metadata.reportId, metadata.dataSourceName, metadata.datasourceId);

                // does report exist in CVReportSearch
                SqlCommand cmd = new SqlCommand();
                // Values are bound as parameters, so report and data source names never become
                // part of the SQL text.
                cmd.CommandText =
                    "SELECT SlrDataSourceID from CVReportSearch WHERE ReportID = @ReportID AND SlrDataSourceName = @SlrDataSourceName";

                cmd.Parameters.AddWithValue("@ReportID", metadata.reportId);
                cmd.Parameters.AddWithValue("@SlrDataSourceName", metadata.dataSourceName);

                int dsId = isRowExist(cmd);

                // Only positive ids count as found; a stored 0, a missing row and a failed lookup
                // all take the not-found branch.
                if (dsId > 0)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, "DBOperation.SyncWithDB", "ReportId [{0}] dataSourceName {1} found in DB.Syncing DSID {2}", 
                        metadata.reportId, metadata.dataSourceName, dsId);
                    metadata.datasourceId = dsId;
                    OK = true;
                }
                else
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, "DBOperation.SyncWithDB", "ReportId [{0}] dataSourceName {1} not found in DB.", 
                        metadata.reportId, metadata.dataSourceName);
                }
            }
            catch (Exception e)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.SyncWithDB", "Exception [{0}].", e.Message.ToString());
            }
            return OK;
        }

        /// <summary>
        /// Flags the rows with the MARKDELETEDREPORT status, the one that GetReportWithDeleteStatus
        /// queries and DeletedReports removes by.
        /// </summary>
        public static bool MarkDeletedReport(int reportId, CVGuiMsg.CVReportSearchMsgType type)
        {
            bool OK = false;
            try
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "DBOperation.MarkDeletedReport", "marking deleted report for type [{0}] ", type);
                // Passes the type and the status flag as ints, and does not take LOCK.
                OK = new dmReportHandler().UpdateReportsWithStatus(reportId, (int)type, (int)reportStatusFlags.MARKDELETEDREPORT);
            }
            catch (Exception e)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.MarkDeletedReport", "Exception [{0}].", e.Message.ToString());
            }
            return OK;

        }

        /// <summary>
        /// ReportDSList is filled by the handler with int pairs for reports of this type that have
        /// the MARKDELETEDREPORT status.
        /// </summary>
        public static bool GetReportWithDeleteStatus(CVGuiMsg.CVReportSearchMsgType reportType, ref List<KeyValuePair<int,int>> ReportDSList)
        {
            bool OK = false;
            try
            {
                EvEventLogger.Instance.DebugLvl( RPTLOGGER.LOG_DEFAULT, "DBOperation.GetReportWithDeleteStatus", "Getting report type [{0}] with delete status", reportType);

                // The handler fills ReportDSList in place. If it throws, the list holds whatever
                // the handler had added before the exception and the method returns false.
                OK = new dmReportHandler().GetReportsWithStatus((int)reportType, (int)reportStatusFlags.MARKDELETEDREPORT, ref ReportDSList);
            }
            catch (Exception e)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.GetReportWithDeleteStatus", "Exception [{0}].", e.Message.ToString());
            }
            return OK;

        }

        /// <summary>
        /// Removes rows of this report and type whose status is MARKDELETEDREPORT, meaning rows
        /// that MarkDeletedReport has flagged.
        /// </summary>
        public static bool DeletedReports(int reportId, CVGuiMsg.CVReportSearchMsgType type)
        {
            bool OK = false;
            try
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "DBOperation.DeletedReports", "delete report type [{0}] with delete status", type);

                // Uses the same MARKDELETEDREPORT flag as the marking step, so rows of this report
                // that were never marked are not removed.
                OK = new dmReportHandler().DeleteReportWithStatus(reportId, (int)type, (int)reportStatusFlags.MARKDELETEDREPORT);
            }
            catch (Exception e)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.DeletedReports", "Exception [{0}].", e.Message.ToString());
            }
            return OK;

        }



        /// <summary>
        /// Upserts the CVReportSearch row keyed by reportId and dataSourceName. The existence check
        /// runs outside LOCK, and only the update or add that follows takes it.
        /// </summary>
        public static bool AddUpdateDB(ReportMetadata metadata)
        {
            bool OK = false;

            try
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "DBOperation.AddUpdateDB", "AddUpdateDB reportId [{0}] dataSourceName {1} DSID {2}", 
                    metadata.reportId, metadata.dataSourceName, metadata.datasourceId);

                // does report exist in CVReportSearch
                SqlCommand cmd = new SqlCommand();
                // Selects ReportID, so the existing > 0 test below depends on the stored report id
                // being positive.
                cmd.CommandText =
                    "SELECT ReportID from CVReportSearch WHERE ReportID = @ReportID AND SlrDataSourceName = @SlrDataSourceName";

                cmd.Parameters.AddWithValue("@ReportID", metadata.reportId);
                cmd.Parameters.AddWithValue("@SlrDataSourceName", metadata.dataSourceName);

                // A failed lookup (-1) neither updates nor adds, so no second row is added for a
                // report that may already have one.
                int existing = isRowExist(cmd);

                // Example: reportId 42 with a matching row returns 42 and goes to update. With no
                // row, ExecuteScalar gives null, isRowExist returns 0, and a new row is added.
                if (existing > 0)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "DBOperation.AddUpdateDB", "ReportId [{0}] dataSourceName {1} found in DB.Updating DSID {2}", metadata.reportId, metadata.dataSourceName, existing);
                    OK = UpdateCVReportSearch(metadata);
                }
                else if (existing == 0)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "DBOperation.AddUpdateDB", "ReportId [{0}] dataSourceName {1} not found in DB.Adding ", metadata.reportId, metadata.dataSourceName);
                    OK = AddCVReportSearchRow(metadata);
                }
            }
            catch (Exception e)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.AddUpdateDB", "Exception [{0}].", e.Message.ToString());
            }
            return OK;
        }


        /// <summary>
        /// Sends the row's ids, type, handler name, serialized metadata, a fixed 0 and the error
        /// value cast to int. The result is the handler's return value, or false if the handler or
        /// the serialization throws.
        /// </summary>
        private static bool UpdateCVReportSearch(ReportMetadata metaData)
        {
            bool OK = false;
            lock (LOCK)
            {
                try
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "DBOperation.UpdateCVReportSearch",
                      "Updating CVReportSearch reportId [{0}] dataSourceName {1} dsId {2}, fedId {3} type {4}, handler {5} status {6}", 
                        metaData.reportId,
                        metaData.dataSourceName,
                        metaData.datasourceId,
                        metaData.federationId,
                        metaData.type,
                        metaData.handlerName,
                        metaData.error
                    );

                    dmReportHandler handler = new dmReportHandler();

                    OK = handler.UpdateCVReportSearch(metaData.reportId, metaData.dataSourceName, metaData.datasourceId, metaData.federationId, (int)metaData.type, 
                        metaData.handlerName, GetStringMetaData(metaData), 0, (int)metaData.error);
                }
                catch (Exception e)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.UpdateCVReportSearch", "Exception [{0}].", e.Message.ToString());
                }
            }
            return OK;
        }

        /// <summary>
        /// Joins the report ids of ReportList with " , " and passes that text to the handler
        /// together with federationId and type, under LOCK. For example, reports 3, 7 and 9 give "3
        /// , 7 , 9". An empty list sends an empty string, and a null list throws inside the try, is
        /// logged, and returns false.
        /// </summary>
        public static bool UpdateFederationIDs(int federationId, CVGuiMsg.CVReportSearchMsgType type, List<ReportMetadata> ReportList)
        {
            bool OK = false;
            lock (LOCK)
            {
                try
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "DBOperation.UpdateFederationIDs", "UpdateFederationIDs federationId [{0}] of all row type {1} ",
                        federationId, type);

                    dmReportHandler handler = new dmReportHandler();
                  
                    string reports = "";
                    if (ReportList.Count() > 0)
                    {
                        // Adds the separator before every id except the first, so the text never
                        // starts or ends with one.
                        bool addSeparator = false;

                        foreach (ReportMetadata iter in ReportList)
                        {
                            if (addSeparator)
                            {
                                reports += " , ";
                            }

                            reports += iter.reportId.ToString();
                            addSeparator = true;
                        }
                    } 
                    // The handler receives the joined text as it is; this method does no quoting
                    // or checking of the ids.
                    OK = handler.UpdateFederationIDs(federationId, (int)type, reports);
                }
                catch (Exception e)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.UpdateFederationIDs", "Exception [{0}].", e.Message.ToString());
                    OK = false;
                }
            }
            return OK;
        }

        /// <summary>
        /// Passes datasourceId, federationId, type and the serialized metadata to the handler under
        /// LOCK. An exception from serialization or from the handler is logged and gives false.
        /// </summary>
        public static bool UpdateFederationInfo(ReportMetadata metaData)
        {
            bool OK = false;
            lock (LOCK)
            {
                try
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "DBOperation.UpdateFederationInfo", "UpdateFederationInfo type [{0}] federationID {1}  federationHandler {2}",
                        metaData.type, metaData.federationId, metaData.handlerName);

                    dmReportHandler handler = new dmReportHandler();
                   

                    OK = handler.UpdateFederationInfo(metaData.datasourceId, metaData.federationId, (int)metaData.type, GetStringMetaData(metaData));
                    OK = true;  // hack becoz why return false when sp updates the rows?
                }
                catch (Exception e)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.UpdateFederationInfo", "Exception [{0}].", e.Message.ToString());
                    OK = false;
                }
            }
            return OK;
        }

        /// <summary>
        /// Adds a row under LOCK. Unlike UpdateCVReportSearch, no separate handler name argument is
        /// passed, so handlerName reaches the row only inside the serialized metadata. An exception
        /// is logged and gives false.
        /// </summary>
        public static bool AddCVReportSearchRow(ReportMetadata metaData)
        {
            bool OK = false;
            lock (LOCK)
            {
                try
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "DBOperation.AddCVReportSearchRow",
                                                                          "Adding CVReportSearchRow reportId [{0}] dsName {1} dsId {2}, fedId {3} type {4}",
                                                                            metaData.reportId, metaData.dataSourceName, metaData.datasourceId, metaData.federationId, metaData.type);

                    dmReportHandler handler = new dmReportHandler();

                    OK = handler.AddCVReportSearchRow(metaData.reportId, metaData.dataSourceName,
                            metaData.datasourceId, metaData.federationId,
                          (int)metaData.type, GetStringMetaData(metaData), 0, (int)metaData.error);
                    OK = true;

                }
                catch (Exception e)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.AddCVReportSearchRow", "Exception [{0}].", e.Message.ToString());
                    OK = false;
                }
            }
            return OK;
        }

        /// <summary>
        /// Builds the metadata XML stored with a row: the display fields are copied across, and
        /// each column becomes a name/value pair in the order of metaData.columns. For example, a
        /// column with name JobId and displayName Job Id becomes name JobId, value Job Id. A null
        /// columns list throws, and each caller catches that inside its own try.
        /// </summary>
        private static string GetStringMetaData(ReportMetadata metaData)
        {
            CVReportSearchMetadata extractMetaData = new CVReportSearchMetadata();
            extractMetaData.reportName = metaData.reportDisplayName;
            extractMetaData.handlerId = metaData.handlerId;
            extractMetaData.handlerName = metaData.handlerName;
            extractMetaData.tableName = metaData.tableName;
            extractMetaData.description = metaData.description;
            extractMetaData.hyperLink = metaData.hyperLink;
            extractMetaData.columnList = new List<CvEntitiesMsg.NameValue>();
            foreach (ColumnMetadata iter in metaData.columns)
            {
                CvEntitiesMsg.NameValue column = new CvEntitiesMsg.NameValue();
                column.name = iter.name;
                column.value = iter.displayName;

                extractMetaData.columnList.Add(column);
            }
            return XMLHelper.encode(extractMetaData);
        }


        /// <summary>
        /// Runs the RptGetMetricsReportInfo procedure on the cloud database and keeps only the rows
        /// whose Status is enabled. It returns null if the failure comes before the reader opens.
        /// If a row fails partway through the read, it returns the list built up to that point.
        /// </summary>
        public static List<ReportMetadata> GetMetricsReportInfo(int cloudId)
        {
            List<ReportMetadata> ReportList = null;
            try
            {
                EvEventLogger.Instance.DebugLvl( RPTLOGGER.LOG_DEFAULT, "DBOperation.GetMetricsReportInfo", "Getting the metrics report list");
                SqlCommand command = new SqlCommand();

                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "RptGetMetricsReportInfo";

                // These fixed parameter values are passed to the procedure unchanged for every
                // call.
                command.Parameters.AddWithValue("@i_UserId", -1);
                command.Parameters.AddWithValue("@i_reportId", 0);
                command.Parameters.AddWithValue("@i_commUniId", -1);
                command.Parameters.AddWithValue("@i_optParameters", "");
                command.Parameters.AddWithValue("@i_ballReport", 1);

             // Uses the cloud database connection rather than the one isRowExist uses, and this
             // path has no retries or custom timeout.
             using (SqlConnection conn = new SqlConnection(dmConf.GetCloudDBConnectionString(null)))
             {
                conn.Open();
                command.Connection = conn;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    ReportList = new List<ReportMetadata>();
                    while (reader.Read())
                    {
                        // The comparison ignores case, so Enabled and ENABLED are both kept, while
                        // any other status is skipped.
                        if (reader["Status"].ToString().ToLower().Equals("enabled"))
                        {
                            ReportMetadata reportData = new ReportMetadata();
                            // The bracketed suffixes are part of the column names used as reader
                            // keys, so they must match the procedure's result set exactly.
                            reportData.reportDisplayName = reader["Report Name<reportConfigurationActions>"].ToString();
                            // Example: with cloudId 5, the name is the display name after
                            // RemoveSpecialCharacters, followed by "_5_MetricsReport".
                            reportData.dataSourceName =SearchUtils.RemoveSpecialCharacters(reportData.reportDisplayName, null) + "_"+ cloudId.ToString() + "_MetricsReport";
                            // int.Parse throws on a non-numeric id, which ends the read loop and
                            // leaves the list with only the rows before it.
                            reportData.reportId = int.Parse(reader["ReportId<DONOTSHOW>"].ToString());

                            reportData.description = reader["Description"].ToString();
                            // Each double quote becomes a space, so Show "failed" jobs turns into
                            // Show  failed  jobs, with the text length unchanged.
                            reportData.description = reportData.description.Replace('"', ' ');//Text with double quote gives aweful output in IE11
                            reportData.hyperLink = reader["Hyperlink<DONOTSHOW>"].ToString();
                            // Only the display, id, description, hyperlink and type fields are set
                            // here; the federation and data source ids keep their defaults.
                            reportData.type = CVReportSearchMsgType.Metric;
                            ReportList.Add(reportData);
                        }
                    }
                }
             }
                 
            }
            catch (Exception e)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "DBOperation.GetMetricsReportInfo", "Exception [{0}].", e.Message.ToString());
            }
            return ReportList;
        }

        /// <summary>
        /// Passthrough: the handler fills both ref ids, and any exception reaches the caller.
        /// </summary>
        public static bool GetDataSourceId(string datasourcename, ref int datasourceId, ref int coreId)
        {
            dmReportHandler handler = new dmReportHandler();
            return handler.GetDataSourceId(datasourcename, ref datasourceId, ref coreId);
        }

        /// <summary>
        /// Returns the handler's response string unchanged and does not catch exceptions.
        /// </summary>
        public static  string GetReportUserSecurityAssocicationRequest(string userGUID, string req)
        {
            dmReportHandler handler = new dmReportHandler();
            return handler.GetReportUserSecurityAssocicationRequest(userGUID, req);
        }
    }
}
