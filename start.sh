#!/usr/bin/env bash
# Starts PostgreSQL if needed, loads db/ and the example rows into a fresh database, starts the SQL
# Server stand-in and runs the example against it.
set -euo pipefail
cd "$(dirname "$0")"
pgport=55432 port=14330 db=gardetro_example user=gardetro password=gardetro-example
dir=$(bash db/start-postgres.sh $pgport)
sql() { PGOPTIONS='-c client_min_messages=warning' psql -h "$dir" -p $pgport -v ON_ERROR_STOP=1 -q "$@"; }
sql -U postgres -c "DROP DATABASE IF EXISTS $db WITH (FORCE)"
sql -U postgres -c "DO \$\$ BEGIN CREATE ROLE $user LOGIN; EXCEPTION WHEN duplicate_object THEN NULL; END \$\$"
sql -U postgres -c "ALTER ROLE $user PASSWORD '$password'" -c "CREATE DATABASE $db OWNER $user"
sql -U $user -d $db -f db/schema.sql -f example/rows.sql
dotnet build -v q stubs/SqlServer >/dev/null && dotnet build -v q example >/dev/null
dotnet run --no-build --project stubs/SqlServer -- $port 127.0.0.1 $pgport &
server=$!
trap 'kill $server' EXIT
for _ in $(seq 50); do (: </dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
dotnet run --no-build --project example -- "127.0.0.1,$port" $db $user $password 0b6f5a52-7d1e-4c36-9a43-2f8e1c5d9b70
