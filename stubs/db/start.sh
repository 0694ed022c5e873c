#!/usr/bin/env bash
# Starts the stand-in database: a private PostgreSQL 15 cluster in $CV_DB_DIR, listening on
# 127.0.0.1:$CV_DB_PORT with trust authentication, holding the CVReportSearch table
# (src/CVReportSearch/CVReportSearch.sql) and the stand-in's own tables, the cloud database's
# RptGetMetricsReportInfo function and sample rows (standin.sql). A cluster already running
# there (with what an earlier run or the tests left in it) is stopped and made anew.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
. "$here/../env.sh"
bin=/usr/lib/postgresql/15/bin
as_postgres() {
    if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}
if [ -f "$CV_DB_DIR/postmaster.pid" ] && as_postgres "$bin/pg_ctl" -D "$CV_DB_DIR" status >/dev/null; then
    as_postgres "$bin/pg_ctl" -D "$CV_DB_DIR" -m fast -w stop >/dev/null
fi
rm -rf "$CV_DB_DIR"
mkdir -p "$CV_DB_DIR"
[ "$(id -u)" = 0 ] && chown postgres: "$CV_DB_DIR"
as_postgres "$bin/initdb" -A trust -U postgres -D "$CV_DB_DIR" >/dev/null
as_postgres "$bin/pg_ctl" -D "$CV_DB_DIR" -l "$CV_DB_DIR/server.log" -w \
    -o "-p $CV_DB_PORT -k $CV_DB_DIR -c listen_addresses=127.0.0.1" start >/dev/null
psql=("$bin/psql" -h 127.0.0.1 -p "$CV_DB_PORT" -U postgres -v ON_ERROR_STOP=1 -q)
"${psql[@]}" -d postgres -c "CREATE DATABASE cvreportsearch"
"${psql[@]}" -d cvreportsearch -f "$here/../../src/CVReportSearch/CVReportSearch.sql" \
    -v webconsole="http://127.0.0.1:$CV_WEBCONSOLE_PORT/webconsole" -v analytics="http://127.0.0.1:$CV_ANALYTICS_PORT" \
    -f "$here/standin.sql"
echo "stand-in database running on port $CV_DB_PORT"
