// Stand-in web console and analytics server, for running CVReportSearch where neither exists.
// Usage: StandInServers <folder of web console files>; the ports come from CV_WEBCONSOLE_PORT
// and CV_ANALYTICS_PORT. Both bind to 127.0.0.1 and keep what they store until the program ends.
using System;
using System.Threading;

namespace StandInServers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            WebConsoleServer webConsole = new WebConsoleServer(args[0], int.Parse(Environment.GetEnvironmentVariable("CV_WEBCONSOLE_PORT")));
            AnalyticsServer analytics = new AnalyticsServer(int.Parse(Environment.GetEnvironmentVariable("CV_ANALYTICS_PORT")));
            webConsole.Start();
            analytics.Start();
            Console.WriteLine("web console at {0}/webconsole, analytics server at {1}", webConsole.Url, analytics.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
