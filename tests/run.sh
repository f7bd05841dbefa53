#!/usr/bin/env bash
# Builds everything and runs the tests under Mono and Xvfb; ends with 'N passed, N failed'
cd "$(dirname "$0")/.."
./build.sh || exit 1
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
cd tests/bin/Debug/net48
xvfb-run -a -s "-screen 0 1024x768x24" mono "$runner" metrologia.Tests.dll -noshadow -parallel none -xml results.xml
status=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("results.xml").getroot().find("assembly")
print("%s passed, %s failed" % (a.get("passed"), int(a.get("failed")) + int(a.get("errors"))))
PY
exit $status
