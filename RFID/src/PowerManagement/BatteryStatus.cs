namespace RFID.PowerManagement
{
    /// <summary>
    /// BatteryStatus - describes the status of the battery
    /// </summary>
	enum BatteryStatus
	{
		/// <summary>
		/// The values are bit flags, so a status such as Low together with Charging can be
		/// combined. Unknown, 0xFF, has every low bit set and should be compared for equality
		/// rather than tested by bit.
		/// </summary>
		High = 1,
        Low = 2,
        Critical = 4,
        Charging = 8,
        NoSystemBattery = 128,
        Unknown = 0xFF
	}
}
