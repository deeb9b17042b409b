#!/bin/sh
# Стенд-ин (заменитель) последовательной линии к счетчику: pty под именем COM-порта, соединенный socat
# с последовательной стороной стенд-ина счетчика (MeterSim --serial, канал UART2).
#   serial.sh build                        — собрать ptyserial.so (библиотека LD_PRELOAD для SerialPort в Mono)
#   serial.sh [порт] [--dcc] [--image файл] — MeterSim на 127.0.0.1:порт (по умолчанию 5000, UART1),
#                                             последовательная сторона на порт+1, socat: $TTY <-> порт+1
# TTY — имя порта (по умолчанию /dev/ttyUSB0: его перечисляет SerialPort.GetPortNames).
set -e
dir=$(cd "$(dirname "$0")" && pwd)
if [ ! -f "$dir/ptyserial.so" ] || [ "$dir/ptyserial.c" -nt "$dir/ptyserial.so" ]; then
    gcc -shared -fPIC -O2 -o "$dir/ptyserial.so" "$dir/ptyserial.c" -ldl
fi
[ "$1" = build ] && exit 0
port=5000
case "$1" in [0-9]*) port=$1; shift ;; esac
tty=${TTY:-/dev/ttyUSB0}
sim="$dir/../MeterSim/bin/Debug/net48/MeterSim.exe"
dotnet build "$dir/../MeterSim/MeterSim.csproj" -nologo -v q
mono "$sim" "$port" --serial $((port + 1)) "$@" &
simpid=$!
socat pty,raw,echo=0,link="$tty" tcp:127.0.0.1:$((port + 1)),retry=40,interval=0.25 &
socatpid=$!
trap 'kill $simpid $socatpid 2>/dev/null' EXIT
trap 'exit 0' INT TERM
wait $socatpid
