// Stand-in for the analytics server: /Login (a plain sign-in stand-in that hands out the token
// later requests must carry), /Security, and the /dcube paths that SolrStorage calls. It keeps
// data sources, handlers, schema fields, CSV rows and federated searches in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using DM2ContentIndexingMsg;
using Newtonsoft.Json;
using XmlManagedMsg;
using DCube = com.pelvevel.biz.sea.DCubeDataContract;

namespace StandInServers
{
    public class StoredDataSource
    {
        public int Id;
        public string Name;
        public int CloudId;
        public int CoreId;
        public SEDSType Type;
        public List<DCube.SearchHandlerInfo> Handlers = new List<DCube.SearchHandlerInfo>();
        public List<CVSchemaField> Fields = new List<CVSchemaField>();
        public List<Dictionary<string, string>> Rows = new List<Dictionary<string, string>>();
    }

    public class AnalyticsServer : StandInServer
    {
        public const string TOKEN_HEADER = "Authtoken";
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private int _lastId;

        public Dictionary<int, StoredDataSource> DataSources { get; } = new Dictionary<int, StoredDataSource>();
        public Dictionary<int, DCube.FederatedSearchInfo> FederatedSearches { get; } = new Dictionary<int, DCube.FederatedSearchInfo>();

        public AnalyticsServer(int port) : base("analytics", port)
        {
        }

        public StoredDataSource DataSource(string name)
        {
            return DataSources.Values.FirstOrDefault(ds => ds.Name == name);
        }

        protected override Reply Handle(HttpListenerRequest request, string body)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            if (path == "/Login")
            {
                return Login(body);
            }
            if (!_tokens.Contains(request.Headers[TOKEN_HEADER] ?? ""))
            {
                return Reply.Failure(401, "sign in first");
            }
            // A path that ends in a number names a data source: /dcube/post/csv/12.
            int id;
            string route = path;
            if (int.TryParse(path.Substring(path.LastIndexOf('/') + 1), out id))
            {
                route = path.Substring(0, path.LastIndexOf('/'));
            }
            switch (route)
            {
                case "/Security":
                    return Security(body);
                case "/dcube/CreateDatasource":
                    return CreateDataSource(body);
                case "/dcube/GetBasicDataSourcesInfo":
                    return BasicDataSourcesInfo(request);
                case "/dcube/GetDataSources":
                    return Json(DataSourceList(ds => ds.CoreId == Number(request.QueryString["coreId"])));
                case "/dcube/savehandler":
                    return SaveHandler(body);
                case "/dcube/getHandlersBasicInfo":
                    return HandlersInfo(Number(request.QueryString["datasourceId"]));
                case "/dcube/updateschema":
                    return UpdateSchema(body);
                case "/dcube/post/csv":
                    return WithDataSource(id, ds => ds.Rows.AddRange(ParseCsv(body)));
                case "/dcube/deletedata":
                    return WithDataSource(id, ds => ds.Rows.Clear());
                case "/dcube/deleteDataSource":
                    return WithDataSource(id, ds => DataSources.Remove(ds.Id));
                case "/dcube/savefederatedinfo":
                    return SaveFederatedInfo(body);
                case "/dcube/getfederatedbasicinfo":
                    return FederatedInfo(Number(request.QueryString["datasourceId"]));
            }
            return Reply.Failure(404, "no such path");
        }

        private Reply Login(string body)
        {
            var form = System.Web.HttpUtility.ParseQueryString(body);
            if (string.IsNullOrEmpty(form["username"]))
            {
                return Reply.Failure(401, "no user");
            }
            string token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            return Reply.Text(token, "text/plain");
        }

        /// <summary>
        /// Grants an association when it names an entity by a positive id.
        /// </summary>
        private Reply Security(string body)
        {
            int entityId;
            int.TryParse((string)XElement.Parse(body).Attribute("entityId"), out entityId);
            AppMsg.GenericResponse resp = new AppMsg.GenericResponse();
            resp.response = new List<AppMsg.Response> { new AppMsg.Response { errorCode = entityId > 0 ? 0 : 1 } };
            return Xml(resp);
        }

        private Reply CreateDataSource(string body)
        {
            CreateDataSourceReq req = (CreateDataSourceReq)XMLDecoder.ReadXml(body, new CreateDataSourceReq());
            string name = req.dataSource.datasourceName;
            if (string.IsNullOrEmpty(name) || DataSource(name) != null)
            {
                return ErrorXml(1);
            }
            StoredDataSource ds = new StoredDataSource { Id = ++_lastId, CoreId = ++_lastId, Name = name, CloudId = req.collectionReq.ciserver.cloudID, Type = req.dataSource.datasourceType };
            DataSources.Add(ds.Id, ds);
            SEDataSource created = new SEDataSource { datasourceId = ds.Id, datasourceName = name, datasourceType = ds.Type };
            GetCollectionsResp resp = new GetCollectionsResp();
            resp.collections = new List<SECollectionInfo> { new SECollectionInfo { coreId = ds.CoreId, datasources = new List<SEDataSource> { created } } };
            return Xml(resp);
        }

        /// <summary>
        /// By data source id, or by cloud id; cloud id 0 lists every cloud's.
        /// </summary>
        private Reply BasicDataSourcesInfo(HttpListenerRequest request)
        {
            if (request.QueryString["datasourceId"] != null)
            {
                int id = Number(request.QueryString["datasourceId"]);
                return Json(DataSourceList(ds => ds.Id == id));
            }
            int cloudId = Number(request.QueryString["cloudId"]);
            return Json(DataSourceList(ds => cloudId == 0 || ds.CloudId == cloudId));
        }

