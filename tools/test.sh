#!/usr/bin/env bash
# Builds everything and runs all the tests: starts PostgreSQL (tools/db.sh), then dotnet test.
set -euo pipefail
cd "$(dirname "$0")/.."
bash tools/db.sh
dotnet test EPiServerMail.sln
