/* Stand-in for the Windows serial calls (kernel32.dll) that ESP301's NativeMethods imports, over POSIX.
   Mono looks for kernel32.dll's functions in its own process, so preloading this library into
   mono (LD_PRELOAD) plugs it in. A port name is a path relative to the working directory. */
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <termios.h>
#include <unistd.h>

typedef struct {
	uint32_t DCBlength, BaudRate, Flags;
	uint16_t wReserved, XonLim, XoffLim;
	uint8_t ByteSize, Parity, StopBits;
	char XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
	uint16_t wReserved1;
} DCB;

typedef struct {
	uint32_t ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant;
	uint32_t WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant;
} COMMTIMEOUTS;

#define FD(h) ((int)(intptr_t)(h))

static const struct { uint32_t rate; speed_t speed; } speeds[] = {
	{9600, B9600}, {19200, B19200}, {38400, B38400}, {57600, B57600},
	{115200, B115200}, {230400, B230400}, {460800, B460800}, {921600, B921600},
};
static const tcflag_t sizes[] = {CS5, CS6, CS7, CS8};
static int readTimeout[1024];

void *CreateFileA(const char *name, uint32_t access, uint32_t share, void *security,
		uint32_t disposition, uint32_t flags, void *templateFile) {
	return (void *)(intptr_t)open(name, O_RDWR | O_NOCTTY);
}

int GetCommState(void *h, DCB *dcb) {
	struct termios t;
	if (tcgetattr(FD(h), &t) != 0) return 0;
	dcb->BaudRate = 0;
	for (unsigned i = 0; i < sizeof speeds / sizeof *speeds; i++)
		if (speeds[i].speed == cfgetospeed(&t)) dcb->BaudRate = speeds[i].rate;
	for (unsigned i = 0; i < 4; i++)
		if (sizes[i] == (t.c_cflag & CSIZE)) dcb->ByteSize = 5 + i;
	dcb->Parity = t.c_cflag & PARENB ? (t.c_cflag & PARODD ? 1 : 2) : 0;
	dcb->StopBits = t.c_cflag & CSTOPB ? 2 : 0;
	return 1;
}

int SetCommState(void *h, DCB *dcb) {
	struct termios t;
	unsigned i = 0;
	while (i < sizeof speeds / sizeof *speeds && speeds[i].rate != dcb->BaudRate) i++;
	if (i == sizeof speeds / sizeof *speeds || dcb->ByteSize < 5 || dcb->ByteSize > 8 || tcgetattr(FD(h), &t) != 0) return 0;
	cfmakeraw(&t);
	cfsetspeed(&t, speeds[i].speed);
	t.c_cflag = (t.c_cflag & ~(CSIZE | PARENB | PARODD | CSTOPB)) | sizes[dcb->ByteSize - 5] | CLOCAL | CREAD
		| (dcb->Parity ? PARENB : 0) | (dcb->Parity == 1 ? PARODD : 0) | (dcb->StopBits ? CSTOPB : 0);
	return tcsetattr(FD(h), TCSANOW, &t) == 0;
}

int SetCommTimeouts(void *h, COMMTIMEOUTS *timeouts) {
	if (FD(h) < 0 || FD(h) >= 1024) return 0;
	readTimeout[FD(h)] = timeouts->ReadTotalTimeoutConstant;
	return 1;
}

/* Returns what has come, waiting at most the read time-out for the first byte. */
int ReadFile(void *h, void *buffer, uint32_t size, uint32_t *read_, intptr_t overlapped) {
	struct pollfd p = {FD(h), POLLIN, 0};
	ssize_t n = 0;
	int ready = poll(&p, 1, FD(h) >= 0 && FD(h) < 1024 ? readTimeout[FD(h)] : 0);
	if (ready < 0 || (ready > 0 && (n = read(FD(h), buffer, size)) < 0)) return 0;
	*read_ = (uint32_t)n;
	return 1;
}

int WriteFile(void *h, const void *buffer, uint32_t size, uint32_t *written, intptr_t overlapped) {
	uint32_t done = 0;
	while (done < size) {
		ssize_t n = write(FD(h), (const char *)buffer + done, size - done);
		if (n < 0) return 0;
		done += n;
	}
	*written = done;
	return 1;
}

/* PURGE_TXCLEAR (4) and PURGE_RXCLEAR (8) drop what waits to go out and what has come in. */
int PurgeComm(void *h, uint32_t flags) {
	int queue = (flags & 12) == 12 ? TCIOFLUSH : flags & 8 ? TCIFLUSH : TCOFLUSH;
	return (flags & 12) == 0 || tcflush(FD(h), queue) == 0;
}

int CloseHandle(void *h) {
	return close(FD(h)) == 0;
}