        /// <summary>
        /// The list is left out (null) when nothing matches, as callers expect.
        /// </summary>
        private DCube.DataSourceBasicInfo DataSourceList(Func<StoredDataSource, bool> match)
        {
            List<DCube.DataSourceInfo> list = DataSources.Values.Where(match)
                .Select(ds => new DCube.DataSourceInfo { dataSourceId = ds.Id, dataSourceName = ds.Name, dataSourceType = ds.Type }).ToList();
            return new DCube.DataSourceBasicInfo { datasources = list.Count > 0 ? list : null };
        }

        private Reply SaveHandler(string body)
        {
            DCube.SearchHandlerInfo handler = JsonConvert.DeserializeObject<DCube.SearchHandlerInfo>(body);
            StoredDataSource ds;
            if (!DataSources.TryGetValue(handler.dataSourceId, out ds))
            {
                return Reply.Failure(404, "no such data source");
            }
            handler.handlerId = ++_lastId;
            ds.Handlers.Add(handler);
            return Json(new DCube.SearchHandlerInfoResp { handlerInfos = new List<DCube.SearchHandlerInfo> { handler } });
        }

        private Reply HandlersInfo(int dataSourceId)
        {
            StoredDataSource ds;
            DCube.SearchHandlerInfoResp resp = new DCube.SearchHandlerInfoResp();
            if (DataSources.TryGetValue(dataSourceId, out ds) && ds.Handlers.Count > 0)
            {
                resp.handlerInfos = ds.Handlers;
            }
            return Json(resp);
        }

        private Reply UpdateSchema(string body)
        {
            ManageSchemaReq req = (ManageSchemaReq)XMLDecoder.ReadXml(body, new ManageSchemaReq());
            return WithDataSource(req.datasourceId, ds =>
            {
                foreach (CVSchemaField field in req.schema.schemaFields)
                {
                    ds.Fields.RemoveAll(f => f.fieldName == field.fieldName);
                    ds.Fields.Add(field);
                }
            });
        }

        private Reply SaveFederatedInfo(string body)
        {
            DCube.FederatedSearchInfo info = JsonConvert.DeserializeObject<DCube.FederatedSearchInfo>(body);
            if (!DataSources.ContainsKey(info.dataSourceId))
            {
                info.error = new DCube.ErrorInfo { errorCode = 1, errLogMessage = "no such data source " + info.dataSourceId };
                info.federateSearchId = 0;
                return Json(info);
            }
            if (!FederatedSearches.ContainsKey(info.federateSearchId))
            {
                info.federateSearchId = ++_lastId;
            }
            FederatedSearches[info.federateSearchId] = info;
            return Json(info);
        }

        private Reply FederatedInfo(int dataSourceId)
        {
            List<DCube.FederatedSearchInfo> list = FederatedSearches.Values.Where(f => f.dataSourceId == dataSourceId).ToList();
            return Json(new DCube.FederatedSearchInfos { federatedSearchInfos = list.Count > 0 ? list : null });
        }

        /// <summary>
        /// Runs change on the data source and answers an Error document: code 0, or 1 when there
        /// is no such data source.
        /// </summary>
        private Reply WithDataSource(int id, Action<StoredDataSource> change)
        {
            StoredDataSource ds;
            if (!DataSources.TryGetValue(id, out ds))
            {
                return ErrorXml(1);
            }
            change(ds);
            return ErrorXml(0);
        }

        /// <summary>
        /// One dictionary a row, keyed by the header's names; quoted values may hold commas,
        /// doubled quotes and line breaks.
        /// </summary>
        public static List<Dictionary<string, string>> ParseCsv(string csv)
        {
            List<List<string>> lines = new List<List<string>>();
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < csv.Length; i++)
            {
                char c = csv[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < csv.Length && csv[i + 1] == '"')
                    {
                        field.Append(c);
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < csv.Length && csv[i + 1] == '\n')
                    {
                        i++;
                    }
                    fields.Add(field.ToString());
                    field.Clear();
                    if (fields.Count > 1 || fields[0].Length > 0)
                    {
                        lines.Add(fields);
                    }
                    fields = new List<string>();
                }
                else
                {
                    field.Append(c);
                }
            }
            if (field.Length > 0 || fields.Count > 0)
            {
                fields.Add(field.ToString());
                lines.Add(fields);
            }
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            for (int i = 1; i < lines.Count; i++)
            {
                Dictionary<string, string> row = new Dictionary<string, string>();
                for (int j = 0; j < lines[0].Count && j < lines[i].Count; j++)
                {
                    row[lines[0][j]] = lines[i][j];
                }
                rows.Add(row);
            }
            return rows;
        }

        private static int Number(string value)
        {
            int number;
            return int.TryParse(value, out number) ? number : 0;
        }

        private static Reply ErrorXml(int errorCode)
        {
            return Xml(new Error { errorCode = errorCode });
        }

        private static Reply Xml(object message)
        {
            return Reply.Text(XMLEncoder.encode(message), "application/xml");
        }

        private static Reply Json(object message)
        {
            return Reply.Text(JsonConvert.SerializeObject(message), "application/json");
        }
    }
}
