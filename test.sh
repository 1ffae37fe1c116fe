#!/usr/bin/env bash
# Installs what the build and the tests need (Debian packages), builds the solution and runs the
# tests under Mono and Xvfb. Results: tests/TestResults/results.trx
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
packages="mono-devel xvfb xauth libsqlite3-0 vsftpd gcc libc6-dev"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update -qq
  apt-get install -y -qq --no-install-recommends $packages >/dev/null
fi
dotnet build ObmeLix.slnx -nologo -v q
export MONO_IOMAP=all
rm -rf tests/TestResults
xvfb-run -a dotnet test tests/Tests.csproj --no-build -nologo --logger "trx;LogFileName=results.trx" --results-directory tests/TestResults
