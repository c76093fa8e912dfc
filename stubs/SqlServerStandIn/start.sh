#!/usr/bin/env bash
# Starts the SQL Server stand-in (see Program.cs) in the background: installs and starts Debian's
# PostgreSQL when needed, gives its postgres account the password the stand-in uses, builds the
# stand-in and waits until it listens. Usage: bash stubs/SqlServerStandIn/start.sh [PORT] (default 1433).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
port="${1:-1433}"
log="${TMPDIR:-/tmp}/sqlserver-standin.log"
if ! command -v pg_ctlcluster >/dev/null 2>&1; then
  # the cluster takes its encoding from the locale: UTF-8, as the stand-in sends text
  apt-get update -q && LANG=C.UTF-8 DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql >/dev/null
fi
ver="$(ls /usr/lib/postgresql | sort -n | tail -1)"
pg_ctlcluster "$ver" main start >/dev/null 2>&1 || true
for i in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\"" </dev/null
if (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null; then echo "port $port already answers"; exit 0; fi
dotnet build "$here/SqlServerStandIn.csproj" -nologo -v q >"$log" 2>&1 || { cat "$log" >&2; exit 1; }
nohup dotnet "$here/bin/Debug/SqlServerStandIn.dll" --port "$port" >"$log" 2>&1 </dev/null &
for i in $(seq 60); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && { echo "SQL Server stand-in on 127.0.0.1,$port"; exit 0; }; sleep 1; done
echo "SQL Server stand-in did not start; see $log" >&2; exit 1
