/* Stands in for the Windows kernel32.dll functions the programs import (console handles and
 * GetLocaleInfo), done with the Linux equivalents. A process's console is its terminal, and a
 * handle is a file descriptor plus one (so that NULL is no handle). */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <langinfo.h>
#include <locale.h>
#include <signal.h>
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define H(fd) ((void *)(intptr_t)((fd) + 1))
#define FD(h) ((int)(intptr_t)(h) - 1)

typedef struct { uint32_t low, high; } FILETIME;
typedef struct {
	uint32_t attributes; FILETIME creation, access, write;
	uint32_t volume, size_high, size_low, links, index_high, index_low;
} BY_HANDLE_FILE_INFORMATION;

static int freed; /* std descriptors FreeConsole took off the terminal (bit 3: freed at all) */

static int std_fd(uint32_t n) { return n >= 0xfffffff4u && n <= 0xfffffff6u ? (int)(0xfffffff6u - n) : -1; }

static int has_console(void)
{
	int t = open("/dev/tty", O_RDWR | O_NOCTTY);
	if (t >= 0) close(t);
	return t >= 0 || isatty(0) || isatty(1) || isatty(2);
}

static int reattach(void)
{
	int t = open("/dev/tty", O_RDWR | O_NOCTTY);
	if (t < 0) return 0;
	for (int fd = 0; fd < 3; fd++)
		if (freed >> fd & 1) dup2(t, fd);
	close(t);
	freed = 0;
	return 1;
}

int AllocConsole(void)
{
	if (!freed && has_console()) { errno = EACCES; return 0; } /* a process has one console */
	return reattach();
}

int AttachConsole(uint32_t pid)
{
	if (pid != 0xffffffffu && kill((pid_t)pid, 0) != 0) return 0;
	return freed ? reattach() : has_console();
}

int FreeConsole(void)
{
	if (freed || !has_console()) { errno = EINVAL; return 0; }
	int n = open("/dev/null", O_RDWR);
	for (int fd = 0; fd < 3; fd++)
		if (isatty(fd)) { dup2(n, fd); freed |= 1 << fd; }
	close(n);
	freed |= 8;
	return 1;
}

void *GetStdHandle(uint32_t n)
{
	int fd = std_fd(n);
	if (fd < 0) return (void *)(intptr_t)-1;
	return fcntl(fd, F_GETFD) < 0 ? NULL : H(fd);
}

int SetStdHandle(uint32_t n, void *h)
{
	int fd = std_fd(n);
	if (fd < 0) { errno = EINVAL; return 0; }
	return FD(h) == fd || dup2(FD(h), fd) == fd;
}

/* Only handles of this process exist here, so the process handles are not looked at. */
int DuplicateHandle(void *src_process, void *h, void *dst_process, void **out,
		    uint32_t access, int inherit, uint32_t options)
{
	int fd = fcntl(FD(h), inherit ? F_DUPFD : F_DUPFD_CLOEXEC, 0);
	if (fd < 0) return 0;
	*out = H(fd);
	return 1;
}

static FILETIME filetime(struct timespec t)
{
	uint64_t v = ((uint64_t)t.tv_sec + 11644473600ull) * 10000000ull + t.tv_nsec / 100;
	return (FILETIME){ (uint32_t)v, (uint32_t)(v >> 32) };
}

/* Fails on a terminal, as the Windows call does on a console handle. */
int GetFileInformationByHandle(void *h, BY_HANDLE_FILE_INFORMATION *info)
{
	struct stat st;
	if (fstat(FD(h), &st) != 0) return 0;
	if (isatty(FD(h))) { errno = EBADF; return 0; }
	info->attributes = (S_ISDIR(st.st_mode) ? 0x10 : 0x80) | ((st.st_mode & 0222) ? 0 : 0x1);
	info->creation = filetime(st.st_ctim);
	info->access = filetime(st.st_atim);
	info->write = filetime(st.st_mtim);
	info->volume = (uint32_t)st.st_dev;
	info->size_high = (uint32_t)((uint64_t)st.st_size >> 32);
	info->size_low = (uint32_t)st.st_size;
	info->links = (uint32_t)st.st_nlink;
	info->index_high = (uint32_t)((uint64_t)st.st_ino >> 32);
	info->index_low = (uint32_t)st.st_ino;
	return 1;
}

/* Every locale id means the environment's locale. LOCALE_SLIST: the list separator is ";"
 * where the decimal separator is ",", else ",". Returns the length with the closing NUL. */
int GetLocaleInfo(uint32_t locale, uint32_t type, char *buf, int cch)
{
	if (type != 0x0000000C) { errno = EINVAL; return 0; }
	locale_t l = newlocale(LC_ALL_MASK, "", (locale_t)0);
	if (!l) l = newlocale(LC_ALL_MASK, "C", (locale_t)0);
	const char *sep = strcmp(nl_langinfo_l(RADIXCHAR, l), ",") == 0 ? ";" : ",";
	freelocale(l);
	int len = (int)strlen(sep) + 1;
	if (cch == 0) return len;
	if (cch < len) { errno = ENOBUFS; return 0; }
	memcpy(buf, sep, len);
	return len;
}
