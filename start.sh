#!/usr/bin/env bash
# Starts the SQL Server stand-in (stubs/SqlServerStub) and the site on http://127.0.0.1:8080/:
# fastcgi-mono-server4 with nginx in front of it.
# Stays in the foreground; stopping it (Ctrl+C or kill) stops what it started.
cd "$(dirname "$0")" && mkdir -p GenericPrincipalApp/run
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
trap exit INT TERM
mono stubs/SqlServerStub/bin/Debug/net48/SqlServerStub.exe stubs/SqlServerStub/users.txt &
fastcgi-mono-server4 /applications=/:"$PWD/GenericPrincipalApp/src" /socket=tcp:127.0.0.1:9001 &
nginx -p "$PWD/GenericPrincipalApp/" -c nginx.conf -e run/error.log -g 'daemon off;' &
wait
