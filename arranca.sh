#!/usr/bin/env bash
# Arranca lo que necesitan las pruebas y el ejemplo: el cluster de PostgreSQL, una base fresca
# cargada desde db/ con el login de los ajustes DB_*, y el sustituto de SQL Server de stubs/ en
# segundo plano. Luego corre lo pedido: "test" (todas las pruebas) o "ejemplo".
set -euo pipefail
cd "$(dirname "$0")"

export DB_USER="${DB_USER:-backend}"
export DB_PASSWORD="${DB_PASSWORD:-backend_clave}"
export DB_NAME="${DB_NAME:-backend}"
PUERTO="${PUERTO_SUSTITUTO:-14330}"
export DB_SERVER="${DB_SERVER:-127.0.0.1,$PUERTO}"

if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update -qq && apt-get install -y -qq postgresql-15 >/dev/null
fi
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start

como_postgres() { (cd /tmp && su postgres -c "$1"); }
como_postgres "psql -q -v ON_ERROR_STOP=1 -v usuario='$DB_USER' -v clave='$DB_PASSWORD' -v base='$DB_NAME'" >/dev/null <<'SQL'
SELECT count(pg_terminate_backend(pid)) FROM pg_stat_activity WHERE datname = :'base';
DROP DATABASE IF EXISTS :"base";
DROP ROLE IF EXISTS :"usuario";
CREATE ROLE :"usuario" LOGIN PASSWORD :'clave';
CREATE DATABASE :"base" OWNER :"usuario";
SQL
cat db/*.sql | PGPASSWORD="$DB_PASSWORD" PGOPTIONS='-c check_function_bodies=off -c client_min_messages=warning' \
    psql -q -h 127.0.0.1 -U "$DB_USER" -d "$DB_NAME" -v ON_ERROR_STOP=1 >/dev/null

dotnet build stubs/SustitutoSqlServer.csproj -c Release -v q -nologo >/dev/null
pkill -f "SustitutoSqlServer.dll $PUERTO" || true
nohup dotnet stubs/bin/Release/net10.0/SustitutoSqlServer.dll "$PUERTO" >/tmp/sustituto.log 2>&1 &
for _ in $(seq 1 50); do
    (exec 3<>/dev/tcp/127.0.0.1/"$PUERTO") 2>/dev/null && break
    sleep 0.2
done

case "${1:-}" in
    test) dotnet test Backend.sln ;;
    ejemplo) dotnet run --project example ;;
esac
