#!/usr/bin/env bash
# Stand-in for the handheld's GPS receiver: opens a pty at ./COM<port> in the working folder (the
# path that Mono opens for the port name COM<port>) and replays an NMEA recording into it, one fix
# (the sentences from one $GPRMC to the next) a second, over and over, until it is stopped.
# Usage: gps-receiver.sh PORT RECORDING
if [ "$1" = --play ]; then
    while :; do
        while IFS= read -r line; do
            case "$line" in '$GPRMC'*) sleep 1 ;; esac
            printf '%s\r\n' "$line" || exit
        done < "$2"
    done
fi
exec socat pty,raw,echo=0,link=COM"$1" EXEC:"$0 --play $(realpath "$2")"
