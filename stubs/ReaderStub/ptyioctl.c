/*
 * Part of the RFID reader stand-in (not a real device driver). Mono's SerialPort sets RTS/DTR with
 * modem-control ioctls, which a pseudo-terminal refuses ("Inappropriate ioctl for device"). Loaded
 * with LD_PRELOAD, this lets exactly TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC succeed on a
 * terminal that refuses them; every other call goes to the real ioctl unchanged.
 * Build: gcc -shared -fPIC -o libptyioctl.so ptyioctl.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *) = 0;
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result < 0 && (errno == ENOTTY || errno == EINVAL) && isatty(fd) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        /* No modem lines on a pty: report none set, and accept any change. */
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return result;
}
