#!/usr/bin/env bash
# Installs what is missing (as root), builds the solution and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
need=""
command -v mono >/dev/null || need="$need mono-complete"
ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1 || need="$need postgresql"
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need
fi
dotnet build MidalinWRS.slnx
bash MidalinWRSDAO/sql/create-db.sh wrstest
export MONO_IOMAP=all
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/MidalinWRS.Tests/bin/Debug/net48/MidalinWRS.Tests.dll -noshadow
