#!/usr/bin/env bash
# Builds the driver and its tests, then runs the tests under Mono, one at a time.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/PrireTia.Tests -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
mono "$runner" tests/PrireTia.Tests/bin/Debug/net48/PrireTia.Tests.dll -parallel none -noshadow
