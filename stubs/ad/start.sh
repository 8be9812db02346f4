#!/bin/bash
# Starts the stand-in for the domain controller: slapd on 127.0.0.1:389 with a fresh copy of seed.ldif; run as root.
# Points example.test, its DCs and rootDSE at 127.0.0.1, its computers (all but old-pc07, so it shows "Not in DNS") at this machine.
set -e
D=$(cd "$(dirname "$0")" && pwd)
W=${AD_WORK:-/tmp/ad-slapd}
M="# ad-stand-in"
"$D/stop.sh"
rm -rf "$W"
mkdir -p "$W/db"
sed "s|@D@|$D|g; s|@W@|$W|g" "$D/slapd.conf" > "$W/slapd.conf"
sed "s/@NOW@/$((($(date +%s) + 11644473600) * 10000000))/g" "$D/seed.ldif" > "$W/seed.ldif"
slapadd -q -f "$W/slapd.conf" -l "$W/seed.ldif"
slapd -f "$W/slapd.conf" -h ldap://127.0.0.1:389/
for i in $(seq 50); do
	ldapsearch -x -LLL -H ldap://127.0.0.1:389/ -s base -b "" >/dev/null 2>&1 && break
	sleep 0.2
done
ldapsearch -x -LLL -H ldap://127.0.0.1:389/ -s base -b "DC=example,DC=test" dn >/dev/null
# The domain and its DCs answer LDAP on 127.0.0.1. The computers are only pinged: they get this machine's first
# address, the one DalnoVik's Icmp listens on for replies.
HOST_IP=$(hostname -I 2>/dev/null | awk '{print $1}')
HOST_IP=${HOST_IP:-127.0.0.1}
DCS=$(sed -n 's/^dNSHostName: //p' "$D/seed.ldif" | grep '^dc[0-9]' | paste -sd' ')
PCS=$(sed -n 's/^dNSHostName: //p' "$D/seed.ldif" | grep -v '^dc[0-9]' | grep -v '^old-pc07' | paste -sd' ')
H=$(grep -v "$M\$" /etc/hosts)
printf '%s\n127.0.0.1 example.test rootDSE %s %s\n%s %s %s\n' "$H" "$DCS" "$M" "$HOST_IP" "$PCS" "$M" > /etc/hosts
