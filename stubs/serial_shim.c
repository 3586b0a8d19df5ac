/*
 * Stand-in for a serial cable's modem lines, loaded with LD_PRELOAD.
 * Mono opens a serial port by setting DTR through ioctl TIOCMGET/TIOCMSET. A pseudo-terminal has
 * no modem lines, so both fail with ENOTTY and SerialPort.Open throws. Here those two requests
 * succeed on such a file, TIOCMGET reporting no lines set; every other call goes on unchanged.
 * Build: gcc -shared -fPIC -o serial_shim.so serial_shim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);

	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		result = 0;
	}
	return result;
}
