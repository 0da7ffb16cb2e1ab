#!/bin/bash
# Builds the program, its Windows stand-in and the tests, then runs the tests under Xvfb.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/SelsaTiaGUI.Tests.csproj -o out/tests
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" out/tests/SelsaTiaGUI.Tests.dll -noshadow "$@"
