#!/usr/bin/env bash
# Start script: builds the program, prepares the run folder run/ (the stand-in for the Windows
# drive: a seed UPSCfg.json whose paths point at run/AppData/, and a file literally named
# 'C:\SmartUPS\AppData\UPSCfg.json' linked to it), builds the pty shim, starts the UPS stand-in
# on a pseudo-terminal and runs the program under Mono (under xvfb-run when there is no display).
# The stand-in's readings are run/ups-readings.txt: edit it while the program runs.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/run
mkdir -p "$run/AppData"
dotnet build "$root/src/GarveLix.csproj" -o "$run/bin" -v q -nologo
gcc -shared -fPIC -o "$run/ptyshim.so" "$root/stubs/ptyshim.c" -ldl
[ -f "$run/AppData/UPSCfg.json" ] || cp "$root/stubs/UPSCfg.json" "$run/AppData/UPSCfg.json"
[ -f "$run/ups-readings.txt" ] || cp "$root/stubs/ups-readings.txt" "$run/ups-readings.txt"
ln -sf AppData/UPSCfg.json "$run/C:\\SmartUPS\\AppData\\UPSCfg.json"
rm -f "$run/ups.log"
python3 -u "$root/stubs/ups_standin.py" "$run/ups-readings.txt" "${UPS_NODE:-1}" "$run/ttyUPS" > "$run/ups.log" &
ups=$!
trap 'kill $ups 2>/dev/null' EXIT
until [ -s "$run/ups.log" ]; do sleep 0.1; done
echo "UPS stand-in on $(head -n 1 "$run/ups.log"), linked as $run/ttyUPS: type that path into the Port box of"
echo "the Status page, then click the connect button. To stop and restart the stand-in:"
echo "  kill $ups; python3 -u stubs/ups_standin.py run/ups-readings.txt 1 run/ttyUPS >> run/ups.log &"
echo "Stand-in log: $run/ups.log; readings: $run/ups-readings.txt"
cd "$run"
if [ -n "${DISPLAY:-}" ]; then x=(); else x=(xvfb-run -a); fi
LD_PRELOAD="$run/ptyshim.so" "${x[@]}" mono bin/GarveLix.exe
