#!/usr/bin/env bash
# Starts the stand-in game server (flags are passed to it, e.g. --update 2) and the game host,
# which reads typed commands from standard input. With --offline the phone has no network: the
# server is not started.
set -e
cd "$(dirname "$0")"
dotnet build Game.slnx -v q -nologo >&2
PORT=${GAME_SERVER_PORT:-8080}
SERVERFLAGS=()
HOSTFLAGS=()
for a in "$@"; do if [ "$a" = --offline ]; then HOSTFLAGS+=(--offline); else SERVERFLAGS+=("$a"); fi; done
if [ ${#HOSTFLAGS[@]} -eq 0 ]; then
  dotnet stubs/Server/bin/Debug/net10.0/Server.dll --port "$PORT" "${SERVERFLAGS[@]}" >/dev/null 2>&1 &
  SERVER=$!
  trap 'kill $SERVER 2>/dev/null' EXIT
  sleep 1
fi
GAME_SERVER=http://127.0.0.1:$PORT dotnet host/bin/Debug/net10.0/Host.dll "$PWD" "${HOSTFLAGS[@]}"
