#!/bin/bash
# Starts the web manager (web/) with fastcgi-mono-server4 behind nginx on 127.0.0.1, or stops it.
# Usage: bash start-web.sh [start|stop] [nginx port, default 8080] [fastcgi port, default 9001]
# Environment: WEB_ROOT (site folder, default web/ beside this script), RUN_DIR (pid files, logs
# and the nginx configuration, default /tmp/alnedexdns-web-<nginx port>).
ACTION=${1:-start}
PORT=${2:-${WEB_PORT:-8080}}
FCGI_PORT=${3:-${FASTCGI_PORT:-9001}}
WEB_ROOT=$(cd "${WEB_ROOT:-$(dirname "$0")/web}" && pwd)
RUN_DIR=${RUN_DIR:-/tmp/alnedexdns-web-$PORT}

if [ "$ACTION" = stop ]; then
    [ -f "$RUN_DIR/nginx.pid" ] && kill "$(cat "$RUN_DIR/nginx.pid")" 2>/dev/null
    [ -f "$RUN_DIR/fastcgi.pid" ] && kill "$(cat "$RUN_DIR/fastcgi.pid")" 2>/dev/null
    rm -f "$RUN_DIR/nginx.pid" "$RUN_DIR/fastcgi.pid"
    exit 0
fi

mkdir -p "$RUN_DIR/tmp"
cat > "$RUN_DIR/nginx.conf" <<CONF
daemon on;
pid $RUN_DIR/nginx.pid;
error_log $RUN_DIR/nginx-error.log;
events { }
http {
    access_log off;
    client_body_temp_path $RUN_DIR/tmp/body;
    fastcgi_temp_path $RUN_DIR/tmp/fastcgi;
    proxy_temp_path $RUN_DIR/tmp/proxy;
    uwsgi_temp_path $RUN_DIR/tmp/uwsgi;
    scgi_temp_path $RUN_DIR/tmp/scgi;
    server {
        listen 127.0.0.1:$PORT;
        root $WEB_ROOT;
        location / {
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF

# The site reads configureFile relative to its own folder.
cd "$WEB_ROOT"
nohup fastcgi-mono-server4 /applications=/:"$WEB_ROOT" /socket=tcp:127.0.0.1:$FCGI_PORT \
    > "$RUN_DIR/fastcgi.log" 2>&1 &
echo $! > "$RUN_DIR/fastcgi.pid"
nginx -p "$RUN_DIR" -c "$RUN_DIR/nginx.conf" || exit 1
echo "web manager: http://127.0.0.1:$PORT/ (logs in $RUN_DIR)"
