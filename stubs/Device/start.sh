#!/usr/bin/env bash
# Stand-in phone and backend together: builds, starts QualityServer on 127.0.0.1:5080, runs the Device console against it, stops the server on exit.
set -e
cd "$(dirname "$0")/../.."
dotnet build stubs/QualityServer/QualityServer.csproj -nologo -v q
dotnet build stubs/Device/Device.csproj -nologo -v q
dotnet stubs/QualityServer/bin/Debug/net10.0/QualityServer.dll --urls http://127.0.0.1:5080 > "${TMPDIR:-/tmp}/qualityserver.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 100); do (echo > /dev/tcp/127.0.0.1/5080) 2>/dev/null && break; sleep 0.1; done
dotnet stubs/Device/bin/Debug/net10.0/Device.dll --server http://127.0.0.1:5080 "$@"
