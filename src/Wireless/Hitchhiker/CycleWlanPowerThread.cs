using System;
using System.ComponentModel;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Diagnostics;
using Quanonor.PocketPC.TheLibrary.NdisUio;
using Quanonor.PocketPC.TheLibrary.Threading;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	/// <summary>
	/// Turns the WLAN adapter off and on again so that it picks up new TCP/IP settings. Each state
	/// is raised once its step is done: Initial, TurningOff (power off), Unbinding (NDISUIO reported
	/// the unbind), TurningOn (power on), Binding (NDISUIO reported the bind), Finish. StateChanged
	/// is raised on the worker thread.
	/// </summary>
	public class CycleWlanPowerThread : ExtendedThread
	{
		/// <summary>
		/// Device class of NDIS network adapters, which SetDevicePower names with POWER_NAME.
		/// </summary>
		private const string NdisDeviceClass = "{98C5250D-C29A-4985-AE5F-AFE5367E5006}\\";
		private const uint PowerName = 1;

		private string             _adapterName;
		private NotificationType   _received;
		private readonly object    _receivedSyncRoot = new object();

		public CycleWlanPowerThread( string adapterName ) : base( "CycleWlanPowerThread" )
		{
			_adapterName = adapterName;
		}

		public event CycleWlanPowerStateChangedEventHandler StateChanged;

		protected virtual void OnStateChanged( CycleWlanPowerState state )
		{
			if( StateChanged != null )
			{
				StateChanged( this, new CycleWlanPowerStateChangedEventArgs( state ) );
			}
		}

		/// <summary>
		/// A failing step is logged and ends the cycle at Finish; an interrupt ends it at once.
		/// </summary>
		protected override void ThreadStart()
		{
			try
			{
				// Listening starts before the power is touched, so no notification is missed.
				using( DeviceNotifier notifier = new DeviceNotifier( NotificationType.Bind | NotificationType.Unbind ) )
				{
					notifier.DeviceNotification += new DeviceNotificationEventHandler( Notifier_DeviceNotification );
					OnStateChanged( CycleWlanPowerState.Initial );
					SetPower( PowerState.D4 );
					OnStateChanged( CycleWlanPowerState.TurningOff );
					WaitFor( NotificationType.Unbind );
					OnStateChanged( CycleWlanPowerState.Unbinding );
					SetPower( PowerState.D0 );
					OnStateChanged( CycleWlanPowerState.TurningOn );
					WaitFor( NotificationType.Bind );
					OnStateChanged( CycleWlanPowerState.Binding );
				}
			}
			catch( ThreadInterruptedException )
			{
				return;
			}
			catch( Win32Exception e )
			{
				Logger.WriteLine( "Cycling the power of {0} failed: {1}", _adapterName, e.Message );
			}
			OnStateChanged( CycleWlanPowerState.Finish );
		}

		private void SetPower( PowerState state )
		{
			int result = NativeMethods.SetDevicePower( NdisDeviceClass + _adapterName, PowerName, state );

			if( result != Win32Error.Success )
			{
				throw( new Win32Exception( result ) );
			}
		}

		/// <summary>
		/// Sleeps until NDISUIO has reported the notification for this adapter.
		/// </summary>
		private void WaitFor( NotificationType type )
		{
			while( true )
			{
				lock( _receivedSyncRoot )
				{
					if( ( _received & type ) != 0 )
					{
						return;
					}
				}
				Sleep( 100 );
			}
		}

		private void Notifier_DeviceNotification( object sender, DeviceNotificationEventArgs args )
		{
			if( String.Compare( args.DeviceName, _adapterName, true, System.Globalization.CultureInfo.InvariantCulture ) == 0 )
			{
				lock( _receivedSyncRoot )
				{
					_received |= args.NotificationType;
				}
			}
		}
	}
}
