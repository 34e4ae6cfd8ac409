#!/usr/bin/env bash
# Starts the SQL Server stand-in (stubs/SqlServer), the private PostgreSQL 15 cluster it works in (which also hosts the
# PostgreSQL and ODBC source databases the tests make) and a private MariaDB for MySQL sources; waits until all accept
# connections. Idempotent: what already runs is left running. `start.sh stop` stops them.
# `start.sh sql DB FILE` (after a start) runs a T-SQL script through the stand-in's translation into database DB, e.g.
# the metadata schema: stubs/start.sh sql etl_metadata src/EvveRo/Schema/metadata.sql
# Environment: EVVERO_STATE (state folder, default /tmp/evvero-state), SQLSTANDIN_PORT (1433), SQLSTANDIN_USER (sa),
# SQLSTANDIN_PASSWORD (StandIn#2026), SQLSTANDIN_PGPORT (5433), SQLSTANDIN_LOG (optional trace file), MARIADB_PORT (3307),
# MARIADB_USER (evvero), MARIADB_PASSWORD (Source#2026): the MariaDB account, allowed everything from 127.0.0.1;
# EVVERO_ODATA_PORT (8099), EVVERO_ODATA_DIR ($EVVERO_STATE/odata: one <EntitySet>.csv each), EVVERO_ODATA_USER (evvero),
# EVVERO_ODATA_PASSWORD (Source#2026): the OData stand-in (stubs/OData) and its Basic login.
# As root it also installs the SchTasks.exe stand-in (stubs/SchTasks), which records tasks in $EVVERO_STATE/schtasks.
set -euo pipefail
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
STATE="${EVVERO_STATE:-/tmp/evvero-state}"
PGBIN=/usr/lib/postgresql/15/bin
PGPORT="${SQLSTANDIN_PGPORT:-5433}"
PORT="${SQLSTANDIN_PORT:-1433}"
PGDATA="$STATE/pg15"
OUT="$STATE/sqlstandin"
MYPORT="${MARIADB_PORT:-3307}"
MYDATA="$STATE/mariadb"
MYSOCK="$MYDATA/mariadb.sock"
MYUSER="$(id -un)"; [ "$(id -u)" = 0 ] && MYUSER=mysql
export SQLSTANDIN_PGPORT="$PGPORT" SQLSTANDIN_PGHOST=/tmp SQLSTANDIN_PORT="$PORT"
mkdir -p "$STATE"
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if [ "${1:-}" = stop ]; then
  [ -f "$STATE/sqlstandin.pid" ] && kill "$(cat "$STATE/sqlstandin.pid")" 2>/dev/null || true
  rm -f "$STATE/sqlstandin.pid"
  [ -d "$PGDATA" ] && as_pg "$PGBIN/pg_ctl" -D "$PGDATA" -m fast stop >/dev/null 2>&1 || true
  [ -f "$MYDATA/mariadb.pid" ] && kill "$(cat "$MYDATA/mariadb.pid")" 2>/dev/null || true
  [ -f "$STATE/odata.pid" ] && kill "$(cat "$STATE/odata.pid")" 2>/dev/null || true
  exit 0
fi

# PostgreSQL
if [ ! -f "$PGDATA/PG_VERSION" ]; then
  mkdir -p "$PGDATA"; [ "$(id -u)" = 0 ] && chown postgres:postgres "$PGDATA"
  as_pg "$PGBIN/initdb" -D "$PGDATA" -U postgres -A trust -E UTF8 --no-locale >"$STATE/initdb.log" 2>&1
fi
[ "$(id -u)" = 0 ] && chown -R postgres:postgres "$PGDATA"
if ! as_pg "$PGBIN/pg_ctl" -D "$PGDATA" status >/dev/null 2>&1; then
  as_pg "$PGBIN/pg_ctl" -D "$PGDATA" -w -t 60 -l "$PGDATA/server.log" \
    -o "-p $PGPORT -k /tmp -c listen_addresses='' -c max_connections=200 -c fsync=off" start >/dev/null
fi
for _ in $(seq 60); do as_pg "$PGBIN/pg_isready" -q -h /tmp -p "$PGPORT" && break; sleep 0.5; done

# ODBC sources: system DSN EvveRoODBC<pg port> (PostgreSQL Unicode driver) on database evvero_odbc of the cluster, in
# odbc.ini and in Mono's registry, where the program lists DSNs (HKLM\Software\ODBC\ODBC.INI\ODBC Data Sources)
ODBCDSN="EvveRoODBC$PGPORT"
as_pg "$PGBIN/psql" -h /tmp -p "$PGPORT" -U postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'evvero_odbc'" | grep -q 1 ||
  as_pg "$PGBIN/psql" -q -h /tmp -p "$PGPORT" -U postgres -c "CREATE DATABASE evvero_odbc"
printf '[%s]\nDriver=PostgreSQL Unicode\nServername=/tmp\nPort=%s\nDatabase=evvero_odbc\nUserName=postgres\n' "$ODBCDSN" "$PGPORT" >"$STATE/odbc-dsn.ini"
odbcinst -i -s "$([ "$(id -u)" = 0 ] && echo -l || echo -h)" -f "$STATE/odbc-dsn.ini" >/dev/null
csharp -e "Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"Software\ODBC\ODBC.INI\ODBC Data Sources\").SetValue(\"$ODBCDSN\", \"PostgreSQL Unicode\");"

