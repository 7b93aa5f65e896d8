#!/usr/bin/env bash
# Builds the plug-in with its stand-ins, starts stand-in units on serial device nodes, and runs
# with the stand-in serial library preloaded either the tests against them (bash project.sh test)
# or the console host (bash project.sh start).
set -eu
cd "$(dirname "$0")"
case "${1:-}" in
    test|start) ;;
    *) echo "usage: bash project.sh test|start" >&2; exit 2 ;;
esac

if ! command -v mono >/dev/null || ! command -v socat >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel socat
fi

dotnet build Thorlabs.Device.Plugin.slnx
mkdir -p build
gcc -shared -fPIC -o build/serialpreload.so stubs/SerialPreload/serialpreload.c -ldl

units=()
stop_units()
{
    if [ ${#units[@]} -gt 0 ]; then
        kill "${units[@]}" 2>/dev/null || true
        wait "${units[@]}" 2>/dev/null || true
    fi
}
trap stop_units EXIT

# start_unit <device node> <product> <serial> [--fault <word>]... [--slow <ms>]
start_unit()
{
    local log="build/${1##*/}.log"
    rm -f "$log"
    socat "pty,link=$1,raw,echo=0" "EXEC:mono $PWD/stubs/UnitSimulator/bin/Debug/net48/UnitSimulator.exe ${*:2}" 2>"$log" &
    units+=($!)
    for _ in $(seq 300); do
        grep -q ready "$log" 2>/dev/null && return 0
        sleep 0.1
    done
    echo "the stand-in unit at $1 did not start" >&2
    return 1
}

case "${1:-}" in
    test)
        start_unit /dev/ttyUSB0 SPDC810 12345
        start_unit /dev/ttyUSB1 SPDC810N 54321
        start_unit /dev/ttyUSB2 SPDC810 67890 --fault supp --fault level
        start_unit /dev/ttyUSB3 SPDC810 24680 --slow 35
        start_unit /dev/ttyUSB4 SPDC810N 97531 --fault ldstat --fault ontime
        LD_PRELOAD="$PWD/build/serialpreload.so" dotnet test Thorlabs.Device.Plugin.slnx --no-build
        ;;
    start)
        start_unit /dev/ttyUSB0 SPDC810 12345
        start_unit /dev/ttyUSB1 SPDC810N 54321
        LD_PRELOAD="$PWD/build/serialpreload.so" mono example/bin/Debug/net48/ExampleHost.exe
        ;;
esac
