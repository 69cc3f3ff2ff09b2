#!/usr/bin/env bash
set -e
cd "$(dirname "$0")"
dpkg -s mono-fastcgi-server4 nginx mariadb-server curl >/dev/null 2>&1 ||
    { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-fastcgi-server4 nginx mariadb-server curl; }
service mariadb start
mariadb < src/App_Data/schema.sql
dotnet build src
dotnet build -c Release stubs/SqlServer
export TMPDIR=/tmp/labweb
mkdir -p $TMPDIR
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll "Server=127.0.0.1;User ID=lab;Password=lab" 1433 &
pids=$!
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
pids="$pids $!"
nginx -c "$PWD/nginx.conf" &
pids="$pids $!"
trap 'kill $pids' EXIT
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/frmLogin.aspx && break; sleep 2; done
if [ "$1" = test ]; then
    dotnet test tests
else
    echo "Serving http://127.0.0.1:8080/MasterForms/UserMaster.aspx"
    wait
fi
