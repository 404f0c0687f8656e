#!/usr/bin/env bash
# Starts PostgreSQL, makes sure the role "episerver" exists, and creates or updates a database
# with every schema file of the stand-ins and modules: bash tools/db.sh [database] (default episerver).
set -euo pipefail
cd "$(dirname "$0")/.."
db="${1:-episerver}"
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
as_postgres() { su postgres -c "$*"; }
until as_postgres "psql -qAtc 'SELECT 1'" >/dev/null 2>&1; do sleep 1; done
as_postgres "psql -qAtc \"SELECT 1 FROM pg_roles WHERE rolname = 'episerver'\"" | grep -q 1 ||
  as_postgres "psql -qc \"CREATE ROLE episerver LOGIN CREATEDB PASSWORD 'episerver'\""
as_postgres "psql -qAtc \"SELECT 1 FROM pg_database WHERE datname = '$db'\"" | grep -q 1 ||
  as_postgres "createdb -O episerver $db"
export PGOPTIONS="-c client_min_messages=warning"
for f in $(tools/schema-files.sh); do
  PGPASSWORD=episerver psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U episerver -d "$db" -f "$f" >/dev/null
done
