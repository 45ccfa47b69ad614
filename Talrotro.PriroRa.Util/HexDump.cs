using System;
using System.Text;
using System.IO;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Prints a byte buffer as a hex memory dump.
	/// </summary>
	public sealed class HexDump
	{
		#region private data
		private MemoryStream m_ms;
		#endregion

		#region constructors

		/// <summary>
		/// Constructs an instance of this class.
		/// </summary>
		/// <param name="bin">Bytes to output in the memory dump.</param> 
		public HexDump(byte[] bin)
		{
			m_ms = new MemoryStream(bin);
		}
		/// <summary>
		/// Constructs an instance of this class.
		/// </summary>
		/// <param name="bin">Bytes to output in the memory dump.</param> 
		/// <param name="ct">Maximum number of bytes to output.</param> 
		public HexDump(byte[] bin, int ct)
		{
			m_ms = new MemoryStream(bin, 0, ct);
		}
		#endregion
		#region methods

		/// <summary>
		/// Formats each byte as two uppercase hex digits plus a space, 3 characters per byte.
		/// </summary>
		struct HexByteArray
		{
			private byte[] arr;
			private const string map = "0123456789ABCDEF";
			
			public HexByteArray(byte[] arr)
			{
				this.arr = arr;
			}

			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();

				foreach (byte b in arr)
					{
						char lowerHex = map[b & 0xf];
						char upperHex = map[b >> 4 & 0xf];

						sb.Append(upperHex);
						sb.Append(lowerHex);
						sb.Append(' ');
					}

				return sb.ToString();
			}
		}

		struct PrintableByteArray
		{
			private byte[] arr;

			public PrintableByteArray(byte[] arr)
			{
				this.arr = arr;
			}

			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();

				foreach (byte b in arr)
				{
					char chr = '.';
					// Bytes are cast straight to char, so values 128-255 are tested as Latin-1
					// code points.
					if ((!Char.IsWhiteSpace((char)b)) && (!Char.IsControl((char)b)))
					{
						chr = (char)b;
					}

					sb.Append(chr);
				}

				return sb.ToString();
			}
		}
		
		/// <summary>
		/// Returns hex memory dump.
		/// </summary>
		public override string ToString()
		{
			byte[] bin = new byte[16];
			int length;
			int pos = 0;

			string rv = "";

			try
			{
				m_ms.Seek(0, SeekOrigin.Begin);

				while ((length = m_ms.Read(bin, 0, bin.Length)) > 0)
				{
					// A short final read is copied into an exact-size array, so the formatters do
					// not print stale bytes left from the previous row.
					byte[] lastBin = bin;

					if (length < bin.Length)
					{
						lastBin = new byte[length];

						for (int i = 0; i < lastBin.Length; i++)
						{
							lastBin[i] = bin[i];
						}
					}

					HexByteArray hbarr = new HexByteArray(lastBin);
					PrintableByteArray pbarr = new PrintableByteArray(lastBin);

					string s1 = pos.ToString("X");
					string s2 = " ";

					int space;
					if (length < 16)
					{
						// Pads a short row so the printable column lines up, e.g. 10 bytes leave
						// 6×3+1=19 spaces. A full row uses the single space from s2.
						space = (16-length)*3+1;
					}
					else
					{
						space = 0;
					}

					// Offset is hex, zero-padded to 5 digits, e.g. 0x20 prints as 00020.
					rv = rv + s1.PadLeft(5, '0') + " " + hbarr + s2.PadLeft(space, ' ') + pbarr + "\r\n";

					pos += length;
				}

			}
			catch (Exception)
			{
				//ignore should be ok
			}

			return rv;
		}
		#endregion
	}
}
