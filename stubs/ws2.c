/*
 * Stand-in for ws2.dll, the Windows CE sockets library, so that the RFID library runs under Mono
 * on Linux. Only the Bluetooth device lookup that Client.Discover makes: no Bluetooth device is in
 * range of this machine, so the lookup ends at once with WSA_E_NO_MORE.
 * Built as libws2.so; Mono finds it for "ws2.dll" through LD_LIBRARY_PATH.
 */
#include <errno.h>
#include <stdint.h>

#define WSA_E_NO_MORE 10110

static int lookup;

int WSAStartup(short version, void *data)
{
	(void)version;
	(void)data;
	return 0;
}

int WSACleanup(void)
{
	return 0;
}

int WSALookupServiceBegin(void *restrictions, uint32_t flags, void **handle)
{
	(void)restrictions;
	(void)flags;
	*handle = &lookup;
	return 0;
}

/* Mono reads errno as the last error of a SetLastError import. */
int WSALookupServiceNext(void *handle, uint32_t flags, int *length, void *results)
{
	(void)handle;
	(void)flags;
	(void)length;
	(void)results;
	errno = WSA_E_NO_MORE;
	return -1;
}

int WSALookupServiceEnd(void *handle)
{
	(void)handle;
	return 0;
}
