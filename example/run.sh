#!/usr/bin/env bash
# Starts the CHDU device stand-in (behind socat) and the eKasa service stand-in, runs the example on
# a receipt (default data/receipt_PD.xml) and stops both. The device's memory and printer output stay
# in WORKDIR (default example/work), so a second run uses the same CHDU.
# Usage: example/run.sh [RECEIPT.xml] [WORKDIR]
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="$(dirname "$here")"
receipt="$(realpath "${1:-$here/data/receipt_PD.xml}")"
work="$(mkdir -p "${2:-$here/work}" && realpath "${2:-$here/work}")"
port="${EKASA_PORT:-18080}"
gcc -shared -fPIC -o "$root/stubs/ptymodem/libptymodem.so" "$root/stubs/ptymodem/ptymodem.c" -ldl
dotnet build "$here/Example.csproj" -nologo -v q >/dev/null
rm -f "$work/ready"
socat "pty,raw,echo=0,link=$work/ttyCHDU,ignoreeof" \
  "EXEC:mono $root/stubs/ChduDevice/bin/Debug/net48/ChduDevice.exe $work 12345678" &
device=$!
mono "$root/stubs/EKasaService/bin/Debug/net48/EKasaService.exe" "$port" > "$work/service.log" &
service=$!
trap 'kill $device $service 2>/dev/null || true' EXIT
until [ -e "$work/ready" ] && grep -q listening "$work/service.log"; do sleep 0.1; done
XDG_DATA_HOME="$work/settings" LD_PRELOAD="$root/stubs/ptymodem/libptymodem.so" \
  mono "$here/bin/Debug/net48/Example.exe" "$work" "http://127.0.0.1:$port/" "$receipt"
