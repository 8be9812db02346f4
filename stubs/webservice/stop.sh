#!/bin/sh
# Stops the stand-in vendor web service started by start.sh.
pidfile=${WS_PIDFILE:-/tmp/adj-webservice.pid}
[ -f "$pidfile" ] || exit 0
pid=$(cat "$pidfile")
kill "$pid" 2>/dev/null
while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
rm -f "$pidfile"
