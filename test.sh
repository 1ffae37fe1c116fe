#!/usr/bin/env bash
# Installs what the build and the tests need (Debian packages), builds the solution and runs the
# tests under Mono and Xvfb. Results: tests/TestResults/results.trx
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
packages="mono-devel xvfb xauth x11-utils libsqlite3-0 vsftpd gcc libc6-dev"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update -qq
  apt-get install -y -qq --no-install-recommends $packages >/dev/null
fi
dotnet build ObmeLix.slnx -nologo -v q
export MONO_IOMAP=all
rm -rf tests/TestResults
mkdir -p tests/TestResults
# The add-in's Windows Forms controls need an X display under Mono: an Xvfb of its own on the first
# free number that a client can open, with no access control (it listens on no TCP port).
xvfb=
for number in $(seq 90 120); do
  [ -e /tmp/.X$number-lock ] && continue
  Xvfb :$number -ac -nolisten tcp -screen 0 1280x1024x24 >tests/TestResults/xvfb.log 2>&1 &
  xvfb=$!
  for try in $(seq 50); do
    if DISPLAY=:$number xdpyinfo >/dev/null 2>&1; then break 2; fi
    kill -0 $xvfb 2>/dev/null || break
    sleep 0.2
  done
  kill $xvfb 2>/dev/null || true
  wait $xvfb 2>/dev/null || true
  xvfb=
done
if [ -z "$xvfb" ]; then
  cat tests/TestResults/xvfb.log
  echo "no X display could be opened" >&2
  exit 1
fi
trap 'kill $xvfb 2>/dev/null || true' EXIT
export DISPLAY=:$number
dotnet test tests/Tests.csproj --no-build -nologo --logger "trx;LogFileName=results.trx" --results-directory tests/TestResults
