/*
 * Pushes custom and metrics report data for a client to an analytics web server. Init sets up
 * logging and loads admin credentials into fields. PushReportsData then reads the server URL,
 * cloud id and CommServ host name, logs in through HttpConnect, and starts one worker thread per
 * report kind selected in _reporttype. Each worker writes its outcome into its report object's
 * IsSuccessful flag, which PushReportsData reads after joining the threads to choose the returned
 * status. GetBaseURL caches its result in _baseurl for the instance's lifetime.
 */
using ManagedLogging;
using System;
using System.Threading;
using DM2WebLib;
using System.Reflection;

namespace CVReportSearch {
	public class CVRptSearch {
		string _user;
		string _userGUID;
		/// <summary>
		/// Bit mask of report kinds: bit value 1 selects custom reports and 2 selects metrics
		/// reports, so 3 runs both.
		/// </summary>
		int _reporttype;
		int _reportid;
		int _clientId;
		/// <summary>
		/// Cache for GetBaseURL. Empty means not fetched yet or the fetch failed, so a failed fetch
		/// is retried on the next call.
		/// </summary>
		string _baseurl = "";

		/// <summary>
		/// Selects both report kinds (3), with report id and client id zero.
		/// </summary>
		public CVRptSearch() {
			_reporttype = 3;
			_reportid = 0;
			_clientId = 0;
		}
		public CVRptSearch(int clientId, int reporttype, int reportid) {
			// A zero mask would select no report kinds, so it becomes 3 (both). Any other value,
			// including a negative one, is kept as given.
			if (reporttype == 0) {
				reporttype = 3;
			}
			_reporttype = reporttype;
			_reportid = reportid;
			_clientId = clientId;
		}

