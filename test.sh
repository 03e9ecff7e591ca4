#!/usr/bin/env bash
# Builds every part and runs the tests under Mono (and Xvfb), with the stand-ins started around
# them. Extra arguments go to the xunit console runner (e.g. -class Tests.WakeTests).
set -u
cd "$(dirname "$0")"
dotnet build HomeCloud.sln -nologo -v q || exit 1
bash stubs/setup.sh || exit 1
bash stubs/start.sh || exit 1
xunit="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
(cd out && xvfb-run -a env MONO_IOMAP=all mono "$xunit" Tests.dll -noshadow -parallel none -xml TestResults.xml "$@")
rc=$?
bash stubs/stop.sh
python3 - <<'PY'
import xml.etree.ElementTree as ET
try:
    a = ET.parse('out/TestResults.xml').getroot().find('assembly')
    print('%s passed, %s failed, %s skipped' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors', 0)), a.get('skipped')))
except Exception:
    pass
PY
exit $rc
