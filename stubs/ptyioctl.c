/* Stand-in for the serial port driver of the handheld, loaded with LD_PRELOAD: Mono's SerialPort
   sets DTR and RTS with TIOCMGET / TIOCMSET, which a pty (the receiver stand-in's port) refuses
   with ENOTTY. Those two calls then succeed, TIOCMGET reporting no line set; all other calls
   go to the C library unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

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
        errno = 0;
        return 0;
    }
    return rc;
}
