#!/usr/bin/env bash
# Lays out the example site (page, web.config, bin/, /_layouts/) in site/ and serves it: fastcgi-mono-server4 on
# 127.0.0.1:9000 behind nginx on http://127.0.0.1:8080/. Needs the build (tools/install.sh) and the SQL Server stand-in.
set -euo pipefail
cd "$(dirname "$0")/.."
root="$PWD/site"
rm -rf "$root" && mkdir -p "$root/bin" "$root/_layouts"
cp example/default.aspx example/web.config "$root/"
cp ObteTec.WebParts/bin/Debug/net48/{ObteTec.WebParts,ObteTec.SharePoint.Core.Controls,Microsoft.SharePoint}.dll "$root/bin/"
cp -r ObteTec.WebParts/Layouts/. stubs/SharePoint/_layouts/. "$root/_layouts/"
pkill -f fastcgi-mono-server4 && while pgrep -f fastcgi-mono-server4 >/dev/null; do sleep 0.5; done || true
[ -f /tmp/obtetec-nginx.pid ] && kill "$(cat /tmp/obtetec-nginx.pid)" 2>/dev/null || true
nohup fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:9000 > /tmp/obtetec-fastcgi.log 2>&1 &
sed "s#SITE_ROOT#$root#" tools/nginx.conf > /tmp/obtetec-nginx.conf
nginx -c /tmp/obtetec-nginx.conf
for i in $(seq 1 90); do
  if curl -sf -o /dev/null http://127.0.0.1:8080/; then echo "Site: http://127.0.0.1:8080/"; exit 0; fi
  sleep 1
done
echo "The site did not start" >&2; tail -30 /tmp/obtetec-fastcgi.log >&2; exit 1
