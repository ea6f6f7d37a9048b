#!/usr/bin/env bash
# Starts, stops and tests the service on this machine: PostgreSQL, the SMTP sink, the payer data
# stand-in, fastcgi-mono-server4 and nginx (HTTPS on 127.0.0.1).
#   scripts/stack.sh start | stop | test
# HTTPS_PORT (8443), HTTP_PORT (8080) and FASTCGI_PORT (9000) may be set; PostgreSQL (54329), the
# SMTP sink (2525) and the payer data stand-in (8089) use the ports Web.config names and are
# started only when nothing listens there yet. SHARED_DIR holds their data (default .run); the
# database cluster lives in /tmp, where the postgres user can reach it.
set -euo pipefail

ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
SHARED_DIR="${SHARED_DIR:-$RUN}"
HTTPS_PORT="${HTTPS_PORT:-8443}"
HTTP_PORT="${HTTP_PORT:-8080}"
FASTCGI_PORT="${FASTCGI_PORT:-9000}"
PG_PORT=54329
SMTP_PORT=2525
PAYER_PORT=8089
PG_BIN=/usr/lib/postgresql/15/bin

listening() { (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

install_packages() {
    local missing=()
    for package in mono-fastcgi-server4 nginx-light postgresql libgdiplus openssl poppler-utils unzip python3; do
        dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
    fi
}

start_postgres() {
    local data="/tmp/galrano-pgdata-$(echo "$SHARED_DIR" | md5sum | cut -c1-8)"
    if ! listening $PG_PORT; then
        if [ ! -f "$data/PG_VERSION" ]; then
            mkdir -p "$data" && chown postgres "$data"
            su postgres -s /bin/sh -c "$PG_BIN/initdb -D '$data' -U postgres --auth=trust -E UTF8" >/dev/null
        fi
        su postgres -s /bin/sh -c "$PG_BIN/pg_ctl -D '$data' -o '-p $PG_PORT -k /tmp -c listen_addresses=127.0.0.1' -l '$data/log' -w start" >/dev/null
        echo "$data" > "$RUN/pg.started"
    fi
    psql -h 127.0.0.1 -p $PG_PORT -U postgres -tAc "select 1 from pg_database where datname = 'galrano'" | grep -q 1 \
        || psql -h 127.0.0.1 -p $PG_PORT -U postgres -qc "create database galrano"
    PGOPTIONS='-c client_min_messages=warning' psql -h 127.0.0.1 -p $PG_PORT -U postgres -d galrano -q -v ON_ERROR_STOP=1 -f "$ROOT/src/App_Data/schema.sql" >/dev/null
}

start_background() {
    local name="$1"; shift
    nohup "$@" > "$RUN/$name.log" 2>&1 &
    echo $! > "$RUN/$name.pid"
}

start() {
    install_packages
    mkdir -p "$RUN/tmp" "$RUN/nginx" "$SHARED_DIR/mail" "$SHARED_DIR/payerdata" "$ROOT/src/App_Data/Logs"
    dotnet build "$ROOT/src/API.GalraNo.com.csproj" -nologo -v q
    start_postgres
    listening $SMTP_PORT || start_background smtp python3 "$ROOT/stubs/smtp_sink.py" $SMTP_PORT "$SHARED_DIR/mail"
    listening $PAYER_PORT || start_background payerdata python3 -m http.server $PAYER_PORT --bind 127.0.0.1 --directory "$SHARED_DIR/payerdata"
    [ -f "$RUN/cert.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=localhost \
        -keyout "$RUN/key.pem" -out "$RUN/cert.pem" 2>/dev/null
    MONO_IOMAP=all TMPDIR="$RUN/tmp" start_background fastcgi fastcgi-mono-server4 "/applications=/:$ROOT/src/" "/socket=tcp:127.0.0.1:$FASTCGI_PORT"
    cat > "$RUN/nginx.conf" <<CONF
user root;
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/nginx/body;
    fastcgi_temp_path $RUN/nginx/fastcgi;
    proxy_temp_path $RUN/nginx/proxy;
    uwsgi_temp_path $RUN/nginx/uwsgi;
    scgi_temp_path $RUN/nginx/scgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$HTTPS_PORT ssl;
        listen 127.0.0.1:$HTTP_PORT;
        ssl_certificate $RUN/cert.pem;
        ssl_certificate_key $RUN/key.pem;
        root $ROOT/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF
    nginx -c "$RUN/nginx.conf"
    for _ in $(seq 1 120); do
        if [ "$(curl -sk -o /dev/null -w '%{http_code}' "https://localhost:$HTTPS_PORT/api/ugm/sessions/count")" = 200 ]; then
            echo "Serving https://localhost:$HTTPS_PORT/ (plain http on port $HTTP_PORT)"
            return 0
        fi
        sleep 1
    done
    echo "The service did not answer; see $RUN/fastcgi.log" >&2
    return 1
}

stop() {
    [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
    for name in fastcgi smtp payerdata; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
    if [ -f "$RUN/pg.started" ]; then
        su postgres -s /bin/sh -c "$PG_BIN/pg_ctl -D '$(cat "$RUN/pg.started")' -m fast -w stop" >/dev/null || true
        rm -f "$RUN/pg.started"
    fi
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    test)
        trap stop EXIT
        start
        GALRANO_URL="https://localhost:$HTTPS_PORT" GALRANO_HTTP_URL="http://localhost:$HTTP_PORT" \
            GALRANO_SHARED_DIR="$SHARED_DIR" GALRANO_ROOT="$ROOT" dotnet test "$ROOT/tests/API.GalraNo.com.Tests" -nologo
        ;;
    *) echo "usage: $0 start|stop|test" >&2; exit 2 ;;
esac
