#!/bin/bash
# Builds everything, then runs every test assembly under tests/ with xunit's console runner under Mono.
# Ends with the line "N passed, N failed"; exits non-zero on any failure.
set -e
cd "$(dirname "$0")/.."
dotnet build AlnedexDNS.sln -nologo -v q
XUNIT=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
DLLS=$(ls tests/*/bin/Debug/net48/*.Tests.dll)
set +e
mono "$XUNIT" $DLLS -noshadow -parallel none | tee /tmp/xunit-out.txt
RC=${PIPESTATUS[0]}
awk '/Total: +[0-9]+, Errors: +[0-9]+, Failed: +[0-9]+, Skipped: +[0-9]+/ && !/GRAND TOTAL/ {
       gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t += $(i+1); if ($i == "Errors:") e += $(i+1);
       if ($i == "Failed:") f += $(i+1); if ($i == "Skipped:") s += $(i+1) } }
     END { printf "%d passed, %d failed\n", t - f - e - s, f + e }' /tmp/xunit-out.txt
exit $RC
