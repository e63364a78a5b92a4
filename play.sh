#!/usr/bin/env bash
# Starts the stand-in game server (flags are passed to it, e.g. --update 2) and the game host,
# which reads typed commands from standard input.
set -e
cd "$(dirname "$0")"
dotnet build Game.slnx -v q -nologo >&2
PORT=${GAME_SERVER_PORT:-8080}
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --port "$PORT" "$@" >/dev/null 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
sleep 1
HOSTFLAGS=()
for a in "$@"; do [ "$a" = --offline ] && HOSTFLAGS+=(--offline); done
GAME_SERVER=http://127.0.0.1:$PORT dotnet host/bin/Debug/net10.0/Host.dll "$PWD" "${HOSTFLAGS[@]}"
