#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, then runs the tests under Mono (inside Xvfb when no display is set).
set -eo pipefail
cd "$(dirname "$0")"
dotnet build TaldeLia.slnx -c Release -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
run=(mono "$runner" tests/TaldeLia.Tests/bin/Release/net48/TaldeLia.Tests.dll -noshadow -parallel none "$@")
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then "${run[@]}"; else xvfb-run -a -s "-screen 0 1600x900x24" "${run[@]}"; fi
