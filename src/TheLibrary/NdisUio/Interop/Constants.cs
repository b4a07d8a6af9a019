/*
 * Holds the flag values and I/O control codes used by this library's NDIS user-mode I/O interop.
 * Each control code is packed the way the Windows CTL_CODE macro does it: the device type from bit
 * 16 up, the required access in bits 14 and 15, the function number shifted left by 2, and the
 * transfer method in the low two bits.
 */
namespace Quanonor.PocketPC.TheLibrary.NdisUio.Interop
{
	public sealed class Constants
	{
		/// <summary>
		/// No instance can be created, so every member is reached through the type.
		/// </summary>
		private Constants() {}

		/// <summary>
		/// Maximum path length supported by NDIS Uuio.
		/// </summary>
		internal static readonly int MAX_PATH = 260;
		internal static uint GENERIC_READ = 0x80000000;
		internal static uint GENERIC_WRITE = 0x40000000;
		internal static uint FILE_SHARE_READ = 0x00000001;
		internal static uint FILE_SHARE_WRITE = 0x00000002;
		internal static uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
		internal static uint FILE_FLAG_OVERLAPPED = 0x40000000;
		internal static uint OPEN_EXISTING = 3;
		internal static uint FILE_DEVICE_NETWORK = 0x00000012;
		internal static uint FILE_DEVICE_PHYSICAL_NETCARD = 0x00000017;
		internal static uint FILE_ANY_ACCESS = 0;
		internal static uint METHOD_BUFFERED = 0;
		internal static uint METHOD_OUT_DIRECT = 2;
		/// <summary>
		/// (0x17 &lt;&lt; 16) | (0 &lt;&lt; 14) | (0 &lt;&lt; 2) | 2 gives 0x00170002. It is the
		/// only code here that uses METHOD_OUT_DIRECT.
		/// </summary>
		internal static uint IOCTL_NDIS_QUERY_GLOBAL_STATS = ( (FILE_DEVICE_PHYSICAL_NETCARD << 16) | (FILE_ANY_ACCESS << 14) | (0 << 2) | METHOD_OUT_DIRECT );
		/// <summary>
		/// (0x12 &lt;&lt; 16) | (0x200 &lt;&lt; 2) gives 0x00120800. The codes below change only
		/// the function number, so 0x201 gives 0x00120804.
		/// </summary>
		internal static uint IOCTL_NDISUIO_OPEN_DEVICE = ((FILE_DEVICE_NETWORK << 16) | (FILE_ANY_ACCESS << 14) | (0x200 << 2) | METHOD_BUFFERED);
		internal static uint IOCTL_NDISUIO_QUERY_OID_VALUE = ((FILE_DEVICE_NETWORK << 16) | (FILE_ANY_ACCESS << 14) | (0x201 << 2) | METHOD_BUFFERED);
		internal static uint IOCTL_NDISUIO_QUERY_BINDING = ((FILE_DEVICE_NETWORK << 16) | (FILE_ANY_ACCESS << 14) | (0x203 << 2) | METHOD_BUFFERED);
		internal static uint IOCTL_NDISUIO_SET_OID_VALUE = ((FILE_DEVICE_NETWORK << 16) | (FILE_ANY_ACCESS << 14) | (0x205 << 2) | METHOD_BUFFERED);
		internal static uint IOCTL_NDISUIO_OPEN_WRITE_DEVICE = ((FILE_DEVICE_NETWORK << 16) | (FILE_ANY_ACCESS << 14) | (0x206 << 2) | METHOD_BUFFERED);
		internal static uint IOCTL_NDISUIO_REQUEST_NOTIFICATION = ((FILE_DEVICE_NETWORK << 16) | (FILE_ANY_ACCESS << 14) | (0x207 << 2) | METHOD_BUFFERED);
		internal static uint IOCTL_NDISUIO_CANCEL_NOTIFICATION = ((FILE_DEVICE_NETWORK << 16) | (FILE_ANY_ACCESS << 14) | (0x208 << 2) | METHOD_BUFFERED);
		internal static string NDISUIO_DEVICE_NAME = "UIO1:";
	}

}
