/*
 * Pushes report metadata and CSV rows into a Solr-backed search store and keeps a database table
 * in step with it. SendToSolr syncs a metadata record with the DB and finds or creates its Solr
 * data source and handler. When it reuses a source it clears the old data first. It then posts the
 * column schema and CSV rows and writes the outcome back to the DB. SendDummyReport builds a
 * two-column placeholder record and sends it through that same path. SaveFederationInfo groups the
 * per-report sources under one federated source per type, then calls DeletedReports to purge
 * reports marked as deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CVGuiMsg;
using ManagedLogging;
using com.pelvevel.biz.sea.DCubeDataContract;
using JalroRia;

namespace CVReportSearch
{
    /// <summary>
    /// Flat container of public fields for one report's attributes; it has no behaviour, and only
    /// translations starts non-null.
    /// </summary>
    public class ReportData
    {
        public int reportId;
        public string reportName;
        public string description;
        public int version;
        public string guid;
        public string revision;
        public int flags;
        public int engineVersion;
        public bool deployed;
        public int deployedVersion;
        public bool viewable;
        public bool editable;
        public string icon;
        public Dictionary<string, string> translations = new Dictionary<string, string>();
    }
    /// <summary>
    /// Holds a list of ReportData, initialised empty so callers can add to it without a null check.
    /// </summary>
    public class RootData
    {
        public List<ReportData> reports = new List<ReportData>();
    }

    public class Report
    {

        /// <summary>
        /// Each method that works with Solr builds its own SolrStorage from these three protected
        /// fields, so they carry the connection settings shared by every call.
        /// </summary>
        protected string _analyticwebserverurl;
        protected int _cloudId;
        protected string _userGUID;


        /// <summary>
        /// Delegates to DBOperation.SyncWithDB, which may update the record through ref; any
        /// exception is logged and reported as false.
        /// </summary>
        public bool SyncDataWithDB(ref ReportMetadata reportMetadata)
        {
            bool retVal = false;
            string funcName = "Report.SyncDataWithDB";
            try
            {
                retVal = DBOperation.SyncWithDB(ref reportMetadata);
            }
            catch (Exception ex)
            {
                ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, funcName, "Exception {0}.", ex.Message.ToString());
            }
            return retVal;
        }
        /// <summary>
        /// Builds or reuses one federated data source for the given type, attaches a handler entry
        /// for every report that has a data source, saves it to Solr, records the ids in the DB,
        /// and finally purges deleted reports.
        /// </summary>
        public bool SaveFederationInfo(List<ReportMetadata> reportMetaList, string dsName, string handlerName, CVReportSearchMsgType type, CVReportSearchMsgType reportType)
        {
            bool ret = false;
            string funcName = "Report.SaveFederationInfo";
            try
            {
                // An empty list returns false before any Solr or DB work is done.
                if (reportMetaList.Count == 0)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, funcName, "No valid reports to create the federation handlers.Returning.");
                    return false;
                }

                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, funcName, "call for SaveFederationInfo [{0}] [{1}]", dsName, handlerName);
                SolrStorage storage = new SolrStorage(_analyticwebserverurl, _cloudId, _userGUID);

                // federationDetail stays null when no DB row exists for this type, and that null
                // later decides between update and insert.
                CVReportSearchRow federationDetail = null;
                // check if federation exists for this type, type can be INDEXFEDERATION_FOR_CLOUDREPORTS or INDEXFEDERATION_FOR_CUSTOMREPORTS
                ret = DBOperation.GetFederationDetail(ref federationDetail, type);

                ReportMetadata federationInfo = new ReportMetadata();
                federationInfo.dataSourceName = dsName;
                if (federationDetail != null)
                    federationInfo.datasourceId = federationDetail.DatasourceID;

                bool federationInfoFound = false;

                int federationInfoId = 0;
                // Solr is only queried when the DB row exists with a positive id; otherwise the
                // source is treated as missing and created anew.
                if ((federationDetail != null) && (federationInfo.datasourceId > 0))
                {
                    federationInfoFound = storage.GetBasicDataSourcesInfo(federationInfo.datasourceId);
                }

                if (federationInfoFound == false)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, funcName, "FederationDetail not found for  {0}] type [{1}]", dsName,type);
                    // CreateDataSource receives federationInfo by ref, so a newly created source's
                    // id is expected to land in federationInfo.datasourceId for the steps below.
                    ret = storage.CreateDataSource(ref federationInfo, DM2ContentIndexingMsg.SEDSType.SEDSType_FEDERATED_DATASOURCES);
                    if (ret == false)
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, funcName, "Failed to create federation.");
                        return ret;
                    }
                }

                // The type is set here, after creation, and before the DB write that stores it as
                // the federation row for this type.
                federationInfo.type = type;
                if (federationDetail != null)
                {
                    ret = DBOperation.UpdateFederationInfo(federationInfo);
                }
                else
                {
                    ret = DBOperation.AddCVReportSearchRow(federationInfo);
                }

                if (ret == false)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, funcName, "Failed to create federation.");
                    return ret;
                }
                // The return value is ignored; if the lookup finds nothing, federationInfoId stays
                // 0 and that 0 is passed on as the federated search id.
                storage.GetfederatedBasicinfo(federationInfo.datasourceId, ref federationInfoId);

                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, funcName, "federated data source for {0}] type [{1}]", dsName, type);
                com.pelvevel.biz.sea.DCubeDataContract.FederatedSearchInfo federationInfoData = new com.pelvevel.biz.sea.DCubeDataContract.FederatedSearchInfo();
                federationInfoData.dataSourceId = federationInfo.datasourceId;
                federationInfoData.dataSourceName = federationInfo.dataSourceName;
                federationInfoData.federateSearchName = handlerName;
                federationInfoData.handlerInfos = new List<SearchHandlerInfo>();
                // Reports without a positive datasourceId are logged and left out of the handler
                // list rather than failing the whole federation. For example, ids 5, 0 and 9 yield
                // two handler entries.
                foreach (ReportMetadata reportMeta in reportMetaList)
                {
                    if (reportMeta.datasourceId > 0)
                    {
                        SearchHandlerInfo searchHandlerInfo = new SearchHandlerInfo();
                        searchHandlerInfo.dataSourceId = reportMeta.datasourceId;
                        searchHandlerInfo.dataSourceName = reportMeta.dataSourceName;
                        searchHandlerInfo.handlerName = reportMeta.handlerName;
                        searchHandlerInfo.handlerId = reportMeta.handlerId;
                        federationInfoData.handlerInfos.Add(searchHandlerInfo);
                    }
                    else
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, funcName, "datasource skipped {0} for handlerid {1} , report {2}.", reportMeta.dataSourceName, reportMeta.handlerId, reportMeta.reportDisplayName);

                    }
                }

                // Shares the federated entity; the true flag differs from the false used for
                // per-report sources in SendToSolr, and the result is not checked.
                storage.ShareEntity(ref federationInfo,true);
                federationInfoData.federateSearchId = federationInfoId;
                // SaveFederatedInfo takes federationInfoData by ref, and federateSearchId is read
                // back from it on success.
                ret = storage.SaveFederatedInfo(ref federationInfoData);
                if (ret == false)
                {
                    federationInfo.error = reportStatusFlags.SAVEFEDERATEDINFOFAILED;
                }

                if (ret == true)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, funcName, "SaveFederatedInfo successfully to solr");
                    federationInfo.federationId = federationInfoData.federateSearchId;
                    federationInfo.handlerName = federationInfoData.federateSearchName;
                    // The detail is fetched again because the first pass may have just inserted
                    // the row, so this second write updates that row instead of adding a
                    // duplicate.
                    ret = DBOperation.GetFederationDetail(ref federationDetail, type);
                    if (federationDetail != null)
                    {
                        ret = DBOperation.UpdateFederationInfo(federationInfo);
                    }
                    else
                    {
                        ret = DBOperation.AddCVReportSearchRow(federationInfo);
                    }
                    if (ret == true)
                    {
                        // Only after the federation row is stored are the reports' federation ids
                        // updated; only when that succeeds are deleted reports purged. The purge's
                        // own result does not affect ret.
                        ret = DBOperation.UpdateFederationIDs(federationInfo.federationId, reportType, reportMetaList);
                        if (ret == true)
                        {
                            DeletedReports(reportType);
                        }
                    }
                }
                else
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, funcName, "Failed to SaveFederatedInfo federation.");
                }
            }
            catch (Exception ex)
            {
                ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, funcName, "Exception {0}.", ex.Message.ToString());
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Removes the Solr data source of each report of this type that the DB marks as deleted,
        /// then deletes their rows from the CVReportSearch table. It has no try/catch, so
        /// exceptions reach the caller.
        /// </summary>
        public bool DeletedReports(CVReportSearchMsgType reportType)
        {
            bool ret = false;
            string funcName = "Report.DeletedReports";
            List<KeyValuePair<int, int>> dsInfoList = new List<KeyValuePair<int, int>>(); // <reportid, datasourceid>
            // Each pair maps a report id (Key) to its data source id (Value), as the inline note
            // says.
            DBOperation.GetReportWithDeleteStatus(reportType, ref dsInfoList);
            SolrStorage storage = new SolrStorage(_analyticwebserverurl, _cloudId, _userGUID);
            foreach (KeyValuePair<int, int> dsInfo in dsInfoList)
            {
                // Pairs with a zero or negative data source id have nothing in Solr and are
                // skipped. A failed Solr delete is only logged, and the DB rows are still removed
                // below.
                if (dsInfo.Value > 0)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, funcName, "Deleting existing data source id  {0} from the solr for report {1} ", dsInfo.Value, dsInfo.Key);
                    if (storage.DeleteDataSource(dsInfo.Value) == false)
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, funcName, "fail to delete existing data source id  {0} from the solr for report {1} ", dsInfo.Value, dsInfo.Key);
                    }
                }

            }

            //delete entry of reports in the CVReportSearch table
            DBOperation.DeletedReports(0, reportType);

            return ret;
        }
        /// <summary>
        /// Fetches CSV text over HTTP; any exception yields null, while a normal call returns
        /// whatever HttpConnect.Get gives.
        /// </summary>
        public string GetCSV(string url)
        {
            string csvData = string.Empty;
            string funcName = "Report.GetCSV";
            try
            {
                string errorInfo = "";
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, funcName, "Getting csv data.");

                // errorInfo is filled by the call but never read, so HTTP-level errors show only
                // through the returned text.
                csvData = HttpConnect.Get(url, ref errorInfo);


            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, funcName, "Exception {0}.", ex.Message.ToString());
                return null;
            }

            return csvData;
        }
        /// <summary>
        /// Returns true once a valid data source exists for the report. A schema or CSV upload
        /// failure does not change the result; it is recorded in reportMetadata.error and written
        /// to the DB instead.
        /// </summary>
        public bool SendToSolr(ref ReportMetadata reportMetadata, string csvData, string url)
        {
            bool retVal = false;
            string funcName = "Report.SendToSolr";
            try
            {
                SolrStorage storage = new SolrStorage(_analyticwebserverurl, _cloudId, _userGUID);
                // The DB sync must run first, since it can supply the datasourceId and other
                // fields used in every later step. If it fails, dataSourceFound stays false and
                // creation is tried.
                retVal = SyncDataWithDB(ref reportMetadata);
                bool dataSourceFound = false;
                if (retVal == true)
                {
                    dataSourceFound = storage.GetBasicDataSourcesInfo(reportMetadata.datasourceId);
                }

                // Reusing an existing source means deleting its old data first, so the fresh CSV
                // replaces rather than adds to the earlier rows.
                if ((dataSourceFound == true) && (reportMetadata.datasourceId > 0))
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, funcName, "Deleting existing data source data  {0} from the solr for report {1} ", reportMetadata.datasourceId, reportMetadata.reportDisplayName);
                    storage.DeleteData(reportMetadata.datasourceId);
                }
                else
                {
                    // When the source is created, the new id ends up in reportMetadata. On failure
                    // the metadata is written to the DB so that the failed state is recorded, and
                    // the result stays false.
                    retVal = storage.CreateDataSource(ref reportMetadata, DM2ContentIndexingMsg.SEDSType.SEDSType_FEDERATED_SUBFACETS);
                    if (retVal == false)
                    {
                        DBOperation.AddUpdateDB(reportMetadata);
                    }
                }

                // Without a valid data source id, none of the handler, schema or data steps can
                // run; after a failed creation the id may be a stale one from the DB.
                if (retVal == false || reportMetadata.datasourceId < 1)
                {
                    return false;
                }
                // An existing handler is reused and its id and name are copied into the metadata;
                // otherwise CreateHandler fills them through ref, and its result is not checked.
                int handlerId = 0;
                string handlerName = string.Empty;
                if (storage.getHandlersBasicInfo(reportMetadata.datasourceId, ref handlerId, ref handlerName) == false)
                {
                    storage.CreateHandler(ref reportMetadata);
                }
                else
                {
                    reportMetadata.handlerId = handlerId;
                    reportMetadata.handlerName = handlerName;
                }

                // Per-report sources are shared with false, unlike the federated source shared
                // with true in SaveFederationInfo.
                storage.ShareEntity(ref reportMetadata, false);

                //Post the columns (schema) to solr
                if (storage.postColumnSchema(reportMetadata.datasourceId, reportMetadata.columns) == false)
                {
                    reportMetadata.error = reportStatusFlags.POSTCOLUMNSCHEMAFAILED;
                    // The schema error is saved right away and processing goes on, so the CSV
                    // upload is still tried. A later SendCSV failure overwrites this error code.
                    DBOperation.AddUpdateDB(reportMetadata);
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, funcName, "postColumnSchema failed for the report[{0}] URL [{1}].", reportMetadata.reportDisplayName, url);
                }
                //post csv data to solr , solr needs atleast one record to generate schema
                if (retVal == true)
                {
                    // Null or empty CSV text skips the upload, but the metadata is still written
                    // to the DB below.
                    if (string.IsNullOrEmpty(csvData) == false)
                    {
                        if (storage.SendCSV(reportMetadata.datasourceId, csvData) == false)
                        {
                            reportMetadata.error = reportStatusFlags.SendCSVFAILED;
                        }
                    }

                    DBOperation.AddUpdateDB(reportMetadata);
                }
                else
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, funcName, "Data source creation failed.Check if Data analytics is configured");

                }

            }


            catch (Exception ex)
            {
                ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, funcName, "Exception {0}.", ex.Message.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// Builds a placeholder record named after the report with a _DUMMY suffix. It carries the
        /// report's description, name and table column names as searchable text, sends it through
        /// SendToSolr, and returns the record, including any ids SendToSolr set.
        /// </summary>
        public ReportMetadata SendDummyReport(ReportMetadata reportMetadata, IList<ReportMetadata> tablesPerReport = null)
        {
            ReportMetadata retval = new ReportMetadata();
            string funcName = "Report.SendDummyReport";
            try
            {
                retval.reportId = reportMetadata.reportId;
                retval.type = reportMetadata.type;
                retval.description = reportMetadata.description;
                retval.dataSourceName = reportMetadata.dataSourceName + "_DUMMY";
                retval.reportDisplayName = reportMetadata.reportDisplayName;
                retval.hyperLink = reportMetadata.hyperLink;
                // The two columns fix the schema to string fields DESCRIPTION and NAME, matching
                // the header row of the CSV built below.
                retval.columns = new List<ColumnMetadata>();
                ColumnMetadata columnDescription = new ColumnMetadata();
                columnDescription.displayName = "Description";
                columnDescription.name = "DESCRIPTION";
                columnDescription.type = "string";
                retval.columns.Add(columnDescription);
                ColumnMetadata columnName = new ColumnMetadata();
                columnName.displayName = "Name";
                columnName.name = "NAME";
                columnName.type = "string";
                retval.columns.Add(columnName);

                // Builds a two-column CSV for the placeholder source: a header row, one row of
                // description and report name, then, when tables are given, one row per table.
                // Example: a table "Jobs" with columns "Client" and "Status" adds the row "Client
                // Status ","Jobs". Values are wrapped in quotes and embedded quotes are doubled.
                string csvData = "\"" + columnDescription.name + "\",\"" + columnName.name + "\"" + Environment.NewLine;
                csvData += "\"" + retval.description?.Replace("\"", "\"\"") + "\",\"" + retval.reportDisplayName?.Replace("\"", "\"\"") + "\"" + Environment.NewLine;
                if (tablesPerReport != null)
                {
                    string columnDescriptionString = string.Empty;
                    for (int i = 0; i < tablesPerReport.Count(); i++)
                    {
                        var tableInfo = tablesPerReport[i];
                        columnDescriptionString = string.Empty;
                        // Display names are joined with a trailing space after each, so a table
                        // with columns A and B gives "A B ".
                        for (int j = 0; j < tableInfo.columns.Count(); j++)
                        {
                            columnDescriptionString += tableInfo.columns[j].displayName + " ";
                        }
                        // A table with no columns produces an empty string and adds no row.
                        if (columnDescriptionString != string.Empty)
                        {
                            csvData += "\"" + columnDescriptionString.Replace("\"", "\"\"") + "\",\"" + tableInfo.tableName?.Replace("\"", "\"\"") + "\"" + Environment.NewLine;
                        }
                    }
                }
                    
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, funcName, "Creating dummy datasource[{0}]  for the report [{1}] to include other searchable metadata.", retval.dataSourceName, retval.reportDisplayName);
                // The result is ignored; failures show only through the fields SendToSolr sets on
                // retval, such as error and datasourceId.
                SendToSolr(ref retval, csvData, "");

            }
            catch (Exception ex)
            {
                ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, funcName, "Exception {0}.", ex.Message.ToString());
            }
            // If an exception occurs part way through, the partly filled record is still returned
            // rather than null.
            return retval;
        }
    }
}
