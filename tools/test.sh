#!/usr/bin/env bash
# Builds everything and runs all the tests: starts PostgreSQL (tools/db.sh), then dotnet test.
set -euo pipefail
cd "$(dirname "$0")/.."
bash tools/db.sh
# The WinForms parts (installer wizards, setup) need an X display; the installer's paths are
# written with backslashes.
if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:97
  pgrep -f "Xvfb :97" >/dev/null || { Xvfb :97 -nolisten tcp -screen 0 1024x768x24 >/dev/null 2>&1 & }
  for _ in $(seq 1 40); do [ -S /tmp/.X11-unix/X97 ] && break; sleep 0.25; done
fi
export MONO_IOMAP=all
dotnet test EPiServerMail.sln
