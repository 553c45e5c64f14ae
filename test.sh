#!/bin/bash
# Installs and starts what the tests need, then builds and runs them.
set -e
cd "$(dirname "$0")"
dpkg -s postgresql unixodbc odbc-mdbtools >/dev/null 2>&1 || { apt-get update -q && apt-get install -yq postgresql unixodbc odbc-mdbtools; }
pg_lsclusters -h | grep -q online || service postgresql start
su postgres -c "psql -qc \"ALTER USER postgres PASSWORD 'postgres'\""
export ODBCSYSINI=$PWD/stubs
dotnet test tests "$@"
