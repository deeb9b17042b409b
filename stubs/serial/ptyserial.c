/* Стенд-ин (заменитель) аппаратного последовательного порта: библиотека для LD_PRELOAD.
 * Псевдотерминал (pty) не знает управляющих линий модема, и SerialPort в Mono не открывает его:
 * "Inappropriate ioctl for device". Здесь ioctl отвечает за pty на TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC
 * (линии DTR/RTS хранятся в процессе, DSR/CTS/CD подняты) и на TIOCGSERIAL/TIOCSSERIAL (нестандартная
 * скорость, например 28800). Прочие запросы и настоящие порты идут в ioctl libc без изменений.
 * Четность: pty сбрасывает в c_cflag PARENB и размер символа (CSIZE, всегда CS8), а tcsetattr glibc,
 * прочитав настройки обратно, отвечает EINVAL, если больше ничего не изменилось (повторное открытие порта
 * 8E1/8O1). Для pty tcsetattr отдает в libc CS8 без PARENB и хранит эти биты по дескриптору, а tcgetattr
 * возвращает их, как порт.
 * Сборка: stubs/serial/serial.sh build */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <unistd.h>
#include <termios.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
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

#define DROPPED (PARENB | CSIZE)
static tcflag_t cflags[1024];

static int pty(int fd) /* ведомая сторона pty: /dev/pts/N */
{
    struct stat st;
    return fd >= 0 && fd < 1024 && fstat(fd, &st) == 0 && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int tcsetattr(int fd, int act, const struct termios *t)
{
    static int (*real)(int, int, const struct termios *);
    if (!real)
        real = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    if (!pty(fd))
        return real(fd, act, t);
    struct termios k = *t;
    k.c_cflag = (k.c_cflag & ~DROPPED) | CS8;
    int r = real(fd, act, &k);
    if (r == 0)
        cflags[fd] = t->c_cflag;
    return r;
}

int tcgetattr(int fd, struct termios *t)
{
    static int (*real)(int, struct termios *);
    if (!real)
        real = (int (*)(int, struct termios *))dlsym(RTLD_NEXT, "tcgetattr");
    int r = real(fd, t);
    if (r == 0 && pty(fd) && cflags[fd])
        t->c_cflag = (t->c_cflag & ~DROPPED) | (cflags[fd] & DROPPED);
    return r;
}
