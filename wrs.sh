#!/usr/bin/env bash
# Starts or stops the WRS service: MidalinWRSService.exe under Mono's mono-service, with the root
# folder WRSRoot/ and the PostgreSQL database wrs (made with the sample report when missing).
# Mono names every process it runs after its own binary, so mono-service runs here from a copy of
# that binary named MidalinWRSService: the process name that WRSServiceProcessName gives.
# Its log goes to MidalinWRSService/bin/Debug/net48/MidalinWRSService.log. Run as root.
set -euo pipefail
cd "$(dirname "$0")"
bin=MidalinWRSService/bin/Debug/net48
lock=$PWD/WRSRoot/MidalinWRSService.lock
case "${1:-}" in
  start)
    dotnet build MidalinWRS.slnx
    pg_ctlcluster 15 main start 2>/dev/null || true
    if ! su postgres -c "psql -lqt" | cut -d'|' -f1 | grep -qw wrs; then
      bash MidalinWRSDAO/sql/create-db.sh wrs
      PGPASSWORD=wrs psql -q -h 127.0.0.1 -U wrs -d wrs -f MidalinWRSDAO/sql/sample.sql
    fi
    # A WRS that ended without a stop (for a restart) leaves its lock behind; mono-service would
    # then refuse to start.
    if [ -f "$lock" ] && ! kill -0 "$(cat "$lock")" 2>/dev/null; then rm -f "$lock"; fi
    cp "$(readlink -f "$(command -v mono)")" "$bin/MidalinWRSService"
    MONO_IOMAP=all setsid "$bin/MidalinWRSService" /usr/lib/mono/4.5/mono-service.exe \
      -l:"$lock" -d:"$bin" -m:MidalinWRSService MidalinWRSService.exe </dev/null >/dev/null 2>&1 &
    ;;
  stop)
    pid=$(cat "$lock")
    kill "$pid"
    while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
    ;;
  *)
    echo "usage: bash wrs.sh start|stop" >&2
    exit 2
    ;;
esac
