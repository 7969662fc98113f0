#!/usr/bin/env bash
# Starts the local server (stubs/Server) in the background and the device (stubs/Android/Device)
# in the foreground, with TELNOREX_SERVER pointing the app at the server. Device options pass
# through: ./start.sh [--model <name>] [--size <W>x<H>] [--density <d>] [--notch]
set -euo pipefail
cd "$(dirname "$0")"

PORT="${TELNOREX_PORT:-5080}"
ART=()
if [ -n "${TELNOREX_ARTIFACTS:-}" ]; then ART=(--artifacts-path "$TELNOREX_ARTIFACTS"); fi
LOGS="${TMPDIR:-/tmp}"

dotnet build stubs/Server/Server.csproj "${ART[@]}" -nologo -v q >&2
dotnet build stubs/Android/Device/Device.csproj "${ART[@]}" -nologo -v q >&2

dotnet run --no-build --project stubs/Server "${ART[@]}" -- --port "$PORT" >"$LOGS/telnorex-server.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT

for _ in $(seq 1 100); do
    if (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then break; fi
    kill -0 $SERVER 2>/dev/null || { cat "$LOGS/telnorex-server.log" >&2; exit 1; }
    sleep 0.2
done

export TELNOREX_SERVER="http://127.0.0.1:$PORT/"
dotnet run --no-build --project stubs/Android/Device "${ART[@]}" -- "$@" 2>"$LOGS/telnorex-logcat.log"
