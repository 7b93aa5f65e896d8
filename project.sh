#!/usr/bin/env bash
# Builds the plug-in with its stand-ins and runs the tests: bash project.sh test
set -eu
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel
fi

case "${1:-}" in
    test)
        dotnet test Thorlabs.Device.Plugin.slnx
        ;;
    *)
        echo "usage: bash project.sh test" >&2
        exit 2
        ;;
esac
