using System;
using System.Security;
using Microsoft.Win32;

namespace RFID
{
    /// <summary>
    /// Class to handle registry
    /// </summary>
    class RegistryHandler
    {

        #region Constants for registry and keys

        /// <summary>
        /// Values live under HKEY_LOCAL_MACHINE at registryPath, so WriteRegistryKey and
        /// ReadRegistryKey must use the same key and value names.
        /// </summary>
        const string deviceAddress = "DEV_ADDR";
        const string deviceName = "DEV_NAME";
        const string registryPath = "Software\\Dorvarel\\RFIDModule\\Device";

        #endregion


        /// <summary>
        /// Writes to registry
        /// </summary>
        /// <param name="devAddr">Device address of RFID module</param>
        /// <param name="devName">Device name of RFID module</param>
        public static void WriteRegistryKey(long devAddr, string devName)
        {

            try
            {
                // CreateSubKey opens the key if it already exists, so repeated writes overwrite
                // the stored pair instead of failing.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(registryPath))
                {
                    // The long is stored as the registry value type chosen by SetValue for a long,
                    // and ReadRegistryKey converts it back with Convert.ToInt64.
                    key.SetValue(deviceAddress, devAddr);
                    key.SetValue(deviceName, devName);
                }
            }
            catch (ArgumentNullException e)
            {
                // Each rethrow keeps only the message text, so the inner exception and the
                // original stack trace are lost to callers.
                throw new ArgumentNullException(e.Message);
            }
            catch (System.Security.SecurityException e)
            {
                throw new System.Security.SecurityException(e.Message);
            }
            catch (System.ArgumentException e)
            {
                throw new System.ArgumentException(e.Message);
            }
            catch (System.ObjectDisposedException e)
            {
                throw new System.ObjectDisposedException(e.Message);
            }
            catch (System.UnauthorizedAccessException e)
            {
                throw new System.UnauthorizedAccessException(e.Message);
            }
            catch (System.IO.IOException e)
            {
                throw new System.IO.IOException(e.Message);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Reads from Registry
        /// </summary>
        /// <param name="devAddr">Device address in registry</param>
        /// <param name="devName">Device name in registry</param>
        /// <returns>false if neither address nor name is stored</returns>
        public static bool ReadRegistryKey(ref long devAddr, ref string devName)
        {

            try
            {
                // CreateSubKey is used even when reading, so a first read creates an empty key and
                // then reports nothing stored.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(registryPath))
                {
                    // A missing address value defaults to 0, which is why 0 is treated as "not
                    // stored" below.
                    devAddr = Convert.ToInt64(key.GetValue(deviceAddress, 0));
                    devName = (string)key.GetValue(deviceName, null);

                    // Only returns false when both are missing; a stored name with address 0, or
                    // an address with no name, counts as found.
                    if (devAddr == 0 && devName == null)
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch (ArgumentNullException e)
            {
                // Unlike WriteRegistryKey, every failure here is wrapped in RFIDException with the
                // full exception text appended.
                throw new RFIDException("An Argument Null Exception has occurred: " + e);
            }
            catch (SecurityException e)
            {
                throw new RFIDException("A security exception has occurred: " + e);
            }
            catch (ArgumentException e)
            {
                throw new RFIDException("An argument exception has occurred: " + e);

            }
            catch (ObjectDisposedException e)
            {
                throw new RFIDException("An object disposed exception has occurred: " + e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new RFIDException("An unauthorized access exception has occurred: " + e);

            }
            catch (System.IO.IOException e)
            {
                throw new RFIDException("An IO exception has occurred: " + e);

            }

            catch (Exception e)
            {
                throw new RFIDException("An unknown exception occurred: " + e);

            }
        }

        /// <summary>
        /// Opens the registry key of the device
        /// </summary>
        public static void DeleteRegistryKey()
        {

            try
            {
                // This only opens and closes the key; nothing is deleted, and a missing key gives
                // a null inside the using, which is allowed.
                using (RegistryKey key = Registry.LocalMachine.
                  OpenSubKey(registryPath))
                {
                }
            }
            catch (ArgumentNullException e)
            {
                throw new RFIDException("An Argument Null Exception has occurred: " + e);
            }
            catch (SecurityException e)
            {
                throw new RFIDException("A security exception has occurred: " + e);
            }
            catch (ArgumentException e)
            {
                throw new RFIDException("An argument exception has occurred: " + e);

            }
            catch (ObjectDisposedException e)
            {
                throw new RFIDException("An object disposed exception has occurred: " + e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new RFIDException("An unauthorized access exception has occurred: " + e);

            }
            catch (System.IO.IOException e)
            {
                throw new RFIDException("An IO exception has occurred: " + e);

            }

            catch (Exception e)
            {
                throw new RFIDException("An unknown exception occurred: " + e);

            }



        }


    }
}
