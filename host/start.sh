#!/usr/bin/env bash
# Starts the web app: fastcgi-mono-server4 on the web root behind nginx, both on 127.0.0.1.
# Usage: host/start.sh [port]   (default 8080; fastcgi on port+1000). Stop: host/start.sh stop [port]
# Its files carry the port (/tmp/dravator-<port>-*), so hosts on two ports run side by side.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="$(cd "$here/../012_DravaTor/src/DravaTor" && pwd)"
port="${1:-8080}"
if [ "$port" = stop ]; then
    port="${2:-8080}"
    fcgi=$((port + 1000))
    nginx -c /tmp/dravator-$port-nginx.conf -s stop 2>/dev/null || true
    pkill -f "fastcgi-mono-server4.*$root/ /socket=tcp:127.0.0.1:$fcgi" || true
    while pgrep -f "fastcgi-mono-server4.*$root/ /socket=tcp:127.0.0.1:$fcgi" > /dev/null; do sleep 0.2; done
    exit 0
fi
fcgi=$((port + 1000))
mkdir -p "$root/Logs" "$root/Temp" "$root/Files" "$root/Images/Charts" "$root/Backup" "$root/Synchro/Temp" "$root/Synchro/Import"
export MONO_IOMAP=all
# each host compiles its pages in a temp folder of its own (another host's stop clears the shared one)
export TMPDIR=/tmp/dravator-$port-tmp
mkdir -p "$TMPDIR"
# mono's server binds without address reuse: wait (a minute at most) for the last run's closed connections to clear
for i in $(seq 1 60); do ss -Htan state time-wait "( sport = :$fcgi )" | grep -q . || break; sleep 1; done
nohup fastcgi-mono-server4 /applications=/:"$root/" /socket=tcp:127.0.0.1:$fcgi > /tmp/dravator-$port-fastcgi.log 2>&1 &
for i in $(seq 1 100); do ss -Hltn "( sport = :$fcgi )" | grep -q . && break; sleep 0.2; done
sed -e "s|WEBROOT|$root|; s|FCGIPORT|$fcgi|; s|PORT|$port|" -e "s|/tmp/dravator-|/tmp/dravator-$port-|" "$here/nginx.conf" > /tmp/dravator-$port-nginx.conf
nginx -c /tmp/dravator-$port-nginx.conf
echo "http://127.0.0.1:$port/"
