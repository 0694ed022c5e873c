# Settings for the stand-ins, the example and the tests; each keeps a value already set.
# Source it: . stubs/env.sh
export CV_DB_PORT=${CV_DB_PORT:-54329}
export CV_DB_DIR=${CV_DB_DIR:-/tmp/cvreportsearch-db}
export CV_WEBCONSOLE_PORT=${CV_WEBCONSOLE_PORT:-18080}
export CV_ANALYTICS_PORT=${CV_ANALYTICS_PORT:-18081}
export CV_COMMSERV_HOSTNAME=${CV_COMMSERV_HOSTNAME:-$(uname -n)}
export CV_COMMSERV_DB=${CV_COMMSERV_DB:-"Host=127.0.0.1;Port=$CV_DB_PORT;Username=postgres;Database=cvreportsearch"}
export CV_CLOUD_DB=${CV_CLOUD_DB:-$CV_COMMSERV_DB}
export CV_LOG_DIR=${CV_LOG_DIR:-/tmp}
