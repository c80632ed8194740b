#!/usr/bin/env bash
# Builds TorneLio, the stubs and the tests, then runs the tests under mono and Xvfb.
# Prints "N passed, N failed" and exits non-zero when the build or a test fails.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/TorneLio.Tests/TorneLio.Tests.csproj -nologo -v q || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/*/tools/net48/xunit.console.exe | tail -n 1)
export MONO_IOMAP=all
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" build/tests/TorneLio.Tests.dll -parallel none -noshadow "$@" | tee build/tests/result.txt
status=${PIPESTATUS[0]}
total=$(grep -oE 'Total: [0-9]+' build/tests/result.txt | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE '(Failed|Errors): [0-9]+' build/tests/result.txt | awk '{s+=$2} END {print s+0}')
echo "$((total - failed)) passed, ${failed} failed"
[ "$status" -eq 0 ] && [ "$total" -gt 0 ] && [ "$failed" -eq 0 ]
