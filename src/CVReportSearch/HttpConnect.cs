/*
 * Sends every request through Send, which attaches the token held in _token when one is set and
 * turns a non-success code or an exception into a null result with a status text. init has to run
 * before the other calls for them to carry a token. It clears the token first, so the login
 * request goes without one, and a failed login leaves later requests without one. The parameter
 * overload of Get builds a query string and the Post overloads build a UTF-8 body, and each then
 * calls Send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using ManagedLogging;

namespace CVReportSearch
{
    /// <summary>
    /// The HTTP calls to the web console and the analytics server. init signs in at the analytics
    /// server; the token it answers goes with every later request. One client serves every
    /// thread. Each call returns the reply's body, or null when the request fails.
    /// </summary>
    public static class HttpConnect
    {
        private const string TOKEN_HEADER = "Authtoken";
        private static readonly HttpClient _client = new HttpClient();
        /// <summary>
        /// volatile so that a token set by init on one thread is seen by Send on another; Send
        /// reads it once into a local, so its null check and the header use the same value.
        /// </summary>
        private static volatile string _token;

        public static bool init(string user, string userGUID, string commServHostName, string loginUrl)
        {
            _token = null;
            FormUrlEncodedContent login = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "username", user },
                { "userGUID", userGUID },
                { "commserver", commServHostName }
            });
            string status = "";
            string token = Send(new HttpRequestMessage(HttpMethod.Post, loginUrl) { Content = login }, ref status);
            if (string.IsNullOrEmpty(token))
            {
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "HttpConnect.init", "Login at [{0}] failed with [{1}].", loginUrl, status);
                return false;
            }
            // Surrounding whitespace in the reply body, such as a trailing newline, is cut off
            // before the token is used as a header value.
            _token = token.Trim();
            return true;
        }

        public static string Get(string url, ref string status)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, url), ref status);
        }

        /// <summary>
        /// The parameters are added to the url's query string.
        /// </summary>
        public static string Get(string url, List<KeyValuePair<String, Object>> parameters, ref string status)
        {
            StringBuilder query = new StringBuilder(url);
            char separator = url.Contains("?") ? '&' : '?';
            foreach (KeyValuePair<String, Object> parameter in parameters)
            {
                // A null Value throws NullReferenceException here, before Send's try, so the
                // exception reaches the caller instead of giving null.
                query.Append(separator).Append(Uri.EscapeDataString(parameter.Key)).Append('=').Append(Uri.EscapeDataString(parameter.Value.ToString()));
                separator = '&';
            }
            return Get(query.ToString(), ref status);
        }

        public static string Post(string url, string data)
        {
            return Post(url, data, "application/xml");
        }

        /// <summary>
        /// An empty contentType sends the default, application/xml.
        /// </summary>
        public static string Post(string url, string data, string contentType)
        {
            string status = "";
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Content = new StringContent(data, Encoding.UTF8, string.IsNullOrEmpty(contentType) ? "application/xml" : contentType);
            return Send(request, ref status);
        }

        private static string Send(HttpRequestMessage request, ref string status)
        {
            try
            {
                string token = _token;
                if (token != null)
                {
                    // The header goes on each request, not on the shared client's defaults, so
                    // requests on other threads are not affected.
                    request.Headers.Add(TOKEN_HEADER, token);
                }
                // The synchronous HttpClient.Send blocks the calling thread until the response
                // arrives.
                using (HttpResponseMessage response = _client.Send(request))
                {
                    // The numeric code, such as "404", is stored for successes and failures alike;
                    // after an exception status holds the exception's message.
                    status = ((int)response.StatusCode).ToString();
                    if (!response.IsSuccessStatusCode)
                    {
                        EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "HttpConnect.Send", "{0} [{1}] answered [{2}].", request.Method, request.RequestUri, status);
                        return null;
                    }
                    using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                status = ex.Message;
                EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "HttpConnect.Send", "{0} [{1}] failed. Exception {2}", request.Method, request.RequestUri, ex.Message);
                return null;
            }
        }
    }
}
