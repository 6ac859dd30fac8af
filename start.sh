#!/usr/bin/env bash
# Starts the site at http://localhost:8080/Default.aspx and the stand-in services at http://localhost:8081/
# (and port 80); stays in the foreground and stops them on Ctrl-C or SIGTERM.
set -eu
cd "$(dirname "$0")"
root=$(pwd)

mkdir -p src/bin src/Pictures stubs/App_Data .run
mcs -nologo -target:library -r:System.Web.Services -out:src/bin/Microsoft.Web.Services3.dll stubs/Microsoft.Web.Services3.cs
if [ ! -f stubs/App_Data/backend.db ]
then
    sqlite3 stubs/App_Data/backend.db < stubs/schema.sql
fi

pids=()
stop()
{
    kill "${pids[@]}" 2>/dev/null || true
    wait
}
trap 'stop; exit 0' INT TERM

fastcgi-mono-server4 --applications=/:"$root/src" --socket=tcp:127.0.0.1:9000 &
pids+=($!)
fastcgi-mono-server4 --applications=/:"$root/stubs" --socket=tcp:127.0.0.1:9001 &
pids+=($!)
nginx -p "$root/" -c nginx.conf -e .run/error.log &
pids+=($!)

wait -n
stop
exit 1
