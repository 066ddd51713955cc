#!/usr/bin/env bash
# Builds the solution and runs every test under Mono and Xvfb with a fresh HOME.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build HistoryExplorer.sln -c Release -nologo -v q
# Printing under Mono needs a printer: a CUPS queue that prints to PDF.
if command -v cupsd >/dev/null && [ "$(id -u)" = 0 ]; then
  pgrep -x cupsd >/dev/null || /usr/sbin/cupsd
  for _ in 1 2 3 4 5; do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 1; done
  lpstat -d 2>/dev/null | grep -q "destination:" ||
    { lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd && lpadmin -d PDF; }
fi
home=$(mktemp -d)
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
env -u XDG_DATA_HOME -u XDG_CONFIG_HOME HOME="$home" MONO_IOMAP=all \
  xvfb-run -a mono "$runner" tests/HistoryExplorer.Tests/bin/Release/net48/HistoryExplorer.Tests.dll -noshadow -parallel none
