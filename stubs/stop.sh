#!/usr/bin/env bash
# Ends the stand-in servers that stubs/start.sh started.
pids=$(dirname "$0")/../out/stubs.pids
[ -f "$pids" ] && kill $(cat "$pids") 2>/dev/null
rm -f "$pids"
true
