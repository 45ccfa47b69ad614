/*
 * Session-init message that can carry an application byte block after the base body; the block is
 * written only when it is non-empty, and on read it is everything past one integer unless the
 * message is an echo.
 */
using Talrotro.PriroRa.Util;


namespace Talrotro.PriroRa.BBCommProtocol
{
	public class SessionInitTaggedMessage : SessionInitMessage
	{
		private byte[] _AppSessionInfo;

		protected internal SessionInitTaggedMessage() : base()
		{
		}

		public SessionInitTaggedMessage( uint correlationID, int serviceCode, byte[] SessionInfo ) : base( correlationID, serviceCode )
		{
			_AppSessionInfo = SessionInfo;
		}

		public byte[] AppSessionInfo
		{
			get { return this._AppSessionInfo; }
		}

		public override void SerializeMessageBody()
		{
			base.SerializeMessageBody ();

			NetworkOrderWriter writer = new NetworkOrderWriter(MessageBody, false);
			if (_AppSessionInfo != null && _AppSessionInfo.Length > 0)
			{
				writer.Write(_AppSessionInfo);
			}
			writer.Flush();
		}

		protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
		{
			base.DeserializeMessageBody (reader, bodyLen);
			
			if (IsEcho == false)
			{
				// For example, a 20-byte body gives 16 bytes of app data, while a 4-byte body
				// gives none and leaves the field unchanged.
				int appDataLen = bodyLen - sizeof(int);
				if (appDataLen > 0)
				{
					_AppSessionInfo = reader.ReadBytes(appDataLen);
				}
			}
		}
	}
}
