using System;
using System.Text;
using System.Reflection;
using RFID.Net;
using Microsoft.Win32;
using RFID;
using System.Runtime.InteropServices;
using RFID.Logging;
using System.Threading;
using RFID.PowerManagement;

namespace RFID
{
    /// <summary>
    /// RFIDModule implements the low level protocol for the communication with the UHF RFID module type ABR105.
    /// </summary>
    public class RFIDModule
    {
        /// <summary>
        /// Constructor for class RFIDModule.
        /// </summary>
        public RFIDModule()
        {
            // The ring buffer holds 290 bytes, so partial replies can span several reads until a
            // whole message is complete.
            ringbuffer = new CircularBuffer(290);
            // Each complete message is copied into this 50-byte buffer before it is decoded.
            receivebuffer = new byte[50];
            eventArgs = new DataReceivedEventArgs(null);
            // This builds the command byte arrays; this class only sends them and decodes the
            // replies.
            agrident_module = new Agrident_ABR105();
            // Init runs last so the client and power manager exist before any property or command
            // uses them.
            Init();
        }
        /// <summary>
        /// Destructor for class RFIDModule
        /// </summary>
        ~RFIDModule()
        {
        }
        #region Public Internal Static variables
        internal static string apiVersion = "v1.2.4.0";
        #endregion

        #region Public Enumerations
        /// <summary>
        /// Operation modes of the RFID module used in the SetOperationMode method.
        /// </summary>
        public enum OperationModes : int
        {
            /// <summary>
            /// Supported only in FDX,H40042 operation modes.
            /// </summary>
            Auto = 0,
            /// <summary>
            /// Unsupported mode , supported only in FDX,H40042 operation modes.
            /// </summary>
            SlaveContinuous = 1,
            /// <summary>
            /// One shot mode, results from the reader are returned within 
            /// the timeout time and after this time it won't give results. 
            /// </summary>
            SlaveRequest = 2
        };
        /// <summary>
        /// Reader modes of the RFID module used in the SetRFReaderMode method.
        /// </summary>
        public enum RFModes : int
        {
            /// <summary>
            /// Explicitly sets the reader to the Full Duplex
            /// operation mode.
            /// </summary>
            FDX = 0x02,
            /// <summary>
            /// Explicitly sets the reader to the Half Duplex
            /// operation mode.
            /// </summary>
            HDX = 0x04,
            /// <summary>
            /// Sets the reader into the H40042 operation mode.
            /// </summary>
            H4002 = 0x08
        };


        /// <summary>
        /// PowerState enumeration for indicating whether the device is turning on or off.
        /// </summary>
        public enum BluetoothRadioStates
        {
           /// <summary>
           /// The device has its Bluetooth radio turned off.
           /// </summary>
           PowerOff = 0x0,
           /// <summary>
           /// The device has its Bluetooth radio set to discoverable.
           /// </summary>
           Discoverable = 0x2,
        };

        /// <summary>
        /// The connection state of the module, connected or disconnected.
        /// </summary>
        public enum ModuleConnectionState
        {
            Connected, Disconnected
            
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Get the API version 
        /// version format vx.x.x.x
        /// </summary>
        public string APIVersion
        {
            get { return apiVersion; }
        }
        
        /// <summary>
        /// This property returns the current state of Bluetooth adapter.
        /// </summary>
        public BluetoothRadioStates BluetoothRadioState
        {
            get
            {
                // The raw adapter state is cast straight to the enum, so only the values listed in
                // BluetoothRadioStates have names.
                return (BluetoothRadioStates)btClient.GetBTHState();
            }
        }

        /// <summary>
        /// This property returns the number of bytes in the ring buffer not yet read as a message.
        /// </summary>
        public int BufferSize
        {
            get
            {
                return ringbuffer.BufferedBytes;
            }
        }

        /// <summary>
        /// This property determines whether the bluetooth client is connected to the RFID Module .
        /// </summary>
        /// <return>
        /// Returns true when connected and false when not connected to the RFID Module device.
        /// </return>
        public bool Connected
        {
            get
            {
                // This reads the client's own flag, not the private connected field, so both can
                // differ.
                return btClient.Connected;
            }
        }

        /// <summary>
        /// This property sets a global timeout value after wich to read only 1 ID but also after that
        /// this time will have passed with no tag detects a call to GetTimeOut() will be done as
        /// keep alive message. You can set this value between 1 and 255 minutes ,i.e.
        /// if you set this value to e.g 10 , after 10 minutes no tags are detected a call to
        /// GetTimeOut will be done .This call will also end the detection mode of the module.
        /// </summary>
        public int RFIDModuleTimeout
        {
            // The stored seconds are given back in minutes, the unit the setter takes.
            get
            {
                return rfidModuleTimeout / 60;
            }
            // The value is taken as minutes and stored as seconds: 10 stores 600, the ticks
            // TimeoutTimerCallback must count at one tick per second.
            set // value can be between 1 and 255 (in minutes)
            {
                
                    // No range check is done here; the 1 to 255 limit rests on the caller.
                    rfidModuleTimeout = value*60;/*timeout is at seconds*/
                

            }
        }

        /// <summary>
        /// This property sets a timeout value for the delay between the detection of 2 tags.
        /// This action can be compared to pressing the read-button for 1 time instead of
        /// holding the button all the time.You can set this value between 1 and 254. I.e.
        /// if you set this value to e.g. 100, the delay time between 2 tags is 100. After 100
        /// seconds the detection of tags will stop and a value for this timeout will be returned.
        /// </summary>
        public int RFIDModuleSingleIDReadTimeout
        {
            get
            {
                return singleReadTimeout;
            }
            // Setting this also sends the value to the module right away, so it throws the same
            // errors as SetTimeout when there is no link.
            set// value can be between 1 and 254
            {                
                singleReadTimeout = value;
                SetTimeout(singleReadTimeout);                
            }
        }
        #endregion

        #region Public Events
        /// <summary>
        /// This event is fired every time data has been received.
        /// </summary>
        public event ModuleDataReceived ModuleDataReceivedEvent;

        /// <summary>
        /// This event is fired when this instance of the module has got an open or closed connection.
        /// </summary>
        public event ModuleOpened ModuleOpenedEvent;

        /// <summary>
        /// This event is fired when this instance of the module detects power state changes.
        /// </summary>
        public event ModulePowerStateChanged ModulePowerStateChangedEvent;

        /// <summary>
        /// This event is fired when a send is completed and returns information about weather
        /// the send was successful or not.
        /// </summary>
        public event ModuleDataSend ModuleDataSendEvent;

