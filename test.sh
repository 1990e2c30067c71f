#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, then runs the tests under Mono (inside Xvfb when no display is
# set): first all but the logout test, then the logout test in a process of its own, since logging out ends the
# program (arguments given to this script, such as -class NAME, go to one runner instead). The program's own threads
# outlive the runner, and the logout run's exit can hang the runner's unloading, so each run is ended once the runner
# reports the assembly finished; the counts come from the runner's per-test lines, printed before that. Closes with
# "N passed, N failed".
set -eo pipefail
cd "$(dirname "$0")"
dotnet build TaldeLia.slnx -c Release -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
export MONO_IOMAP=all
passed=0 failed=0
run() {
  local out; out=$(mktemp)
  local cmd=(mono --debug "$runner" tests/TaldeLia.Tests/bin/Release/net48/TaldeLia.Tests.dll -noshadow -parallel none -verbose "$@")
  [ -n "$DISPLAY" ] || cmd=(xvfb-run -a -s "-screen 0 1600x900x24" "${cmd[@]}")
  setsid "${cmd[@]}" > "$out" 2>&1 &
  local pid=$! waited=0
  tail -n +1 -f --pid=$pid "$out" | grep -v '\[STARTING\]\|\[FINISHED\]' &
  while kill -0 $pid 2>/dev/null && ! grep -q '^  Finished: ' "$out" && [ $waited -lt 1800 ]; do
    sleep 1; waited=$((waited + 1))
  done
  sleep 1; kill -- -$pid 2>/dev/null || true; wait $pid 2>/dev/null || true
  local started finished fail skip
  started=$(grep -c '\[STARTING\]' "$out" || true); finished=$(grep -c '\[FINISHED\]' "$out" || true)
  fail=$(grep -c '\[FAIL\]' "$out" || true); skip=$(grep -c '\[SKIP\]' "$out" || true)
  passed=$((passed + finished - fail - skip)); failed=$((failed + fail + started - finished))
}
if [ $# -gt 0 ]; then run "$@"; else run -notrait Category=Exit; run -trait Category=Exit; fi
echo "$passed passed, $failed failed"
[ $failed -eq 0 ] && [ $passed -gt 0 ]
