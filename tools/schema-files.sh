#!/usr/bin/env bash
# Lists the schema files in the order they load: the stand-ins' first, then the modules'.
cd "$(dirname "$0")/.."
ls stubs/*/sql/*.sql
ls */sql/*.sql
