#!/usr/bin/env bash
# Corre OBVOLIA una vez contra los stand-ins de stubs/ (SQL Server y WSUNOEE), en las direcciones de
# src/App.config. La base nueva data/telvomexs.db se carga con db/schema.sql y los .sql de filas dados.
# Uso: ./start.sh [filas.sql ...]
set -euo pipefail
filas=()
for f in "$@"; do filas+=("$(realpath "$f")"); done
cd "$(dirname "$0")"
for p in src stubs/SqlServer stubs/WSUNOEE; do dotnet build --nologo -v q "$p" > /dev/null; done
mkdir -p data
rm -f data/telvomexs.db
trap 'kill $(jobs -p) 2> /dev/null || true' EXIT
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 1433 sa '<PASSWORD_PLACEHOLDER>' data/telvomexs.db db/schema.sql ${filas[@]+"${filas[@]}"} &
dotnet stubs/WSUNOEE/bin/Debug/net10.0/WSUNOEE.dll http://127.0.0.1:8043/wsunoee/WSUNOEE.asmx UnoEE_Telvomex_Real ixdalor '<CLAVE_PLACEHOLDER>' &
for puerto in 1433 8043; do
    for i in $(seq 150); do
        (echo > /dev/tcp/127.0.0.1/$puerto) 2> /dev/null && break
        [ "$(jobs -rp | wc -l)" -lt 2 ] || [ "$i" = 150 ] && { echo "Un stand-in no arranco" >&2; exit 1; }
        sleep 0.2
    done
done
src/bin/Debug/net10.0/OBVOLIA
