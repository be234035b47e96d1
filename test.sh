#!/usr/bin/env bash
# Builds the driver, the stand-ins and the tests, then runs the tests under Mono, one at a time.
# The tests start the CHDU device stand-in behind socat and the eKasa service stand-in themselves.
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/ptymodem/libptymodem.so stubs/ptymodem/ptymodem.c -ldl
dotnet build tests/PrireTia.Tests -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
# A fresh folder for the driver's user settings and the user's certificate stores, so the first CHDU
# serial number and any trusted certificate are this run's.
home="$(mktemp -d)"
XDG_DATA_HOME="$home" XDG_CONFIG_HOME="$home" LD_PRELOAD="$PWD/stubs/ptymodem/libptymodem.so" \
  mono "$runner" tests/PrireTia.Tests/bin/Debug/net48/PrireTia.Tests.dll -parallel none -noshadow
