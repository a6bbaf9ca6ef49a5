/*
 * Stand-in for a serial driver's modem lines, preloaded (LD_PRELOAD) by stubs/winenv. Mono's
 * SerialPort reads and sets the modem lines with ioctls that a pseudo-terminal refuses (ENOTTY);
 * for such a descriptor this answers TIOCMGET, TIOCMBIS, TIOCMBIC and TIOCMSET as a serial driver
 * with a modem attached would: the lines set are kept, and DSR, CTS and CD are asserted.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

#define MAX_FDS 1024

static int lines[MAX_FDS];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    int *arg = va_arg(args, int *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    int error = errno;
    if (result == -1 && error == ENOTTY && fd >= 0 && fd < MAX_FDS && arg && isatty(fd)) {
        switch (request) {
        case TIOCMGET: *arg = lines[fd] | TIOCM_DSR | TIOCM_CTS | TIOCM_CD; return 0;
        case TIOCMBIS: lines[fd] |= *arg; return 0;
        case TIOCMBIC: lines[fd] &= ~*arg; return 0;
        case TIOCMSET: lines[fd] = *arg; return 0;
        }
    }
    errno = error;
    return result;
}
