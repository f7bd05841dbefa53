#!/usr/bin/env bash
# Builds the program, its tests and the stand-in library for the devices (stubs/)
set -e
cd "$(dirname "$0")"
dotnet build tests/metrologia.Tests.csproj -nologo -v quiet
for out in src/bin/Debug/net48 tests/bin/Debug/net48; do
  gcc -shared -fPIC -O2 -o "$out/libltrstub.so" stubs/ltrstub.c -lm
done
