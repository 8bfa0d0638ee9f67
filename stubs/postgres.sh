#!/usr/bin/env bash
# Stand-in for the program's SQL Server: installs PostgreSQL (apt-get) where it is missing, starts a private server
# on loopback (trust auth, temporary folder), creates the database, loads stubs/tsql-compat.sql and
# src/Database/DaldeNia.sql, exports DALDENIA_CONNECTION, runs the command given, then stops the server.
# Usage: stubs/postgres.sh COMMAND [ARGS...]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
data=$(mktemp -d /tmp/daldenia-pg.XXXXXX)
chown postgres "$data"
port=$((20000 + RANDOM % 20000))
runuser -u postgres -- "$bin/initdb" -D "$data/db" -A trust -U postgres >/dev/null
runuser -u postgres -- "$bin/pg_ctl" -D "$data/db" -l "$data/log" -w -o "-h 127.0.0.1 -p $port -k $data" start >/dev/null
trap 'runuser -u postgres -- "$bin/pg_ctl" -D "$data/db" -m fast stop >/dev/null; rm -rf "$data"' EXIT
sql() { "$bin/psql" -h 127.0.0.1 -p "$port" -U postgres -v ON_ERROR_STOP=1 -q "$@"; }
sql -d postgres -c "CREATE DATABASE daldenia"
sql -d daldenia -f "$here/tsql-compat.sql" -f "$here/../src/Database/DaldeNia.sql"
export DALDENIA_CONNECTION="Host=127.0.0.1;Port=$port;Database=daldenia;Username=postgres;Search Path=dbo,public"
"$@"
