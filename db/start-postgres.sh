#!/usr/bin/env bash
# Starts the PostgreSQL server of the tests and the example, unless it already runs: as the postgres
# user when run as root, on 127.0.0.1, in a folder of its own (printed). Local socket logins are
# trusted; TCP logins need a password. Usage: db/start-postgres.sh [port]   (default 55432)
set -euo pipefail
port=${1:-55432}
dir=/tmp/gardetro-pg-$port
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
if [ ! -f "$dir/PG_VERSION" ]; then
  mkdir -p "$dir"
  if [ "$(id -u)" = 0 ]; then chown postgres "$dir"; fi
  as_pg "$bin/initdb" -D "$dir" -U postgres --auth-local=trust --auth-host=scram-sha-256 -E UTF8 >/dev/null
fi
as_pg "$bin/pg_ctl" -D "$dir" status >/dev/null 2>&1 ||
  as_pg "$bin/pg_ctl" -D "$dir" -l "$dir/log" -w -o "-p $port -k $dir -c listen_addresses=127.0.0.1" start >/dev/null
echo "$dir"