# MariaDB (MySQL sources): own data folder (with its socket), TCP on 127.0.0.1:$MYPORT
if [ ! -d "$MYDATA/mysql" ]; then
  mkdir -p "$MYDATA"; [ "$(id -u)" = 0 ] && chown mysql:mysql "$MYDATA"
  mariadb-install-db --no-defaults --datadir="$MYDATA" --user="$MYUSER" --auth-root-authentication-method=normal \
    --skip-test-db >"$STATE/mariadb-install.log" 2>&1
fi
if ! listening "$MYPORT"; then
  [ "$(id -u)" = 0 ] && chown -R mysql:mysql "$MYDATA"
  nohup mariadbd --no-defaults --datadir="$MYDATA" --port="$MYPORT" --bind-address=127.0.0.1 --socket="$MYSOCK" \
    --pid-file="$MYDATA/mariadb.pid" --user="$MYUSER" --skip-name-resolve >"$STATE/mariadb.log" 2>&1 &
  for _ in $(seq 60); do listening "$MYPORT" && break; sleep 0.5; done
  listening "$MYPORT" || { echo "MariaDB did not start; see $STATE/mariadb.log" >&2; exit 1; }
  mariadb --no-defaults -S "$MYSOCK" -u root -e "CREATE USER IF NOT EXISTS '${MARIADB_USER:-evvero}'@'127.0.0.1' IDENTIFIED BY '${MARIADB_PASSWORD:-Source#2026}';
    GRANT ALL ON *.* TO '${MARIADB_USER:-evvero}'@'127.0.0.1' WITH GRANT OPTION;"
fi

# The stand-in (built on first use or when its sources changed)
if ! listening "$PORT"; then
  if [ ! -f "$OUT/SqlServerStandIn.dll" ] || [ -n "$(find "$HERE/SqlServer" -newer "$OUT/SqlServerStandIn.dll" \( -name '*.cs' -o -name '*.sql' -o -name '*.csproj' \) -not -path '*/obj/*' -not -path '*/bin/*' | head -1)" ]; then
    dotnet build "$HERE/SqlServer/SqlServer.csproj" -c Release -o "$OUT" >"$STATE/sqlstandin-build.log" 2>&1 || { cat "$STATE/sqlstandin-build.log"; exit 1; }
  fi
  nohup dotnet "$OUT/SqlServerStandIn.dll" >>"$STATE/sqlstandin.log" 2>&1 &
  echo $! >"$STATE/sqlstandin.pid"
  for _ in $(seq 120); do listening "$PORT" && break; sleep 0.5; done
  listening "$PORT" || { echo "SQL Server stand-in did not start; see $STATE/sqlstandin.log" >&2; exit 1; }
fi
# The OData stand-in (OData sources)
ODPORT="${EVVERO_ODATA_PORT:-8099}"
if ! listening "$ODPORT"; then
  dotnet build "$HERE/OData/OData.csproj" -c Release -o "$STATE/odata-bin" >"$STATE/odata-build.log" 2>&1 || { cat "$STATE/odata-build.log"; exit 1; }
  mkdir -p "${EVVERO_ODATA_DIR:-$STATE/odata}"
  nohup dotnet "$STATE/odata-bin/EvveRo.ODataStandIn.dll" --port "$ODPORT" --data "${EVVERO_ODATA_DIR:-$STATE/odata}" \
    --user "${EVVERO_ODATA_USER:-evvero}" --password "${EVVERO_ODATA_PASSWORD:-Source#2026}" >"$STATE/odata.log" 2>&1 &
  echo $! >"$STATE/odata.pid"
  for _ in $(seq 60); do listening "$ODPORT" && break; sleep 0.5; done
fi
# The SchTasks.exe stand-in (stubs/SchTasks). The program starts "<System folder>\SchTasks.exe" and Mono's System folder
# is "": shell-executed (/Create, /Delete) that is /SchTasks.exe; started with its output read (/Query), Mono looks the
# name "\SchTasks.exe" up in PATH, then turns its backslash: /usr/local/bin/\SchTasks.exe, then /usr/local/bin//SchTasks.exe.
if [ "$(id -u)" = 0 ]; then
  install -m 755 "$HERE/SchTasks/schtasks.sh" /usr/local/bin/SchTasks.exe
  ln -sf SchTasks.exe '/usr/local/bin/\SchTasks.exe'
  ln -sf /usr/local/bin/SchTasks.exe /SchTasks.exe
else
  echo "SchTasks.exe stand-in not installed (it goes in / and /usr/local/bin: run start.sh as root)" >&2
fi
echo "SQL Server stand-in on 127.0.0.1:$PORT (PostgreSQL on port $PGPORT), MariaDB on 127.0.0.1:$MYPORT, ODBC DSN $ODBCDSN, OData on http://127.0.0.1:$ODPORT/"
if [ "${1:-}" = sql ]; then exec dotnet "$OUT/SqlServerStandIn.dll" --run "$2" "$3"; fi
