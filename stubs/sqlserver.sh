#!/usr/bin/env bash
# Starts PostgreSQL and the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:1433, loaded with
# src/Database/schema.sql into an empty database. SQL Server itself cannot be had on this machine.
set -euo pipefail
cd "$(dirname "$0")/.."
pidfile=/tmp/sqlserver-stand-in.pid
log=/tmp/sqlserver-stand-in.log

# Only a pid that is still the stand-in: after a restart the number may belong to another process.
pid=$(cat "$pidfile" 2>/dev/null || true)
if [ -n "$pid" ] && grep -qs SqlServer.dll "/proc/$pid/cmdline"; then
  kill "$pid" 2>/dev/null || true
  while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
fi

command -v pg_ctlcluster >/dev/null || { apt-get update && apt-get install -y postgresql; }
service postgresql start >/dev/null
until pg_isready -q -h 127.0.0.1; do sleep 1; done
(cd /tmp && PGOPTIONS=--client-min-messages=warning runuser -u postgres -- psql -q -c "ALTER USER postgres PASSWORD 'postgres'" \
  -c "DROP DATABASE IF EXISTS backend WITH (FORCE)" -c "CREATE DATABASE backend")

dotnet build stubs/SqlServer -c Release -o stubs/SqlServer/bin/out --nologo -v q
nohup dotnet stubs/SqlServer/bin/out/SqlServer.dll "Host=127.0.0.1;Username=postgres;Password=postgres;Database=backend" \
  src/Database/schema.sql >"$log" 2>&1 &
pid=$!
echo $pid >"$pidfile"

# Its own line, not the port alone: another stand-in may still hold 1433, and then this one stops.
for _ in $(seq 60); do
  if grep -qs "listening on 127.0.0.1:1433" "$log"; then exit 0; fi
  kill -0 "$pid" 2>/dev/null || break
  sleep 1
done
cat "$log"
exit 1
