#!/usr/bin/env bash
# Builds everything and runs the tests under Mono and Xvfb; installs what is missing first.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || [ ! -e /usr/lib/libgdiplus.so ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libgdiplus xvfb xauth
fi
dotnet build Toolbox.slnx -c Release -nologo
export MONO_IOMAP=all
cd bin
xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Tests.dll -noshadow
