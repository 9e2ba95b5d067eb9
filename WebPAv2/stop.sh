#!/usr/bin/env bash
# Stops what start.sh started (nginx, fastcgi-mono-server4, the PCN server stand-in).
cd "$(dirname "$0")"
RUN=${WEBPA_RUN:-/tmp/webpav2}
[ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -p "$RUN/nginx" -s stop
for name in fastcgi pcn; do
    [ -f "$RUN/$name.pid" ] && kill "$(cat "$RUN/$name.pid")" 2>/dev/null
    rm -f "$RUN/$name.pid"
done
true
