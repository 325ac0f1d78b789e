#!/usr/bin/env bash
# ./run.sh test  : builds, starts the local PostgreSQL and runs the tests.
# ./run.sh start : builds, starts the local PostgreSQL and the service under mono-service in ./run.
set -e
cd "$(dirname "$0")"
PGDIR=/tmp/autoimportsvc-pg
PGPORT=55432
export MONO_IOMAP=all

# Starts the local PostgreSQL when it is not running, and creates database $1 with the schema.
banco()
{
    if ! pg_isready -q -h 127.0.0.1 -p $PGPORT; then
        BIN=$(ls -d /usr/lib/postgresql/*/bin | tail -1)
        if [ ! -f $PGDIR/PG_VERSION ]; then
            mkdir -p $PGDIR && chown postgres $PGDIR
            su postgres -c "$BIN/initdb -D $PGDIR -U postgres -A trust" >/dev/null
        fi
        su postgres -c "$BIN/pg_ctl -D $PGDIR -o '-p $PGPORT -k /tmp -c listen_addresses=127.0.0.1' -l $PGDIR/log -w start" >/dev/null
    fi
    if createdb -h 127.0.0.1 -p $PGPORT -U postgres "$1" 2>/dev/null; then
        psql -q -h 127.0.0.1 -p $PGPORT -U postgres -d "$1" -f src/schema.sql
    fi
}

case "$1" in
test)
    banco autoimport_teste
    dotnet test tests
    ;;
start)
    dotnet build src
    dotnet build stubs/Worker
    banco ixvovik
    RUN=$PWD/run
    mkdir -p "$RUN/C:/Ixvovik/CONFIG" "$RUN/eventlog"
    cp src/CONFIG/* "$RUN/C:/Ixvovik/CONFIG/"
    cp src/bin/Debug/net48/* "$RUN/"
    # Mono checks the literal name and then runs the file at ./C:/Ixvovik/, so both are laid out.
    for W in AutoImportWorker AIViewWorker; do
        cp stubs/Worker/bin/Debug/net48/Worker.exe "$RUN/C:/Ixvovik/$W.exe"
        install -m 755 stubs/Worker/bin/Debug/net48/Worker.exe "$RUN/C:\\Ixvovik\\$W.exe"
    done
    export MONO_EVENTLOG_TYPE=local:$RUN/eventlog
    mono-service -d:"$RUN" -l:"$RUN/AutoImportSvc.pid" "$RUN/AutoImportSvc.exe"
    echo "Service started: pid in $RUN/AutoImportSvc.pid, event log in $RUN/eventlog/AILog, launches in $RUN/disparos.log"
    ;;
*)
    echo "usage: $0 test|start"; exit 1
    ;;
esac
