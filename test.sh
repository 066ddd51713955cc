#!/usr/bin/env bash
# Builds the solution and runs every test under Mono and Xvfb with a fresh HOME.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build HistoryExplorer.sln -c Release -nologo -v q
home=$(mktemp -d)
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
env -u XDG_DATA_HOME -u XDG_CONFIG_HOME HOME="$home" MONO_IOMAP=all \
  xvfb-run -a mono "$runner" tests/HistoryExplorer.Tests/bin/Release/net48/HistoryExplorer.Tests.dll -noshadow -parallel none