        /// <summary>
        /// This event is fired when the connection state to the module has changed.
        /// </summary>
        public event ModuleConnectionStateChanged ModuleConnectionStateChangedEvent;

        /// <summary>
        /// This event is fired when a thread has stopped
        /// due to errors.
        /// </summary>
        public event ModuleReceiveThreadExceptionOccurred ModuleReceiveThreadExceptionOccurredEvent;

        #endregion

        #region Public Delegates
        /// <summary>
        /// Delegate for the event ModuleDataReceivedEvent.
        /// </summary>
        public delegate void ModuleDataReceived(object sender, DataEventArgs e);
        /// <summary>
        /// Delegate for the event ModuleOpenedEvent.
        /// </summary>
        public delegate void ModuleOpened(object sender, ModuleOpenEventArgs e);
        /// <summary>
        /// Delegate for the event ModulePowerStateChangedEvent.
        /// </summary>
        public delegate void ModulePowerStateChanged();
        /// <summary>
        /// Delegate for the event ModuleDataSendEvent.
        /// </summary>
        public delegate void ModuleDataSend(object sender, DataSendEventArgs e);
        /// <summary>
        /// Delegate for the event module connection state has changed.
        /// </summary>
        /// <param name="e">
        /// Object which is used to transport connection changed state (specific changed to connected or disconnected). 
        /// </param>
        public delegate void ModuleConnectionStateChanged(ConnectionStateChangedArgs e);

        /// <summary>
        /// Delegate for the event module the receive thread has stopped with exceptions.
        /// </summary>
        /// <param name="e"></param>
        public delegate void ModuleReceiveThreadExceptionOccurred(ReceiveThreadExceptionsEventargs e);
        #endregion

        #region Public Methods
        /// <summary>
        /// Method used to read the timeout where in the Agrident_Specs.pdf it is stated as the "Automatic polling time Register-address byte=0x07 read".
        /// </summary>
        public void GetTimeout()
        {
            {
                // Only the read request is sent here; the register value comes back later through
                // ModuleDataReceivedEvent.
                byte[] send = agrident_module.GetConfig(ModuleConstants.Registers.RegisterTimeOut);

                try
                {
                    btClient.BeginSend(send);
                }
                catch (InvalidOperationException ex)
                {
                    // A failed send marks the module as not connected before the error reaches the
                    // caller.
                    connected = false;
                    throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
                }
                catch (NullReferenceException nullrefex)
                {
                    // A null client call means BeginOpen has not run or failed, so the message
                    // points the caller to it.
                    throw new NullReferenceException("There is no connection with the rfid module, please call BeginOpen() first, extra info: " + nullrefex.Message);
                }
                catch (Exception ee)
                {
                    throw new RFIDException("An exception occurred while calling GetAllConfigValues(), exception details: " + ee.Message);
                }
            }
        }

        /// <summary>
        /// Method used to get the current operation mode of the module where in the
        /// Agrident_Specs.pdf this register is stated as "Work mode Register-address 06 read".
        /// </summary>
        public void GetOperationMode()
        {
            {
                // The answer arrives through ModuleDataReceivedEvent, not as a return value.
                byte[] send = agrident_module.GetConfig(ModuleConstants.Registers.RegisterOperationMode);

                try
                {
                    btClient.BeginSend(send);
                }
                catch (InvalidOperationException ex)
                {
                    connected = false;
                    throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
                }
                catch (NullReferenceException nullrefex)
                {
                    throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
                }
                catch (Exception ee)
                {
                    throw new RFIDException("An exception occurred while calling GetAllConfigValues(), exception details: " + ee.Message);
                }
            }
           
        }

        /// <summary>
        /// Method used to get the current rf mode of the module,
        /// Agrident_Specs.pdf this register is stated as "RF mode Register-address byte=0x08 read and write".
        /// </summary>
        public void GetRFMode()
        {
            {
                // The answer arrives through ModuleDataReceivedEvent, not as a return value.
                byte[] send = agrident_module.GetConfig(ModuleConstants.Registers.RegisterRFMode);

                try
                {
                    btClient.BeginSend(send);                
                }
                catch (InvalidOperationException ex)
                {
                    connected = false;
                    throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
                }
                catch (NullReferenceException nullrefex)
                {
                    throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
                }
                catch (Exception ee)
                {
                    throw new RFIDException("An exception occurred while calling GetRFMode, exception details: " + ee.Message);
                }
                
            }        
        }

        /// <summary>
        /// Method used to set the module to one of the operation modes .
        /// This register is stated as "Work mode Register-address byte=0x06 read and write" in
        /// Agrident_Specs.pdf. The operation mode can be set to either auto,slave continuous or
        /// slave request. 
        /// </summary>
        /// <param name="mode">Byte indicating the operation mode of the module.</param>
        public void SetOperationMode(OperationModes mode)
        {
            byte[] send;
            // Any value other than Auto or SlaveContinuous falls to the last branch and is written
            // as SlaveRequest.
            if (mode == OperationModes.Auto)
            {
                send = agrident_module.SetConfig(ModuleConstants.Registers.RegisterOperationMode, (byte)ModuleConstants.DeviceOpModes.Master);
            }
            else if (mode == OperationModes.SlaveContinuous)
            {
                send = agrident_module.SetConfig(ModuleConstants.Registers.RegisterOperationMode, (byte)ModuleConstants.DeviceOpModes.SlaveContinuous);
            }
            else
            {
                send = agrident_module.SetConfig(ModuleConstants.Registers.RegisterOperationMode, (byte)ModuleConstants.DeviceOpModes.SlaveRequest);
            }
            try
            {
                // The read request is built before sending so both frames go out back to back.
                byte[] readback = agrident_module.GetConfig(ModuleConstants.Registers.RegisterOperationMode);
                // The write goes first and the read request second, so the reply to the read shows
                // the value just written.
                btClient.BeginSend(send);
                btClient.BeginSend(readback);
            }
            catch (InvalidOperationException ex)
            {
                throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
            }
            catch (NullReferenceException nullrefex)
            {
                throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
            }
            catch (Exception ee)
            {
                throw new RFIDException("An exception occurred while calling SingleDetectTag(), exception details: " + ee.Message);
            }
        }

