#!/usr/bin/env bash
# Builds the launcher and the stand-ins, lays out an install under an upper-case root, serves the
# stand-in patch server on 127.0.0.1 and starts the launcher (under Xvfb when no display is set).
# Settings (environment): LAUNCHER_ROOT (/JALVIZO/STONEHOLD), PATCH_PORT (8123), FRESH=1 (lay the
# install out anew), LAUNCHER_VERSION (1.0.0.2), CLIENT_VERSION (1.0.0.1), BACKGROUND_VERSION
# (none), STANDIN_SETUP_EXITCODE, STANDIN_GAME_SECONDS. Arguments go to the launcher.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
ROOT=${LAUNCHER_ROOT:-/JALVIZO/STONEHOLD}
PORT=${PATCH_PORT:-8123}
WORK=${LAUNCHER_WORK:-/tmp/launcher-standin}
[ "$ROOT" = "${ROOT^^}" ] || { echo "LAUNCHER_ROOT must be an upper-case path under Mono: $ROOT" >&2; exit 2; }

mkdir -p "$WORK"
dotnet build "$here/src/Launcher.csproj" -c Release -o "$WORK/build" -nologo -v q
dotnet build "$here/stubs/StandIn/StandIn.csproj" -c Release -o "$WORK/standin" -nologo -v q
dotnet build "$here/stubs/StandInRuntime/StandInRuntime.csproj" -c Release -o "$WORK/standinruntime" -nologo -v q
gcc -shared -fPIC -Wl,-soname,libuser32.so -o "$WORK/libuser32.so" "$here/stubs/libuser32.c"
gcc -shared -fPIC -Wl,-soname,libole32.so -o "$WORK/libole32.so" "$here/stubs/libole32.c"

# The launcher as it ships: the build, the stand-in bug reporter, the settings pointing at the port.
rm -rf "$WORK/dist" "$WORK/client"
cp -r "$WORK/build" "$WORK/dist"
rm -f "$WORK/dist/"*.pdb
cp "$WORK/standin/StandIn.exe" "$WORK/dist/BugReport.exe"
sed -i "s/127\.0\.0\.1:8123/127.0.0.1:$PORT/g" "$WORK/dist/environment.config" "$WORK/dist/launcher.config"

# The client the stand-in server delivers: the stand-in data, the game and the installer plug-in.
cp -r "$here/stubs/content/Client" "$WORK/client"
mkdir -p "$WORK/client/Binaries"
cp "$WORK/standin/StandIn.exe" "$WORK/client/Binaries/Stonehold.exe"
cp "$WORK/standinruntime/StandInRuntime.dll" "$WORK/client/TPI/StandInRuntime.dll"
cp "$WORK/standin/StandIn.exe" "$WORK/client/TPI/StandInRuntimeSetup.exe"

if [ "${FRESH:-0}" = 1 ] || [ ! -d "$ROOT/Launcher" ]; then
    rm -rf "$ROOT"
    mkdir -p "$ROOT"
    cp -r "$WORK/dist" "$ROOT/Launcher"
fi

python3 "$here/stubs/patchserver.py" build "$WORK/server" --launcher "$WORK/dist" --client "$WORK/client" \
    --server-files "$here/stubs/content/Server" --launcher-version "${LAUNCHER_VERSION:-1.0.0.2}" \
    --client-version "${CLIENT_VERSION:-1.0.0.1}" ${BACKGROUND_VERSION:+--background-version "$BACKGROUND_VERSION"}
python3 "$here/stubs/patchserver.py" serve "$WORK/server" --port "$PORT" 2>"$WORK/server.log" &
server=$!
xvfb=
if [ -z "${DISPLAY:-}" ]; then
    Xvfb :97 -screen 0 1024x768x24 >/dev/null 2>&1 &
    xvfb=$!
    export DISPLAY=:97
    sleep 1
fi
trap 'kill $server ${xvfb} 2>/dev/null || true' EXIT
sleep 1

export STANDIN_RECORDS=${STANDIN_RECORDS:-$WORK/records}
cd "$ROOT/Launcher"
MONO_IOMAP=all LD_PRELOAD="$WORK/libuser32.so $WORK/libole32.so" mono Launcher.exe "$@" || true
# The launcher restarts itself after its own update; wait for the last instance to close.
while pgrep -f 'Launcher(_Temp)?\.exe( |$)' >/dev/null; do sleep 1; done
echo "launcher closed; log: $ROOT/Launcher/launcher.log, stand-in records: $STANDIN_RECORDS"
