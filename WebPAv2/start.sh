#!/usr/bin/env bash
# Starts the web personal account on 127.0.0.1: the PCN server stand-in (stubs/PcnServer),
# fastcgi-mono-server4 with this folder as the application, and nginx in front of it. Ports come from
# Web.config (PcnPort, FastCgiPort, SitePort). Build first: dotnet build WebPAv2/WebPAv2.csproj.
# Logs and pid files go to $WEBPA_RUN (default /tmp/webpav2). stop.sh stops all three.
set -euo pipefail
cd "$(dirname "$0")"
SITE=$(pwd)
RUN=${WEBPA_RUN:-/tmp/webpav2}
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" Web.config; }
PCN_PORT=$(setting PcnPort)
FCGI_PORT=$(setting FastCgiPort)
SITE_PORT=$(setting SitePort)

./stop.sh >/dev/null 2>&1 || true
mkdir -p "$RUN"
[ -f bin/WebPAv2.dll ] || { echo "bin/WebPAv2.dll missing: dotnet build WebPAv2/WebPAv2.csproj" >&2; exit 1; }
[ -d node_modules ] || npm ci --ignore-scripts --no-audit --no-fund

wait_port() {
    for _ in $(seq 1 "$2"); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 1
    done
    echo "nothing listens on 127.0.0.1:$1; see $RUN" >&2
    return 1
}

dotnet build ../stubs/PcnServer/PcnServer.csproj -nologo -v q -o "$RUN/pcn" >"$RUN/pcn-build.log"
nohup dotnet "$RUN/pcn/PcnServer.dll" --port "$PCN_PORT" </dev/null >"$RUN/pcn.log" 2>&1 &
echo $! >"$RUN/pcn.pid"
wait_port "$PCN_PORT" 30

nohup fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FCGI_PORT" \
    /logfile="$RUN/fastcgi.log" /loglevels=Standard </dev/null >"$RUN/fastcgi.out" 2>&1 &
echo $! >"$RUN/fastcgi.pid"
wait_port "$FCGI_PORT" 30

mkdir -p "$RUN/nginx"
cat >"$RUN/nginx.conf" <<CONF
worker_processes 1;
error_log $RUN/nginx-error.log;
pid $RUN/nginx.pid;
events { worker_connections 256; }
http {
    include /etc/nginx/mime.types;
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/nginx/body;
    fastcgi_temp_path $RUN/nginx/fastcgi;
    proxy_temp_path $RUN/nginx/proxy;
    uwsgi_temp_path $RUN/nginx/uwsgi;
    scgi_temp_path $RUN/nginx/scgi;
    server {
        listen 127.0.0.1:$SITE_PORT;
        root $SITE;
        # browser libraries, pictures and styles straight from disk; the rest to ASP.NET
        location ~ ^/(node_modules/(jquery|bootstrap|bootstrap-treeview|signalr)/|Content/|Scripts/|Images/) { }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_read_timeout 300s;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
        }
    }
}
CONF
nginx -c "$RUN/nginx.conf" -p "$RUN/nginx"
wait_port "$SITE_PORT" 10

# the first request compiles the views
for _ in $(seq 1 90); do
    [ "$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$SITE_PORT/Account/Login")" = 200 ] && break
    sleep 1
done
curl -sf -o /dev/null "http://127.0.0.1:$SITE_PORT/Account/Login" || { echo "the site does not answer; see $RUN" >&2; exit 1; }
echo "WebPAv2: http://127.0.0.1:$SITE_PORT/"
