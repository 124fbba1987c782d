/*
 * Turns Windows CE power notifications into .NET events. EnableEvents creates the write side of a
 * named message queue and starts a worker thread that opens the read side of the same queue. It
 * waits on an AutoResetEvent until that reader exists, then registers the write handle for every
 * notification type. The worker blocks on a close event and the queue, then parses each message
 * and dispatches it by type to the On* methods, which raise the events on that worker thread. A
 * battery-info message also refreshes the cached battery properties. DisableEvents stops
 * notifications, wakes and joins the worker, and closes the handles; Dispose and the finalizer
 * call it.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;

using RFID.Logging;


namespace RFID.PowerManagement
{
	#region Event Arguments...
	/// <summary>
	/// Carries the decoded battery snapshot from a PBT_POWERINFOCHANGE message.
	/// </summary>
	internal class PowerStatusInfoChangedEventArgs : EventArgs
	{
		public readonly PowerManager.PowerStatusInfo PowerStatusInfo;
		internal PowerStatusInfoChangedEventArgs(PowerManager.PowerStatusInfo info)
		{
			PowerStatusInfo = info;
		}
	}
	
	internal class PowerStatusChangedEventArgs : EventArgs
	{	
		public readonly PowerManager.PowerState rPowerState;
		internal PowerStatusChangedEventArgs(PowerManager.PowerState state)
		{
			rPowerState = state;
		}

		public PowerManager.PowerState powerState
		{
			get { return rPowerState;}
		}
	}

	internal class PowerStateTransitionEventArgs : EventArgs
	{
		public readonly PowerManager.PowerState rPowerState;
		
		internal PowerStateTransitionEventArgs(PowerManager.PowerState state)
		{
			rPowerState = state;
		}

		public PowerManager.PowerState powerState
		{
			get { return rPowerState;}
		}
	}
	
	
	/// <summary>
	/// This type exposes no property, and PowerStateResume is a plain EventHandler, so a subscriber
	/// must cast e to read rPowerState.
	/// </summary>
	internal class PowerStateResumeEventArgs : EventArgs
	{
		public readonly PowerManager.PowerState rPowerState;
		internal PowerStateResumeEventArgs(PowerManager.PowerState state)
		{
			rPowerState = state;
		}
	}

	#endregion Event Arguments

	internal class PowerManager : System.ComponentModel.Component
	{
		#region Constants

		/// <summary>
		/// INFINITE means the worker's wait has no timeout; WAIT_OBJECT_0 is the return that means
		/// handle index 0, the close event, was signaled.
		/// </summary>
		private const UInt32 INFINITE = 0xFFFFFFFF;
		private const int WAIT_OBJECT_0 = 0;
		private const int EVENT_SET = 3;

		#endregion

		#region MSGQUEUE Struct

		/// <summary>
		/// The sequential layout matches the native options struct, so dwSize must hold the
		/// marshalled size before CreateMsgQueue is called. bReadAccess 0 opens a write handle and
		/// 1 opens a read handle.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct MSGQUEUEOPTIONS 
		{
			public UInt32 dwSize;
			public UInt32 dwFlags;
			public UInt32 dwMaxMessages;
			public UInt32 cbMaxMessage;
			public Int32  bReadAccess;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct MSGQUEUEINFO 
		{
			public UInt32 dwSize;
			public UInt32 dwFlags;
			public UInt32 dwMaxMessages;
			public UInt32 cbMaxMessage;
			public UInt32 dwCurrentMessages;
			public UInt32 dwMaxQueueMessages;
			public UInt16 wNumReaders;
			public UInt16 wNumWriters;
		}

		#endregion

		#region Message Queue Calls
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern IntPtr CreateMsgQueue(string lpName, ref MSGQUEUEOPTIONS lpOptions);
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern IntPtr OpenMsgQueue(IntPtr hSrcProc, IntPtr hMsgQ,ref MSGQUEUEOPTIONS lpOptions);
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int ReadMsgQueue(IntPtr hMsgQ, Byte[] lpBuffer, UInt32 cbBufferSize,
			out UInt32 lpNumberOfBytesRead, UInt32 dwTimeout, out UInt32 pdwFlags);
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int WriteMsgQueue(IntPtr hMsgQ, Byte[] lpBuffer, UInt32 cbDataSize,
			UInt32 dwTimeout, UInt32 dwFlags);
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int GetMsgQueueInfo(IntPtr hMsgQ, MSGQUEUEINFO lpInfo);
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int CloseMsgQueue(IntPtr hMsgQ);
		[DllImport("coredll.dll")]
		private static extern int WaitForMultipleObjects(UInt32 nCount, IntPtr[] hHandles, 
			int fWaitAll, UInt32 dwMilliseconds);

		#endregion

		#region Battery Status Struct

		public class PowerStatusInfo
		{
			private int NumLevels;
			public readonly TimeSpan MainBatteryLifeTime;
			public readonly TimeSpan MainBatteryFullLifeTime;
			public readonly TimeSpan BackupBatteryLifeTime;
			public readonly TimeSpan BackupBatteryFullLifeTime;
			public readonly ACLineStatus ACLineStatus;
			public readonly BatteryStatus MainBatteryStatus;
			public readonly int MainBatteryLifePercent;
			public readonly BatteryStatus BackupBatteryStatus;
			public readonly int BackupBatteryLifePercent;

			/// <summary>
			/// The first five values are four-byte ints in machine byte order at offsets 0, 4, 8,
			/// 12 and 16, with lifetimes taken as seconds. A value of 3600 at offset 4 gives a
			/// one-hour MainBatteryLifeTime. The remaining fields are single bytes at offsets
			/// 20–24, so data needs at least 25 bytes or the reads throw.
			/// </summary>
			internal PowerStatusInfo(byte[] data)
			{
				NumLevels = System.BitConverter.ToInt32(data, 0);
				MainBatteryLifeTime = TimeSpan.FromSeconds(System.BitConverter.ToInt32(data, 4));
				MainBatteryFullLifeTime = TimeSpan.FromSeconds(System.BitConverter.ToInt32(data, 8));
				BackupBatteryLifeTime = TimeSpan.FromSeconds(System.BitConverter.ToInt32(data, 12));
				BackupBatteryFullLifeTime = TimeSpan.FromSeconds(System.BitConverter.ToInt32(data, 16));
				ACLineStatus = (ACLineStatus)data[20];
				MainBatteryStatus = (BatteryStatus)data[21];
				MainBatteryLifePercent = data[22];
				BackupBatteryStatus = (BatteryStatus)data[23];
				BackupBatteryLifePercent = data[24];
			}
		}

		#endregion

		#region PowerBroadcast Classes

		/// <summary>
		/// Power Event Message
		/// </summary>
		[Flags]
		private enum PowerEventType
		{
			PBT_TRANSITION = 0x00000001,
			PBT_RESUME = 0x00000002,
			PBT_POWERSTATUSCHANGE = 0x00000004,
			PBT_POWERINFOCHANGE   = 0x00000008,
			PBT_OEMBASE			  = 0x00010000,
			/// <summary>
			/// -1 sets every bit, so casting it to int asks RequestPowerNotifications for all
			/// notification types.
			/// </summary>
			POWER_NOTIFY_ALL	  = -1
		}

		/// <summary>
		/// Reads the raw queue bytes: message type at offset 0, state flags at 4, payload length at
		/// 8, and the payload from offset 12. SystemPowerState copies Length bytes from offset 12,
		/// so Length must be no more than the buffer size minus 12 or BlockCopy throws.
		/// </summary>
		private class POWER_BROADCAST 
		{
			byte [] buffer;

			public POWER_BROADCAST(int size) 
			{
				buffer = new byte[size];
			}
			public byte[] Data { get { return buffer; } } 
			public PowerEventType Message { get { return (PowerEventType)System.BitConverter.ToInt32(buffer,0); } }
			public PowerState Flags { get { return (PowerState)System.BitConverter.ToInt32(buffer,4); } }
			public int Length { get { return System.BitConverter.ToInt32(buffer,8); } }
			public byte[] SystemPowerState 
			{ 
				get 
				{ 
					byte[] data = new byte[Length];
					System.Buffer.BlockCopy(buffer, 12, data, 0, Length);
					return data;
				} 
			}
		}
		#endregion

		/// <summary>
		/// Delegate to handle power status change
		/// </summary>
		public delegate void PowerManagerPowerStateChanged(object sender, PowerStatusChangedEventArgs e);

		/// <summary>
		/// Delegate for power state transition
		/// </summary>
		public delegate void PowerManagerPowerStateTransition(object sender, PowerStateTransitionEventArgs e);

		#region Events...Event Handlers

		/// <summary>
		/// Raised when the device resumes
		/// </summary>
		public event EventHandler PowerStateResume;
		
		/// <summary>
		/// Raised when the power status changes
		/// </summary>
		public event PowerManagerPowerStateChanged PowerStatusChanged;
		
		/// <summary>
		/// Raised when the battery information changes
		/// </summary>
		public event EventHandler PowerStatusInfoChanged;
		
		/// <summary>
		/// Raised on a power state transition
		/// </summary>
		public event PowerManagerPowerStateTransition PowerStateTransition;		

		/// <summary>
		/// Handle of the write queue for power events
		/// </summary>
		private IntPtr queueHandle;

		/// <summary>
		/// Handle of the power notification request
		/// </summary>
		private IntPtr notificationHandle;

		/// <summary>
		/// Event used to stop the worker thread
		/// </summary>
		private IntPtr closeEventHandle;

		/// <summary>
		/// Determine if notifications are enabled
		/// </summary>
		private bool notificationsEnabled;
		
		/// <summary>
		/// percentage of powerleft
		/// </summary>
		private int mainBatteryPercentage; 
		
		/// <summary>
		/// status of battery
		/// </summary>
		private BatteryStatus mainBatteryStatus;
		
		/// <summary>
		/// backup battery percentage
		/// </summary>
		private int backupBatteryPercentage;
		
		/// <summary>
		/// BackupBatteryStatus
		/// </summary>
		private BatteryStatus backupBatteryStatus;
		
		/// <summary>
		/// AC line status
		/// </summary>
		private ACLineStatus aCLineStatus;
		
		/// <summary>
		/// Thread reading the power event queue
		/// </summary>
		private Thread workerThread;
		
		/// <summary>
		/// The worker signals this after it has opened the read queue, and EnableEvents waits for
		/// it before requesting notifications.
		/// </summary>
		private AutoResetEvent sync;
		#endregion Events...Event Handlers

		#region Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public PowerManager()
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Determine if notifications are enabled
		/// </summary>
		public bool NotificationsEnabled
		{
			get
			{
				return notificationsEnabled;
			}
		}

		/// <summary>
		/// Percentage of power is left
		/// </summary>
		public int MainBatteryPercentage
		{
			get
			{
				return mainBatteryPercentage ;
			}
		}

		/// <summary>
		/// Status of the battery
		/// </summary>
		public BatteryStatus MainBatteryStatus
		{
			get
			{
				return mainBatteryStatus;
			}
		}
        
		
		/// <summary>
		/// Backup battery percentage
		/// </summary>
		public int BackupBatteryPercentage
		{
			get
			{
				return backupBatteryPercentage;
			}
		}

		/// <summary>
		/// Status of backup battery
		/// </summary>
		public BatteryStatus BackupBatteryStatus
		{
			get
			{
				return backupBatteryStatus;
			}
		}
			
		/// <summary>
		/// AC line status
		/// </summary>
		public ACLineStatus ACLineStatus
		{
			get
			{
				return aCLineStatus;
			}
		}

		#region Power State Enumerables

		/// <summary>
		/// states of power
		/// </summary>
		public enum PowerState 
		{ 
			/// <summary>
			/// power on
			/// </summary>
			On			= 0x00010000,

			/// <summary>
			/// power off 
			/// </summary>
			Off			= 0x00020000,

			/// <summary>
			/// power critical
			/// </summary>
			Critical	= 0x00040000,
			
			/// <summary>
			/// power boot
			/// </summary>
			Boot		= 0x00080000, 
			
			/// <summary>
			/// power idle
			/// </summary>
			Idle		= 0x00100000,
			
			/// <summary>
			/// power suspend
			/// </summary>
			Suspend		= 0x00200000, 
			
			/// <summary>
			/// reset power 
			/// </summary>
			Reset		= 0x00800000
		}

		public enum PowerOptions
		{
			None		= 0,
			Force		= 0x00001000
		}

		#endregion Power State Enumerables

		/// <summary>
		/// determine if screen is always on
		/// </summary>
		public bool ScreenBacklightAlwaysOn 
		{ 
			get 
			{ 
				// Returns true only while a backlight power requirement handle is held.
				return backlightPowerRequirement != IntPtr.Zero; 
			} 
			set 
			{ 
				if (value)
				{
					// Asks for the backlight device at full power (D0); setting true again keeps
					// the requirement already held.
					if (backlightPowerRequirement == IntPtr.Zero)
						backlightPowerRequirement = CoreDll.SetPowerRequirement("BKL1:", 
							CEDevicePowerState.D0, (uint)CoreDll.PowerReqFlags.POWER_NAME, null, 0);
				}
				else
				{
					if (backlightPowerRequirement != IntPtr.Zero)
					{
						CoreDll.ReleasePowerRequirement(backlightPowerRequirement);
						// Resetting to Zero marks the requirement as released, so a later false or
						// Dispose does not release it again.
						backlightPowerRequirement = IntPtr.Zero;
					}
				}
			} 
		}

        /// <summary>
		/// Sets the system power state
		/// </summary>
		public PowerState SetPowerState
		{
			set
			{
				// Passes no state name and the requested state with Force, so the property can be
				// set but never read.
				CoreDll.SetSystemPowerState(null, value, PowerOptions.Force);
			}
		}

		private IntPtr backlightPowerRequirement = IntPtr.Zero;
		
		#endregion Properties

		#region Container Constructor and Methods
		/// <summary>
		/// This constructor enables events at once; the parameterless constructor does not, so its
		/// callers must call EnableEvents themselves.
		/// </summary>
		public PowerManager(IContainer container)
		{
			container.Add(this);
			EnableEvents();
		}
	
		public void EnableEvents()
		{
			// The flag makes repeated calls do nothing until DisableEvents clears it.
			if (!notificationsEnabled)
			{
				// Create a message queue for for our power events.
				MSGQUEUEOPTIONS options = new MSGQUEUEOPTIONS();
				options.dwSize = (uint)Marshal.SizeOf(options);
				// 1024 matches the POWER_BROADCAST buffer size and the read length the worker
				// uses.
				options.cbMaxMessage = 1024;
				options.bReadAccess = 0;

				// Because the queue is named, the worker's CreateMsgQueue with the same name opens
				// the read side of this same queue.
				queueHandle = CreateMsgQueue("PowerEventQueue", ref options);
				// Create the close event and our thread stuff
				closeEventHandle = CoreDll.CreateEvent(0, false, false, null);
				workerThread = new Thread(new ThreadStart(WorkerThreadProc));
				sync = new AutoResetEvent(false);
				// In design mode the worker is neither started nor awaited, but notifications are
				// still requested; DisableEvents skips the join under the same test.
				if (Site == null || !Site.DesignMode ) 
				{
					workerThread.Start();
					// Wait for thread to create our read queue
					sync.WaitOne();
				}

				// Request power notifications...
				notificationHandle = CoreDll.RequestPowerNotifications(queueHandle, (int)PowerEventType.POWER_NOTIFY_ALL);
				notificationsEnabled = true;
			}
		}

		private void WorkerThreadProc()
		{
			MSGQUEUEOPTIONS options = new MSGQUEUEOPTIONS();
			options.dwSize = (uint)Marshal.SizeOf(options);
			options.cbMaxMessage = 1024;
			options.bReadAccess = 1;

			IntPtr readQueueHandle = CreateMsgQueue("PowerEventQueue", ref options);
			sync.Set();
	
			// The order matters: a return of 0 means the close event fired and ends the loop,
			// while a return of 1 means the queue holds a message.
			IntPtr [] eventHandles = new IntPtr[] { closeEventHandle, readQueueHandle };

			// Any result other than 0, including a failed wait, runs another pass of the loop.
			while (WaitForMultipleObjects((uint) eventHandles.Length, eventHandles, 0, INFINITE) != WAIT_OBJECT_0)
			{
				// look for power event
				POWER_BROADCAST pbr = new POWER_BROADCAST(1024);
				uint read;
				uint flags;

				// The timeout is 0 because the wait has already reported a message. A zero return
				// means the read failed; that message is dropped and the loop waits again.
				if (ReadMsgQueue(readQueueHandle, pbr.Data, 1024, out read, 0, out flags) == 0)
				{
					int err =Marshal.GetLastWin32Error();
				}
				else 
				{
					ProcessPowerBroadcast(pbr);
				}
			}
			// The read handle is closed only after the close event ends the loop.
			CloseMsgQueue(readQueueHandle);
		}

		private void ProcessPowerBroadcast(POWER_BROADCAST pbr)
		{
			// The cases match exact values, so a message with several type bits set falls to
			// default and raises nothing.
			switch (pbr.Message)
			{
				case PowerEventType.PBT_POWERSTATUSCHANGE:
					OnPowerStatusChanged(new PowerStatusChangedEventArgs(pbr.Flags));
					break;

				case PowerEventType.PBT_RESUME:
					OnPowerStateResume(new PowerStateResumeEventArgs(pbr.Flags));
					break;

				case PowerEventType.PBT_POWERINFOCHANGE:
					// This is the only message type whose payload is parsed; the others pass just
					// the state flags from offset 4.
					OnPowerStatusInfoChanged(new PowerStatusInfoChangedEventArgs(new PowerStatusInfo( pbr.SystemPowerState)));
					break;

				case PowerEventType.PBT_TRANSITION:
					OnPowerStateTransition(new PowerStateTransitionEventArgs(pbr.Flags));
					break;

				default:
					break;

			}
		}

		#endregion Container Constructor and Methods

		#region OnMethods
		/// <summary>
		/// Called on the worker thread, so handlers that touch UI controls must marshal back to
		/// their own thread.
		/// </summary>
		protected virtual void OnPowerStateTransition(PowerStateTransitionEventArgs e)
		{
			if(PowerStateTransition != null)
				PowerStateTransition(this, e);
		}

		protected virtual  void OnPowerStateResume(PowerStateResumeEventArgs e)
		{
			if (PowerStateResume != null)
				PowerStateResume(this, e);
		}

		protected virtual void OnPowerStatusChanged(PowerStatusChangedEventArgs e)
		{
			if (PowerStatusChanged != null)
				PowerStatusChanged(this, e);
		}

		protected virtual void OnPowerStatusInfoChanged(PowerStatusInfoChangedEventArgs e)
		{
			// The fields are cached before the event is raised, so handlers reading the properties
			// see the new values.
			mainBatteryPercentage = e.PowerStatusInfo.MainBatteryLifePercent;
			mainBatteryStatus = e.PowerStatusInfo.MainBatteryStatus;
			backupBatteryPercentage = e.PowerStatusInfo.BackupBatteryLifePercent;
			backupBatteryStatus = e.PowerStatusInfo.BackupBatteryStatus;
			aCLineStatus = e.PowerStatusInfo.ACLineStatus;

			if (PowerStatusInfoChanged != null)
				PowerStatusInfoChanged(this, e);
		}
		#endregion OnMethods

		#region Event Handling

		/// <summary>
		/// Disable notification events
		/// </summary>
		public void DisableEvents()
		{
			if (notificationsEnabled)
			{
				// Notifications stop first so that no new messages arrive while the worker shuts
				// down.
				CoreDll.StopPowerNotifications(notificationHandle);
				if (Site == null || !Site.DesignMode)
				{
					// Setting the close event makes the worker's wait return 0. Join then blocks
					// until the worker has closed its read queue.
					CoreDll.EventModify(closeEventHandle, CoreDll.EventModification.EventSet);
					workerThread.Join();
				}
				// The write queue and close event are closed only after the worker has exited,
				// because it waits on the event.
				CloseMsgQueue(queueHandle);
				CoreDll.CloseHandle(closeEventHandle);
				notificationsEnabled = false;
				Log.Write("Disabled Power State Events", Log.LogType.Debug);
			}
		}

		/// <summary>
		/// Disable events when form closed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Parent_Closed(object sender, EventArgs e)
		{
			DisableEvents();
		}

		/// <summary>
		/// Disable events when object disposed
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Also releases any backlight requirement still held, so the backlight is not kept at
			// full power after disposal.
			DisableEvents();
			if (backlightPowerRequirement != IntPtr.Zero)
			{
				CoreDll.ReleasePowerRequirement(backlightPowerRequirement);
				backlightPowerRequirement = IntPtr.Zero;
			}
			base.Dispose (disposing);
		}

		~PowerManager()
		{
			// Runs the same teardown as Dispose when the object is collected without being
			// disposed.
			Dispose(true);
		}

		#endregion Event Handling

	}
}
