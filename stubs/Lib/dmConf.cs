// Stand-in for the host's DM2WebLib configuration: the CommServ host name and the two database
// connection strings come from the environment variables CV_COMMSERV_HOSTNAME, CV_COMMSERV_DB
// and CV_CLOUD_DB (Npgsql connection strings).
using System;

namespace DM2WebLib
{
    public static class dmConf
    {
        public static string getCommServHostName()
        {
            return Environment.GetEnvironmentVariable("CV_COMMSERV_HOSTNAME");
        }

        /// <summary>
        /// One CommServ database serves every instance here, so the focus does not change the answer.
        /// </summary>
        public static string GetCommServDBConnectionString(string focus)
        {
            return Environment.GetEnvironmentVariable("CV_COMMSERV_DB");
        }

        public static string GetCloudDBConnectionString(string name)
        {
            return Environment.GetEnvironmentVariable("CV_CLOUD_DB");
        }
    }
}
