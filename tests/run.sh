#!/usr/bin/env bash
# Builds the client and runs its tests: installs the Debian packages they need where missing, sets
# up the device's SSH stand-in (stubs/device-ssh.sh) and, without a DISPLAY, starts an Xvfb screen.
# The tests start the device stand-in (stubs/EchoDevice) themselves. Runs as root.
set -e
cd "$(dirname "$0")/.."
packages="mono-devel libmono-system-windows-forms4.0-cil libgdiplus xvfb openssh-server"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi
bash stubs/device-ssh.sh
if [ -z "$DISPLAY" ]; then
    Xvfb :91 -screen 0 1600x1000x24 >/dev/null 2>&1 &
    export DISPLAY=:91
    sleep 2
fi
MONO_IOMAP=all dotnet test tests/ECHO.Tests.csproj
