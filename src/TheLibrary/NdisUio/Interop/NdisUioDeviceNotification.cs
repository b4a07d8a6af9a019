/*
 * Decodes and encodes a notification laid out as a 32-bit type, a fixed 520-byte field holding a
 * NUL-terminated UTF-16 device name, then a 32-bit offset and size that locate optional status
 * bytes. GetBytes writes the status bytes straight after the header, so the offset it writes
 * equals Size.
 */
using System;
using System.IO;
using Quanonor.PocketPC.TheLibrary.Messaging;
using System.Text;

namespace Quanonor.PocketPC.TheLibrary.NdisUio.Interop
{
	public class NdisUioDeviceNotification : Message
	{
		private NotificationType _notificationType;
		private string _deviceName = string.Empty;
		private byte[] _statusBuffer = new byte[0];

		/// <summary>
		/// 4 + 260 × 2 + 2 × 4 = 532 bytes, the fixed header that comes before any status bytes.
		/// </summary>
		public static readonly int Size = sizeof(uint) + Constants.MAX_PATH * 2 + sizeof(uint)*2;

		public NdisUioDeviceNotification( byte[] data, MessageQueueFlags flags ) : base( flags )
		{
			using ( MemoryStream stream = new MemoryStream( data, false ) )
			using ( BinaryReader reader = new BinaryReader( stream ) )
			{
				_notificationType = (NotificationType)Enum.ToObject( typeof(NotificationType), reader.ReadUInt32() );

				byte[] buffer = reader.ReadBytes(Constants.MAX_PATH*2);
				// Steps one UTF-16 code unit at a time and stops at the first 0x0000. If the field
				// has no terminator, the name stays empty.
				for ( int i = 0; i < buffer.Length; i+=2 )
				{
					if ( ( buffer[i] == 0 ) &&
						( buffer[i+1] == 0 ) )
					{
						_deviceName = System.Text.Encoding.Unicode.GetString( buffer, 0, i );
						break;
					}
				}

				// This message may be truncated at this point
				if ( stream.Length == stream.Position )
					return;
								
				// The offset counts from the start of data. When the message ends here,
				// _statusBuffer stays empty.
				int statusBufferOffset = (int)reader.ReadUInt32();
				int statusBufferSize = (int)reader.ReadUInt32();

				// The test is written as offset > length - size so that offset + size cannot
				// overflow. Counts above int.MaxValue turn negative in the cast and are rejected.
				// With 540 bytes of data and offset 532, size 8 passes and size 9 throws.
				if ( ( statusBufferOffset < 0 ) ||
					( statusBufferSize < 0 ) ||
					( statusBufferOffset > data.Length - statusBufferSize ) )
					throw new ArgumentException( "The status buffer lies outside the notification data.", "data" );

				_statusBuffer = new byte[ statusBufferSize ];
				Array.Copy( data, statusBufferOffset, _statusBuffer, 0, statusBufferSize );
			}
		}

		public override byte[] GetBytes()
		{
			using ( MemoryStream stream = new MemoryStream() )
			using ( BinaryWriter writer = new BinaryWriter( stream ) )
			{
				writer.Write( (uint)_notificationType );

				byte[] buffer = new byte[Constants.MAX_PATH * 2];
				// The appended '\0' is the terminator the constructor scans for. A name of more
				// than 259 characters does not fit the 520-byte field, and CopyTo throws.
				byte[] deviceName = System.Text.Encoding.Unicode.GetBytes( _deviceName + '\0' );
				deviceName.CopyTo(buffer, 0);
				writer.Write( buffer );

				writer.Write( (uint)Size );
				writer.Write( (uint)_statusBuffer.Length );
				writer.Write( _statusBuffer );

				return stream.ToArray();
			}
		}

		public NotificationType NotificationType
		{
			get { return _notificationType; }
		}

		public string DeviceName
		{
			get { return _deviceName; }
		}

		public byte[] GetStatusBuffer()
		{
			// Hands out a copy so callers cannot change the stored bytes.
			return ((byte[])_statusBuffer.Clone());
		}
	}
}
