#!/usr/bin/env bash
# Builds the solution, starts the stand-in servers of stubs/ on 127.0.0.1:8731 with a copy of
# tests/data and a random installer for the update service, and runs the tests under Mono with a
# fresh home folder (settings, registry, signatures).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SignatureDeploymentTool.sln -c Release -nologo -v quiet

work=$(mktemp -d)
cp -r tests/data "$work/data"
head -c 300000 /dev/urandom > "$work/data/updates/SignatureDeploymentTool.msi"
mono stubs/StandInServers/bin/Release/net48/StandInServers.exe 8731 "$work/data" &
server=$!
trap 'kill $server 2>/dev/null || true; rm -rf "$work"' EXIT
for _ in $(seq 50); do
  (echo > /dev/tcp/127.0.0.1/8731) 2>/dev/null && break
  sleep 0.2
done

packages=${NUGET_PACKAGES:-$HOME/.nuget/packages}
HOME="$work/home" XDG_CONFIG_HOME="$work/home/.config" STUB_DATA="$work/data" \
  mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Release/net48/Tests.dll
