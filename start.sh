#!/bin/bash
# Starts the program (part 008, GarvedexSeal.exe) under Mono against the stand-ins: builds it, runs the
# business server stand-in on the port of ApiUrl in its App.config with a fresh data folder, and gives
# it a copy of the soft token. Without a display it runs under Xvfb. Usage: bash start.sh
# (or: bash start.sh <exe> [args], e.g. the form driver, run the same way from the program's folder)
set -e
root=$(cd "$(dirname "$0")" && pwd)
dotnet build -v q -nologo -clp:ErrorsOnly "$root/PriraVio/PriraVio.csproj"
dotnet build -v q -nologo -clp:ErrorsOnly "$root/stubs/ApiServer/ApiServer.csproj"
bin=$root/PriraVio/bin/Debug
port=$(sed -n 's|.*key="ApiUrl" value="http://127.0.0.1:\([0-9]*\)".*|\1|p' "$bin/GarvedexSeal.exe.config")
run=$(mktemp -d)
cp -r "$root/stubs/SoftToken" "$run/token"
# The CFCA control's registration, as its installer writes it. Mono keeps HKCR in its registry store;
# a user who cannot write that store gets a copy of it for this run.
cfca='var k = @"WOW6432Node\CLSID\{71BB5253-EF2B-4C5B-85FF-1FD6A03C29A6}"; try { Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(k).Close(); } catch (Exception) { } Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(k) != null'
if [ "$(csharp -e "$cfca")" != true ]; then
  cp -r "${MONO_REGISTRY_PATH:-/etc/mono/registry}" "$run/registry" 2>/dev/null || mkdir "$run/registry"
  export MONO_REGISTRY_PATH=$run/registry
  csharp -e "$cfca" > /dev/null
fi
export SOFTTOKEN_DIR=$run/token LD_LIBRARY_PATH=$root/stubs/native/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
export MONO_IOMAP=all MONO_BROWSER_ENGINE=webkit HRSEAL_URL=http://127.0.0.1:$port
mono "$root/stubs/ApiServer/bin/Debug/ApiServer.exe" "$port" "$run/server" > "$run/server.out" 2>&1 &
server=$!
trap 'kill $server' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.2; done
cd "$bin"
exe=${1:-GarvedexSeal.exe}
[ $# -gt 0 ] && shift
if [ -n "$DISPLAY" ]; then mono "$exe" "$@"; else xvfb-run -a mono "$exe" "$@"; fi
