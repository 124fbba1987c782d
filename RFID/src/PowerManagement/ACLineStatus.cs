namespace RFID.PowerManagement
{
    /// <summary>
    /// ACLineStatus
    ///     Offline - Cradle/Power adapter is not connected
    ///     Online - Device connected to power
    ///     Unknown - Status undetermined
    /// </summary>
	enum ACLineStatus
	{
        /// <summary>
        /// Offline - Cradle/Power adapter is not connected
        /// </summary>
		Offline = 0,
        /// <summary>
        /// Online - Device connected to power
        /// </summary>
        Online = 1,
        /// <summary>
        /// Unknown - Status undetermined
        /// </summary>
        Unknown = 0xFF
	}
}
