namespace Talrotro.PriroRa.DataServices
{
	using System;
	using Talrotro.Api;
	using Talrotro.Api.DataTypes;
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.Transport;
	using Talrotro.PriroRa.Util;

	/// <summary>
	///	Broker Data Intraday Service request message
	/// </summary>
	internal sealed class TimeseriesRequestMessage : ClientRequest
	{
		#region Enums
		[Flags]
		public enum Flags
		{
			BTimeSeriesSEARCH	= 0x1,	// search by partial ticker; otherwise, use exact ticker
			BTimeSeriesBARS		= 0x2,	// return bars: OPEN, HIGH, LOW, CLOSE
			BTimeSeriesNOFLTR	= 0x4,
			BTimeSeriesBARSFILL	= 0x10,	// return bars with filling the holes
			BTimeSeriesRAWTICKS	= 0x100
		}

		public enum FieldReference
		{
			// The defaults
			LastTrade		= 1,
			Bid				= 31,
			Ask				= 32
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Bar request. BARS is always set, whatever flags the caller passes. The times are
		/// converted from UTC to the TalrotroDateTime form.
		/// </summary>
		public TimeseriesRequestMessage(
			uint correlationID,
			int addressFrom,
			Flags flags,
			Security security,
			System.DateTime startTimeUTC,
			System.DateTime endTimeUTC,
			int barSize,
			FieldReference fieldReference)
			: base(correlationID, MessageTypeCode.TimeSeriesRequest)
		{
			_security = security;
			if (_security == null)
				throw new ArgumentException("No security specified", "security");
			_IPv4Address = addressFrom;

			_daysBack = 0;
			// OR keeps the caller's flags and adds BARS, so passing BARS again makes no
			// difference.
			_flags = (int)Flags.BTimeSeriesBARS | (int) flags;
			_compressionType = 1; // no compression
			// The key type sent to the receiver is the security's qualifier.
			_keyType = (int)security.Qualifier;
			_barStartTime = TalrotroDateTime.ToTalrotroTime(startTimeUTC);
			_barEndTime = TalrotroDateTime.ToTalrotroTime(endTimeUTC);
			_barSize = barSize;
			_fieldReference = (int)fieldReference;
		}

		/// <summary>
		/// Tick request. RAWTICKS and BARS are always set, and bar size and field reference are
		/// sent as zero.
		/// </summary>
		public TimeseriesRequestMessage(
			uint correlationID,
			int addressFrom,
			Flags flags,
			Security security,
			System.DateTime startTimeUTC,
			System.DateTime endTimeUTC)
			: base(correlationID, MessageTypeCode.TimeSeriesRequest)
		{
			_security = security;
			if (_security == null)
				throw new ArgumentException("No security specified", "security");
			_IPv4Address = addressFrom;

			_daysBack = 0;
			_flags = (int)Flags.BTimeSeriesRAWTICKS | (int) Flags.BTimeSeriesBARS;
			_flags |= (int)flags;
			_compressionType = 1; // no compression
			_keyType = (int)security.Qualifier;
			_barStartTime = TalrotroDateTime.ToTalrotroTime(startTimeUTC);
			_barEndTime = TalrotroDateTime.ToTalrotroTime(endTimeUTC);
			_barSize = 0;
			_fieldReference = 0;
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

			// Write client IP address
			writer.Write(_IPv4Address);

			// Write security name
			int total = _security.SerializeNormalizedSecurityName(writer.BaseStream);

			// Write out zero bytes to fill to end of 32-byte allotment
			for (int i = total; i < 32; i++)
				writer.Write((byte)0);
			
			// Write days back
			writer.Write(_daysBack);
			
			// Write flags
			writer.Write(_flags);
			
			// Write compression type
			writer.Write(_compressionType);

			// Write key type
			writer.Write(_keyType);

			// Write start time
			writer.Write(_barStartTime);

			// Write end time
			writer.Write(_barEndTime);

			// Write bar size
			writer.Write(_barSize);

			// Write field reference
			writer.Write(_fieldReference);

			writer.Flush();
		}
		#endregion

		#region Properties

		#region Security
		public Security Security
		{
			get
			{
				return _security;
			}
		}
		#endregion

		#region Days back
		public int DaysBack
		{
			get
			{
				return _daysBack;
			}
		}
		#endregion

		#region Key type
		public int KeyType
		{
			get
			{
				return _keyType;
			}
		}
		#endregion

		#region Bar start time
		public int BarStartTime
		{
			get
			{
				return _barStartTime;
			}
		}
		#endregion

		#region Bar end time
		public int BarEndTime
		{
			get
			{
				return _barEndTime;
			}
		}
		#endregion

		#region Bar size
		public int BarSize
		{
			get
			{
				return _barSize;
			}
		}
		#endregion

		#region Field reference
		public FieldReference FieldRef
		{
			get
			{
				return (FieldReference)_fieldReference;
			}
		}
		#endregion

		#endregion

		#region Private data members
		private int _IPv4Address;

		private Security _security;

		private int _daysBack;

		private int _flags;

		private int _compressionType;

		private int _keyType;

		private int _barStartTime;

		private int _barEndTime;

		private int _barSize;

		private int _fieldReference;
		#endregion
	}
}
