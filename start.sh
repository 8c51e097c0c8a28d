#!/usr/bin/env bash
# Starts the game-server stand-in on a free loopback port and the player at a scene (default Root) with it;
# the player reads its commands from the script file, or from standard input.
#   bash start.sh [scene or class] [script]
set -e
cd "$(dirname "$0")"
export VELTERO_RUN_DIR="${VELTERO_RUN_DIR:-$PWD/run}"
mkdir -p "$VELTERO_RUN_DIR"
dotnet build -v q -nologo VelteRo.sln >/dev/null
log="$VELTERO_RUN_DIR/server.log"
: > "$log"
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll 0 > "$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until grep -q listening "$log"; do sleep 0.2; done
export VELTERO_SERVER=$(grep -o 'http://127.0.0.1:[0-9]*/' "$log" | head -1)
dotnet stubs/Player/bin/Debug/net10.0/Player.dll "${1:-Root}" "${@:2}"
