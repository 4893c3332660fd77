#!/usr/bin/env bash
# Starts the web console: fastcgi-mono-server4 serving <run>/Webcon behind nginx on loopback.
# Usage: 004_Eltador/webcon.sh [run folder, default <repo>/run]   (Ctrl+C stops both servers)
# WEBCON_PORT (nginx, default 8080) and WEBCON_FCGI_PORT (fastcgi, default 9000) override the ports.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
run=$(cd "${1:-$here/../run}" && pwd)
port=${WEBCON_PORT:-8080}
fport=${WEBCON_FCGI_PORT:-9000}
tmp=$(mktemp -d)
chmod 755 "$tmp"
cat > "$tmp/nginx.conf" <<CONF
worker_processes 1;
pid $tmp/nginx.pid;
error_log $tmp/error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_max_body_size 100m;
  client_body_temp_path $tmp/body;
  fastcgi_temp_path $tmp/fastcgi;
  proxy_temp_path $tmp/proxy;
  uwsgi_temp_path $tmp/uwsgi;
  scgi_temp_path $tmp/scgi;
  server {
    listen 127.0.0.1:$port;
    root $run/Webcon;
    index default.aspx;
    location / {
      fastcgi_index default.aspx;
      fastcgi_pass 127.0.0.1:$fport;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
CONF
export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$run/Webcon" /socket=tcp:127.0.0.1:$fport >"$tmp/fastcgi.log" 2>&1 &
fpid=$!
nginx -e "$tmp/error.log" -p "$tmp" -c "$tmp/nginx.conf" -g 'daemon off;' &
npid=$!
stop() { kill $npid $fpid 2>/dev/null || true; wait 2>/dev/null || true; rm -rf "$tmp"; }
trap 'stop; exit 0' INT TERM
echo "Web console: http://127.0.0.1:$port/"
wait -n || true    # either server ending stops the other
stop
