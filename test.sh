#!/usr/bin/env bash
# Installs what the build and the tests need (Debian packages), builds the solution and runs the
# tests under Mono and Xvfb. Results: tests/TestResults/results.trx
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || [ ! -x /usr/sbin/vsftpd ] || [ ! -e /usr/lib/mono/4.5/netstandard.dll ]; then
  apt-get update -qq
  apt-get install -y -qq --no-install-recommends mono-devel xvfb xauth libsqlite3-0 vsftpd >/dev/null
fi
dotnet build ObmeLix.slnx -nologo -v q
export MONO_IOMAP=all
rm -rf tests/TestResults
xvfb-run -a dotnet test tests/Tests.csproj --no-build -nologo --logger "trx;LogFileName=results.trx" --results-directory tests/TestResults
