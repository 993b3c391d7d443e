#!/usr/bin/env bash
# Builds everything and runs all tests under Mono. Starts the local servers the tests use.
set -euo pipefail
cd "$(dirname "$0")"

for start in tests/*/start.sh; do
    [ -f "$start" ] && bash "$start"
done

dotnet build tests/Dorranor.Tests/Dorranor.Tests.csproj -nologo -v q
dotnet build examples/ParallelPeriods/ParallelPeriods.csproj -nologo -v q

out=tests/Dorranor.Tests/bin/Debug/net48
runner="$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472" -name xunit.console.exe | head -n 1)"
rc=0
mono "$runner" "$out/Dorranor.Tests.dll" -noshadow -xml "$out/results.xml" "$@" || rc=$?
python3 - "$out/results.xml" <<'PY' || true
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print("%s passed, %s failed, %s skipped" % (a.get("passed"), int(a.get("failed")) + int(a.get("errors", 0)), a.get("skipped")))
PY
exit $rc
