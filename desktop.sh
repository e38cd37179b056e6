#!/usr/bin/env bash
# Runs a command on the X display; where none is given, first starts a virtual desktop for it:
# Xvfb, the openbox window manager and the trayer system tray.
set -e
if [ -z "$DISPLAY" ]; then
	export DISPLAY=:$((90 + RANDOM % 100))
	Xvfb "$DISPLAY" -screen 0 1280x1024x24 -nolisten tcp &
	trap 'kill $(jobs -p) 2>/dev/null' EXIT
	for i in $(seq 50); do xdpyinfo >/dev/null 2>&1 && break; sleep 0.1; done
	openbox &
	trayer --edge top --align right --widthtype pixel --width 100 --height 24 &
	sleep 1
	echo "virtual desktop on $DISPLAY"
fi
"$@"
