#!/usr/bin/env bash
# README's test command: installs what is missing, builds, sets up the stand-ins of stubs/ and runs the tests.
set -eu
cd "$(dirname "$0")/.."
command -v mono >/dev/null && command -v xvfb-run >/dev/null ||
  { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-csharp-shell xvfb xauth fonts-ipafont-gothic; }
dotnet build tests
tmp=$(mktemp -d)
echo '[assembly: System.Reflection.AssemblyFileVersion("79.0")]' > "$tmp/version79.cs"
mcs -out:"$tmp/driver79.exe" stubs/chromedriver.cs "$tmp/version79.cs"
pid=$(MONO_REGISTRY_PATH="$tmp/stub-registry" bash stubs/storage.sh 114.0.5735.199 114.0.5735.90 "$tmp" 8715)
trap 'kill $pid' EXIT
MONO_IOMAP=all LANG=C.UTF-8 MONO_REGISTRY_PATH="$tmp/registry" CHROMEDRIVER_STORAGE_URL=http://127.0.0.1:8715 STUB_DIR="$tmp" \
  xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll
