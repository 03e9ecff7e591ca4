#!/usr/bin/env bash
# Lays the built LocalDrive out where CallLocalDrive looks for it, C:\Program Files (x86)\BRIVERIA\
# LocalDrive\LocalDrive.exe, as Mono resolves that path: File.Exists takes a relative path's
# backslashes as part of one file name in the working directory; the shell start drops the drive
# letter (/Program Files (x86)/...) and its working directory keeps the last backslash
# (C:/Program Files (x86)/BRIVERIA/LocalDrive\ in the working directory). The program file there
# runs this folder's LocalDrive.exe on a link of mono named LocalDrive, so that every process
# sees it by the name KillLocalDriver looks for. Run from the output folder, as root.
set -e
out=$(pwd)
install="/Program Files (x86)/BRIVERIA/LocalDrive"
mkdir -p "$install" "C:/Program Files (x86)/BRIVERIA"
mono=$(readlink -f "$(command -v mono)")
ln -f "$mono" "$install/LocalDrive" 2>/dev/null || cp "$mono" "$install/LocalDrive"
printf '#!/bin/sh\nexec "%s/LocalDrive" "%s/LocalDrive.exe" "$@"\n' "$install" "$out" > "$install/LocalDrive.exe"
chmod +x "$install/LocalDrive.exe"
ln -sfn "$out" 'C:/Program Files (x86)/BRIVERIA/LocalDrive\'
ln -sfn "$install/LocalDrive.exe" 'C:\Program Files (x86)\BRIVERIA\LocalDrive\LocalDrive.exe'
