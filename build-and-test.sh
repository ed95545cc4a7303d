#!/usr/bin/env bash
# Builds the solution into bin/ and runs the tests under Mono and Xvfb; prints "N passed, N failed".
# Each namespace of tests/ runs in its own process (the program's statics, windows and connections stay
# with the process) and its own empty HOME (the program keeps the day's plays and settings there), one after
# the other; a group that ends without its results counts as failed.
# A namespace ending in "OpenMarket" runs with the clock (datefudge) at 15:30 UTC of the next weekday after
# today, while the New York market is open: never a date earlier than the real one.
set -e
cd "$(dirname "$0")"
dotnet build Main.slnx -c Release -nologo -v q -clp:NoSummary
rm -rf TestResults && mkdir TestResults
set +e
groups=$(grep -rhoE "^namespace Tests\.[A-Za-z0-9]+" tests --include=*.cs | cut -d' ' -f2 | sort -u)
echo "$groups" > TestResults/groups.txt
openday=$(python3 -c 'import datetime as d
t = d.date.today() + d.timedelta(1)
while t.weekday() > 4 or (t.month, t.day) in ((12, 25), (1, 1)): t += d.timedelta(1)
print(t.isoformat())')
for group in $groups; do
  clock=""
  case $group in *OpenMarket) clock="datefudge '$openday 15:30:00 UTC'" ;; esac
  # Some parts leave foreground threads (reconnecting clients) behind, so the process is ended once
  # it has written its results.
  home=$(mktemp -d)
  setsid bash -c "cd bin && MONO_IOMAP=all HOME=$home exec timeout 1200 xvfb-run -a $clock mono xunit.console.exe Tests.dll \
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
  rm -rf "$home"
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
    for t in a.iter("test"):
        if t.get("result") == "Fail":
            print(f"{group}: failed: {t.get('name')}")
    passed += int(a.get("passed")); failed += int(a.get("failed")); skipped += int(a.get("skipped"))
print(f"{passed} passed, {failed} failed, {skipped} skipped")
sys.exit(1 if failed else 0)
PY
