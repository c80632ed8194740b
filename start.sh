#!/usr/bin/env bash
# Starts TorneLio as a user would: builds when needed, starts the stand-ins for the CTI server
# and the parking lot service (stubs/StandIn), then runs TorneLio.exe under mono, under
# xvfb-run when no DISPLAY is set. Arguments are handed to the stand-in (see README.md). With
# ConnectionType RabbitMQ in build/TorneLio.exe.config it first starts the RabbitMQ broker on
# 127.0.0.1:5672 (./broker.sh) and has the stand-in serve through it too.
set -euo pipefail
cd "$(dirname "$0")"
if [ ! -f build/TorneLio.exe ] || [ -n "$(find src stubs -newer build/TorneLio.exe -type f -not -path '*/obj/*' -not -path '*/bin/*' | head -n 1)" ]; then
    dotnet build stubs/StandIn/StandIn.csproj -nologo -v q
    dotnet build src/TorneLio.csproj -nologo -v q
fi
broker=()
connection=$(sed -n 's/.*key="ConnectionType"[[:space:]]*value="\([^"]*\)".*/\1/p' build/TorneLio.exe.config | head -n 1)
if [ "${connection,,}" = rabbitmq ]; then
    grep -q 'key="ServerPort"[[:space:]]*value="5672"' build/TorneLio.exe.config ||
        echo "start.sh: ConnectionType is RabbitMQ but ServerPort is not 5672, the broker's port (SSL is on for any other port)" >&2
    ./broker.sh
    broker=(--broker 127.0.0.1:5672)
fi
export MONO_IOMAP=all
cd build
mono StandIn.exe "${broker[@]}" "$@" < /dev/null > standin.log 2>&1 &
standin=$!
trap 'kill $standin 2>/dev/null' EXIT
sleep 2
if [ -n "${DISPLAY:-}" ]; then
    mono TorneLio.exe
else
    xvfb-run -a -s "-screen 0 1280x1024x24" mono TorneLio.exe
fi
