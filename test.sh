#!/usr/bin/env bash
# Builds every part and runs every test: net10.0 tests with dotnet test, net48 tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Chat.slnx
dotnet test tests/Chat.Tests --no-build
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
xvfb-run -a mono "$runner" tests/Chat.Tests.Net48/bin/Debug/net48/Chat.Tests.Net48.dll -parallel none
