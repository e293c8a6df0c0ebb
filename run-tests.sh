#!/usr/bin/env bash
# Builds the library, the stand-ins, the example and the tests; starts the SQL Server stand-in and
# the remote staging API stand-in on 127.0.0.1; runs every test under Mono through dotnet test; and
# stops the stand-ins again, whatever the outcome.
set -euo pipefail
cd "$(dirname "$0")"

export SQLSERVER_STANDIN_PORT="${SQLSERVER_STANDIN_PORT:-14330}"
export STAGING_API_STANDIN_PORT="${STAGING_API_STANDIN_PORT:-14380}"
export STAGING_API_STANDIN_USERNAME="${STAGING_API_STANDIN_USERNAME:-staging}"
export STAGING_API_STANDIN_PASSWORD="${STAGING_API_STANDIN_PASSWORD:-staging}"

dotnet build stubs/SqlServerStandIn -nologo -v q
dotnet build stubs/StagingApiStandIn -nologo -v q
dotnet build examples/StagingExample -nologo -v q

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll & pids+=($!)
dotnet stubs/StagingApiStandIn/bin/Debug/net10.0/StagingApiStandIn.dll & pids+=($!)
for port in "$SQLSERVER_STANDIN_PORT" "$STAGING_API_STANDIN_PORT"; do
  for _ in $(seq 150); do
    (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.2
  done
done

log=$(mktemp)
status=0
dotnet test tests/Prinerio.Storefront.Connector.Common.Tests 2>&1 | tee "$log" || status=$?
sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+), Skipped: +([0-9]+).*/tests: \2 passed, \1 failed, \3 skipped/p' "$log"
rm -f "$log"
exit "$status"
