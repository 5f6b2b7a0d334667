#!/usr/bin/env bash
# The README's test command: install, build, start what the tests need, run all tests.
set -euo pipefail
cd "$(dirname "$0")/.."
bash tools/install.sh
bash stubs/SqlServer/start.sh
bash tools/site.sh
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
mono "$runner" tests/bin/Debug/net48/ObteTec.Tests.dll -xml tests/results.xml -parallel none || status=$?
grep -o 'passed="[0-9]*" failed="[0-9]*"' tests/results.xml | head -1 | sed -E 's/passed="([0-9]+)" failed="([0-9]+)"/\1 passed, \2 failed/'
exit $status
