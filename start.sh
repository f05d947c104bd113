#!/usr/bin/env bash
# Starts the app on the device stand-in against the news API stand-in, both on this machine.
# Usage: ./start.sh [DATA_DIR]   then type: show, tap N, type N TEXT, refresh, back, menu, go ROUTE, quit
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/Device/Device.csproj -v q -nologo >&2
dotnet build stubs/NewsApi/NewsApi.csproj -v q -nologo >&2
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])')
dotnet stubs/NewsApi/bin/Debug/net10.0/Lornezo.NewsApi.dll --urls "http://127.0.0.1:$port" >&2 &
api=$!
trap 'kill $api 2>/dev/null' EXIT
until curl -sf "http://127.0.0.1:$port/api/v6/categories" >/dev/null; do sleep 0.2; done
dotnet stubs/Device/bin/Debug/net10.0/Lornezo.Device.dll "http://127.0.0.1:$port" --data "${1:-$HOME/.lornezo-phone}"
