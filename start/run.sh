#!/usr/bin/env bash
# The start command: builds, starts the stand-in servers on 127.0.0.1 (game server with
# stubs/Server/session.json, map server with stubs/Server/map.json), then the game, which reads its
# commands on standard input. Options after the command go to the game (see start/Program.cs).
set -e
cd "$(dirname "$0")/.."
dotnet build Game.slnx -v q -nologo > /dev/null
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --game-port 3327 --session stubs/Server/session.json \
    --map-port 8080 --map-data stubs/Server/map.json < /dev/null &
server=$!
trap 'kill $server 2> /dev/null' EXIT
dotnet start/bin/Debug/net10.0/Start.dll --port 3327 --map-url http://127.0.0.1:8080/ \
    --asset-url http://127.0.0.1:8080/assets/ --data start/data "$@"
