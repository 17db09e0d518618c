#!/bin/bash
# Builds IxneTor and serves it at http://127.0.0.1:8080/ until stopped (Ctrl+C).
# Usage: ./start.sh [rows.sql ...]  (the .sql files are loaded into the SQL Server stand-in after the schema)
set -e
raiz=$(cd "$(dirname "$0")" && pwd)
sitio=$raiz/src/IxneTor/IxneTor
dotnet build "$sitio/IxneTor.csproj" -nologo -v q
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
python3 "$raiz/stubs/sqlserver.py" "$sitio/App_Data/FASTBOOKS.sql" "$@" &
fastcgi-mono-server4 /applications=/:"$sitio" /socket=tcp:127.0.0.1:9000 &
nginx -p "$raiz" -c "$raiz/nginx.conf" -e stderr &
wait
