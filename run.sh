#!/usr/bin/env bash
# Starts HistoryExplorer, building it first when needed: ./run.sh [data file or folder]
# The download server stand-in serves stubs/UpdateServer/site on 127.0.0.1:8642 (App.config)
# while the program runs.
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
exe="$root/HistoryExplorer/bin/Release/net48/HistoryExplorer.exe"
if [ ! -f "$exe" ] || [ -n "$(find "$root" -name '*.cs' -newer "$exe" -not -path '*/obj/*' | head -1)" ]; then
  dotnet build "$root/HistoryExplorer.sln" -c Release -nologo -v q
fi
args=()
for a in "$@"; do args+=("$(realpath "$a")"); done
export MONO_IOMAP=all
mono "$root/stubs/UpdateServer/bin/Release/net48/UpdateServer.exe" 8642 "$root/stubs/UpdateServer/site" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
if [ -z "${DISPLAY:-}" ]; then
  xvfb-run -a mono "$exe" "${args[@]}"
else
  mono "$exe" "${args[@]}"
fi
