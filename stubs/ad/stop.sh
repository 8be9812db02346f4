#!/bin/bash
# Stops the stand-in for the domain controller (slapd started by start.sh) and removes its /etc/hosts entries.
W=${AD_WORK:-/tmp/ad-slapd}
if [ -f "$W/slapd.pid" ]; then
	P=$(cat "$W/slapd.pid")
	kill "$P" 2>/dev/null
	for i in $(seq 50); do kill -0 "$P" 2>/dev/null || break; sleep 0.2; done
	rm -f "$W/slapd.pid"
fi
H=$(grep -v "# ad-stand-in\$" /etc/hosts)
printf '%s\n' "$H" > /etc/hosts
