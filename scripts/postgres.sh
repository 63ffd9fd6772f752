#!/usr/bin/env bash
# Starts the local PostgreSQL server on localhost:5432 (user postgres, password postgres), installing it if need be.
set -euo pipefail
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main >/dev/null
if ! pg_lsclusters -h | grep -q "^$version main .* online"; then
    # the cluster is down, so a socket lock file left from an earlier boot is stale and would stop the start
    rm -f /var/run/postgresql/.s.PGSQL.*.lock
    pg_ctlcluster "$version" main start
fi
for _ in $(seq 30); do pg_isready -q -h localhost && break; sleep 1; done
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\"" >/dev/null
