// Stand-in for the web console and its Custom Reports Engine, served from a folder of files:
//   reports.json               the report list
//   reports/<id>.json          a report's JSON (a listed report without one answers 404)
//   datasets/<id>.json         a dataset's fields
//   csv/<reportId>_<id>.csv    a table component's rows, header first; the export puts four
//                              lines before them, as the real export does
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace StandInServers
{
    public class WebConsoleServer : StandInServer
    {
        private const string ENGINE = "/CustomReportsEngine/rest/reportsplusengine/";
        private readonly string _folder;

        public WebConsoleServer(string folder, int port) : base("webconsole", port)
        {
            _folder = folder;
        }

        protected override Reply Handle(HttpListenerRequest request, string body)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            if (path == ENGINE + "reports")
            {
                return File("reports.json", "application/json");
            }
            if (path.StartsWith(ENGINE + "reports/"))
            {
                return File(Path.Combine("reports", Name(path.Substring((ENGINE + "reports/").Length)) + ".json"), "application/json");
            }
            if (path.StartsWith(ENGINE + "datasets/") && path.EndsWith("/fields"))
            {
                string dataSetId = path.Substring((ENGINE + "datasets/").Length).Split('/')[0];
                return File(Path.Combine("datasets", Name(dataSetId) + ".json"), "application/json");
            }
            if (path == "/webconsole/reports/runReportSchedule.do")
            {
                return Export(request.QueryString["url"]);
            }
            return Reply.Failure(404, "no such page");
        }

        /// <summary>
        /// viewerUrl names the report, its page and the component to export.
        /// </summary>
        private Reply Export(string viewerUrl)
        {
            if (viewerUrl == null || !viewerUrl.Contains("?"))
            {
                return Reply.Failure(400, "no report to export");
            }
            var viewer = HttpUtility.ParseQueryString(viewerUrl.Substring(viewerUrl.IndexOf('?') + 1));
            Reply table = File(Path.Combine("csv", Name(viewer["reportId"]) + "_" + Name(viewer["showComponents"]) + ".csv"), "text/csv");
            if (table.Status == 200)
            {
                StringBuilder export = new StringBuilder();
                export.Append("Report Id: ").Append(viewer["reportId"]).Append("\r\n");
                export.Append("Page: ").Append(viewer["pageName"]).Append("\r\n");
                export.Append("Generated: ").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append("\r\n");
                export.Append("\r\n");
                table.Body = export.Append(table.Body).ToString();
            }
            return table;
        }

        /// <summary>
        /// Keeps a name from the request inside the folder.
        /// </summary>
        private static string Name(string requested)
        {
            return Path.GetFileName(requested ?? "");
        }

        private Reply File(string relativePath, string contentType)
        {
            string path = Path.Combine(_folder, relativePath);
            if (!System.IO.File.Exists(path))
            {
                return Reply.Failure(404, "not found: " + relativePath);
            }
            return Reply.Text(System.IO.File.ReadAllText(path), contentType);
        }
    }
}
