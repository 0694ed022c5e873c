#!/usr/bin/env bash
# Starts or stops every stand-in: the database (db/start.sh) and the stand-in web console and
# analytics server serving the sample files in sample/webconsole. They keep running between
# runs of the example, so a second run sees what the first stored.
# Usage: stubs/standins.sh start|stop
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
. "$here/env.sh"
pidfile="$CV_LOG_DIR/cvreportsearch-standin-servers.pid"
case "${1:-}" in
start)
    "$here/db/start.sh"
    if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
        echo "stand-in servers already running"
        exit 0
    fi
    dotnet build "$here/Servers/StandInServers.csproj" -v q -nologo >/dev/null
    nohup dotnet "$here/Servers/bin/Debug/net10.0/StandInServers.dll" "$here/sample/webconsole" \
        > "$CV_LOG_DIR/cvreportsearch-standin-servers.log" 2>&1 &
    echo $! > "$pidfile"
    for port in "$CV_WEBCONSOLE_PORT" "$CV_ANALYTICS_PORT"; do
        until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
    done
    echo "stand-in servers running; each request they handle is printed in $CV_LOG_DIR/cvreportsearch-standin-servers.log"
    ;;
stop)
    if [ -f "$pidfile" ]; then
        kill "$(cat "$pidfile")" 2>/dev/null || true
        rm -f "$pidfile"
    fi
    "$here/db/stop.sh"
    ;;
*)
    echo "usage: $0 start|stop" >&2
    exit 2
    ;;
esac
