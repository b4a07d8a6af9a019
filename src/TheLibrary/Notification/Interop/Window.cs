using System;

namespace Quanonor.PocketPC.TheLibrary.Notification.Interop
{
	/// <summary>
	/// Converts times to and from the native 16-byte SYSTEMTIME: year, month, day of week, day,
	/// hour, minute, second and milliseconds, each 16 bits. An all-zero block means no time and
	/// stands for DateTime.MinValue.
	/// </summary>
	internal sealed class Window
	{
		private Window() { }

		public static DateTime FromSystemTime(byte[] data)
		{
			if (BitConverter.ToUInt16(data, 0) == 0)
				return DateTime.MinValue;
			return new DateTime(BitConverter.ToUInt16(data, 0), BitConverter.ToUInt16(data, 2), BitConverter.ToUInt16(data, 6),
				BitConverter.ToUInt16(data, 8), BitConverter.ToUInt16(data, 10), BitConverter.ToUInt16(data, 12), BitConverter.ToUInt16(data, 14));
		}

		public static byte[] ToSystemTime(DateTime value)
		{
			byte[] data = new byte[16];
			if (value == DateTime.MinValue)
				return data;
			int[] fields = new int[] { value.Year, value.Month, (int)value.DayOfWeek, value.Day, value.Hour, value.Minute, value.Second, value.Millisecond };
			for (int i = 0; i < fields.Length; i++)
				BitConverter.GetBytes((ushort)fields[i]).CopyTo(data, i * 2);
			return data;
		}
	}
}
