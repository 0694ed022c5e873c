// Stand-in server base: an HttpListener bound to 127.0.0.1 that answers one request at a time
// and prints a line for each.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace StandInServers
{
    public class Reply
    {
        public int Status = 200;
        public string ContentType = "text/plain";
        public string Body = "";

        public static Reply Text(string body, string contentType)
        {
            return new Reply { Body = body, ContentType = contentType };
        }

        public static Reply Failure(int status, string message)
        {
            return new Reply { Status = status, Body = message };
        }
    }

    public abstract class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _name;

        public string Url { get; }

        protected StandInServer(string name, int port)
        {
            _name = name;
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Reply reply;
                try
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    reply = Handle(context.Request, body);
                }
                catch (Exception ex)
                {
                    reply = Reply.Failure(500, ex.Message);
                }
                Console.WriteLine("{0} {1} {2} -> {3}", _name, context.Request.HttpMethod, context.Request.Url.PathAndQuery, reply.Status);
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        protected abstract Reply Handle(HttpListenerRequest request, string body);
    }
}
