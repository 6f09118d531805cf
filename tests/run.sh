#!/usr/bin/env bash
# Builds the launcher and its tests, then runs the tests under Mono as the launcher runs
# (MONO_IOMAP=all, the stand-in libuser32.so and libole32.so preloaded), in Xvfb unless a display is set.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
out="$here/Launcher.Tests/bin/Release"
dotnet build "$here/Launcher.Tests/Launcher.Tests.csproj" -c Release -nologo -v q
gcc -shared -fPIC -Wl,-soname,libuser32.so -o "$out/libuser32.so" "$here/../stubs/libuser32.c"
gcc -shared -fPIC -Wl,-soname,libole32.so -o "$out/libole32.so" "$here/../stubs/libole32.c"
cd "$out"
export MONO_IOMAP=all LD_PRELOAD="$out/libuser32.so $out/libole32.so"
run=(mono xunit.console.exe Launcher.Tests.dll -noappdomain -parallel none)
status=0
if [ -n "${DISPLAY:-}" ]; then "${run[@]}" | tee "$out/results.txt" || status=$?; else xvfb-run -a "${run[@]}" | tee "$out/results.txt" || status=$?; fi
# The summary as one plain line: "N passed, N failed".
summary=$(grep -E 'Total: [0-9]+' "$out/results.txt" | tail -n 1 || true)
if [ -n "$summary" ]; then
    n() { echo "$summary" | sed -E "s/.*$1: ([0-9]+).*/\1/"; }
    echo "$(( $(n Total) - $(n Failed) - $(n Errors) - $(n Skipped) )) passed, $(( $(n Failed) + $(n Errors) )) failed, $(n Skipped) skipped"
fi
exit $status
