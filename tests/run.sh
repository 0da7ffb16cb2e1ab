#!/bin/bash
# Builds the program, its Windows stand-in and the tests, then runs the tests under Xvfb.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/SelsaTiaGUI.Tests.csproj -o out/tests
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" out/tests/SelsaTiaGUI.Tests.dll -noshadow "$@" | tee out/tests/result.txt
status=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' out/tests/result.txt |
    while read total errors failed skipped; do
        echo "tests: $((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
    done
exit $status
