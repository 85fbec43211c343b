#!/usr/bin/env bash
# README's start command: installs what is missing, builds, sets up the stand-ins of stubs/ (Chrome and the
# ChromeDriver storage) and starts the program in run/, its working folder; stops the storage server afterwards.
# Usage: bash start.sh [CHROME_VERSION [DRIVER_VERSION]]   (both 114.0.5735.90 if not given)
set -eu
cd "$(dirname "$0")"
command -v mono >/dev/null && command -v xvfb-run >/dev/null ||
  { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-csharp-shell xvfb xauth fonts-ipafont-gothic; }
dotnet build src
mkdir -p run
export MONO_IOMAP=all LANG=C.UTF-8 MONO_REGISTRY_PATH="$PWD/run/registry" CHROMEDRIVER_STORAGE_URL=http://127.0.0.1:8714
pid=$(bash stubs/storage.sh "${1:-114.0.5735.90}" "${2:-114.0.5735.90}" run/stubs 8714)
trap 'kill $pid' EXIT
cd run
if [ -n "${DISPLAY:-}" ]; then
  mono ../src/bin/Debug/net48/Excel暗記システム.exe
else
  xvfb-run -a mono ../src/bin/Debug/net48/Excel暗記システム.exe
fi