        /// <summary>
        /// Method used to set the rf timeout after which to retrieve only 1 ID.
        /// </summary>
        /// <param name="seconds">The timeout value </param>
        public void SetTimeout(int seconds)
        {
            // The cast keeps only the low byte, so 300 is sent as 44; callers must stay within 0
            // to 255.
            byte[] send = agrident_module.SetConfig(ModuleConstants.Registers.RegisterTimeOut, (byte)seconds);
            try
            {
                btClient.BeginSend(send);
            }
            catch (InvalidOperationException ex)
            {
                connected = false;
                throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
            }
            catch (NullReferenceException nullrefex)
            {
                throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
            }
            catch (Exception ee)
            {
                throw new RFIDException("An exception occurred while calling GetSingleID(), exception details: " + ee.Message);
            }
        }


        /// <summary>
        /// Method used to get tags one at a time even if they are still in the reader field. 
        /// After the timeout specified this method stops detecting tags even if there are
        /// multiple tags in the area, this timeout value corresponds to pressing the read
        /// button for one time. You can specify the timeout by calling method
        /// SetTimeout().
        /// </summary>
        public void GetSingleID()
        {
            {
                byte[] send = agrident_module.GetSingleID();

                try
                {
                    btClient.BeginSend(send);
                }
                catch (InvalidOperationException ex)
                {
                    connected = false;
                    throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
                }
                catch (NullReferenceException nullrefex)
                {
                    throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
                }
                catch (Exception ee)
                {
                    throw new RFIDException("An exception occurred while calling GetSingleID(), exception details: " + ee.Message);
                }
            }
        }

        /// <summary>
        /// Method used to get the last read tag id.
        /// </summary>
        public void GetLastID()
        {
            {
                byte[] send = agrident_module.GetLastID();

                try
                {
                    btClient.BeginSend(send);
                }
                catch (InvalidOperationException ex)
                {
                    connected = false;
                    throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
                }
                catch (NullReferenceException nullrefex)
                {
                    throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
                }
                catch (Exception ee)
                {
                    throw new RFIDException("An exception occurred while calling GetLastID, exception details: " + ee.Message);
                }
            }
        }

        
        /// <summary>
        /// Method used to get the firmware version running on the RFID module.
        /// </summary>
        public void GetVersion()
        {
            {
                byte[] send = agrident_module.GetVersion();

                try
                {
                    btClient.BeginSend(send);
                }
                catch (InvalidOperationException ex)
                {
                    connected = false;
                    throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
                }
                catch (NullReferenceException nullrefex)
                {
                    throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
                }
                catch (Exception ee)
                {
                    throw new RFIDException("An exception occurred while calling GetVersion, exception details: " + ee.Message);
                }
            }
        }

        /// <summary>
        /// Method used to set the new operation mode for the RFID module.
        /// Stated as "RF mode Register-address byte=0x08 read and write" in the Agrident_Specs.pdf file.
        /// </summary>
        /// <param name="modes">
        /// New value of the rf mode register of the module.
        /// </param>
        public void SetRFMode(RFModes modes)
        {
            // The enum value is sent as the register byte as is: FDX 0x02, HDX 0x04, H4002 0x08.
            byte[] send = agrident_module.SetConfig(ModuleConstants.Registers.RegisterRFMode, (byte)modes);
            
            try
            {
                btClient.BeginSend(send);
            }
            catch (InvalidOperationException ex)
            {
                connected = false;
                throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
            }
            catch (NullReferenceException nullrefex)
            {
                throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
            }
            catch (Exception ee)
            {
                throw new RFIDException("An error occurred while calling SetRFMode, exception details: " + ee.Message);
            }
        }

