#!/usr/bin/env bash
# The start: builds the Device program (the phone, stubs/Device) and the backend stand-in (stubs/FitnessApi), starts
# the backend on a free loopback port, runs the Device program in the foreground against it (LANNETRA_API_URL) and
# stops the backend when the Device program ends. Arguments go to the Device program.
set -euo pipefail
cd "$(dirname "$0")/.."
# Each build prints where its program is (errors go to stderr).
api=$(dotnet build stubs/FitnessApi/FitnessApi.csproj -nologo -v q -clp:ErrorsOnly -t:Build -getProperty:TargetPath)
device=$(dotnet build stubs/Device/Device.csproj -nologo -v q -clp:ErrorsOnly -t:Build -getProperty:TargetPath)

log=$(mktemp)
dotnet "$api" --urls http://127.0.0.1:0 \
    --Logging:LogLevel:Default=Warning --Logging:LogLevel:Microsoft.Hosting.Lifetime=Information </dev/null >"$log" 2>&1 &
server=$!
trap 'kill "$server" 2>/dev/null; rm -f "$log"' EXIT

# The backend picks the port; it says where it listens once it is ready.
url=""
for _ in $(seq 100); do
    url=$(grep -oE 'Now listening on: http://127\.0\.0\.1:[0-9]+' "$log" | head -1 | sed 's/Now listening on: //') || true
    [ -n "$url" ] && break
    kill -0 "$server" 2>/dev/null || { cat "$log" >&2; exit 1; }
    sleep 0.2
done
[ -n "$url" ] || { echo "FitnessApi did not start" >&2; cat "$log" >&2; exit 1; }

LANNETRA_API_URL="$url" dotnet "$device" "$@"
