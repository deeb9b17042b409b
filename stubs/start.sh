#!/bin/sh
# Запуск конфигуратора со стенд-инами: счетчик (MeterSim) на 127.0.0.1:порт, его последовательная сторона
# через socat на $TTY (по умолчанию /dev/ttyUSB0), затем сама программа с ptyserial.so в LD_PRELOAD.
#   stubs/start.sh [порт] [--dcc] [--image файл]
# Без дисплея: xvfb-run -a stubs/start.sh
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/LanvoBex.sln" -nologo -v q
"$root/stubs/serial/serial.sh" "$@" &
stand=$!
trap 'kill $stand 2>/dev/null' EXIT
cd "$root/LanvoBex/bin/Debug/net48"
LANG=ru_RU.UTF-8 MONO_IOMAP=all LD_PRELOAD="$root/stubs/serial/ptyserial.so" mono LanvoBex.exe
