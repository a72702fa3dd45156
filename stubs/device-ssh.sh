#!/usr/bin/env bash
# Stand-in for the ECHO device's SSH side, a host we do not have: Debian's OpenSSH server on this
# machine, listening on 127.0.0.1 port 22 only, with the device's user pi, the password that
# src/Flash.cs passes and the /home/pi/lib folder that Flash uploads into. hsda.local is pointed at
# this machine. Runs as root.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
if [ ! -x /usr/sbin/sshd ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq openssh-server >/dev/null
fi
password=$(sed -n 's/.*char\[\] ch1 = "\(.*\)"\.ToCharArray();.*/\1/p' "$root/src/Flash.cs")
id pi >/dev/null 2>&1 || useradd -m -s /bin/bash pi
echo "pi:$password" | chpasswd
install -d -o pi -g pi /home/pi/lib
grep -q "hsda.local" /etc/hosts || echo "127.0.0.1 hsda.local" >> /etc/hosts
ssh-keygen -A >/dev/null
mkdir -p /run/sshd
pgrep -x sshd >/dev/null || /usr/sbin/sshd -o ListenAddress=127.0.0.1 -o Port=22 -o PasswordAuthentication=yes
