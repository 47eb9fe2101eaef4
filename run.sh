#!/usr/bin/env bash
# Starts the ticket seller's server stand-in and the app together: the app's screen reads commands
# from standard input (README, "Use the app"); the server's console lines come out as "server: ...".
set -e
cd "$(dirname "$0")"
dotnet build stubs/Server -v q -nologo -clp:NoSummary >&2
dotnet build stubs/Launcher -v q -nologo -clp:NoSummary >&2
port=${RALRETIX_PORT:-5080}
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls http://127.0.0.1:$port > >(sed -u 's/^/server: /' >&2) 2>&1 &
server=$!
trap 'kill $server' EXIT
for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
RALRETIX_API_URL=http://127.0.0.1:$port dotnet stubs/Launcher/bin/Debug/net10.0/Launcher.dll
