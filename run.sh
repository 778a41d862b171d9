#!/usr/bin/env bash
# bash run.sh start: serves http://127.0.0.1:8080/MOMServersManagement.asmx until Ctrl-C.
# bash run.sh test:  runs the tests. Both start the SQL Server stand-in (stubs/sqlserver.py) with db/MOMMGR.sql.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
mkdir -p run /DALVOLIX/MOMServersManagement
cp config/MOMServersManagement.xml /DALVOLIX/MOMServersManagement/
python3 stubs/sqlserver.py db/MOMMGR.sql & db=$!
trap 'kill $(jobs -p) 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; do kill -0 $db; sleep 0.2; done
if [ "$1" = test ]; then
	dotnet test tests --logger 'console;verbosity=normal'
	exit
fi
dotnet build src
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9001 &
nginx -p "$PWD/" -c config/nginx.conf -g 'daemon off;' &
wait
