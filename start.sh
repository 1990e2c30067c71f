#!/usr/bin/env bash
# Starts the program from its output folder, after the back-end stand-in when nothing answers on its port.
cd "$(dirname "$0")"
if ! (exec 3<>/dev/tcp/127.0.0.1/8088) 2>/dev/null; then
  (cd stubs/server/bin/Release/net48 && exec mono StandInServer.exe --port 8088 > server.log 2>&1 &)
  sleep 2
fi
cd src/bin/Release/net48
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then exec mono TaldeLia.exe; else exec xvfb-run -a -s "-screen 0 1600x900x24" mono TaldeLia.exe; fi
