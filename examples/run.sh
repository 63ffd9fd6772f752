#!/usr/bin/env bash
# Starts what the example needs on this machine, then the example: bash examples/run.sh COMMAND [page] [page size] [search text]
# PostgreSQL (localhost:5432) gets the sync schema and the sample databases anew; the stand-ins stop when the example ends.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/postgres.sh
dotnet build -v q -nologo examples/Dalrobex.Components.Example >/dev/null
dotnet build -v q -nologo stubs/SsmStandIn >/dev/null
dotnet build -v q -nologo stubs/SnowflakeStandIn >/dev/null
dotnet build -v q -nologo stubs/SqlServerStandIn >/dev/null

export PGPASSWORD=postgres PGOPTIONS="-c client_min_messages=warning"
database() { # name, SQL files
    local name=$1; shift
    psql -q -h localhost -U postgres -c "DROP DATABASE IF EXISTS $name WITH (FORCE)" -c "CREATE DATABASE $name"
    for file in "$@"; do psql -q -h localhost -U postgres -d "$name" -v ON_ERROR_STOP=1 -f "$file" >/dev/null; done
}
database example_sync src/SyncDatabase/sync-database.sql stubs/SyncRoutines/sync-routines.sql
database example_dalrolor_1 examples/dalrolor-1.sql
database example_dalrolor_2 examples/dalrolor-2.sql
database example_lms_reporting examples/lms-reporting.sql
database example_lms_realm_02 examples/lms-realm.sql
database example_lms_realm_03 examples/lms-realm.sql

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
bin=bin/Debug/net10.0
dotnet stubs/SsmStandIn/$bin/SsmStandIn.dll examples/parameters.json 29280 >/dev/null & pids+=($!)
dotnet stubs/SnowflakeStandIn/$bin/SnowflakeStandIn.dll examples/ala-snowflake.sql 29380 >/dev/null & pids+=($!)
dotnet stubs/SqlServerStandIn/$bin/SqlServerStandIn.dll 29480="Host=localhost;Database=example_lms_reporting" \
    29402="Host=localhost;Database=example_lms_realm_02" 29403="Host=localhost;Database=example_lms_realm_03" >/dev/null & pids+=($!)
for port in 29280 29380 29480 29402 29403; do
    for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done

export AWS_ENDPOINT_URL=http://127.0.0.1:29280 AWS_REGION=us-east-1 AWS_ACCESS_KEY_ID=example AWS_SECRET_ACCESS_KEY=example
dotnet examples/Dalrobex.Components.Example/$bin/Dalrobex.Components.Example.dll "$@"
