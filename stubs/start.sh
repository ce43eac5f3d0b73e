#!/usr/bin/env bash
# Starts what Batch_EOD needs here, all on 127.0.0.1: a PostgreSQL cluster of its own behind the
# SQL Server stand-in (stubs/SqlClient) with src/Schema.sql loaded, the X3 stand-in (stubs/X3) and
# the mail stand-in (stubs/Smtp). Then writes the settings that point the program at them to
# $EOD_RUN/env.sh (default /tmp/batch-eod/env.sh), for a shell to source. Running it again reuses
# the running cluster and restarts the stand-ins.
set -euo pipefail
stubs=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$stubs")
run=${EOD_RUN:-/tmp/batch-eod}
pg_port=${EOD_PG_PORT:-55432}
x3_port=${EOD_X3_PORT:-58124}
smtp_port=${EOD_SMTP_PORT:-58025}
mkdir -p "$run"

wait_port() {
  for _ in $(seq 1 60); do
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    sleep 1
  done
  echo "nothing answers on 127.0.0.1:$1" >&2
  return 1
}

# PostgreSQL: its own data folder and port, run as the postgres user.
if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
fi
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
pg=$run/pg
install -d -o postgres -g postgres "$pg"
if [ ! -s "$pg/data/PG_VERSION" ]; then
  runuser -u postgres -- "$bin/initdb" -D "$pg/data" -U postgres --auth-local=trust --auth-host=scram-sha-256 >/dev/null
fi
if ! runuser -u postgres -- "$bin/pg_ctl" -D "$pg/data" status >/dev/null 2>&1; then
  runuser -u postgres -- "$bin/pg_ctl" -D "$pg/data" -l "$pg/server.log" -w \
    -o "-p $pg_port -k $pg -c listen_addresses=127.0.0.1" start >/dev/null
fi
psql_admin() { runuser -u postgres -- "$bin/psql" -h "$pg" -p "$pg_port" -U postgres -v ON_ERROR_STOP=1 -qtA "$@"; }
if [ -z "$(psql_admin -c "select 1 from pg_database where datname = 'eod'")" ]; then
  psql_admin -c "create role eod login password 'eod'" -c "create database eod owner eod" \
    -c "alter database eod set search_path = dbo, public"
  PGPASSWORD=eod "$bin/psql" -h 127.0.0.1 -p "$pg_port" -U eod -d eod -v ON_ERROR_STOP=1 -q -f "$root/src/Schema.sql"
fi

# The mail stand-in's certificate for localhost, trusted by the machine.
if [ ! -s "$run/smtp.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
    -addext subjectAltName=DNS:localhost -keyout "$run/smtp.key" -out "$run/smtp.crt" 2>/dev/null
fi
if ! cmp -s "$run/smtp.crt" /usr/local/share/ca-certificates/batch-eod-localhost.crt; then
  cp "$run/smtp.crt" /usr/local/share/ca-certificates/batch-eod-localhost.crt
  update-ca-certificates >/dev/null 2>&1
fi

# The X3 and mail stand-ins, built and started anew.
for stub in X3 Smtp; do
  while pkill -f "$run/$stub/$stub.dll"; do sleep 1; done
  dotnet build "$stubs/$stub" -nologo -v q -o "$run/$stub" >/dev/null
done
nohup dotnet "$run/X3/X3.dll" "$x3_port" >"$run/x3.log" 2>&1 &
nohup dotnet "$run/Smtp/Smtp.dll" "$smtp_port" "$run/smtp.crt" "$run/smtp.key" >"$run/smtp.log" 2>&1 &
wait_port "$x3_port"
wait_port "$smtp_port"

cat >"$run/env.sh" <<EOF
export EOD_CONNSTRING='Data Source=127.0.0.1,$pg_port;Initial Catalog=eod;User ID=eod;Password=eod'
export EOD_X3_URL='http://127.0.0.1:$x3_port/soap-generic/syracuse/collaboration/syracuse/CAdxWebServiceXmlCC'
export EOD_X3_LEGACY_URL='http://127.0.0.1:$x3_port/adxwsvc/services/CAdxWebServiceXmlCC?wsdl'
export EOD_SMTP_PORT=$smtp_port
export EOD_X3_LOG='$run/x3.log'
export EOD_SMTP_LOG='$run/smtp.log'
EOF
echo "Started. Settings: . $run/env.sh"
