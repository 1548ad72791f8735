#!/usr/bin/env bash
# Builds the pty shim (stubs/ptyshim.c) and runs all tests under Mono and Xvfb.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$root/tests/bin"
gcc -shared -fPIC -o "$root/tests/bin/ptyshim.so" "$root/stubs/ptyshim.c" -ldl
LD_PRELOAD="$root/tests/bin/ptyshim.so" xvfb-run -a dotnet test "$root/tests/GarveLix.Tests"
