#!/usr/bin/env bash
# Builds the whole solution and runs all the tests, starting the local PostgreSQL server that they need.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/postgres.sh
dotnet build Dalrobex.Components.slnx
dotnet test Dalrobex.Components.slnx --no-build
