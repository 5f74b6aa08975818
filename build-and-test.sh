#!/usr/bin/env bash
# Builds Program.sln and runs every test project under Mono; ends on "N passed, N failed".
set -u
cd "$(dirname "$0")"
dotnet build Program.sln -nologo -v:q || exit 1
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
export MONO_IOMAP=all
passed=0; failed=0
for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
  out=$(mono "$runner" "$dll" -noshadow 2>&1); echo "$out"
  line=$(echo "$out" | grep -E 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' | tail -1)
  if [ -z "$line" ]; then failed=$((failed + 1)); continue; fi
  t=$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/'); e=$(echo "$line" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
  f=$(echo "$line" | sed -E 's/.*Failed: ([0-9]+).*/\1/'); s=$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
  passed=$((passed + t - f - s)); failed=$((failed + f + e))
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
