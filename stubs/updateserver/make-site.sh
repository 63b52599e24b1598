#!/usr/bin/env bash
# Fills a folder for the stand-in update server with version.txt and FileLauncher.zip, which
# holds the stand-in LabLauncher.exe. Usage: make-site.sh FOLDER [VERSION]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1"
site=$(cd "$1" && pwd)
work=$(mktemp -d)
mcs -out:"$work/LabLauncher.exe" "$here/LabLauncher.cs"
printf '%s' "${2:-1.1.0}" > "$site/version.txt"
rm -f "$site/FileLauncher.zip"
(cd "$work" && python3 -m zipfile -c "$site/FileLauncher.zip" LabLauncher.exe)
rm -r "$work"
