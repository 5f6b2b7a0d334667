#!/usr/bin/env bash
# The README's start command: the demo database, the SQL Server stand-in and the example site; runs until stopped.
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/SqlServer/start.sh
bash tools/site.sh
trap 'pkill -f fastcgi-mono-server4; pkill -f SqlServerStandIn.dll; kill "$(cat /tmp/obtetec-nginx.pid)"' EXIT
echo "Running at http://127.0.0.1:8080/ — Ctrl+C stops it."
while sleep 3600; do :; done
