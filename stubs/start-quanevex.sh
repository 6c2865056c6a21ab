#!/bin/bash
# Builds QuaneVex and the user32 stand-in, starts the projector stand-in (stubs/projector.py)
# on 127.0.0.1 and runs QuaneVex.exe under Mono, on $DISPLAY or else under xvfb-run.
# Extra arguments go to the projector stand-in, e.g. --image /tmp/received.bin
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
out="$root/001_QuaneVex/bin/Debug/net48"

dotnet build "$root/001_QuaneVex/QuaneVex.csproj" -nologo -v q
gcc -shared -fPIC -o "$out/libuser32.so" "$root/stubs/user32/user32.c" -lX11 -ldl
cp "$out/libuser32.so" "$out/libUser32.so"

python3 "$root/stubs/projector.py" "$@" &
projector=$!
trap 'kill $projector 2>/dev/null || true' EXIT

cd "$out"
if [ -n "${DISPLAY:-}" ]; then
    MONO_IOMAP=all mono QuaneVex.exe
else
    MONO_IOMAP=all xvfb-run -a mono QuaneVex.exe
fi
