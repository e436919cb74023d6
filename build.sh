#!/usr/bin/env bash
# Builds the deployment agent, the stand-ins in stubs/ and the tests, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
export PATH="$PWD/.tools/pwsh:$PWD/stubs:$PATH"
dotnet build tests/Tests.csproj -nologo -v q
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll
