/*
 * Stand-in for BthUtil.dll, the Windows CE Bluetooth radio library, so that the RFID library runs
 * under Mono on Linux. The radio's mode is kept in memory and starts connectable.
 * Built as libBthUtil.so; Mono finds it for "BthUtil.dll" through LD_LIBRARY_PATH.
 */
#define BTH_CONNECTABLE 1

static int mode = BTH_CONNECTABLE;

int BthGetMode(int *current)
{
	*current = mode;
	return 0;
}

int BthSetMode(int requested)
{
	mode = requested;
	return 0;
}
