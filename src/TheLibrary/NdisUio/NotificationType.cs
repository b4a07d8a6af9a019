/*
 * Bit flags for adapter notifications, so several can be combined in one value.
 */
namespace Quanonor.PocketPC.TheLibrary.NdisUio
{
	[System.Flags]
	public enum NotificationType : uint {
		
		ResetStart	 		= 0x00000001,
		ResetEnd	 		= 0x00000002,
		MediaConnect	 	    = 0x00000004,
		MediaDisconnect             = 0x00000008,
		Bind		 		= 0x00000010,
		Unbind 	   	 	    = 0x00000020,
		AdapterArrival   	    = 0x00000040,
		AdapterRemoval   	    = 0x00000080,
		DevicePowerUp		    = 0x00000200,
		DevicePowerDown	            = 0x00000400,

		/// <summary>
		/// All combines the ten flags above. Bit 0x100 is not among them, so All equals 0x6FF.
		/// </summary>
		All			 = NotificationType.ResetStart | NotificationType.ResetEnd | NotificationType.MediaConnect | 
						   NotificationType.MediaDisconnect | NotificationType.Bind | NotificationType.Unbind |
						   NotificationType.AdapterArrival | NotificationType.AdapterRemoval |
						   NotificationType.DevicePowerUp | NotificationType.DevicePowerDown
	}
}
