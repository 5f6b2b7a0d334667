#!/usr/bin/env bash
# Installs what is missing on a fresh machine (as root) and builds everything.
set -euo pipefail
cd "$(dirname "$0")/.."
export DEBIAN_FRONTEND=noninteractive
apt-get update -q
apt-get install -y -q mono-complete mariadb-server nginx-light mono-fastcgi-server4 >/dev/null
npm ci --no-audit --no-fund
dotnet build tests/ObteTec.Tests.csproj
dotnet build stubs/SqlServer/SqlServerStandIn.csproj
