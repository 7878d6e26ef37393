/* Stand-in for the Windows and serial-adapter pieces that a Linux host lacks, preloaded with
 * LD_PRELOAD into every mono process of the program and its tests (build: gcc -shared -fPIC
 * -o stubs/linux_host.so stubs/linux_host.c -ldl; dotnet build does it off Windows).
 * - Mono maps kernel32.dll to its own process, so Program.cs's FreeConsole is found here.
 * - A pseudo-terminal has no modem lines and no custom rates, which Mono's SerialPort.Open sets:
 *   those ioctls, where the real one fails, succeed (modem lines up, a zeroed serial_struct). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

int FreeConsole(void)
{
    return 1;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result != -1)
        return result;
    switch (request)
    {
    case TIOCMGET:
        *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
        return 0;
    case TIOCGSERIAL:
        memset(arg, 0, sizeof(struct serial_struct));
        return 0;
    case TIOCMSET:
    case TIOCMBIS:
    case TIOCMBIC:
    case TIOCSSERIAL:
        return 0;
    }
    return result;
}