        /// <summary>
        /// Method used to set the rf module register specified by register address to the specified parameter.
        /// </summary>
        /// <param name="register_address">
        /// A valid register address that can be found in the Agrident_Specs.pdf file.
        /// </param>
        /// <param name="config_parameter">
        /// New register value for the specified register.
        /// </param>
        private bool SetConfig(ModuleConstants.Registers register_address, byte config_parameter)
        {
            // Unlike the public commands, this returns false with no send when the client is not
            // connected, instead of throwing.
            if (Connected)
            {
                // The reply comes back through ModuleDataReceivedEvent; true only means the frame
                // was handed to the client.
                byte[] send = agrident_module.SetConfig(register_address, config_parameter);

                try
                {
                    btClient.BeginSend(send);
                    return true;
                }
                catch (InvalidOperationException ex)
                {
                    connected = false;
                    throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
                }
                catch (NullReferenceException nullrefex)
                {
                    throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
                }
                catch (Exception ee)
                {
                    throw new RFIDException("An exception occurred while calling SetConfig,exception details: " + ee.Message);
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Method used to get one of the modules registers by using the register address as specified in the Agrident_Specs.pdf file.
        /// </summary>
        /// <param name="register">
        /// The address of the module's register.
        /// </param>
        private bool GetConfig(ModuleConstants.Registers register)
        {
            // Returns false without sending when not connected, so no exception is thrown in that
            // case.
            if (Connected)
            {
                byte[] send = agrident_module.GetConfig(register);

                try
                {
                    btClient.BeginSend(send);
                    return true;
                }
                catch (InvalidOperationException ex)
                {
                    connected = false;
                    throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
                }
                catch (NullReferenceException nullrefex)
                {
                    throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
                }
                catch (Exception ee)
                {
                    throw new RFIDException("An exception occurred while calling SetConfig,exception details: " + ee.Message);
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Method used to reset the module to factory defaults and save these settings,
        /// stated as "Reset Register-address byte=0x24 read and write" in the Agrident_Specs.pdf file.
        /// </summary>
        public void Reset()
        {
            // The reset frame goes first so the module is back at defaults before the timeouts
            // below are applied.
            byte[] send = agrident_module.ResetAll();

            try
            {
                btClient.BeginSend(send);
                // 10 is taken as minutes and stored as 600 seconds, the same as the field's start
                // value.
                RFIDModuleTimeout = 10;
                // The single read timeout is sent as 254, the same as the singleReadTimeout start
                // value.
                SetTimeout(254);
            }
            catch (InvalidOperationException ex)
            {
                connected = false;
                throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
            }
            catch (NullReferenceException nullrefex)
            {
                throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
            }
            catch (Exception ee)
            {
                throw new RFIDException("An exception occurred while calling Reset, exception details: " + ee);
            }
        }

        /// <summary>
        /// Method used to read the serial number of the module , stated as
        /// "Serial number Register-address byte=0x23 read" in the Agrident_Specs.pdf file.
        /// </summary>
        public void GetSerialNumber()
        {
            // CheckConnectionState also calls this every 5 seconds as its keep-alive probe.
            byte[] send = agrident_module.GetSerialNumber();

            try
            {
                // A send failure here, when raised from the keep-alive timer, is caught and logged
                // there.
                btClient.BeginSend(send);
            }
            catch (InvalidOperationException ex)
            {
                connected = false;
                throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
            }
            catch (NullReferenceException nullrefex)
            {
                throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
            }
            catch (Exception ee)
            {
                throw new RFIDException("An exception occurred while calling GetSerialNumber, exception details: " + ee);
            }
            
        }

        /// <summary>
        /// Method used to save the module settings, stated as "Save config Register-address byte=0x2E read and write" in the Agrident_Specs.pdf file.
        /// </summary>
        public void SaveConfig()
        {
            // Settings written before this call are only held until SaveConfig stores them.
            byte[] send = agrident_module.SaveConfig();

            try
            {
                btClient.BeginSend(send);
            }
            catch (InvalidOperationException ex)
            {
                connected = false;
                throw new InvalidOperationException("There is no connection with the rfid module, exception details: " + ex.Message);
            }
            catch (NullReferenceException nullrefex)
            {
                throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
            }
            catch (Exception ee)
            {
                throw new RFIDException("An exception occurred while calling SaveConfig, exception details: " + ee);
            }
        }

        /// <summary>
        /// Method used to start a new thread that begins searching for the reader device.
        /// The thread that has been started will always run in the background until the
        /// device has been sucessfully found, an error occurs or the application is exited.
        /// </summary>
        public void BeginOpen()
        {          
            try
            {
                Log.Write("Starting new BeginOpen() thread (" + openAttempt + ")", Log.LogType.Debug);
                // Old bytes are dropped first so a half message from an earlier link is not joined
                // to new data.
                ringbuffer.Clear();                             
                // Open runs on its own thread because registry lookup, connect retries and
                // discovery can block for a long time.
                openThread = new Thread(new ThreadStart(Open));
                openThread.Name = "OpenThread";
                // The result is reported only through ModuleOpenedEvent; this method returns as
                // soon as the thread starts.
                openThread.Start();
            }
            catch (OutOfMemoryException ex)
            {
                Log.Write("Out of memory exception in BeginOpen(): " + ex.Message,Log.LogType.Exception);
                throw new OutOfMemoryException("An out of memory exception occurred: " + ex.Message);
            }
            catch (ThreadStateException tex)
            {
                Log.Write("Thread state exception in BeginOpen(): " + tex.Message,Log.LogType.Exception);
                throw new ThreadStateException("A thread state exception occurred: " + tex.Message);
            }
            catch (Exception ex)
            {
                Log.Write("Unknown exception in BeginOpen(): " + ex.Message,Log.LogType.Exception);
                throw new RFIDException("A new thread for starting the open sequence could not be started: " + ex.Message);
            }
            
        }

        /// <summary>
        /// This method opens a connection to the RFID module. First it is searched in the registry 
        /// to find the last connected RFID module when not found the module into the registry it will
        /// search for the device on bluetooth devices.
        /// </summary>
        private void Open()
        {

            // Filled by the registry lookup with the address of the last module that connected.
            long address = 0;
            string deviceName = null;
            // Starts false so the discovery branch below runs unless a registry connect succeeds.
            connected = false;
            Log.Write("Calling Open()("+openAttempt+")",Log.LogType.Debug);
            // The counter only numbers the attempts in the log.
            openAttempt++;
            try
            {
                
                //open connection to pocket pc registry , to find the device
                if (RegistryHandler.ReadRegistryKey(ref address, ref deviceName))
                {
                    // The stored 64-bit address is turned back into the byte form BTAddress
                    // expects.
                    byte[] addArray = BitConverter.GetBytes(address);
                    BTAddress tmpAddress = new BTAddress(addArray);
                    Device tmpDevice = new Device(tmpAddress, deviceName);

                    //create endpoint for socket
                    BTEndpoint rfid = new BTEndpoint(tmpDevice.Address, SerialServiceGuid);

                    int retval = btClient.Connect(rfid);
                   

                    Log.Write("Connect() return value: "+retval,Log.LogType.Debug);

                    // -3 and -2 end the attempt with a failed open event; no discovery is tried
                    // for them.
                    if (retval == -3)//Connect failed no exceptions thrown -> general exception
                    {
                        Log.Write("Failed to connect to the device, general exception (code -3)",Log.LogType.Debug);
                        OnModuleOpened(new ModuleOpenEventArgs(false, "Connection failed"));
                        return;
                    }
                    else if (retval == -2) //Connect failed no exceptions thrown -> SocketDisposedException
                    {
                        Log.Write("Failed to connect to the device, object disposed exception occurred",Log.LogType.Debug);
                        OnModuleOpened(new ModuleOpenEventArgs(false, "Connection failed"));
                        return;
                    }
                    else if (retval == -1)//Connect failed -> SocketException
                    {
                        // The one second pause gives the link time to settle before the retry.
                        Thread.Sleep(1000);
                        int retval2 = btClient.Connect(rfid);
                        // If the retry fails too, connected stays false and control falls through
                        // to Bluetooth discovery below.
                        if (retval2 == -1 | retval2 == -2 | retval2 == -3)
                        {
                            Log.Write("Connection failed, retval2 = "+retval2,Log.LogType.Debug);
                        }
                        else
                        {
                            Log.Write("Device was found in registry and connection is successful (after reconnect)"+Convert.ToString(btClient.Connected),Log.LogType.Debug);
                            // Any other return value counts as success.
                            connected = true;                       
                            // Cleared so the keep-alive check only counts replies that come after
                            // this connect.
                            dataReceived = false;
                            OnModuleOpened(new ModuleOpenEventArgs(true, "Connection successful, found device in registry"));
                            return;
                        }
                    }
                    else
                    {
                        Log.Write("Device was found in registry and connection is successful" + Convert.ToString(btClient.Connected),Log.LogType.Debug);
                        connected = true;                    
                        dataReceived = false;
                        OnModuleOpened(new ModuleOpenEventArgs(true, "Connection successful, found device in registry"));
                        return;
                    }

                    
                }

                //if device is not found in registry go on discovering.
                if (!connected)
                {
                    Log.Write("Trying to do a bt search",Log.LogType.Debug);
                    try
                    {
                        // Discovery can take a long time, one more reason Open runs on its own
                        // thread.
                        devicelist = btClient.Discover();
                    }
                    catch(Exception dex)
                    {
                        Log.Write("Bluetooth search failed because Discover threw an exception, exception info:"+dex.Message,Log.LogType.Exception);
                        throw new RFIDException("Bluetooth search failed because Discover threw an exception, exception info:"+dex.Message);
                    }

                    if (devicelist != null)
                    {
                        if (devicelist.Count > 0)
                        {
                            foreach (Device device in devicelist)
                            {
                                // Only devices whose name matches the fixed btEndpointDevice name
                                // are tried; all others are skipped.
                                if (device.DeviceName.Equals(btEndpointDevice))
                                {
                                    BTEndpoint rfid = new BTEndpoint(device.Address, SerialServiceGuid);

                                    int retval = btClient.Connect(rfid);
                                   

                                    // A failed connect raises a failed open event and the loop
                                    // goes on to the next device with that name.
                                    if (retval == -1 || retval == -2 || retval == -3)
                                    {
        
                                        Log.Write("Device was found but a connection could not be made",Log.LogType.Debug);
                                        OnModuleOpened(new ModuleOpenEventArgs(false, "Connection failed, tried to find new device"));
                                    }
                                    else
                                    {
                                        Log.Write("Device was found with bt search and connection is successful",Log.LogType.Debug);
                                        long btaddress = device.Address.ToInt64();

                                        // The address is saved so the next Open connects from the
                                        // registry and skips discovery.
                                        btClient.WriteRegistryKey(btaddress, device.DeviceName);
                                        
                                        dataReceived = false;
                                        OnModuleOpened(new ModuleOpenEventArgs(true, "Connection successful, tried to find new device"));
                                        return;
                                    }
                                }
                            }
                            // Reached when no matching device connected, which covers both no name
                            // match and every connect failing.
                            if (!btClient.Connected)
                            {
                                Log.Write("No device was found while searching for bt devices",Log.LogType.Debug);
                                OnModuleOpened(new ModuleOpenEventArgs(false, "Could not find device, is it connected?"));
                            }
                        }
                        else
                        {
                            Log.Write("Device count is 0 so no devices where found while searching for bt devices",Log.LogType.Debug);
                            OnModuleOpened(new ModuleOpenEventArgs(false, "Device could not be found, is it connected alright?"));
                        }
                    }
                    else
                    {
                        // Discover returns null when the search itself failed; callers waiting on
                        // ModuleOpenedEvent are told so.
                        Log.Write("No device was found while searching for bt devices",Log.LogType.Debug);
                        OnModuleOpened(new ModuleOpenEventArgs(false, "Bluetooth search failed"));
                    }
                }
            }
            catch (ThreadAbortException tae)
            {
                Log.Write("A ThreadAbortException has occurred, details: " + tae.Message, Log.LogType.Exception);
            }
            catch (Exception ee)
            {
                Log.Write(ee.Message, Log.LogType.Exception);
                // Every other error is reported as a failed open event instead of being thrown,
                // since no caller is waiting on this thread.
                OnModuleOpened(new ModuleOpenEventArgs(false, "An exception occurred, reason: " + ee.Message));
            }
        }

        /// <summary>
        /// This method initializes the receive thread and starts receiving data forever till reception is stopped.
        /// </summary>
        public void BeginReceiving()
        {
            // Receiving needs a live link; without one the caller gets InvalidOperationException
            // and nothing is started.
            if (btClient.Connected)
            {
                try
                {
                    // Incoming data then reaches btClient_streamDataReceived on the client's
                    // receive thread.
                    btClient.BeginReceive();
                }
                catch(NullReferenceException nullrefex)
                {
                    Log.Write("A null reference exception occurred in BeginReceiving(), exception details: "+nullrefex.Message,Log.LogType.Exception);
                    throw new NullReferenceException("There is no connection with the rfid module, please, call BeginOpen() first, extra info: " + nullrefex.Message);
                }
                catch (Exception ee)
                {
                    Log.Write("An unknown error occurred in BeginReceiving(), exception details: "+ee.Message,Log.LogType.Exception);
                    throw new RFIDException("An exception occurred while calling BeginReceive(), exception details: " + ee.Message);
                }
            }
            else
            {
                Log.Write("There is no connection with the RFID reader module yet. Please call BeginOpen() first. InvalidOperationException thrown.", Log.LogType.Exception);
                throw new InvalidOperationException("There is no connection between the pocket pc and the device so reception cannot take place yet, please call BeginOpen() first");
            }
        }

        /// <summary>
        /// This method stops the communication between the RFID module and the pocket pc.
        /// </summary>
        public void Close()
        {
            if (Connected)
            {
                try
                {
                    // The receive thread is stopped before joining the open thread so no more data
                    // events come in while closing.
                    btClient.StopReceiveThread();
                    // This blocks until Open has finished, which can include discovery time.
                    openThread.Join();
                    if (timeoutStarted)
                        StopTimeout();                   
                }
                catch (Exception ee)
                {
                    Log.Write("An unknown exception occurred in Close(), exception details: "+ee.Message,Log.LogType.Exception);
                    throw new RFIDException(ee.Message);
                }
            }
            // The field is cleared even when the client was not connected.
            connected = false;    
        }

        /// <summary>
        /// This method stops the communication with the RFID module and the power notifications.
        /// </summary>
        public void Exit()
        {
            if (Connected)
            {
                try
                {
                    Log.Write("Calling Exit()",Log.LogType.Debug);
                    btClient.StopReceiveThread();
                    // Joining waits for any Open still running before power notifications are
                    // stopped.
                    openThread.Join();
                    // StopPowerNotify throws while keep-alive messages are running, and that error
                    // is rethrown as RFIDException.
                    if (powerManager.NotificationsEnabled)
                        StopPowerNotify();                    
                }
                catch (Exception ee)
                {
                    Log.Write("An unknown exception occurred in Close(), exception details: "+ee.Message,Log.LogType.Exception);
                    throw new RFIDException(ee.Message);
                }
            }
            else
            {
                // Without a link only the power notifications are stopped.
                if (powerManager.NotificationsEnabled)
                    StopPowerNotify();
            } 

            connected = false;
        }

        /// <summary>
        /// Method used to start the rfid module timeout timer, after the
        /// start timeout, the device application has to send some commands periodically
        /// so the timeout timer gets reset. The timer will call TimeoutTimerCallback() 
        /// every second to decrement the readTimeout. If the value reaches zero the event
        /// EventMeassurementHandeling will be fired and the timer gets disabled.
        /// You can call RFIDModuleTimeout Property to reset your timeout delay.
        /// </summary>
        public void StartReadTimeOut()
        {
            // A second call, or a call without a link, throws; the message names only the missing
            // connection.
            if (!timeoutStarted && btClient.Connected)
            {
                // Due time 0 and period 1000 make the first tick at once and one tick per second
                // after that.
                timeoutTimer = new System.Threading.Timer(new TimerCallback(TimeoutTimerCallback), null, 0, 1000);
                timeoutStarted = true;
                // The counter is cleared after the timer is made, so a first tick that runs early
                // may be lost.
                timerCounter = 0;
                Log.Write("Calling StartReadTimeout()",Log.LogType.Debug);
            }
            else
            {
                throw new InvalidOperationException("Read timeout cannot be started since there is no connection");
            }
        }

        /// <summary>
        /// Method used to disable the device sleep mode , this method will
        /// call PreventDeviceSleepCallback() every 30 seconds.
        /// </summary>
        public void PreventDeviceSleep()
        {
            // The first reset comes 30 seconds after the call, then every 30 seconds.
            preventSleepTimer = new System.Threading.Timer(new TimerCallback(PreventDeviceSleepCallback), null, 30000, 30000);
            Log.Write("Calling PreventDeviceSleep()",Log.LogType.Debug);
        }

        /// <summary>
        /// This method changes the current state of the bluetooth adapter.
        /// You can turn the bluetooth adapter back on with this method,
        /// when it is off, or you can turn the radio off, after which you
        /// will not be able to communicate with the RFID module.
        /// </summary>
        /// <returns>Returns true when sucessfull otherwise false</returns>
        public bool SetBTState(bool on)
        {
            try
            {
                // Only RFIDException is caught; other errors from the client pass to the caller
                // unchanged.
                return btClient.SetBTHState(on);
            }
            catch(RFIDException ee)
            {
                Log.Write("An unknown exception occurred in SetBTState(), exception details: "+ee.Message,Log.LogType.Exception);
                throw new RFIDException("An exception occurred while calling SetBTState, exception details: " + ee.Message);
            }
        }
    
       
        /// <summary>
        /// This method is called to determine the connection state. It writes the module
        /// to give a response on the command GetModuleSerialNumber and than after the
        /// timeout value determines if a response is given .
        /// </summary>
        public void SendAliveMessages()
        {
            // Init sets powerNotifyStarted to true, so this throws until the power notifications
            // have been stopped.
            if (!powerNotifyStarted)
            {
                // The flag stops StopPowerNotify from running while the probes are active.
                sendAliveMessagesStarted = true;
                // Due time 0 sends the first probe at once, then one every 5 seconds.
                writeTimeoutTimer = new System.Threading.Timer(new TimerCallback(CheckConnectionState), writeTimeoutTimer,0, 5000);
            }
            else
            {
                sendAliveMessagesStarted = false;
                Log.Write("StartPowerNotify() is running so this method can not be called",Log.LogType.Exception);
                throw new InvalidOperationException("StartPowerNotify() is running so this method can not be called");
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// This method is fired when there is a thread that has stopped its execution due to exceptions.
        /// </summary>
        /// <param name="e">
        /// Object that specifies the information about the exception and the code that indicates which
        /// thread stopped with an exception.
        /// </param>
       
        protected virtual void OnModuleReceiveThreadExceptionOccurred(ReceiveThreadExceptionsEventargs e)
        {
            // The null check keeps a raise with no subscribers from throwing; handlers run on the
            // raising thread.
            if (ModuleReceiveThreadExceptionOccurredEvent != null)
                ModuleReceiveThreadExceptionOccurredEvent(e);
        }

        /// <summary>
        /// Method used to send data from the RFID module to the user interface part of this application.
        /// </summary>
        /// <param name="e">
        /// Event data containing the raw received bytes from the rfid module and the formatted data in a useable message receive object.
        /// </param>
        protected virtual void OnModuleDataReceived(DataEventArgs e)
        {
            // Handlers run on the client's receive thread, not on a UI thread.
            if (ModuleDataReceivedEvent != null)
                ModuleDataReceivedEvent(this, e);
        }

        /// <summary>
        /// Method used to notify the user interface part of this application when the reader module has been succesfully opened or not.
        /// </summary>
        /// <param name="e">
        /// Event data indicating whether the module has been succesfully opened.
        /// </param>
        protected virtual void OnModuleOpened(ModuleOpenEventArgs e)
        {
            if (ModuleOpenedEvent != null)
                ModuleOpenedEvent(this, e);
        }

        /// <summary>
        /// This method is used to send events to other classes as soon as a powerstatechange is detected , so the user of this
        /// dll can take actions.
        /// </summary>
        protected virtual void OnModulePowerStateChanged()
        {
            if (ModulePowerStateChangedEvent != null)
                ModulePowerStateChangedEvent();
        }

        /// <summary>
        /// method OnDataSend Handles the event send of mehtod sendData and invokes his own event DataSendEvent.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event data indicating whether the send was successful.</param>
        protected virtual void OnDataSend(object sender, DataSendEventArgs e)
        {
            if (ModuleDataSendEvent != null)
                ModuleDataSendEvent(this, e);
        }

        /// <summary>
        /// This method is used to send events to other classes as soon as a connection state with the
        /// module has changed , so the user of the module can take actions.
        /// </summary>
        /// <param name="e">
        /// The event object which is used to send the event in which connected or disconnected is
        /// transported.
        /// </param>
        protected virtual void OnModuleConnectionStateChanged(ConnectionStateChangedArgs e)
        {
            if (ModuleConnectionStateChangedEvent != null)
                ModuleConnectionStateChangedEvent(e);
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Method used to start all objects used for the bluetooth communication.
        /// </summary>
        private void Init()
        {
            btClient = new Client();
            powerManager = new PowerManager();
            // Power events are turned on at construction, so suspend and resume are handled from
            // the start.
            powerManager.EnableEvents();
            // This flag blocks SendAliveMessages until StopPowerNotify has run.
            powerNotifyStarted = true;
            // A resume is reported as a disconnect, since the link does not survive suspend.
            powerManager.PowerStateResume += new EventHandler(powerManager_PowerNotifyResumeStateTransition);
            // Received bytes go through btClient_streamDataReceived, which frames and decodes
            // them.
            btClient.streamDataReceived += new Client.StreamDataReceived(btClient_streamDataReceived);
            btClient.streamDataSend += new Client.StreamDataSend(btClient_streamDataSend);
            powerManager.PowerStateTransition += new PowerManager.PowerManagerPowerStateTransition(powerManager_PowerStateTransition);
            btClient.ReceiveThreadExceptionsEvent += new Client.ReceiveThreadExceptionsHandler(btClient_ReceiveThreadExceptionsEvent);
           
        }

        /// <summary>
        /// Method used to stop the powernotify registration.
        /// </summary>
        private void StopPowerNotify()
        {
            // Power events stay on while keep-alive probes run; in that case this throws.
            if (powerNotifyStarted & !sendAliveMessagesStarted)
            {
                try
                {
                    // The flag is cleared before DisableEvents, so it reads false even if that
                    // call throws.
                    powerNotifyStarted = false;
                    powerManager.DisableEvents();
                }
                catch (Exception ee)
                {
                    Log.Write("An unknown exception occurred in StopPowerNotify(), exception details: "+ee.Message,Log.LogType.Exception);
                    throw new RFIDException(ee.Message);
                }
            }
            else
            {
                Log.Write("StartPowerNotify() not called yet or SendAliveMessages() method is called so this method can not be called",Log.LogType.Exception);
                throw new InvalidOperationException("StartPowerNotify() not called yet or SendAliveMessages() method is called so this method can not be called");
            }
        }

        /// <summary>
        /// Method used to stop the timeout timer and resets the counter.
        /// </summary>
        private void StopTimeout()
        {
            // The counter and the flag are cleared so a later start counts from zero again.
            timerCounter = 0;
            timeoutTimer.Dispose();
            timeoutStarted = false;
        }

        /// <summary>
        /// Timer callback method, the timer is configured at the object initialization.
        /// This method is called every second and decreases the readTimeout value
        /// when the value reaches zero the timer stops and the 
        /// EventMeassurementHandeling event is fired and the timer is disabled.
        /// </summary>
        /// <param name="o">
        /// Standard callback parameter.
        /// </param>
        private void TimeoutTimerCallback(object o)
        {
            // At one tick per second the counter equals the seconds since the last tag or start.
            timerCounter++;

            // With the default 600 the event fires after 600 ticks, ten minutes with no tag.
            if (timerCounter >= rfidModuleTimeout)
            {
                // The timer is stopped first so no more ticks arrive after the event, and a handler
                // can start the read timeout again.
                StopTimeout();
                // The timeout is reported through the power state event; there is no separate
                // timeout event.
                OnModulePowerStateChanged();
            }
        }

        /// <summary>
        /// This method is called every 30 seconds and sets the the idle timer to avoid sleep of the device.
        /// </summary>
        private void PreventDeviceSleepCallback(object o)
        {

            try
            {
                // Resetting the idle timer keeps the device from going idle into suspend, which
                // would break the Bluetooth link.
                CoreDll.SystemIdleTimerReset();
            }
            catch (Exception ee)
            {
                // Errors are only logged, since this runs on a timer thread with no caller to
                // throw to.
                int err = Marshal.GetLastWin32Error();
                Log.Write("An unknown exception occurred in PreventDeviceSleepCallback(), exception details: " + ee.Message+"Win32 Error code:"+err, Log.LogType.Exception);
            }
        }

        /// <summary>
        /// This method is called every time the timer fires an event, every 5 seconds. It is called to
        /// determine weather the link with the pocket pc has been broken. It does this by checking
        /// if it has got any responses on the GetSerialNumber command. If a reponse has been received it
        /// does nothing , otherwise it counts the number of writes without responses. When
        /// the number of writes without reads reaches 2 , a connection state event is thrown indicating
        /// that the module is disconnected. And the timer is disposed.
        /// </summary>
        /// <param name="o"></param>
        private void CheckConnectionState(object o)
        {
            // The probe is sent before the check, so a reply counts at the next tick, 5 seconds
            // later.
            try
            {
                GetSerialNumber();
            }
            catch (Exception ee)
            {
                // A probe that cannot be sent on a broken link counts as one without a reply, since
                // this runs on a timer thread with no caller to throw to.
                Log.Write("An exception occurred in CheckConnectionState(), exception details: " + ee.Message, Log.LogType.Exception);
            }
            // Any data received counts as a reply, not only the serial number answer.
            if (!dataReceived)
            {
                writesWithoutReturns++;
                // Two ticks in a row with no data, about 10 seconds, are taken as a lost link.
                if (writesWithoutReturns >= 2)
                {
                    // The counter is cleared and the timer disposed, so the disconnect is raised
                    // only once.
                    writesWithoutReturns = 0;
                    writeTimeoutTimer.Dispose();
                    // The client flag is cleared so Connected reports false and later commands
                    // fail.
                    btClient.Connected = false;
                    timeoutStarted = false;
                    OnModuleConnectionStateChanged(new ConnectionStateChangedArgs(ModuleConnectionState.Disconnected));
                }
            }
            else
            {
                writesWithoutReturns = 0;
                // Cleared so the next tick sees only data that comes after this check.
                dataReceived = false;
            }
        }
        
        
        /// Method used to syncronize event calls.
        void btClient_streamDataSend(object sender, DataSendEventArgs e)
        {
            // A new event object is raised with this class as sender, so callers never see the
            // client.
            if (e.SendSuccesfull)
            {
                OnDataSend(this, new DataSendEventArgs(true));
            }
            else
            {
                OnDataSend(this, new DataSendEventArgs(false));
            }

        }

        /// <summary>
        /// Method used to syncronize event calls and make a copy of the received buffer,
        /// insert these bytes into the ringbuffer and look for messages, if a message
        /// is found the received message object will be made and the event DataEvent
        /// will be fired.
        /// </summary>
        void btClient_streamDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // Set first so the keep-alive check counts this read as a reply even if decoding
                // fails below.
                dataReceived = true;
                int length = 0;
                Log.Write("Received buffer size: " + e.DataSize, Log.LogType.Debug);
                // Bytes go into the ring buffer, so a message split over several reads is joined
                // before decoding.
                ringbuffer.Insert(e.ReceivedData);

                Log.Write("Searching for messages in ringbuffer", Log.LogType.Debug);
                // The loop drains every complete message, since one read can hold several replies.
                while (ringbuffer.ReadMessage(ref receivebuffer, ref length) == true)
                {

                    Log.Write("Found a message", Log.LogType.Debug);
                    ReceivedMessage rec = new ReceivedMessage();
                    // A new array per message keeps the bytes handed to a handler from changing
                    // with the next message.
                    rawData = new byte[length];
                    Array.Copy(receivebuffer, rawData, length);
                    Log.Write("Creating message object", Log.LogType.Debug);
                    Log.Write("Raw message bytes: " + Helper.ConvertByteToHexString(rawData), Log.LogType.Debug);
                    rec.FillMessage(rawData);
                    Log.Write("Created message object", Log.LogType.Debug);
                    if (rec.TypeOfMessage == ReceivedMessage.MessageType.Tag)
                    {
                        // Each tag read restarts the read timeout count, so the timeout only runs
                        // out when no tag is seen.
                        timerCounter = 0;
                    }
                    // Messages that fail the CRC are dropped without any event.
                    if (rec.CrcOk)
                    {
                        OnModuleDataReceived(new DataEventArgs(rawData, rec));
                    }
                }
            }
            catch (Exception ee)
            {
                // Errors are logged and swallowed so the receive thread keeps running after a bad
                // message.
                Log.Write("An exception occurred in btClient_streamDataReceived, details: "+ee.Message,Log.LogType.Exception);
            }


         
        }

        /// <summary>
        /// This method handles any powerstate transition events , and passes it on to the
        /// user of the RFIDModule class. The event is called when the device comes out of suspend
        /// mode. When this event has been called this means that the connection to the device
        /// has been broken and that need to be build up again in order to be able to stop communication
        /// the PowerClose() method must be called.
        /// </summary>
        /// <param name="sender">The Object that inoked this event.</param>
        /// <param name="e">Event data that can be passed to the receiver of the event.</param>
        void powerManager_PowerNotifyResumeStateTransition(object sender, EventArgs e)
        {
            Log.Write("A resume state transition event has occurred", Log.LogType.Debug);
            // After resume the link is gone, so callers are told to reopen.
            OnModuleConnectionStateChanged(new ConnectionStateChangedArgs(ModuleConnectionState.Disconnected));
        }

        /// <summary>
        /// This method handles any power events , for example when the device needs to
        /// enter suspend mode then this callback method is called and the user can determine what
        /// to do with it . In this case if the device key is pushed on the pocket pc then
        /// the device will be put into suspend mode. The user of this module can than say
        /// if the receive thread or the reading thread should be stopped and call the approriate
        /// method in order not to twart the proper functioning of the application and the removal of
        /// threads from memory.
        /// </summary>
        /// <param name="sender">The Object that invoked this event.</param>
        /// <param name="e">Event data that can be passed to the receiver of the event.</param>
        void powerManager_PowerStateTransition(object sender, PowerStateTransitionEventArgs e)
        {
            Log.Write("Power state transition occurred, details: " + (uint)e.powerState, Log.LogType.Debug);

            // Only suspend is acted on; all other power states are just logged.
            if (e.powerState == PowerManager.PowerState.Suspend)
            {
                // Close stops the receive thread before suspend, so it is not left on a dead link.
                Close();
                Log.Write("Client closed", Log.LogType.Debug);
            }
        }

        /// <summary>
        /// This method handles all exception that could happen in the threads that run as 
        /// long as the time the user continuously reads in the module. It passes the
        /// exceptions that have occurred to the user of the UI , this error can for example
        /// be used to write a reset to the module.
        /// </summary>
        /// <param name="sender">
        /// The object that was used to invoke this event.
        /// </param>
        /// <param name="e">
        /// Event data that can be send to the receiver, in this case e contains thread information 
        /// and the information about the exception that occurred.
        /// </param>
        void btClient_ReceiveThreadExceptionsEvent(object sender, ReceiveThreadExceptionsEventargs e)
        {
            // A new args object is raised so the handler sees the message and code but not the
            // client's sender.
            OnModuleReceiveThreadExceptionOccurred(new ReceiveThreadExceptionsEventargs(e.ErrorMessage,e.ErrorCode));
        }
        #endregion

        private enum SentCommand
        {
            None,
            CommandGetTimeout,
        };

        private delegate void WaitForReturn();

        /// <summary>
        /// The serial port service id used for every connect endpoint.
        /// </summary>
        static Guid SerialServiceGuid = new Guid("{00001101-0000-1000-8000-00805F9B34FB}");   
        /// <summary>
        /// Discovery connects only to devices whose name matches this string exactly.
        /// </summary>
        private const string btEndpointDevice = "Free2move WU";
        private Agrident_ABR105 agrident_module;

        private string filepath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase)+"\\rfidlog.txt";

        private CircularBuffer ringbuffer;
        private byte[] receivebuffer;
        private byte[] rawData;
        private Client btClient;
        private DeviceList devicelist;
        private PowerManager powerManager;
        private DataReceivedEventArgs eventArgs;
        private bool connected = false;
      
        private Timer writeTimeoutTimer;

        /// <summary>
        /// Start value of the single read timeout, the same value Reset sends.
        /// </summary>
        private int singleReadTimeout = 254;

        /*
         Timeout for the device, if this elapses and no user uses the rfid module methods
         then the device does not answer on a getTimeout command so the device is assumed to
         be unplugged. Set this value as you like , keeping in mind that every value you set
         in this variable is in seconds(so 600 = 10 minutes). Also keep in mind that after 254 seconds of
         continuously reading the tag disappears during this 254seconds a number of gettimeout actions are
         performed automatically regardless of this setting.
         */        
        private int rfidModuleTimeout = 600;

        /*
         * Timer used to determine the amount of elapsed time after the connection has been abrubtly broken because
         * powermanagement sets device into sleep mode
         */
        private System.Threading.Timer timeoutTimer;

        /// <summary>
        /// Kept here so the idle timer resets of PreventDeviceSleep go on after a garbage collection.
        /// </summary>
        private System.Threading.Timer preventSleepTimer;

        private System.Threading.Thread openThread;
        /*
         * variables used to determine that there have been no responses on the module during the last 60 seconds
         * - the time that has passed.
         */
        private int timerCounter = 0;        
        private bool timeoutStarted = false;
        /// <summary>
        /// Set by the receive handler and cleared by the keep-alive check and by each open.
        /// </summary>
        private bool dataReceived = false;
        /// <summary>
        /// Two in a row raise the disconnect event.
        /// </summary>
        private int writesWithoutReturns = 0;

        private bool powerNotifyStarted = false;
        private bool sendAliveMessagesStarted = false;

        /// <summary>
        /// Only used to number open attempts in the log.
        /// </summary>
        private int openAttempt = 1;
    }
}
