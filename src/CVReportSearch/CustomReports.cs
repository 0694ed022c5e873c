/*
 * Indexes custom reports. GetAllReports fetches the list of custom reports from the web console's
 * reports engine, skips the excluded ones and fetches each remaining report's JSON definition.
 * ParseReport walks that definition page by page. For each TABLE component it builds a
 * ReportMetadata with its columns, downloads the table as CSV through SendData, and then adds a
 * summary entry for the whole report. SendData cleans the CSV with ParseCSV, which drops the
 * leading lines and rewrites the header so column names are uppercased and unique, then hands the
 * result and any error flag to SendToSolr. All metadata from one pass goes into one shared list,
 * which is saved for federated search at the end.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text.RegularExpressions;
using CVGuiMsg;

namespace CVReportSearch
{
    /// <summary>
    /// GetCSV, SendToSolr, SendDummyReport and SaveFederationInfo, and the _analyticwebserverurl,
    /// _cloudId and _userGUID members, are not declared in this class and come from Report.
    /// GetAllReports is the entry point, and it drives ParseReport for each report.
    /// </summary>
    public class CustomReports: Report
    {
        /// <summary>
        /// Path of the report list. GetAllReports also appends "/" and a report id to this same
        /// path to fetch one report's definition.
        /// </summary>
        private static String ALLREPORTS = "/CustomReportsEngine/rest/reportsplusengine/reports";
        /// <summary>
        /// Download URL template for one table as CSV. The viewer address inside the url parameter
        /// is already percent-encoded (%2F, %3F, %26), so the whole viewer URL reaches the console
        /// as one query value. The placeholders appear in the order {0}, {2}, {1}, so String.Format
        /// needs all three arguments.
        /// </summary>
        private static String TABLEDATAURL = "/webconsole/reports/runReportSchedule.do?directDownload=true&isRelative=true&url=%2Freportsplus%2FreportViewer.jsp%3FreportId%3D{0}%26pageName%3D{2}%26showComponents%3D{1}%26pageSize%3D-1%26exportType%3Dcsv&exportType=csv&filePrefix=CVReportSearch&jobId=1111";
        /// <summary>
        /// Web console root. It is joined to every request path here by plain string concatenation,
        /// and those paths all begin with "/".
        /// </summary>
        private string _baseUrl;
        private List<CVReportSearchRow> _reportList = new List<CVReportSearchRow>();
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// The last three arguments are stored in members inherited from Report. _cloudId later
        /// becomes part of every data source name built in ParseReport.
        /// </summary>
        public CustomReports(string reportWebConsoleURL, string analyticwebserverurl, int cloudId, string userGUID)
        {
            _baseUrl = reportWebConsoleURL;
            _analyticwebserverurl = analyticwebserverurl;
            _cloudId = cloudId;
            _userGUID = userGUID;
            IsSuccessful = false;
        }

        /// <summary>
        /// Returns name if isTaken refuses it, else name with "_1", "_2", and so on, the first
        /// that is free. The CSV header and the schema number repeated columns through this one
        /// rule, so their names still match.
        /// </summary>
        private static string UniqueName(string name, Predicate<string> isTaken)
        {
            string unique = name;
            // The suffix replaces the previous one instead of being added to it. With "A" and
            // "A_1" taken, the loop tries "A_1", then "A_2", and returns "A_2". The loop ends only
            // when isTaken returns false.
            for (int n = 1; isTaken(unique); n++)
                unique = name + "_" + n;
            return unique;
        }

        /// <summary>
        /// Copies csvData into parsedData from the fifth line on and rewrites the fifth line as the
        /// header. Input with fewer than five lines gives an empty parsedData and true. An
        /// exception is logged and returns false.
        /// </summary>
        private bool ParseCSV(string csvData, ref string parsedData)
        {
            StringBuilder _csvData = new StringBuilder();
            string _mName = "CustomReports.ParseCSV";
            var ret = true;
            try
            {
                using (StringReader sr = new StringReader(csvData))
                {
                    // File content
                    string line;
                    int lineCount = 0;
                    while ((line = sr.ReadLine()) != null)
                    {
                        lineCount++;
                        //Skip the first 4 lines
                        if (lineCount >= 5)
                        {
                            // The fifth line is taken as the column header. Every later line is a
                            // data row, copied unchanged.
                            if (lineCount == 5)
                            {
                                // Header row
                                // update the column name to avoid duplicate names
                                // Note case insensitivity
                                List<string> duplicateColumnCheckList = new List<string>();
                                string col = string.Empty;
                                string newLine = "";
                                // The header is split on the commas outside quotes, so a quoted
                                // name holding a comma stays one column.
                                string[] tokens = Regex.Split(line, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                                for (int i = 0; i < tokens.Length; i++)
                                {
                                    // Quotes become spaces and are then trimmed away, so the token
                                    // "Size, KB" becomes Size, KB before RemoveSpecialCharacters
                                    // runs.
                                    col = tokens[i].Replace('\"', ' ').Trim();
                                    col = col.RemoveSpecialCharacters();
                                    col = col.ToUpper();
                                    // The check runs after uppercasing, so a header of
                                    // "Size","size" comes out as "SIZE","SIZE_1".
                                    col = UniqueName(col, duplicateColumnCheckList.Contains);
                                    duplicateColumnCheckList.Add(col);
                                    // Every name is written back in double quotes, with commas
                                    // only between names, so a header of n tokens keeps n columns.
                                    newLine = newLine + "\"" + col + "\"";
                                    if (i < tokens.Length - 1) newLine = newLine + ",";
                                    
                                }
                                line = newLine;
                            }
                            // ReadLine drops the original line break, so every kept line ends in a
                            // single "\n", whatever line endings the input used.
                            _csvData.Append(line + "\n");
                            ret = true;
                        }
                    }
                }
                // parsedData is assigned only after the whole input is read, so an exception
                // leaves the caller's value as it was.
                parsedData = _csvData.ToString();
            }
            catch (System.Exception ex)
            {
                ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Exception {0}.", ex.Message.ToString());
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Downloads one table's CSV with GetCSV, cleans it with ParseCSV and passes it to
        /// SendToSolr, recording failures in report.error. Download and parse failures still return
        /// true. Only an exception escaping these steps returns false.
        /// </summary>
        private bool SendData(string url, ReportMetadata report)
        {
            string _mName = "CustomReports.SendData";
            try
            {
                string csvData = string.Empty;
                string data = GetCSV(url);
                if (!string.IsNullOrEmpty(data))
                {
                    if (!ParseCSV(data, ref csvData))
                    {
                        report.error = reportStatusFlags.PARSECSVFAILED;
                        // A parse failure is written to the database here. An empty download only
                        // sets the flag.
                        DBOperation.AddUpdateDB(report);
                        ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Parsing failed for the report[{0}] URL [{1}].", report.reportDisplayName, url);
                    }
                }
                else
                {
                    report.error = reportStatusFlags.GETCSVFAILED;
                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "No csvData to send for the report[{0}] URL [{1}].", report.reportDisplayName, url);
                }

                // SendToSolr runs even when the download is empty or parsing failed, and receives
                // an empty csvData in both cases. The report error flag set above (GETCSVFAILED or
                // PARSECSVFAILED) is carried into that call.
                SendToSolr(ref report, csvData, url);
            }
            catch (System.Exception ex)
            {
                ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Exception {0}.", ex.Message.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads one report definition and appends a ReportMetadata to reportList for each TABLE
        /// component, sending each table's data as it goes. It then appends the summary entry
        /// returned by SendDummyReport. ret is set to true after each table is sent, so an early
        /// return hands back true if an earlier table already went out. An early return also skips
        /// the summary entry and any later tables, while entries already added stay in the list.
        /// </summary>
        public bool ParseReport(string inStr, ref List<ReportMetadata> reportList)
        {
            bool ret = false;
            string _mName = "CustomReports.ParseReport";
            string componentId = string.Empty;
            string description = string.Empty;
            string name = string.Empty;
            string dataSourceName = string.Empty;
            int reportId = 0;
            try
            {
                // A null inStr throws here and is caught by the outer catch, so it also gives
                // false.
                if (inStr.Trim() == "")
                {
                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Error parsing report content.");
                    return ret;
                }

                // Without a target type the result is a JToken, and only an object at the top
                // level is accepted.
                dynamic jsonObj = JsonConvert.DeserializeObject(inStr);

                if (!(jsonObj is JObject))
                {
                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Error parsing report content.");
                    return ret;
                }

                // If "report" is present but is not an object, this dynamic assignment fails at
                // run time and the outer catch returns false.
                JObject root = jsonObj["report"];

                if (root != null)
                {
                    // Scans only the direct properties of "report". If customReportId is missing,
                    // reportId stays 0, and the tables and summary entry are recorded under id 0.
                    for (JToken token = root.First; token != null; token = token.Next)
                    {

                        // Every direct child of a JObject is a JProperty, so this cast holds.
                        String token_name = ((JProperty)token).Name.ToString();

                        if (string.Compare(token_name, "customReportId") == 0)
                        {
                            // int.Parse throws on a non-numeric id, which ends the whole method
                            // through the outer catch.
                            reportId = int.Parse(((JProperty)token).Value.ToString());
                        }
                        if (string.Compare(token_name, "customReportName") == 0)
                        {
                            String _name = ((JProperty)token).Value.ToString();
                            name = _name;
                            name = name.Replace('\"', ' ');

                            // Built from the raw name rather than the quote-stripped one. With
                            // cloud id 7, a report named X gives RemoveSpecialCharacters(X) +
                            // "_7_CustomReport".
                            dataSourceName = _name.RemoveSpecialCharacters() 
                                + "_" + _cloudId.ToString() + "_" + "CustomReport";
                        }

                    }
                }
                else
                {
                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Report metadata not found.Returning.");
                    return ret;
                }

                // The description is read from the top level of the document, not from "report". A
                // missing reportDescription gives an empty description.
                description = (string)jsonObj["reportDescription"] ?? string.Empty;
                description = description.Replace('\"', ' ');

                // Like the description, pages are read from the top level of the document.
                JArray pages = jsonObj["pages"]; 

                if (pages == null)
                {
                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "No Page child found in json.");
                    return ret;
                }

                // Counts TABLE components across all pages of the report, not per page, and
                // numbers their data source names _1, _2 and so on. It advances only when a table
                // reaches the send step.
                int tableCount = 1;

                foreach (JObject page in pages)
                {
                    if (page == null)
                    {
                        ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "No Page found in  json.");
                        return ret;
                    }

                    string pageName = (string)page["pageName"];

                    // The page body is a JValue whose text is itself JSON, so it is parsed a
                    // second time below. A body that is an object or array makes this cast throw
                    // into the outer catch.
                    var body = (JValue)page["body"];

                    if (body == null || body.Value == null)
                    {
                        ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "No body found in json page.");
                        return ret;
                    }

                    dynamic bodyObj = JsonConvert.DeserializeObject(body.Value.ToString());

                    if (!(bodyObj is JObject))
                    {
                        ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Unable to serialized body.Value to JObject.");
                        return ret;
                    }

                    JArray rc = bodyObj["reportComponents"];
                    if (rc == null)
                    {
                        ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "No reportComponents found in bodyObject json.");
                        return ret;
                    }

                    foreach (JToken obj in rc)
                    {
                        // An entry is built for every component, but only TABLE components are
                        // filled, sent and added. Entries for other types are dropped.
                        string type = obj["type"].Value<string>();

                        ReportMetadata r = new ReportMetadata();
                        r.reportId = reportId;
                        r.description = description;
                        r.reportDisplayName = name;

                        if (string.Compare(type, "TABLE") == 0)
                        {
                            r.type = CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS;
                            var arrcols = (JArray)obj["columns"];
                            var title = (JObject)obj["title"];
                            // allColumns decides where the columns come from. When true, they come
                            // from the data set's field list on the server. When false, they come
                            // from this component's own columns array.
                            var allcols = obj["allColumns"].Value<bool>();
                            string reportName = string.Empty;

                            // A component without a title object leaves title null, and this loop
                            // then throws, ending the method through the outer catch.
                            foreach (JProperty p1 in title.Properties())
                            {
                                if (p1 != null)
                                {
                                    if (string.Compare(p1.Name.ToString(), "text") == 0)
                                    {
                                        reportName = p1.Value.ToString();
                                    }

                                }
                            }

                            // The component id is kept in the method-level componentId variable. If a
                            // later component has no id, it reuses the previous component's id for
                            // its table name and download URL.
                            var idValue = (JValue)obj["id"];
                            if (idValue != null)
                            {
                                componentId = idValue.Value.ToString();
                            }

                            // An empty title text falls back to the component id, which may be
                            // empty if no component so far carried one.
                            if (string.Compare(reportName, string.Empty) != 0)
                                r.tableName = reportName;
                            else
                                r.tableName = componentId;

                            ColumnMetadata col = null;

                            if (allcols == true)
                            {
                                string dataSetName = "";
                                string dataSetId = "";

                                // The component names its data set only by dataSetName. The id
                                // needed for the fields request is looked up by that name in the
                                // page's dataSets.dataSet array. The first matching entry that has
                                // a dataSetId wins.
                                foreach (JProperty p1 in ((JObject)obj["dataSet"]).Properties())
                                {
                                    if (p1 != null)
                                    {
                                        if (string.Compare(p1.Name.ToString(), "dataSetName") == 0)
                                        {
                                            dataSetName = p1.Value.ToString();
                                            break;
                                        }
                                    }
                                }

                                // page["dataSets"] must exist, because indexing a missing value
                                // throws before the null check. Only a missing inner dataSet
                                // reaches the check below.
                                var arrdatasets = (JArray)page["dataSets"]["dataSet"];

                                if (arrdatasets == null)
                                {
                                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "No dataSetArray child found in json.");
                                    return ret;
                                }

                                foreach (JObject obj1 in arrdatasets)
                                {
                                    if (obj1 != null)
                                    {
                                        JObject ds = (JObject)obj1["dataSet"];
                                        bool found = false;
                                        foreach (JProperty p1 in ds.Properties())
                                        {
                                            if (p1 != null)
                                            {
                                                if (string.Compare(p1.Name.ToString(), "dataSetName") == 0)
                                                {
                                                    String _dataSetName = p1.Value.ToString();
                                                    if (string.Compare(dataSetName, _dataSetName) == 0)
                                                    {
                                                        found = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        if (found)
                                        {
                                            foreach (JProperty p1 in ds.Properties())
                                            {
                                                if (p1 != null)
                                                {
                                                    if (string.Compare(p1.Name.ToString(), "dataSetId") == 0)
                                                    {
                                                        dataSetId = p1.Value.ToString();
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        if (dataSetId.Length > 0)
                                            break;
                                    }
                                }

                                // With no matching id the whole report stops here, so later tables
                                // and the summary entry are skipped.
                                if (dataSetId.Length < 1)
                                {
                                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "No dataSetId  found in json for datasetName {0}.", dataSetName);
                                    return ret;
                                }

                                try
                                {
                                    /* get request for fields of dataset*/
                                    string fieldurl = "/CustomReportsEngine/rest/reportsplusengine/datasets/";
                                    string httpStatus = "";
                                    String dataSourceData = null;
                                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, _mName, "Fetching dataSetId content for column information ");
                                    // Fields come from the reports engine's datasets/<id>/fields/
                                    // path on the same base URL.
                                    dataSourceData = HttpConnect.Get(_baseUrl + fieldurl + dataSetId + "/fields/", ref httpStatus);

                                    if (dataSourceData == null)
                                    {
                                        ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Error while Fetching fields for datasetName {0}.", dataSetName);
                                        // continue moves to the next report component. This table
                                        // is then neither downloaded nor added to reportList, and
                                        // tableCount does not advance.
                                        continue;
                                    }

                                    if (dataSourceData.Trim() == "")
                                    {
                                        ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Error while Fetching fields for datasetName {0}.", dataSetName);
                                        continue;
                                    }

                                    dynamic jsonFieldObj = JsonConvert.DeserializeObject(dataSourceData);

                                    if (!(jsonFieldObj is JObject))
                                    {
                                        ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Error while Fetching fields for datasetName {0}.", dataSetName);
                                        // Unlike an empty response, a response that is not a JSON
                                        // object, or one without a columns array, ends the whole
                                        // report.
                                        return ret;
                                    }

                                    JArray arrfieldscolumns = jsonFieldObj["columns"];

                                    if (arrfieldscolumns == null)
                                    {
                                        ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Error while Fetching arrfieldscolumns for datasetName {0}.", dataSetName);
                                        return ret;
                                    }

                                    // Field entries give the column name in "name", while the
                                    // other branch reads "displayName" from the component's
                                    // columns. A column whose type is absent keeps the default
                                    // "string".
                                    foreach (JObject properties in arrfieldscolumns)
                                    {
                                        col = new ColumnMetadata();
                                        col.type = "string";
                                        bool visible = true;
                                        bool hidden = false;

                                        foreach (JProperty p in properties.Properties())
                                        {
                                            if (p != null)
                                            {
                                                string prop_name = p.Name.ToString();
                                                if (string.Compare(prop_name, "name") == 0)
                                                {
                                                    string dName = p.Value.ToString();

                                                    col.name = dName.RemoveSpecialCharacters();
                                                    col.name = col.name.ToUpper();
                                                    // Names are made unique only against columns already
                                                    // kept, so a hidden column does not reserve its
                                                    // name. Visible "A", hidden "A", visible "A" give
                                                    // the columns A and A_1.
                                                    col.name = UniqueName(col.name, candidate => r.columns.Exists(el => el.name == candidate));

                                                    col.displayName = dName;
                                                }
                                                else if (string.Compare(prop_name, "type") == 0)
                                                {
                                                    col.type = p.Value.ToString();
                                                }
                                                else if (string.Compare(prop_name, "visible") == 0)
                                                {
                                                    // Convert.ToBoolean accepts only "True" or "False"
                                                    // in any case and throws on other text. That
                                                    // exception is caught just below.
                                                    visible = Convert.ToBoolean(p.Value.ToString());
                                                }
                                                else if (string.Compare(prop_name, "hidden") == 0)
                                                {
                                                    hidden = Convert.ToBoolean(p.Value.ToString());
                                                }
                                            }
                                        }

                                        // hidden overrides visible whatever order the two
                                        // properties appear in.
                                        if (hidden == true)
                                            visible = false;

                                        if (col != null)
                                        {
                                            if (visible)
                                                r.columns.Add(col);
                                        }

                                    }
                                }
                                catch(Exception ex)
                                {
                                    // After this catch the component still goes on to the send
                                    // step below, with the columns gathered so far.
                                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Exception while fetching report {0}.Continue.", ex.Message);
                                    ret = false;
                                }
                               
                            }
                            else
                            {
                                // If the component has no columns array, this foreach throws. Any
                                // exception in this branch ends the whole report through the outer
                                // catch, unlike the allColumns branch.
                                foreach (JObject fieldProperties in arrcols)
                                {
                                    col = new ColumnMetadata();
                                    col.type = "string";
                                    bool visible = true;
                                    bool hidden = false;

                                    foreach (JProperty p in fieldProperties.Properties())
                                    {
                                        if (p != null)
                                        {
                                            string prop_name = p.Name.ToString();
                                            if (string.Compare(prop_name, "displayName") == 0)
                                            {
                                                string dName = p.Value.ToString();

                                                col.name = dName.RemoveSpecialCharacters();
                                                col.name = col.name.ToUpper();
                                                col.name = UniqueName(col.name, candidate => r.columns.Exists(el => el.name == candidate));

                                                col.displayName = dName;
                                            }
                                            else if (string.Compare(prop_name, "type") == 0)
                                            {
                                                col.type = p.Value.ToString();
                                            }
                                            else if (string.Compare(prop_name, "visible") == 0)
                                            {
                                                visible = Convert.ToBoolean(p.Value.ToString());
                                            }
                                            else if (string.Compare(prop_name, "hidden") == 0)
                                            {
                                                hidden = Convert.ToBoolean(p.Value.ToString());
                                            }
                                        }
                                    }

                                    if (hidden == true)
                                        visible = false;

                                    if (col != null)
                                    {
                                        if (visible)
                                            r.columns.Add(col);
                                    }
                                }
                            }

                            // For example, the second table of a report whose data source name is
                            // X_7_CustomReport becomes X_7_CustomReport_2.
                            r.dataSourceName = dataSourceName + "_" + tableCount.ToString();

                            // Format arguments: {0} is the report id, {1} is the component id
                            // (showComponents), and {2} is the page name. The page name is
                            // encoded twice: once for the viewer URL, once as part of "url".
                            String url = String.Format(TABLEDATAURL, reportId, componentId, Uri.EscapeDataString(Uri.EscapeDataString(pageName)));
                            // Each table is downloaded and pushed as soon as its metadata is
                            // built, before the next component is read.
                            SendData(_baseUrl + url, r);
                            ret = true;
                            reportList.Add(r);
                            tableCount++;
                        }
                    }
                }

                // Create a dummy report for storing overall report info
                ReportMetadata dummyReport = new ReportMetadata();
                dummyReport.reportId = reportId;
                dummyReport.description = description;
                dummyReport.reportDisplayName = name;
                dummyReport.type = CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS;
                // The summary entry keeps the data source name without a suffix, so it differs
                // from the tables' _1, _2 names.
                dummyReport.dataSourceName = dataSourceName;
                // reportList is the list shared across all reports in GetAllReports. This
                // therefore picks up every entry with this id gathered so far, including any from
                // another report with the same id, such as 0.
                var reportTables = reportList.FindAll(el => el.reportId == dummyReport.reportId);

                ReportMetadata r1 = SendDummyReport(dummyReport, reportTables);
                // A null result from SendDummyReport leaves the summary out of reportList without
                // changing the return value.
                if (r1 != null)
                {
                    reportList.Add(r1);
                }
            }
            catch (System.Exception ex)
            {
                ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Exception {0}.", ex.Message.ToString());
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Runs one full pass: fetch the report list, skip excluded ids, then fetch and parse each
        /// remaining report into one shared list. It then logs each report's push status and saves
        /// the list with SaveFederationInfo. Returns SaveFederationInfo's result. Per-report
        /// failures do not change it, and a null list response or an exception returns false.
        /// </summary>
        public bool GetAllReports()
        {
            bool ret = false;
            string _mName = "CustomReports.GetAllReports";
            bool reportContentFetched = false;
            try
            {
                string httpStatus = "";
                String data = null;
                // Only a null response is treated as no data. Other problems with the body surface
                // as exceptions in the steps below and end the pass through the outer catch,
                // before anything is saved.
                data = HttpConnect.Get(_baseUrl + ALLREPORTS, ref httpStatus);
                if (data != null)
                {
                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, _mName, "Got [{0}] response for customer report", data);
                    List<ReportMetadata> list = new List<ReportMetadata>();
                    var r = JsonConvert.DeserializeObject<RootData>(data);
                    // Exclusions are loaded once per pass. A report is skipped when its id matches
                    // any entry in customReports, and a null result or a null customReports
                    // excludes nothing.
                    WebReportMsg.ExcludeReportInfo excludedReport = new WebReportMsg.ExcludeReportInfo();
                    DBOperation.GetExcludedReport(ref excludedReport);
                    DBOperation.MarkDeletedReport(0, CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS);

                    foreach (ReportData rep in r.reports)
                    {
                        bool isExcluded = false;
                        if (excludedReport != null)
                        {
                            if (excludedReport.customReports != null)
                            {
                                foreach (var tmpReport in excludedReport.customReports)
                                {
                                    if (rep.reportId == tmpReport.ReportId)
                                    {
                                        isExcluded = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (isExcluded)
                        {
                            ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, _mName, "Excluded report [{0}].", rep.reportName);
                            continue;
                        }

                        // Reset for each report. It becomes true only when the definition request
                        // returns non-null, whether or not parsing then succeeds.
                        reportContentFetched = false;
                        try
                        {
                            ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, _mName, "Fetching report content {0}.", rep.reportName);
                            // A report's definition is fetched from the list path plus "/" and its
                            // id, for example .../reports/42.
                            data = HttpConnect.Get(_baseUrl + ALLREPORTS + "/" + rep.reportId.ToString(), ref httpStatus);
                            if (data != null)
                            {
                                reportContentFetched = true;
                                ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, _mName, "Parsing report content {0}.", rep.reportName);
                                // ParseReport appends to the same list for every report, so the
                                // list ends up holding the entries of all reports in this pass.
                                if (!ParseReport(data, ref list))
                                {
                                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Error while parsing report{0}.", rep.reportName);
                                    // Even if there is a error continue to the next report
                                }
                            }
                            else
                            {
                                ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Error while parsing report{0}.", rep.reportName);
                            }
                        }
                        catch (Exception ex)
                        {
                            ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Exception while fetching report {0}.Continue.", ex.Message);
                        }

                        // A failed fetch still leaves an entry with the report's name, id and
                        // FETCHREPORTCONTENTFAILED. The report then appears in the saved list and
                        // in the status check below.
                        if (!reportContentFetched)
                        {
                            ReportMetadata report = new ReportMetadata();
                            report.dataSourceName = rep.reportName;
                            report.reportDisplayName = rep.reportName;
                            report.reportId = rep.reportId;
                            report.error = reportStatusFlags.FETCHREPORTCONTENTFAILED;
                            DBOperation.AddUpdateDB(report);
                            list.Add(report);
                        }

                        // Additional check to see if the content has been pushed to solr or not
                        // Log the error in local log to track it.
                        if (list.Where(kvp => kvp.reportId == rep.reportId).Count() > 0)
                        {
                            // The check stops at the first entry with this id whose error is not
                            // SUCCESSFULL. Otherwise it logs completion under the display name of
                            // the last matching entry. Because ids can repeat, entries from an
                            // earlier report with the same id are checked too.
                            var entries = list.FindAll(el => el.reportId == rep.reportId);
                            if (entries != null)
                            {
                                bool isFail = false;
                                string _reportName = string.Empty;
                                foreach (var re in entries)
                                {
                                    _reportName = re.reportDisplayName;
                                    if (re.error != reportStatusFlags.SUCCESSFULL)
                                    {
                                        ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, _mName, "Push failed for report [{0}] with status [{1} ", re.reportDisplayName, re.error);
                                        isFail = true;
                                        break;
                                    }
                                }
                                if (!isFail)
                                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, _mName, "Push completed for report [{0}]  ", _reportName);
                            }
                        }
                        
                    }

                    // Save to local store for federated push
                    ret = SaveFederationInfo(list, "CustomReportFederatedDS", "CustomReportFederatedHandler", CVReportSearchMsgType.CVREPORTSEARCHSVR, 
                        CVReportSearchMsgType.CVREPORTSEARCHTYPE_CUSTOMREPORTS);
                    // The whole list, including failed and placeholder entries, was just saved
                    // under the fixed data source and handler names. That result is what the
                    // method returns.
                    if (ret == true)
                    {
                        ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, _mName, "Successfully saved federated info");
                    }
                    else
                    {
                        ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Error while saving federated Info.");
                    }
                }
                else
                {
                    ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "response not found for customer report");
                }
            }
            catch (System.Exception ex)
           {
               ManagedLogging.EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, _mName, "Exception {0}.", ex.Message);
           }
            return ret;
        }
    }
}
