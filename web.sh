#!/usr/bin/env bash
# Starts or stops the request listener web service on http://127.0.0.1:8085/: Mono's
# fastcgi-mono-server4 serving Midalin/bin/site, behind nginx. Installs both when missing.
# Run as root.
set -euo pipefail
cd "$(dirname "$0")"
run=$PWD/Midalin/bin/run
site=$PWD/Midalin/bin/site
case "${1:-}" in
  start)
    if ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null; then
      apt-get update -qq
      DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-fastcgi-server4 nginx-light
    fi
    dotnet build MidalinWRS.slnx
    mkdir -p "$run"
    sed -e "s#@RUN@#$run#g" -e "s#@SITE@#$site#g" Midalin/hosting/nginx.conf > "$run/nginx.conf"
    MONO_IOMAP=all setsid fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9085 \
      </dev/null >"$run/fastcgi.log" 2>&1 &
    echo $! > "$run/fastcgi.pid"
    nginx -c "$run/nginx.conf"
    ;;
  stop)
    nginx -c "$run/nginx.conf" -s stop || true
    kill "$(cat "$run/fastcgi.pid")" || true
    ;;
  *)
    echo "usage: bash web.sh start|stop" >&2
    exit 2
    ;;
esac
