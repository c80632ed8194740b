#!/usr/bin/env bash
# Starts TorneLio as a user would: builds when needed, starts the stand-ins for the CTI server
# and the parking lot service (stubs/StandIn), then runs TorneLio.exe under mono, under
# xvfb-run when no DISPLAY is set. Arguments are handed to the stand-in (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
if [ ! -f build/TorneLio.exe ] || [ -n "$(find src stubs -newer build/TorneLio.exe -type f -not -path '*/obj/*' -not -path '*/bin/*' | head -n 1)" ]; then
    dotnet build stubs/StandIn/StandIn.csproj -nologo -v q
    dotnet build src/TorneLio.csproj -nologo -v q
fi
export MONO_IOMAP=all
cd build
mono StandIn.exe "$@" < /dev/null > standin.log 2>&1 &
standin=$!
trap 'kill $standin 2>/dev/null' EXIT
sleep 2
if [ -n "${DISPLAY:-}" ]; then
    mono TorneLio.exe
else
    xvfb-run -a -s "-screen 0 1280x1024x24" mono TorneLio.exe
fi
