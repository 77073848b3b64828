#!/usr/bin/env bash
# Builds the library, the Rhino stand-in, the tests and the example, then runs every test under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build RhinoNest.slnx -c Release -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
set +e
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/RhinoNestKernel.Tests/bin/Release/net48/RhinoNestKernel.Tests.dll -noappdomain | tee /tmp/xunit-$$.log
status=${PIPESTATUS[0]}
set -e
awk '/Total: /{gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i+1); if ($i == "Failed:") f = $(i+1); if ($i == "Errors:") e = $(i+1) }
  print (t - f - e) " passed, " (f + e) " failed" }' /tmp/xunit-$$.log
rm -f /tmp/xunit-$$.log
exit "$status"
