/*
 * Reads and writes a device-change message: a 16-byte class GUID, a 32-bit field that is skipped
 * on read and written as zero, a 32-bit attached flag, then a byte count followed by that many
 * bytes of UTF-16 name. GetBytes writes the fields in the same order and writes the flag as 1 or
 * 0.
 */
using System;
using System.IO;
using System.Text;
using Quanonor.PocketPC.TheLibrary.Messaging;

namespace Quanonor.PocketPC.TheLibrary.PowerManagement.Interop
{
	internal class DevDetail : Message
	{
		private Guid _deviceClass;
		private bool _isAttached;
		private string _name;

		public static readonly int Size = 548;

		public DevDetail( byte[] data, MessageQueueFlags flags ) : base( flags )
		{
			using ( MemoryStream ms = new MemoryStream( data, false ) )
			using ( BinaryReader br = new BinaryReader( ms ) )
			{
				_deviceClass = new Guid( br.ReadBytes( 16 ) );
				br.ReadUInt32();
				_isAttached = ( br.ReadInt32() != 0 );

				int nameSize = br.ReadInt32();
				// The count is in bytes and must fit in what is left after the 28-byte header. For
				// example, 60 bytes of data leaves 32, so a count of 40 throws.
				if ( ( nameSize < 0 ) || ( nameSize > ms.Length - ms.Position ) )
					throw new ArgumentException( "The device name lies outside the notification data.", "data" );
				_name = Encoding.Unicode.GetString( br.ReadBytes( nameSize ), 0, nameSize );
			}
		}

		public override byte[] GetBytes()
		{
			using ( MemoryStream ms = new MemoryStream() )
			using ( BinaryWriter bw = new BinaryWriter( ms ) )
			{
				bw.Write( _deviceClass.ToByteArray() );
				bw.Write( 0u );
				bw.Write( ( _isAttached ) ? 1 : 0 );

				byte[] name = Encoding.Unicode.GetBytes( _name );

				bw.Write( name.Length );
				bw.Write( name );

				return ms.ToArray();
			}
		}

		public Guid DeviceClass
		{
			get { return _deviceClass; }
		}

		public bool IsAttached
		{
			get { return _isAttached; }
		}

		public string Name
		{
			get { return _name; }
		}
	}
}
