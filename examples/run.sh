#!/usr/bin/env bash
# Builds, makes jnEnergy.db beside the example where it isn't there yet, starts the gateway and
# platform stand-ins, runs the example once, and stops the stand-ins.
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build EnergyCollector.slnx -v q -nologo
out=examples/bin/Debug/net48
[ -f $out/jnEnergy.db ] || cat $out/jnEnergy.sql $out/example.sql | sqlite3 $out/jnEnergy.db
mono stubs/OpcGateway/bin/Debug/net48/OpcGateway.exe examples/values.txt &
gateway=$!
mono stubs/Platform/bin/Debug/net48/Platform.exe 9000 B0EC5626CAEE373768A3785CC719DA5BB76B6484 &
platform=$!
trap 'kill $gateway $platform' EXIT
sleep 2
mono $out/Example.exe
