#!/bin/bash
# Builds Active Directory Janitor and DalnoVik (net48, run under Mono).
#   ./build.sh          build everything
#   ./build.sh test     build, start the stand-ins (root: slapd on 127.0.0.1:389, /etc/hosts) and run all tests under Xvfb
#   ./build.sh run      build, start the stand-ins and start the program (on $DISPLAY, or on a new Xvfb display :99)
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all USERDNSDOMAIN=example.test USERDOMAIN=EXAMPLE USERNAME=${USERNAME:-jdoe} COMPUTERNAME=${COMPUTERNAME:-WS01}

start_stand_ins() {
	stubs/ad/start.sh
	stubs/webservice/start.sh
}

case "$1" in
test)
	dotnet build ActiveDirectoryJanitor.slnx -v q -nologo
	start_stand_ins
	trap 'stubs/webservice/stop.sh; stubs/ad/stop.sh; rm -rf "$test_home"' EXIT
	# The tests get a home of their own, so the settings they write (Mono keeps HKCU under $HOME) stay out of yours.
	test_home=$(mktemp -d)
	HOME=$test_home DOTNET_CLI_HOME=$HOME xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test ActiveDirectoryJanitor.slnx --no-build -nologo
	;;
run)
	dotnet build EvleTra.ActiveDirectoryJanitor/ActiveDirectoryJanitor.csproj -v q -nologo
	start_stand_ins
	if [ -z "$DISPLAY" ]; then
		Xvfb :99 -screen 0 1280x900x24 >/dev/null 2>&1 &
		export DISPLAY=:99
		echo "Xvfb on :99; screenshot: DISPLAY=:99 import -window root shot.png"
		sleep 1
	fi
	cd EvleTra.ActiveDirectoryJanitor/bin/Debug/net48
	mono ActiveDirectoryJanitor.exe
	;;
*)
	dotnet build ActiveDirectoryJanitor.slnx -v q -nologo
	;;
esac
