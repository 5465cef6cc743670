/* Stand-in for the serial port driver of the handheld, loaded with LD_PRELOAD into the program.
   Mono's SerialPort sets DTR and RTS with TIOCMGET / TIOCMSET, which a pty (the receiver stand-in's
   port) refuses with ENOTTY: those two calls then succeed, TIOCMGET reporting no line set. When the
   receiver stand-in stops, its pty reads as end of file, where a port whose device is gone fails:
   such a read then fails with EIO. All other calls go to the C library unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/types.h>

static char port[1024];   /* the fds whose DTR / RTS calls were answered here */

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...) = 0;
    va_list ap;
    void *arg;
    int rc;
    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real) real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real(fd, request, arg);
    if (rc == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET))
    {
        if (request == TIOCMGET) *(int *)arg = 0;
        if (fd >= 0 && fd < (int)sizeof port) port[fd] = 1;
        errno = 0;
        return 0;
    }
    return rc;
}

ssize_t read(int fd, void *buf, size_t count)
{
    static ssize_t (*real)(int, void *, size_t) = 0;
    ssize_t n;
    if (!real) real = (ssize_t (*)(int, void *, size_t))dlsym(RTLD_NEXT, "read");
    n = real(fd, buf, count);
    if (n == 0 && count > 0 && fd >= 0 && fd < (int)sizeof port && port[fd])
    {
        errno = EIO;
        return -1;
    }
    return n;
}

int close(int fd)
{
    static int (*real)(int) = 0;
    if (!real) real = (int (*)(int))dlsym(RTLD_NEXT, "close");
    if (fd >= 0 && fd < (int)sizeof port) port[fd] = 0;
    return real(fd);
}
