/*
 * Reads an application info reply body: three header integers, an optional four-byte server API
 * id, and then the whole body again as raw application id bytes.
 */
using System;

using Talrotro.PriroRa;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.PriroRaProtocol
{
	/// <summary>
	/// Server reply carrying the application info.
	/// </summary>
	internal sealed class ApplicationInfoReplyMessage : ServerResponse
	{
		private byte[] _applicationId;

		/// <summary>
		/// These stay -1, and both byte arrays stay null, when the body is empty.
		/// </summary>
		private int _version = -1;
		private int _type = -1;
		private int _idLength = -1;

		private int _errorCode;

		private byte[] _serverAPIApplicationId;

		#region properties
		public byte[] ApplicationId
		{
				get { return this._applicationId; }
		}

		public int ErrorCode
		{
				get { return this._errorCode; }
		}

		public int Version
		{
				get { return this._version; }
		}

		public int Type
		{
				get { return this._type; }
		}

		public int ApplicationIdLength
		{
				get { return this._idLength; }
		}

		public byte[] ServerAPIApplicationId
		{
				get { return this._serverAPIApplicationId; }
		}
		#endregion

		protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
		{
			if (bodyLen > 0)
			{	
				this._errorCode = (int) PacketMisc;

				this._version = reader.ReadInt32();
				this._type = reader.ReadInt32();
				this._idLength = reader.ReadInt32();
			
				// A body of at least 16 bytes carries the extra id; otherwise four zero bytes are
				// used. Both branches rewind to the body start, so a bodyLen of 20 reads 12 bytes,
				// then 4 more, steps back 16 and copies all 20.
				if (bodyLen - sizeof(Int32)*3 >= 4)
				{
					// there is a server API app id ( second level id! )
					this._serverAPIApplicationId = reader.ReadBytes(4);
					reader.BaseMemoryStream.Position -= 4*4;	// 3 ints and then read 4 byte array
				}
				else
				{
					this._serverAPIApplicationId = new byte[4];
					reader.BaseMemoryStream.Position -= sizeof(Int32)*3;						
				}
				
				// ApplicationId therefore includes the header integers.
				this._applicationId = reader.ReadBytes(bodyLen);
			}
		}
	}
}
