#!/usr/bin/env bash
# Starts the SQL Server stand-in: MariaDB with the demo database, then the TDS front on the address in appsettings.txt.
# On a fresh machine (as root) it installs MariaDB first.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server >/dev/null
fi
mariadb -e "select 1" >/dev/null 2>&1 || service mariadb start
mariadb < mssql_schema.sql
mariadb < ../../example/demo.sql
dotnet build -v q -nologo SqlServerStandIn.csproj >/dev/null
pkill -f SqlServerStandIn.dll || true
listen=$(sed -n 's/^listen=//p' appsettings.txt)
nohup dotnet bin/Debug/net10.0/SqlServerStandIn.dll > /tmp/sqlserver-standin.log 2>&1 &
for i in $(seq 1 60); do
  if (exec 3<>"/dev/tcp/${listen%:*}/${listen#*:}") 2>/dev/null; then echo "SQL Server stand-in answers on $listen"; exit 0; fi
  sleep 1
done
echo "SQL Server stand-in did not start" >&2; cat /tmp/sqlserver-standin.log >&2; exit 1
