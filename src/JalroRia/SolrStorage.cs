/*
 * Client for a storage service reached over HTTP at a base URL, which creates data sources, search
 * handlers, federated search records, column schemas and security associations, and posts CSV rows
 * and deletes data. The constructor builds three per-user association request templates and then
 * calls GetAllDataSourcesInfo to fill an in-memory list of data source name/id pairs.
 * CreateDataSource checks that list before posting a create request. CreateDataSource and
 * CreateHandler write ids back into a ReportMetadata passed by ref, and ShareEntity later reads
 * handlerId and datasourceId from it. Replies are decoded either as XML (Error, GenericResponse,
 * GetCollectionsResp) or as JSON through Newtonsoft, and the bool methods log and catch exceptions
 * rather than throwing them.
 */
using System;
using System.Collections.Generic;
using ManagedLogging;
using XmlManagedMsg;
using DM2ContentIndexingMsg;
using Newtonsoft.Json;
using System.Linq;
using CVReportSearch;
using System.Web;
using DCubeDataContract = com.pelvevel.biz.sea.DCubeDataContract;

namespace JalroRia
{
    /// <summary>
    /// One instance is bound to one base URL, cloud id and user, and every request URL is built by
    /// appending a path to _storageBaseUrl.
    /// </summary>
    public class SolrStorage
    {
        private String _storageBaseUrl;
        /// <summary>
        /// Sent as the collection's cloud id when a data source is created, and passed to
        /// GetAllDataSourcesInfo by the constructor.
        /// </summary>
        private int _cloudId;
        protected string _userGUID;
        protected string _associationSearchViewreq;
        protected string _associationDataSourceReq;
        protected string _associationFedSearchViewReq;
        /// <summary>
        /// Name/id pairs appended by GetAllDataSourcesInfo and read by CreateDataSource. It is a
        /// List, so the same name can appear more than once if the loader runs again, and lookups
        /// take the first match.
        /// </summary>
        protected List<KeyValuePair<string, int>> _dsList;

        public SolrStorage(string solrBaseUrl, int cloudId, string userGUID)
        {
            this._storageBaseUrl = solrBaseUrl;
            this._cloudId = cloudId;
            this._userGUID = userGUID;
            // The view fragment differs from the data source fragment in entityType, while the
            // federated search fragment shares the data source entityType and differs only in
            // _type_.
            String viewReq = "<entity entityType =\"157\" _type_=\"0\"/>";
            String dataSourceReq = "<entity entityType=\"132\"  _type_=\"0\"/>";
            String fedSearchviewReq = "<entity entityType=\"132\"  _type_=\"1\"/>";
            this._associationSearchViewreq = DBOperation.GetReportUserSecurityAssocicationRequest(this._userGUID, viewReq);
            this._associationDataSourceReq = DBOperation.GetReportUserSecurityAssocicationRequest(this._userGUID, dataSourceReq);
            this._associationFedSearchViewReq = DBOperation.GetReportUserSecurityAssocicationRequest(this._userGUID, fedSearchviewReq);
            this._dsList = new List<KeyValuePair<string, int>>();

            // The constructor makes the two network reads here and ignores the bool result, so if
            // they fail the list stays empty or partial and CreateDataSource then posts a create
            // request for names it could not find.
            GetAllDataSourcesInfo(_cloudId);
        }
        /// <summary>
        /// Appends a name/value pair to the caller's list; any exception, for example a null list,
        /// is logged and swallowed, so the caller gets no signal that nothing was added.
        /// </summary>
        public void addProp(List<SEProperty> ds, String name, String value)
        {
            try
            {
                ds.Add(new SEProperty() { propertyName = name, propertyValue = value });
            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "SolrStorage.addProp", "Exception {0}.", ex.Message);
            }
            return;
        }

