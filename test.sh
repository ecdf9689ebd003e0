#!/bin/bash
# Builds the solution and the pty ioctl shim, then runs every test under Mono: with the shim
# preloaded (Mono's SerialPort on the reader stand-in's pseudo-terminal) and an X display (Xvfb)
# for the WinForms timer.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p stubs/ReaderStub/bin
gcc -shared -fPIC -o stubs/ReaderStub/bin/libptyioctl.so stubs/ReaderStub/ptyioctl.c -ldl
dotnet build EnterpriseLibs.sln -nologo -v q
LD_PRELOAD="$PWD/stubs/ReaderStub/bin/libptyioctl.so" xvfb-run -a dotnet test EnterpriseLibs.sln --no-build -nologo
