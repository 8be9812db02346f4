#!/bin/sh
# Starts the stand-in vendor web service in the background: start.sh [port] [datafile]  (default 8642, data.xml)
dir=$(cd "$(dirname "$0")" && pwd)
port=${1:-${WS_PORT:-8642}}
data=${2:-${WS_DATA:-$dir/data.xml}}
pidfile=${WS_PIDFILE:-/tmp/adj-webservice.pid}
python3 "$dir/server.py" "$port" "$data" >"${pidfile%.pid}.log" 2>&1 &
echo $! >"$pidfile"
for i in $(seq 50); do
	python3 -c "import socket; socket.create_connection(('127.0.0.1', $port), 1)" 2>/dev/null && exit 0
	kill -0 "$(cat "$pidfile")" 2>/dev/null || break
	sleep 0.1
done
echo "web service did not start on port $port (see ${pidfile%.pid}.log)" >&2
exit 1