        /// <summary>
        /// Posts the CSV text as text/plain to /dcube/post/csv/{dsId}; for dsId 12 the URL ends in
        /// /dcube/post/csv/12. Returns true only when the reply decodes as an Error whose errorCode
        /// is 0.
        /// </summary>
        public bool SendCSV(int dsId, string data)
        {
            EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, "SolrStorage.SendCSV", "Sending CSV data for datasourceID {0} ", dsId);
            bool ret = false;
            try
            {
                string response = HttpConnect.Post(_storageBaseUrl + "/dcube/post/csv/" + dsId.ToString(), data, "text/plain");
                Error respInfo = new Error();
                // A null reply is treated as a transport failure and returns false before any
                // decoding.
                if (response != null)
                {
                    XMLDecoder.ReadXml(response, respInfo);
                }
                else
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "SolrStorage.SendCSV", "Failed while sending csv data");
                    return ret;
                }
                if (respInfo.errorCode == 0)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "SolrStorage.SendCSV", "Successfully sent data to dcube. {0}", response);
                    ret = true;
                }
                else
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "SolrStorage.SendCSV", "Failed while sending csv data");
                }
            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "SolrStorage.SendCSV", "Exception {0}.", ex.Message);
            }

            return ret;
        }
        /// <summary>
        /// Asks /dcube/GetDataSources for the given coreId and only logs the reply. The result
        /// reflects whether an exception occurred: a null reply is logged as an error but still
        /// ends in true.
        /// </summary>
        public bool GetDataSource(ref int datasourceid, int coreId, int userid)
        {
            List<KeyValuePair<String, Object>> lOParams = new List<KeyValuePair<String, Object>>();
            try
            {
                // coreId travels in the parameter list passed to HttpConnect.Get, not in the URL
                // string.
                lOParams.Add(new KeyValuePair<String, Object>("coreId", coreId));
                string response = "";

                response = HttpConnect.Get(_storageBaseUrl + "/dcube/GetDataSources", lOParams, ref response);
                if (response != null)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, "SolrStorage.GetDataSource", "Successfully got the data source list. {0}", response);
                }
                else
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "SolrStorage.GetDataSource", "Failed while getting data source");
                }
            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "SolrStorage.GetDataSource", "Exception {0}.", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends fsinfo as JSON to /dcube/savefederatedinfo and reads the reply as the same
        /// contract type. On success the id assigned by the store is copied back into the caller's
        /// fsinfo through the ref parameter.
        /// </summary>
        public bool SaveFederatedInfo(ref DCubeDataContract.FederatedSearchInfo fsinfo)
        {
            string methodName = "SolrStorage:SaveFederatedInfo";
            bool res = false;
            try
            {
                string response = "";
                string reqInfo = JsonConvert.SerializeObject(fsinfo);
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "Federated Info {0}", reqInfo);
                response = HttpConnect.Post(_storageBaseUrl + "/dcube/savefederatedinfo", reqInfo);
                if (response == null)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while saving federatedInfo.");
                    return res;
                }
                DCubeDataContract.FederatedSearchInfo respInfo = JsonConvert.DeserializeObject<DCubeDataContract.FederatedSearchInfo>(response);
                if(respInfo == null)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while saving federatedInfo.respInfo is null for resp  {0}", response);
                    return res;
                }
                // Success needs both a non-null name and a positive id. For example, a reply with
                // federateSearchId 7 and a name sets fsinfo.federateSearchId to 7 and returns
                // true, while an id of 0 goes to the error branch.
                if (respInfo.federateSearchName != null && respInfo.federateSearchId > 0)
                {
                    fsinfo.federateSearchId = respInfo.federateSearchId;
                    res = true;
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "Successfully saved federatedInfo.Response {0}", response);

                }
                else
                {
                    // This branch reads respInfo.error, so a reply without an error object raises
                    // an exception here, which the catch below turns into false.
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while saving federatedInfo.Error {0} respInfo {1}", respInfo.error.errLogMessage, respInfo.error.errorCode);
                }
            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Exception {0}.", ex.Message);
                res= false;
            }

            return res;

        }

        /// <summary>
        /// Posts an empty body to /dcube/deleteDataSource/{dsID}?harddelete=true, so the
        /// hard-delete flag is carried in the query string, and treats an Error reply with
        /// errorCode 0 as success.
        /// </summary>
        public bool DeleteDataSource(int dsID)
        {
            string methodName = "SolrStorage:DeleteDataSource";
            bool res = false;
            try
            {
                List<KeyValuePair<String, Object>> lOParams = new List<KeyValuePair<String, Object>>();
                lOParams.Add(new KeyValuePair<String, Object>("harddelete", true));
                string response = "";
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, methodName, "Deleting data sourceId {0}.", dsID);
                response = HttpConnect.Post(_storageBaseUrl + "/dcube/deleteDataSource/" + dsID.ToString() + "?harddelete=true", "", response);
                Error respInfo = new Error();
                XMLDecoder.ReadXml(response, respInfo);
                if (respInfo.errorCode == 0)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, methodName, "Successfully deleted the deletedata e.Response {0}", response);
                    res = true;
                }
                else
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while deletedata " + response);
                }
            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Exception {0}.", ex.Message);
                res= false;
            }

            return res;

        }
        /// <summary>
        /// shared collection
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isFedSearchView"></param>
        /// <returns></returns>
        public bool ShareEntity(ref ReportMetadata data, bool isFedSearchView = false)
        {
            string methodName = "SolrStorage:ShareEntity";
            bool res = false;
            try
            {
                // With no association template for this user, sharing is skipped and counted as a
                // success, so callers cannot tell a skipped share from a completed one.
                if (this._associationSearchViewreq.Length < 1 || this._associationDataSourceReq.Length < 1 || this._associationFedSearchViewReq.Length < 1)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "no association found");
                    return true;
                }
                // Each template field is left untouched; Replace returns a new string, so the
                // token stays available for later calls.
                string req = "";
                if (!isFedSearchView)
                {
                    req = this._associationSearchViewreq;
                    req = req.Replace("@CUSTOM_ENTITY", data.handlerId.ToString());
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "associating handler {0} , req{1}", data.handlerName, req);
                }
                else
                {
                    req = this._associationFedSearchViewReq;
                    req = req.Replace("@CUSTOM_ENTITY", data.datasourceId.ToString());
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "associating FedSearchView {0} , req{1}", data.dataSourceName, req);
                }
                String response = HttpConnect.Post(_storageBaseUrl + "/Security", req);
                if (string.IsNullOrEmpty(response))
                {
                    if (!isFedSearchView)
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "associating handler {0} failed for req{1}", data.handlerName, req);
                    }
                    else
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "associating dataSource {0} failed for req{1}", data.handlerName, req);
                    }
                    return false;
                }

                AppMsg.GenericResponse resp = new AppMsg.GenericResponse();
                XMLDecoder.ReadXml(response, resp);

                // The data source association is sent only when the handler association reported
                // errorCode 0 and this is not a federated view. If the first step failed, control
                // falls through to the failure branch below with the first reply.
                if (resp != null && resp.response != null && resp.response[0].errorCode == 0 && !isFedSearchView)
                {
                    req = this._associationDataSourceReq;
                    req = req.Replace("@CUSTOM_ENTITY", data.datasourceId.ToString());
                    response = HttpConnect.Post(_storageBaseUrl + "/Security", req);
                    if (string.IsNullOrEmpty(response))
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "associating handler {0} failed for req{1}", data.handlerName, req);
                        return false;
                    }
                    // The second reply is decoded into the same resp object, and the shared check
                    // below then evaluates resp after this decode.
                    XMLDecoder.ReadXml(response, resp);
                }

                if (resp == null || resp.response == null || resp.response[0].errorCode != 0)
                {
                    if (!isFedSearchView)
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "    Failed while sharing handler for Datasource {0}.", data.dataSourceName);
                    }
                    else
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "    Failed while sharing Datasource {0}.", data.dataSourceName);
                    }
                    res = false;
                }
                else
                {
                    if (!isFedSearchView)
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, methodName, "    shared handler for Datasource {0} successfully.", data.dataSourceName);
                    }
                    else
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, methodName, "    shared Datasource {0} successfully.", data.dataSourceName);
                    }
                    res = true;
                }
            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Exception {0}.", ex.Message);
                res = false;
            }

            return res;
        }

        /// <summary>
        /// handler created for each datasource
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool CreateHandler(ref ReportMetadata data)
        {
            string methodName = "SolrStorage:CreateHandler";
            try
            {
                DCubeDataContract.SearchHandlerInfo reqInfo = new DCubeDataContract.SearchHandlerInfo();
                reqInfo.dataSourceId = data.datasourceId;
                reqInfo.dataSourceName = data.dataSourceName;
                reqInfo.handlerName = "jalroria";
                reqInfo.handlerInfo = new DCubeDataContract.HandlerInfo();
                reqInfo.handlerInfo.defaultParams = new Dictionary<string, List<string>>();
                // Each default parameter maps to a list of values, which is the shape that the
                // defaultParams dictionary requires.
                reqInfo.handlerInfo.defaultParams.Add("q", new List<string> { "*:*" });
                reqInfo.handlerInfo.defaultParams.Add("rows", new List<string> { "5" });
                reqInfo.handlerInfo.defaultParams.Add("wt", new List<string>() { "json" });


                string req = JsonConvert.SerializeObject(reqInfo);
                string response = HttpConnect.Post(_storageBaseUrl + "/dcube/savehandler", req);

                if (string.IsNullOrEmpty(response))
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while creating handler for Datasource {0}.", data.dataSourceName);
                    return false;
                }

                DCubeDataContract.SearchHandlerInfoResp respInfo = JsonConvert.DeserializeObject<DCubeDataContract.SearchHandlerInfoResp>(response);
                // An empty string has already returned above; a reply that parses to null or has
                // no handlerInfos is also a failure.
                if (respInfo == null)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while creating handler for Datasource {0}.", data.dataSourceName);
                    return false;
                }
                if (respInfo.handlerInfos == null)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while creating handler for Datasource {0}.", data.dataSourceName);
                    return false;
                }
                // Only the first handler in the reply is used; an empty handlerInfos list raises
                // an index exception, which the catch turns into false.
                data.handlerName = respInfo.handlerInfos[0].handlerName;
                data.handlerId = respInfo.handlerInfos[0].handlerId;
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, methodName, "Created handler {0} for datasource {1}.", data.handlerName, data.dataSourceName);
            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Exception {0}.", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads data source name/id pairs into _dsList with two reads. The first read uses the
        /// given cloudId and keeps every data source. The second read uses cloudId 0 and keeps only
        /// FederatedSearch types. The second read runs even when the first one threw.
        /// </summary>
        public bool GetAllDataSourcesInfo(int cloudId)
        {
            string methodName = "SolrStorage:GetAllDataSourcesInfo";
            bool res = false;
            List<KeyValuePair<String, Object>> lOParams = new List<KeyValuePair<String, Object>>();
            try
            {
                string response = "";
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "GetAllDataSourcesInfo for all cloudId {0}.", cloudId);
                // cloudId is put into the query string, and lOParams goes out empty.
                response = HttpConnect.Get(_storageBaseUrl + "/dcube/GetBasicDataSourcesInfo?cloudId=" + cloudId.ToString(), lOParams, ref response);

                // An empty reply deserializes to null and reaches the failure branch. A null reply
                // makes JsonConvert throw, which the catch handles.
                DCubeDataContract.DataSourceBasicInfo respInfo = JsonConvert.DeserializeObject<DCubeDataContract.DataSourceBasicInfo>(response);
                if (respInfo == null)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while getting DATASOURCE LIST for cloudId {0}.", cloudId);
                    res = false;
                    return false;
                }
                // A reply whose datasources is null leaves res unchanged, so res keeps the value
                // it had before this read.
                if (respInfo.datasources != null)
                {
                    foreach (DCubeDataContract.DataSourceInfo resp in respInfo.datasources)
                    {
                        this._dsList.Add(new KeyValuePair<String, int>(resp.dataSourceName, resp.dataSourceId));
                    }
                    res = true;
                }

            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Exception {0}.", ex.Message);
                res = false;
            }

            //federated search dataSource
            try
            {
                string response = "";
                // Only the local copy of the parameter is reset, so the caller's value is
                // unaffected. The value 0 selects the second listing.
                cloudId = 0;
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "Get fedrated DataSourcesInfo using cloudid  {0}.", cloudId);
                response = HttpConnect.Get(_storageBaseUrl + "/dcube/GetBasicDataSourcesInfo?cloudId=" + cloudId.ToString(), lOParams, ref response);

                DCubeDataContract.DataSourceBasicInfo respInfo = JsonConvert.DeserializeObject<DCubeDataContract.DataSourceBasicInfo>(response);
                if (respInfo == null)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while getting DATASOURCE LIST for cloudId {0}.", cloudId);
                    res = false;
                    // This return gives false even when the first read succeeded and already
                    // filled _dsList, and those entries stay in the list.
                    return false;
                }
                if (respInfo.datasources != null)
                {
                    foreach (DCubeDataContract.DataSourceInfo resp in respInfo.datasources)
                    {
                        if (resp.dataSourceType == SEDSType.FederatedSearch)
                        {
                            this._dsList.Add(new KeyValuePair<String, int>(resp.dataSourceName, resp.dataSourceId));
                        }
                    }
                    // The final result is decided by the second read when it reaches a verdict.
                    // For example, if the first read succeeds and the second returns an object
                    // whose datasources is null, res stays true from the first read.
                    res = true;
                }
            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Exception {0}.", ex.Message);
                res = false;
            }


            return res;
        }

        /// <summary>
        /// Checks that the store knows dsID by comparing it with the id of the first data source
        /// returned for that id. The result is true only on an exact match.
        /// </summary>
        public bool GetBasicDataSourcesInfo(int dsID)
        {
            string methodName = "SolrStorage:GetBasicDataSourcesInfo";
            bool res = false;
            List<KeyValuePair<String, Object>> lOParams = new List<KeyValuePair<String, Object>>();
            try
            {
                string response = "";
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "GetBasicDataSourcesInfo data sourceId {0}.", dsID);
                // dsid starts at 0 and stays 0 when datasources is null, so in that case the
                // comparison succeeds only when dsID is also 0.
                int dsid = 0;
                response = HttpConnect.Get(_storageBaseUrl + "/dcube/GetBasicDataSourcesInfo?datasourceId=" + dsID.ToString(), lOParams, ref response);

                DCubeDataContract.DataSourceBasicInfo respInfo = JsonConvert.DeserializeObject<DCubeDataContract.DataSourceBasicInfo>(response);
                if(respInfo==null)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while getting handler for Datasource {0}.", dsID);
                    res = false;
                    return false;
                }
                if (respInfo.datasources != null)
                    dsid = respInfo.datasources[0].dataSourceId;
                if (dsid != dsID)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while GetBasicDataSourcesInfo " + response);
                }
                else
                {
                    res = true;
                }

            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Exception {0}.", ex.Message);
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Looks up the handler for a data source and, on success, writes the first handler's id
        /// and name into the ref arguments. On any failure those arguments keep the values the
        /// caller passed in.
        /// </summary>
        public bool getHandlersBasicInfo(int dsID, ref int handlerId, ref string handlerName)
        {
            string methodName = "SolrStorage:getHandlersBasicInfo";
            bool res = false;
            List<KeyValuePair<String, Object>> lOParams = new List<KeyValuePair<String, Object>>();
            try
            {
                string response = "";
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "getHandlersBasicInfo data sourceId {0}.", dsID);
                response = HttpConnect.Get(_storageBaseUrl + "/dcube/getHandlersBasicInfo?datasourceId=" + dsID.ToString(), lOParams, ref response);
                DCubeDataContract.SearchHandlerInfoResp respInfo = JsonConvert.DeserializeObject<DCubeDataContract.SearchHandlerInfoResp>(response);
                if (respInfo == null)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while getting handler for Datasource {0}.", dsID);
                }
                else
                {
                    if (respInfo.handlerInfos != null)
                    {
                        handlerId = respInfo.handlerInfos[0].handlerId;
                        handlerName = respInfo.handlerInfos[0].handlerName;
                        res = true;
                    }
                   

                }

            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Exception {0}.", ex.Message);
            }

            return res;
        }
        /// <summary>
        /// Reads the federated search id for a data source from /dcube/getfederatedbasicinfo. This
        /// method passes datasourceId through lOParams, while the other lookups build it into the
        /// URL.
        /// </summary>
        public bool GetfederatedBasicinfo(int dsID, ref int federateSearchId)
        {
            string methodName = "SolrStorage:GetfederatedBasicinfo";
            bool res = false;
            List<KeyValuePair<String, Object>> lOParams = new List<KeyValuePair<String, Object>>();
            try
            {
                string response = "";
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "GetfederatedBasicinfo data sourceId {0}.", dsID);
                lOParams.Add(new KeyValuePair<string, object>("datasourceId", dsID));
                response = HttpConnect.Get(_storageBaseUrl + "/dcube/getfederatedbasicinfo", lOParams, ref response);
                DCubeDataContract.FederatedSearchInfos respInfo = JsonConvert.DeserializeObject<DCubeDataContract.FederatedSearchInfos>(response);
                if (respInfo == null)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while getting handler for Datasource {0}.", dsID);
                    return false;
                }
                // When federatedSearchInfos is null, federateSearchId is not assigned, so the
                // value the caller passed in is what gets tested against zero below. For example,
                // an incoming value of 5 with no list still returns true.
                if (respInfo.federatedSearchInfos != null)
                    federateSearchId = respInfo.federatedSearchInfos[0].federateSearchId;
                if (federateSearchId <= 0)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while GetfederatedBasicinfo " + response);
                }
                else
                {
                    res = true;
                }

            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Exception {0}.", ex.Message);
                res = false;
            }

            return res;
        }
        /// <summary>
        /// Resolves a data source id for data.dataSourceName. It first looks in the cached _dsList,
        /// and if the name is not there it creates a collection plus data source through an XML
        /// post to /dcube/CreateDatasource and reads the new id from the first collection's first
        /// data source. Any failure sets data.error to CREATEDATASOURCEFAILED.
        /// </summary>
        public bool CreateDataSource(ref ReportMetadata data, SEDSType type)
        {
            string methodName = "SolrStorage:CreateDataSource";
            bool res = false;
            string req;
            string response;
            GetCollectionsResp resp = null;
            int coreId;
            try
            {
                string key = data.dataSourceName;
                // Names are matched with exact, case-sensitive string equality. A hit returns true
                // without any network call, and when there are duplicate names the first pair in
                // the list wins.
                if ((this._dsList.Count() >= 1) && (this._dsList.Where(kvp => kvp.Key == key ).Count() > 0))
                {
                    ReportMetadata metaData = data;
                    
                    var found = this._dsList.Where(kvp => kvp.Key == key).Select(kvp => kvp).First();
                    metaData.datasourceId = found.Value;
                    res = true;
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, methodName, "Using DataSourceId  [{0}] DataSourcename [{1}]", data.datasourceId, data.dataSourceName);
                    res = true;
                    return res;
                }
                // The collection is named after the data source and tied to this instance's cloud
                // id. The data source goes out with attribute 0, the requested type and an empty
                // property list.
                CreateDataSourceReq ineReq = new CreateDataSourceReq();
                ineReq.collectionReq = new CreateCollectionReq();
                ineReq.collectionReq.ciserver = new CIServer();
                ineReq.collectionReq.ciserver.cloudID = this._cloudId;
                ineReq.collectionReq.collectionName = data.dataSourceName;

                SEDataSource dsreq;
                ineReq.dataSource = dsreq = new SEDataSource();
                dsreq.datasourceName = data.dataSourceName;
                dsreq.attribute = 0;
                dsreq.datasourceType = type;
                dsreq.properties = new List<SEProperty>();

                req = XmlManagedMsg.XMLEncoder.encode(ineReq);
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, methodName, "Creating datasource {0} from the solr.", data.reportDisplayName);
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "Creating data source {0} , req{1}", data.dataSourceName, req);
                response = HttpConnect.Post(_storageBaseUrl + "/dcube/CreateDatasource", req);
                if (string.IsNullOrEmpty(response))
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while creating datasource {0} for req[{1}]", data.dataSourceName,req);
                    data.error = reportStatusFlags.CREATEDATASOURCEFAILED;
                    return false;
                }

                resp = new GetCollectionsResp();
                // If the decoded object is not a GetCollectionsResp, the cast gives null and
                // reading resp.collections throws. The catch turns that into false, and the block
                // after it sets the error flag.
                resp = XmlManagedMsg.XMLDecoder.ReadXml(response, resp) as GetCollectionsResp;

                coreId = 0;
                if (resp.collections == null || !resp.collections.Any())
                {
                    // When no collection comes back, the same reply is decoded again as an Error,
                    // and errorCode is used only for the log line.
                    Error respInfo = new Error();
                    XMLDecoder.ReadXml(response, respInfo);
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while CreateDatasource ,errorCode [{0}] response [{1}]", respInfo.errorCode, response);
                    res = false;
                }
                else
                {
                    SECollectionInfo col = resp.collections[0];
                    if (col != null)
                    {
                        // The first data source of the first collection supplies the id. coreId is
                        // taken only for logging here.
                        data.datasourceId = col.datasources[0].datasourceId;
                        coreId = col.coreId;
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, methodName, "response coreidc[{0}] and datasourceid [{1}]", coreId, data.datasourceId);
                        res = true;
                    }
                    else
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed to get the DM2ContentIndexingMsg.GetCollectionsResp");
                        res = false;
                    }

                }



            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Exception {0}.", ex.Message);
                res = false;
            }

            // Every failure path that reaches this point, including exceptions, flags the metadata
            // with CREATEDATASOURCEFAILED, as the early return on an empty reply does.
            if (!res)
            {
                data.error = reportStatusFlags.CREATEDATASOURCEFAILED;
            }

            return res;
        }

        /// <summary>
        /// Reports false when an exception was thrown or the store returned a nonzero errorCode.
        /// </summary>
        public bool DeleteData(int dsID)
        {
            // Posts an empty body to /dcube/deletedata/{dsID}. The URL has no query string, so the
            // id in the path is all that selects the target, and an Error reply with errorCode 0
            // counts as success.
            string methodName = "SolrStorage:DeleteData";
            try
            {
                List<KeyValuePair<String, Object>> lOParams = new List<KeyValuePair<String, Object>>();
                lOParams.Add(new KeyValuePair<String, Object>("harddelete", true));
                string response = "";
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "Deleting data {0}.", dsID);
                response = HttpConnect.Post(_storageBaseUrl + "/dcube/deletedata/" + dsID.ToString(), "", response);
                Error respInfo = new Error();
                XMLDecoder.ReadXml(response, respInfo);
                if (respInfo.errorCode == 0)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "Successfully deleted the deletedata e.Response {0}", response);
                }
                else
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while deletedata " + response);
                    return false;
                }
            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Exception {0}.", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a schema request for datasourceid in which each column becomes a field that is
        /// stored, indexed and searched by default, with its type mapped from the column's type
        /// name. The request is posted as XML to /dcube/updateschema, and the method returns true
        /// when the reply's errorCode is 0.
        /// </summary>
        public bool postColumnSchema(int datasourceid, List<ColumnMetadata> columns)
        {
            string methodName = "SolrStorage:postColumnSchema";
            ManageSchemaReq manageSchemaReq = new ManageSchemaReq();
            manageSchemaReq.datasourceId = datasourceid;
            // The request and schema objects are created outside the try block. Field construction
            // and everything after it are inside the try, so a bad column aborts the whole request
            // before anything is sent.
            CVSchema cvSchema = manageSchemaReq.schema = new CVSchema();
            bool res = false;
            try
            {
                // An empty columns list still posts a schema with no fields.
                List<CVSchemaField> schemaFields = cvSchema.schemaFields = new List<CVSchemaField>();
                foreach (ColumnMetadata md in columns)
                {
                    CVSchemaField fieldObj = new CVSchemaField();
                    fieldObj.fieldName = md.name;
                    fieldObj.searchDefault = true;
                    String type = "";
                    // Matching is on the lowercased type name. For example, "Short" becomes
                    // "short" and maps to int, "DECIMAL" maps to float, and numeric, date, time,
                    // timestamp, html and htm all map to string. A null type throws here and the
                    // method returns false.
                    switch (md.type.ToLower())
                    {
                        case "integer":
                        case "short":
                            type = "int";
                            break;
                        case "long":
                            type = "long";
                            break;
                        case "numeric":
                            type = "string";
                            break;
                        case "decimal":
                            type = "float";
                            break;
                        case "timestamp":
                        case "time":
                        case "date":
                            type = "string";
                            break;
                        case "string":
                            type = "string";
                            break;
                        case "html":
                        case "htm":
                            type = "string";
                            break;
                        // An unknown type is logged and passed through lowercased, so "Boolean" is
                        // sent as "boolean". Whether the store accepts that name is decided by the
                        // store.
                        default:
                            EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "column type postColumnSchema is not available [{0}]",md.type.ToLower());
                            type = md.type.ToLower();
                            break;

                    }
                    fieldObj.type = type;
                    fieldObj.stored = true;
                    fieldObj.indexed = true;
                    schemaFields.Add(fieldObj);
                }

                string req = XmlManagedMsg.XMLEncoder.encode(manageSchemaReq);
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "Sending column details for the datasourceid {0}. SchemaReq {1}", datasourceid, req);
                // This post names application/xml as the content type, while SendCSV names
                // text/plain.
                string response = HttpConnect.Post(_storageBaseUrl + "/dcube/updateschema", req, "application/xml");
                Error respInfo = new Error();
                XMLDecoder.ReadXml(response, respInfo);
                if (respInfo.errorCode == 0)
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_VERBOSE, methodName, "Successfully done postColumnSchema. Response {0}", response);
                    res = true;
                }
                else
                {
                    EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Failed while postColumnSchema ,errorCode [{0}] response [{1}] for request [{2}] ", respInfo.errorCode, response, req);
                }
            }
            catch (Exception ex)
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, methodName, "Exception {0}.", ex.Message);
            }
            return res;
        }
    }
}
