#!/usr/bin/env bash
# Installs on Debian what the program, its build and its tests need; skips what is there and runs again without harm.
set -e
need=""
for p in mono-complete xvfb xauth libsqlite3-0 tzdata; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $need
fi
zone="/usr/share/zoneinfo/India Standard Time"
[ -e "$zone" ] || ln -s Asia/Kolkata "$zone"
command -v dotnet >/dev/null || { echo "the .NET SDK (dotnet) is needed" >&2; exit 1; }
