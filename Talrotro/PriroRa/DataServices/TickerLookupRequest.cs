/*
 * Builds a ticker lookup request from a product key, a name and a token. The constructor checks
 * the length of each one, and each is written as zero-terminated ASCII after the sender address.
 * Serialize only delegates to the base class and flushes.
 */
namespace Talrotro.PriroRa.DataServices
{
	using System;
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.Util;

	internal sealed class TickerLookupRequest : ClientRequest
	{
		#region Constructor

		/// <summary>
		/// A null string argument throws NullReferenceException at its Length check. productKey may
		/// hold up to 11 characters, and name and token up to 81.
		/// </summary>
		public TickerLookupRequest(
			uint correlationID,
			int addressFrom,
			string productKey,
			string name,
			string token)
			: base(correlationID, MessageTypeCode.TickerLookupRequest)
		{
			// Parameter checks
			if (productKey.Length > 11)
				throw new ArgumentException("Length must be less than 12", "productKey");

			if (name.Length > 81)
				throw new ArgumentException("Length must be less than 82", "name");

			if (token.Length > 81)
				throw new ArgumentException("Length must be less than 82", "token");

			_productKey = productKey;
			_name = name;
			_token = token;
			_IPv4Address = addressFrom;
		}
		#endregion

		public override void Serialize(NetworkOrderWriter writer, bool mac)
		{
			base.Serialize(writer, mac);
			writer.Flush();
		}

		#region Overrides
		
		/// <summary>
		/// Serializes the message body into memory.
		/// </summary>
		public override void SerializeMessageBody()
		{
			NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);

			// Write IP address
			writer.Write(_IPv4Address);

			// Write product key
			byte[] b = System.Text.Encoding.ASCII.GetBytes(_productKey);
			// At most 10 bytes of the key are written, followed by a zero byte. Name and token are
			// capped at 80 bytes the same way, so a 5-character name takes 6 bytes.
			writer.Write(b, 0, b.Length > 10 ? 10 : b.Length);
			writer.Write((byte)0);

			// Write name
			b = System.Text.Encoding.ASCII.GetBytes(_name);
			writer.Write(b, 0, b.Length > 80 ? 80 : b.Length);
			writer.Write((byte)0);

			// Write token
			b = System.Text.Encoding.ASCII.GetBytes(_token);
			writer.Write(b, 0, b.Length > 80 ? 80 : b.Length);
			writer.Write((byte)0);
            
			writer.Flush();
		}
		#endregion

		#region Private data members
		private int	_IPv4Address;
		private string _productKey;
		private string _name;
		private string _token;
		#endregion
	}
}
