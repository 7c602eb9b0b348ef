#!/usr/bin/env bash
# Starts the local PostgreSQL, makes the user wrs (password wrs) and the database named by $1 (new,
# empty) with the schema. Run as root.
set -euo pipefail
db=$1
pg_ctlcluster 15 main start 2>/dev/null || true
as_pg() { su postgres -c "$1"; }
as_pg "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname='wrs'\"" | grep -q 1 \
  || as_pg "psql -qc \"CREATE ROLE wrs LOGIN PASSWORD 'wrs'\""
as_pg "dropdb --if-exists $db"
as_pg "createdb -O wrs $db"
PGPASSWORD=wrs psql -q -h 127.0.0.1 -U wrs -d "$db" -f "$(dirname "$0")/schema.sql"
