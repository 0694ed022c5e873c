#!/usr/bin/env bash
# Stops the stand-in database that start.sh started.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
. "$here/../env.sh"
if [ "$(id -u)" = 0 ]; then
    runuser -u postgres -- /usr/lib/postgresql/15/bin/pg_ctl -D "$CV_DB_DIR" -m fast stop
else
    /usr/lib/postgresql/15/bin/pg_ctl -D "$CV_DB_DIR" -m fast stop
fi
