#!/usr/bin/env bash
# Starts the data-server stand-in, then the program (bin/EldeLio.exe) under Mono, on $DISPLAY or under Xvfb.
# Build first with ./build-and-test.sh (or dotnet build Main.slnx -c Release).
cd "$(dirname "$0")/bin" || exit 1
export MONO_IOMAP=all
port=${DATA_SERVER_PORT:-7500}
mono DataServer.exe --port "$port" &
server=$!
mono DalneViaServer.exe --port 5090 &
services=$!
mono MibeVioServer.exe --port 5095 &
mibevio=$!
trap 'kill $server $services $mibevio 2>/dev/null' EXIT
sleep 1
if [ -n "$DISPLAY" ]; then
  mono EldeLio.exe "$@"
else
  xvfb-run -a -s "-screen 0 1600x1000x24" mono EldeLio.exe "$@"
fi
