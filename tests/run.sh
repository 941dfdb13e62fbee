#!/usr/bin/env bash
# Builds every part and stand-in, starts the SQL Server stand-in on a fresh data folder, runs all
# tests under Xvfb with Mono, and stops the stand-in.
set -eu
cd "$(dirname "$0")/.."
dotnet build Libraries.slnx -nologo -v q
out=tests/bin/Debug/net48
data=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 "$data" sa sa > "$data/server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || cat "$data/server.log"; rm -rf "$data"' EXIT
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 0.2; done
# The runner is copied beside the tests, so that the program's folder is the tests' folder.
cp "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/* $out/
status=0
xvfb-run -a mono $out/xunit.console.exe $out/Tests.dll "$@" | tee $out/result.txt || status=$?
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*' $out/result.txt | tail -1 | awk -F'[:,] *' '{print $2 - $4 - $6 " passed, " $4 + $6 " failed"}'
exit $status
