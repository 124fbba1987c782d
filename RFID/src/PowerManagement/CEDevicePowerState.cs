/*
 * Lists power states D0 to D4, together with an unspecified value of -1 and a maximum value of 5.
 */
namespace RFID.PowerManagement
{
	enum CEDevicePowerState
	{
        PwrDeviceUnspecified = -1,
        D0 = 0,
        D1 = 1,
        D2 = 2,
        D3 = 3,
        D4 = 4,
        PwrDeviceMaximum = 5
	}
}
