#!/usr/bin/env bash
# Stand-in for Chrome and for the ChromeDriver storage server, which these machines lack.
# Usage: bash stubs/storage.sh CHROME_VERSION DRIVER_VERSION FOLDER [PORT]
# Builds FOLDER/chrome/chrome.exe (stubs/chromedriver.cs with CHROME_VERSION as its file version) and registers it
# as "Google Chrome" in Mono's registry (MONO_REGISTRY_PATH); fills FOLDER/storage with
# LATEST_RELEASE_<major.minor.build> and <DRIVER_VERSION>/chromedriver_win32.zip; serves that folder on
# 127.0.0.1:PORT (8714 if not given) for CHROMEDRIVER_STORAGE_URL, and prints the server's PID.
set -eu
chrome=$1 driver=$2 port=${4:-8714}
dir=$(mkdir -p "$3" && cd "$3" && pwd)
src=$(cd "$(dirname "$0")" && pwd)/chromedriver.cs

build() { # build VERSION EXE
  echo "[assembly: System.Reflection.AssemblyFileVersion(\"$1\")]" > "$dir/version.cs"
  mcs -out:"$2" "$src" "$dir/version.cs" >&2
}

mkdir -p "$dir/chrome" "$dir/storage/$driver"
build "$chrome" "$dir/chrome/chrome.exe"
CHROME_EXE="$dir/chrome/chrome.exe" csharp -e '
  var exe = Environment.GetEnvironmentVariable("CHROME_EXE");
  var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Clients\StartMenuInternet\Google Chrome");
  key.SetValue(null, "Google Chrome");
  key.CreateSubKey(@"shell\open\command").SetValue(null, "\"" + exe + "\"");
  key.CreateSubKey("DefaultIcon").SetValue(null, exe + ",0");'

printf %s "$driver" > "$dir/storage/LATEST_RELEASE_${chrome%.*}"
build "$driver" "$dir/storage/$driver/chromedriver.exe"
cd "$dir/storage/$driver"
rm -f chromedriver_win32.zip
python3 -m zipfile -c chromedriver_win32.zip chromedriver.exe
rm chromedriver.exe

python3 -m http.server "$port" --bind 127.0.0.1 --directory "$dir/storage" > "$dir/server.log" 2>&1 &
for i in $(seq 50); do
  python3 -c "import urllib.request; urllib.request.urlopen('http://127.0.0.1:$port/')" 2>/dev/null && break
  sleep 0.2
done
echo $!
