using System;
using System.IO;
using System.Text;
using System.Net;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// This class converts the network order numerical primitives in the underlying stream to host order when 
	/// returned to the caller.
	/// </summary>
	public sealed class HostOrderReader : BinaryReader
	{
		#region data
		private bool _closeBaseStream;
		#endregion
		#region constants 
		/// <summary>
		/// Width of a 32 bit floating point number in bytes.
		/// </summary>
		public const int LENGTH_OF_SINGLE = 4;
		/// <summary>
		/// Width of a 64 bit floating point number in bytes.
		/// </summary>
		public const int LENGTH_OF_DOUBLE = 8;
		#endregion
		#region constructors

		/// <summary>
		/// Constructs an instance with the specified underlying stream.
		/// </summary>
		/// <param name="stream">The stream from which to retrieve data.</param>
		public HostOrderReader(MemoryStream stream) : base(stream)
		{
		}

		/// <summary>
		/// Constructs an instance with the specified underlying stream and character encoding.
		/// </summary>
		/// <param name="stream">The stream from which to retrieve data.</param>
		/// <param name="enc">The character encoding.</param>
		public HostOrderReader(MemoryStream stream, Encoding enc) : base(stream, enc)
		{
		}
		/// <summary>
		/// Constructs an instance with the specified underlying stream and boolean parameter.
		/// </summary>
		/// <param name="stm">The stream from which to retrieve data.</param>
		/// <param name="closeBaseStream">true to close the underlying stream when BinaryReader.Close() is called, false otherwise.</param>
		public HostOrderReader(Stream stm, bool closeBaseStream) : base(stm)
		{_closeBaseStream=closeBaseStream;}
		#endregion

		#region properties

		/// <summary>
		/// Close underlying stream and resources.
		/// </summary>
		public override void Close()
		{
			// never use this option for now
			if (this._closeBaseStream)
				base.Close();
		}

		/// <summary>
		/// Returns underlying memory stream
		/// </summary>
		public MemoryStream BaseMemoryStream
		{
			get
			{
				return (MemoryStream)this.BaseStream;
			}
		}

		#endregion

		#region override methods

		/// <summary>
		/// Reads an 8-byte unsigned integer from the current stream.
		/// </summary>
		/// <returns>An 8-byte unsigned integer read from the current stream.</returns>
		public override ulong ReadUInt64()
		{
			// Casts through long so the signed NetworkToHostOrder overload swaps the bytes; the
			// bit pattern is kept.
			return (ulong)IPAddress.NetworkToHostOrder((long)base.ReadUInt64());
		}

		/// <summary>
		/// Reads an 8-byte signed integer from the current stream.
		/// </summary>
		/// <returns>An 8-byte signed integer read from the current stream.</returns>
		public override long ReadInt64()
		{
			return IPAddress.NetworkToHostOrder(base.ReadInt64());
		}


		/// <summary>
		/// Reads a 32-bit signed integer from the current stream.
		/// </summary>
		/// <returns>A 32-bit signed integer read from the current stream.</returns>
		public override int ReadInt32()
		{
			return IPAddress.NetworkToHostOrder(base.ReadInt32());
		}

		/// <summary>
		/// Reads a 32-bit unsigned integer from the current stream.
		/// </summary>
		/// <returns>A 32-bit unsigned integer read from the current stream.</returns>
		public override uint ReadUInt32()
		{
			return (uint)IPAddress.NetworkToHostOrder((int)base.ReadUInt32());
		}

		/// <summary>
		/// Reads a 32-bit floating point number from the current stream.
		/// </summary>
		/// <returns>A 32-bit floating point number read from the current stream.</returns>
		public override float ReadSingle()
		{
			byte[] inBuf = ReadBytes(LENGTH_OF_SINGLE);
			// Reversing the raw bytes assumes a little-endian host. The sign-free byte swap keeps
			// NaN and infinity bit patterns intact.
			Array.Reverse(inBuf);

			float rv = BitConverter.ToSingle(inBuf, 0);

			return rv;
		}

		/// <summary>
		/// Reads a 64-bit floating point number from the current stream.
		/// </summary>
		/// <returns>A 64-bit floating point number read from the current stream.  In MDE Platform
		/// the value returned by this method may be NaN, PositiveInfinity or NegateInfinity.  
		/// NEVER RE-SERIALIZE THESE VALUES!!!  THIS CAN POSSIBLY CORRUPT DATA!
		/// The wire protocol send them as-is.</returns>
		public override double ReadDouble()
		{
			byte[] inBuf = ReadBytes(LENGTH_OF_DOUBLE);
			Array.Reverse(inBuf);

			double rv = BitConverter.ToDouble(inBuf, 0);
			
			return rv;
		}

		/// <summary>
		/// Reads a 16-bit signed integer from the current stream.
		/// </summary>
		/// <returns>A 16-bit signed integer read from the current stream.</returns>
		public override short ReadInt16()
		{
			return IPAddress.NetworkToHostOrder(base.ReadInt16());
		}
		/// <summary>
		/// Reads an 16-bit unsigned integer from the current stream.
		/// </summary>
		/// <returns>A 16-bit unsigned integer read from the current stream.</returns>
		public override ushort ReadUInt16()
		{
			return (ushort)IPAddress.NetworkToHostOrder((short)base.ReadUInt16());
		}
		#endregion
		#region methods
		public int[] ReadInt32Array(int count)
		{
			int[] rv = new int[count];
			int ret = ReadInt32Array(rv, 0, count);
			if (ret < count)
			{
				throw new EndOfStreamException();
			}
			return rv;
		}

		public int ReadInt32Array(int[] intArray, int index, int count)
		{
			if (intArray == null)
			{
				throw new ArgumentNullException("intArray");
			}

			// The length check runs before the sign checks, so a negative index can surface as
			// ArgumentException, or as IndexOutOfRange inside the loop.
			if (intArray.Length - index < count)
			{
				throw new ArgumentException("The count of Int32s to read is greater than the buffer length indicated by intArray and index");
			}

			if (index < 0)
			{
				throw new ArgumentOutOfRangeException("index", index, "index must be non-negative");
			}

			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count", count, "count must be non-negative");
			}

			for (int i = 0; i < count; i++)
			{
				intArray[index + i] = ReadInt32();
			}

			return count;
		}
		#endregion
	}
}
