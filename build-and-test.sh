#!/usr/bin/env bash
# Builds the solution into bin/ and runs the tests under Mono and Xvfb; prints "N passed, N failed".
# Each namespace of tests/ runs in its own process (the program's statics, windows and connections stay
# with the process), one after the other; a group that ends without its results counts as failed.
set -e
cd "$(dirname "$0")"
dotnet build Main.slnx -c Release -nologo -v q -clp:NoSummary
rm -rf TestResults && mkdir TestResults
set +e
groups=$(grep -rhoE "^namespace Tests\.[A-Za-z0-9]+" tests --include=*.cs | cut -d' ' -f2 | sort -u)
echo "$groups" > TestResults/groups.txt
for group in $groups; do
  # Some parts leave foreground threads (reconnecting clients) behind, so the process is ended once
  # it has written its results.
  setsid bash -c "cd bin && MONO_IOMAP=all exec timeout 1200 xvfb-run -a mono xunit.console.exe Tests.dll \
    -noappdomain -parallel none -namespace $group -xml ../TestResults/$group.xml" &
  runner=$!
  while kill -0 $runner 2>/dev/null; do
    if [ -s "TestResults/$group.xml" ]; then
      sleep 2
      kill -- -$runner 2>/dev/null
      break
    fi
    sleep 1
  done
  wait $runner 2>/dev/null
done
python3 - <<'PY'
import os, sys, xml.etree.ElementTree as ET
passed = failed = skipped = 0
for group in open("TestResults/groups.txt").read().split():
    path = os.path.join("TestResults", group + ".xml")
    if not os.path.exists(path):
        print(f"{group}: no results (the run ended early)")
        failed += 1
        continue
    a = ET.parse(path).getroot().find("assembly")
    passed += int(a.get("passed")); failed += int(a.get("failed")); skipped += int(a.get("skipped"))
print(f"{passed} passed, {failed} failed, {skipped} skipped")
sys.exit(1 if failed else 0)
PY
