/*
 * Stand-in for a serial line's modem signals and a guard for the machine's console, preloaded
 * (LD_PRELOAD) into every process that runs the plug-in's serial code here.
 * - The stand-in units sit behind pseudo-terminals, which refuse the modem-line requests that
 *   Mono's SerialPort makes when it opens a port: those are answered as a serial line with DTR,
 *   RTS, CTS, DSR and CD up.
 * - /dev/ttyS* is the machine's own console: opening it fails with ENOENT, so a port scan skips it.
 * Every other call is passed through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *argument = va_arg(args, void *);
    va_end(args);

    switch (request)
    {
    case TIOCMGET:
        *(int *)argument = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        return 0;
    case TIOCMSET:
    case TIOCMBIS:
    case TIOCMBIC:
        return 0;
    }
    if (!real_ioctl)
    {
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }
    return real_ioctl(fd, request, argument);
}

static int open_through(const char *name, const char *path, int flags, va_list args)
{
    int (*real_open)(const char *, int, ...) = (int (*)(const char *, int, ...))dlsym(RTLD_NEXT, name);
    mode_t mode = (flags & (O_CREAT | O_TMPFILE)) ? va_arg(args, mode_t) : 0;

    if (strncmp(path, "/dev/ttyS", 9) == 0)
    {
        errno = ENOENT;
        return -1;
    }
    return real_open(path, flags, mode);
}

int open(const char *path, int flags, ...)
{
    va_list args;
    va_start(args, flags);
    int fd = open_through("open", path, flags, args);
    va_end(args);
    return fd;
}

int open64(const char *path, int flags, ...)
{
    va_list args;
    va_start(args, flags);
    int fd = open_through("open64", path, flags, args);
    va_end(args);
    return fd;
}
