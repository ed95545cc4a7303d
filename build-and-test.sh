#!/usr/bin/env bash
# Builds the solution into bin/ and runs the tests under Mono and Xvfb; prints "N passed, N failed".
set -e
cd "$(dirname "$0")"
dotnet build Main.slnx -c Release -nologo -v q -clp:NoSummary
cd bin
set +e
MONO_IOMAP=all xvfb-run -a mono xunit.console.exe Tests.dll -noappdomain -parallel none -xml ../TestResults.xml
status=$?
cd ..
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("TestResults.xml").getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $status