		/// <summary>
		/// Must run before PushReportsData, because it fills _user and _userGUID; without them
		/// PushReportsData returns the login user error. The AdvanceReportStatus from
		/// SetAdminLoginDetail is returned as an int.
		/// </summary>
		public int Init() {
			string focus = SearchUtils.getFocus();
			string name = "CommservSurveyUtility";
			EvEventLogger.Instance.Initialize(name, focus, 0L);
			EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, GetType().Name + "." + MethodBase.GetCurrentMethod().Name,
				"CVReportSearch managed loaded.");
			return (int)SetAdminLoginDetail();
		}
		/// <summary>
		/// Returns CV_RPT_OK on success, the login user error when the credential lookup reports
		/// failure, and the session error when the lookup throws.
		/// </summary>
		private WebReportMsg.AdvanceReportStatus SetAdminLoginDetail() {
			WebReportMsg.AdvanceReportStatus status = WebReportMsg.AdvanceReportStatus.CV_RPT_OK;
			try {
				String sErrorMsg = string.Empty;
				if (!DBOperation.GetAdminCredentials(ref _user, ref _userGUID, ref sErrorMsg)) {
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.SetAdminLoginDetail", " Failed to get user admin user details error[{0}].", sErrorMsg);
					return WebReportMsg.AdvanceReportStatus.CV_RPT_WS_LOGIN_USER_ERROR;
				}
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "CVRptSearch.SetAdminLoginDetail", " received user information");

			} catch (Exception ex) {
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.SetAdminLoginDetail", " Unable to GetAdminCredentials. Exception {0} ", ex.Message);
				status = WebReportMsg.AdvanceReportStatus.CV_RPT_SESSION_ERROR;
			}
			return status;
		}
		public string GetBaseURL() {
			if (_baseurl.Length > 0) {
				return _baseurl;
			}
			try {
				string sWebUrl = "";
				if (DBOperation.GetWebURL(ref sWebUrl, _clientId)) {
					_baseurl = sWebUrl.Substring(0, sWebUrl.IndexOf("/webconsole"));
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "CVRptSearch.GetBaseURL", " Base url is {0}", _baseurl);
				} else {
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.GetBaseURL", " Unable to get the WebURL.");
				}
			} catch (Exception ex) {
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.GetBaseURL", " Unable to get the WebURL. Exception {0}", ex.Message);
			}
			return _baseurl;
		}
		/// <summary>
		/// Not cached, so each call queries again. Returns an empty string when the lookup fails or
		/// throws.
		/// </summary>
		public String GetAnalyticWebServerURL() {
			string anyWeb = "";
			try {
				if (DBOperation.GetAnalyticWebServerURL(ref anyWeb)) {
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "CVRptSearch.GetAnalyticWebServerURL", " AnalyticWebServerURL url is {0}", anyWeb);
				} else {
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.GetAnalyticWebServerURL", " Unable to get the AnalyticWebServerURL.");
				}
			} catch (Exception ex) {
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.GetAnalyticWebServerURL", " Unable to get the AnalyticWebServerURL. Exception {0}", ex.Message);
			}
			return anyWeb;
		}
		/// <summary>
		/// Returns an AdvanceReportStatus as an int. ErrCode is set to 0 and sErrMsg is not
		/// written. Each failed precondition returns its own code before any worker thread starts.
		/// </summary>
		public int PushReportsData(ref int ErrCode, ref String sErrMsg) {
			var rv = WebReportMsg.AdvanceReportStatus.CV_RPT_OK;
			try {
				ErrCode = 0;
				string apacheHostAndPort = GetAnalyticWebServerURL();
				if (string.IsNullOrEmpty(apacheHostAndPort)) {
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.PushReportsData", " Unable to get the AnalyticWebServerURL from GetAnalyticWebServerURL");
					return (int)WebReportMsg.AdvanceReportStatus.CV_RPT_WS_AWS_URL_ERROR;
				}
				int cloudId = DBOperation.GetCloudId();
				// A cloud id below 1 counts as missing and returns the same code as a missing
				// server URL.
				if (cloudId < 1) {
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.PushReportsData", " Unable to get the cloud Id from GetCloudId");
					return (int)WebReportMsg.AdvanceReportStatus.CV_RPT_WS_AWS_URL_ERROR;
				}

				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "CVRptSearch.PushReportsData", " AnalyticWebServerURL [ {0}]", apacheHostAndPort);

				string sCommServHostName = string.Empty;
				sCommServHostName = dmConf.getCommServHostName();
				if (string.IsNullOrEmpty(sCommServHostName)) {
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.PushReportsData", " Unable to get the CSName from dmConf.getCommServHostName.");
					return (int)WebReportMsg.AdvanceReportStatus.CV_RPT_WS_CS_NAME_ERROR;
				}
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_TRACING, "CVRptSearch.PushReportsData", " Commserv Name [ {0}]", sCommServHostName);

				// _user must be non-empty, while _userGUID only has to be non-null.
				if (string.IsNullOrEmpty(_user) || _userGUID == null) {
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.PushReportsData", " Admin user not set to connect to webserver.Returning.");
					return (int)WebReportMsg.AdvanceReportStatus.CV_RPT_WS_LOGIN_USER_ERROR;
				}
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "CVRptSearch.PushReportsData", " Login with user [ {0}]", _user);
				string associReqParams = DBOperation.GetReportUserSecurityAssocicationRequest(_userGUID, "");
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "CVRptSearch.PushReportsData", " Association Req User [ {0}]", associReqParams);

				// The login endpoint is the analytics server address with "/Login" appended.
				HttpConnect.init(_user,_userGUID, sCommServHostName, apacheHostAndPort + "/Login");

				string baseUrl = GetBaseURL();
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "CVRptSearch.PushReportsData", " Connecting to the webserver url [{0}], base [{1}]", apacheHostAndPort, baseUrl);

				// This check comes after HttpConnect.init, so the login setup has already run when
				// this returns the Apache URL error.
				if (string.IsNullOrEmpty(baseUrl)) {
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.PushReportsData", " Apache Base url is empty.Returning.");
					return (int)WebReportMsg.AdvanceReportStatus.CV_RPT_WS_APACHEURL_ERROR;
				}
				try {
					Thread thCustomReports = null;
					CustomReports customReports = null;
					
					// Each selected kind gets its own report object and thread, so the two kinds
					// run at the same time. Only the object is handed to the thread, so it can be
					// read back after Join.
					if (1 == (_reporttype & 1)) {
						thCustomReports = new Thread(new ParameterizedThreadStart(doCustomReportThread));
						customReports = new CustomReports(baseUrl, apacheHostAndPort, cloudId, _userGUID);
						thCustomReports.Start(customReports);
					}
					Thread thMetricsReports = null;
					MetricsReport metricsReport = null;
					if (2 == (_reporttype & 2)) {
						thMetricsReports = new Thread(new ParameterizedThreadStart(doMetricsReportThread));
						metricsReport = new MetricsReport(baseUrl, apacheHostAndPort, cloudId, _userGUID);
						thMetricsReports.Start(metricsReport);
					}
					// Runs on this thread while the workers run. Whenever metrics is not
					// installed, metrics reports are marked deleted, whatever _reporttype holds.
					if (!DBOperation.isMetricInstalled()) {
						DBOperation.MarkDeletedReport(0, CVGuiMsg.CVReportSearchMsgType.RPT_METRICS_TYPE);
					}
					// Both joins happen before IsSuccessful is read, so the workers' writes are
					// finished and visible here.
					if (thCustomReports != null) {
						thCustomReports.Join();
					}
					if (thMetricsReports != null) {
						thMetricsReports.Join();
					}
					// A thread counts as failed unless its object reports success. When a worker
					// threw before setting the flag, the flag keeps whatever value the object
					// started with.
					if (thCustomReports != null && customReports.IsSuccessful) {
						EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "CVRptSearch.PushReportsData", " Push report data completed for customReports ");
					} else if (thCustomReports != null) {
						EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.PushReportsData", " Push report data Failed for customReports");
						rv = WebReportMsg.AdvanceReportStatus.CV_RPT_WS_CUS_ERROR;
					}
					if (thMetricsReports != null && metricsReport.IsSuccessful) {
						EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "CVRptSearch.PushReportsData", " Push report data completed for MetricsReports");
					} else if (thMetricsReports != null) {
						EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.PushReportsData", " Push report data Failed for MetricsReports ");
						// Merges the two failures: with mask 3, custom failing sets CUS_ERROR, and
						// a later metrics failure turns it into ALL_ERROR. With metrics failing
						// alone, the result is METRICS_ERROR.
						rv = rv == WebReportMsg.AdvanceReportStatus.CV_RPT_WS_CUS_ERROR
							? WebReportMsg.AdvanceReportStatus.CV_RPT_WS_ALL_ERROR
							: WebReportMsg.AdvanceReportStatus.CV_RPT_WS_METRICS_ERROR;
					}
				} catch (System.Exception ex) {
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.PushReportsData", " Failed while pushing report.Exception {0}", ex.Data.ToString());
					rv = WebReportMsg.AdvanceReportStatus.CV_RPT_SESSION_ERROR;
				}
			} catch (Exception ex) {
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.PushReportsData", " Exception {0}", ex.Message);
				rv = WebReportMsg.AdvanceReportStatus.CV_RPT_SESSION_ERROR;
			}
			return (int)rv;
		}
		/// <summary>
		/// Worker entry point; msgObj must be a CustomReports. A failed cast or an exception from
		/// GetAllReports is logged and swallowed, leaving IsSuccessful unset, and the thread ends
		/// normally so Join returns.
		/// </summary>
		private void doCustomReportThread(object msgObj) {
			bool bIsSuccess = false;
			try {
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "CVRptSearch.doCustomReportThread", " Custom report processing begin");
				CustomReports customReports = (CustomReports)msgObj;
				if (!(bIsSuccess = customReports.GetAllReports())) {
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.doCustomReportThread", " Failed while processing Custom report.");
				}
				customReports.IsSuccessful = bIsSuccess;
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "CVRptSearch.doCustomReportThread", " Custom report processing end");
			} catch (System.Exception ex) {
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.doCustomReportThread", " Failed while processing Custom report.Exception {0}", ex.Data.ToString());
			}
		}
		/// <summary>
		/// Mirrors doCustomReportThread for a MetricsReport: it sets IsSuccessful from
		/// GetAllReports, and on an exception it logs without setting the flag.
		/// </summary>
		private void doMetricsReportThread(object msgObj) {
			bool bIsSuccess = false;
			try {
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "CVRptSearch.doMetricsReportThread", " Metrics report processing begin");
				MetricsReport metricsReport = (MetricsReport)msgObj;
				if (!(bIsSuccess = metricsReport.GetAllReports())) {
					EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.doMetricsReportThread", " Failed while processing Metrics report.");
				}
				metricsReport.IsSuccessful= bIsSuccess;
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_DEFAULT, "CVRptSearch.doMetricsReportThread", " Metrics report processing end");
			} catch (System.Exception ex) {
				EvEventLogger.Instance.DebugLvl(RPTLOGGER.LOG_ERROR, "CVRptSearch.doMetricsReportThread", " Failed while processing metrics report.Exception {0}", ex.Data.ToString());
			}
		}
	}
}
