#!/usr/bin/env bash
# Starts the ECHO analyser client against this machine's stand-ins for the device: its SSH side
# (stubs/device-ssh.sh) and its data server (stubs/EchoDevice, left running in the background).
# Installs the Debian packages it needs where missing. Runs as root, with DISPLAY set.
set -e
cd "$(dirname "$0")"
packages="mono-devel libmono-system-windows-forms4.0-cil libgdiplus openssh-server"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi
bash stubs/device-ssh.sh
dotnet build src/ECHO.csproj -nologo -v q
dotnet build stubs/EchoDevice/EchoDevice.csproj -nologo -v q
if ! (exec 3<>/dev/tcp/127.0.0.1/8080) 2>/dev/null; then
    mono stubs/EchoDevice/bin/Debug/net48/EchoDevice.exe src/firmware >/tmp/echo-device.log 2>&1 &
    sleep 1
fi
cd src/bin/Debug/net48
MONO_IOMAP=all exec mono ECHO.exe
