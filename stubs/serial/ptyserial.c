/* Стенд-ин (заменитель) аппаратного последовательного порта: библиотека для LD_PRELOAD.
 * Псевдотерминал (pty) не знает управляющих линий модема, и SerialPort в Mono не открывает его:
 * "Inappropriate ioctl for device". Здесь ioctl отвечает за pty на TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC
 * (линии DTR/RTS хранятся в процессе, DSR/CTS/CD подняты) и на TIOCGSERIAL/TIOCSSERIAL (нестандартная
 * скорость, например 28800). Прочие запросы и настоящие порты идут в ioctl libc без изменений.
 * Сборка: stubs/serial/serial.sh build */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <unistd.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, req, arg);
    if (r >= 0 || errno != ENOTTY || !isatty(fd))
        return r;
    int *v = arg;
    switch (req) {
    case TIOCMGET: *v = lines; return 0;
    case TIOCMSET: lines = *v; return 0;
    case TIOCMBIS: lines |= *v; return 0;
    case TIOCMBIC: lines &= ~*v; return 0;
    case TIOCGSERIAL: memset(arg, 0, sizeof(struct serial_struct)); return 0;
    case TIOCSSERIAL: return 0;
    }
    errno = ENOTTY;
    return r;
}
