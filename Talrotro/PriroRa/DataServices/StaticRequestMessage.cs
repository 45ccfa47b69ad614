/*
 * Builds a static-data request for a set of securities and fields, optionally with override fields
 * and their string values. The constructors check the counts before anything is serialized.
 * SerializeMessageBody then writes into MessageBody in a fixed order: all security names, all
 * qualifiers, the field identifiers, and finally the override identifiers and values. Serialize
 * only delegates to the base class and flushes.
 */
namespace Talrotro.PriroRa.DataServices
{
	using System;
	using Talrotro.Api.DataTypes;
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.Util;

	/// <summary>
	/// Summary description for StaticRequestMessage.
	/// </summary>
	internal sealed class StaticRequestMessage : ClientRequest
	{  
		#region Constructors
		/// <summary>
		/// Null or empty arrays raise ArgumentException. _DefaultMaxSecurities (10) and
		/// _DefaultMaxFields (50) are instance field initializers, so they already hold their
		/// values when these checks run.
		/// </summary>
		public StaticRequestMessage(uint correlationID, int addressFrom, Security[] securities, Field[] fields): base(correlationID, MessageTypeCode.StaticRequestWithBlame)
		{
			_securities = securities;
			_fields = fields;
			_overrideFields = new Field[0];
			_overrideValues = new string[0];
			_IPv4Address = addressFrom;

			if ( (_securities == null) || (_securities.Length == 0) )
				throw new ArgumentException("No securities specified", "securities");

			if ( (_fields == null) || (_fields.Length == 0) )
				throw new ArgumentException("No fields specified", "fields");

			if (_securities.Length > _DefaultMaxSecurities)
				throw new ArgumentException("number of securities is greater than maximum of 10", "securities");

			if (_fields.Length > _DefaultMaxFields)
				throw new ArgumentException("Number of fields is greater than maximum of 50", "fields");
		}

		/// <summary>
		/// Chains to the first constructor, so its null, empty and limit checks run before this
		/// body. A null overrideFields or overrideValues then raises NullReferenceException on
		/// Length rather than ArgumentException.
		/// </summary>
		public StaticRequestMessage(uint correlationID, int addressFrom, Security[] securities, Field[] fields,
			Field[] overrideFields, string[] overrideValues): this(correlationID, addressFrom, securities, fields)
		{
			_securities = securities;
			_fields = fields;
			_overrideFields = overrideFields;
			_overrideValues = overrideValues;
			_IPv4Address = addressFrom;

			if (_securities.Length == 0)
				throw new ArgumentException("No securities specified", "securities");

			if (_fields.Length == 0)
				throw new ArgumentException("No fields specified", "fields");

			if (_securities.Length > _DefaultMaxSecurities)
				throw new ArgumentException("number of securities is greater than maximum of 50", "securities");

			if (_fields.Length > _DefaultMaxFields)
				throw new ArgumentException("Number of fields is greater than maximum of 10", "fields");

			// Up to 20 override fields are accepted, and each override field needs exactly one
			// value at the same index.
			if (_overrideFields.Length > 20)
				throw new ArgumentException("Number of override fields is greater than maximum of 10", "fields");

			if (_overrideFields.Length != overrideValues.Length)
				throw new ArgumentException("Number of override fields does not equal number of override values", "fields");
				
		}

		public override void Serialize(NetworkOrderWriter writer, bool mac)
		{
			base.Serialize(writer, mac);
			writer.Flush();
		}

		/// <summary>
		/// Serializes the network message to memory.
		/// </summary>
		public override void SerializeMessageBody()
		{
			NetworkOrderWriter writer = new NetworkOrderWriter(this.MessageBody, false);

			writer.Write(_IPv4Address);			// ip address

			// security count
			writer.Write(_securities.Length);		// security count	

			// Get names for each security
			for (int i=0; i < _securities.Length; i++)
			{
				// write out nul-format name
				_securities[i].SerializeNormalizedSecurityName(writer.BaseStream);
			}

			// Get qualifier for each security
			for (int i=0; i < _securities.Length; i++)
			{
                // Qualifiers are written only after every name, so the body holds two parallel
                // blocks of _securities.Length entries each.
                _securities[i].SerializeQualifier(writer);
			}

			// field count
			writer.Write(_fields.Length);
			for (int i = 0; i < _fields.Length; i++) 
			{
				_fields[i].SerializeFieldIdentifier(writer);
			}

			// override field count
			writer.Write(_overrideFields.Length);

			// Override identifiers are written as one block and their values as a second block in
			// the same order, so they pair by index.
			for (int i = 0; i < _overrideFields.Length; i++)
			{
				_overrideFields[i].SerializeFieldIdentifier(writer);
			}
			for (int i = 0; i < _overrideFields.Length; i++)
			{ 
				// Each value is sent as its ASCII bytes plus one trailing zero byte. ibboNul is
				// one byte longer than ibbo, length always equals ibbo.Length, and the last byte
				// stays 0. For "ABC" the bytes 41 42 43 00 are written.
				byte[] ibbo = System.Text.Encoding.ASCII.GetBytes(_overrideValues[i]);
				byte[] ibboNul = new byte[ibbo.Length + 1];
				int length = (ibbo.Length < ibboNul.Length ? ibbo.Length : ibboNul.Length);

				Buffer.BlockCopy(ibbo, 0, ibboNul, 0, length);
				writer.Write(ibboNul);
			}

			writer.Flush();
		}
		#endregion

		#region Properties
		public Security[] Securities
		{
			get { return _securities; }
		}

		public Field[] Fields
		{
			get { return _fields; }
		}

		public Field[] OverrideFields
		{
			get { return _overrideFields; }
		}

		public string[] OverrideValues
		{
			get { return _overrideValues; }
		}
		#endregion

		#region Private data members
		private int _IPv4Address;

		private Security[] _securities;

		private Field[] _fields;

		private Field[] _overrideFields;

		private string[] _overrideValues;

		private readonly int _DefaultMaxSecurities = 10;
		private readonly int _DefaultMaxFields = 50;
		#endregion
	}
}
