#!/usr/bin/env bash
# Starts the program with the stand-in devices from stubs/ (under Xvfb when there is no display)
set -e
cd "$(dirname "$0")"
./build.sh
cd src/bin/Debug/net48
export FONTCONFIG_FILE="$PWD/fonts.conf"
if [ -n "$DISPLAY" ]; then exec mono metrologia.exe; fi
exec xvfb-run -a -s "-screen 0 1024x768x24" mono metrologia.exe
