#!/usr/bin/env bash
# The test command: a fresh stand-in database, the site started with start.sh and the test-only page
# tests/TestSession.aspx, the tests in tests/ run against it, then all that it started stopped.
set -u
cd "$(dirname "$0")"

mkdir -p .run
rm -f stubs/App_Data/backend.db
cp tests/TestSession.aspx src/TestSession.aspx
./start.sh > .run/start.log 2>&1 &
pid=$!
trap 'kill $pid 2>/dev/null; wait $pid; rm -f src/TestSession.aspx' EXIT

for i in $(seq 120)
do
    if curl -s -o /dev/null --max-time 120 http://localhost:8080/ServiceNotAvailable.aspx
    then
        break
    fi
    sleep 1
done

dotnet test tests
