#!/bin/sh
# Builds the program, puts the detector stand-in (stubs/DetectorStandIn) behind /dev/ttyUSB0 and
# starts the program against it. The first argument picks the stand-in's register table, by
# default the flame detector stubs/DetectorStandIn/f100.txt.
set -e
cd "$(dirname "$0")"
table=${1:-stubs/DetectorStandIn/f100.txt}
dotnet build UserHost.slnx -v quiet -nologo
gcc -shared -fPIC -O2 -o stubs/ptyshim/libptyshim.so stubs/ptyshim/ptyshim.c -ldl
socat pty,raw,echo=0,link=/dev/ttyUSB0 EXEC:"mono stubs/DetectorStandIn/bin/Debug/net48/DetectorStandIn.exe $table" &
standin=$!
trap 'kill $standin 2>/dev/null' EXIT
sleep 1
LD_PRELOAD=$PWD/stubs/ptyshim/libptyshim.so mono 002_UserHost/bin/Debug/net48/UserHost.exe
