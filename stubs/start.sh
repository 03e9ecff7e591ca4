#!/usr/bin/env bash
# Starts the stand-in servers in the background (pids in out/stubs.pids, output in out/*.log) and
# waits until they listen. stubs/stop.sh ends them.
here=$(cd "$(dirname "$0")" && pwd)
out=$here/../out
mkdir -p "$out"
bash "$here/stop.sh"
for s in cloud/cloud.py tds/tds.py; do
  [ -f "$here/$s" ] || continue
  python3 -u "$here/$s" > "$out/$(basename "$s" .py).log" 2>&1 &
  echo $! >> "$out/stubs.pids"
done
for port in 443 50443 80 51433; do
  for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
true
