#!/usr/bin/env bash
# Installs what is missing (Debian's packages), starts the back end (start.sh) and runs every test.
set -e
cd "$(dirname "$0")"
packages="mono-complete mono-fastcgi-server4 nginx-light postgresql"
if ! dpkg -s $packages > /dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
bash start.sh
dotnet test tests/BackEnd.Tests
