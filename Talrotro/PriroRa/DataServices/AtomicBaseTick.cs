using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
	/// <summary>
	/// Abstract base class for all atomic tick types, provides common
	/// header properties such as the subscription stream identifier.
	/// </summary>
	internal abstract class AtomicBaseTick
	{
		/// <summary>
		/// This is fixed at construction; every tick from one subscription stream carries the same
		/// identifier.
		/// </summary>
		protected readonly long _subscriptionStreamIdentifier;

		private int _time;
		private TickFormatType _formatCode;
		private byte _eventLengthWords;
		private ushort _eventId;

		private ushort _extendedTickLengthWords;
		private ushort _extendedEventId;
		private bool _extensionBit;
		private int _totalTickLength;

		public enum TickFormatType
		{
			/// <summary>
			/// Self-Describing / Embedded Metadata
			/// </summary>
			SelfDescription	= 0,
			/// <summary>
			/// Classic type
			/// </summary>
			Classic			= 1,
			/// <summary>
			/// Dictionary based ticks
			/// </summary>
			DictionaryBased = 2,
			/// <summary>
			/// Raw ticks
			/// </summary>
			Raw				= 3,
		}

		/// <summary>
		/// Each subclass reads its own body from the reader, which must already be positioned past
		/// the header.
		/// </summary>
		internal abstract void DecodeTick(HostOrderReader reader);

		/// <summary>
		/// Initializes a new instance of the <see cref="AtomicBaseTick"/> class.
		/// </summary>
		public AtomicBaseTick(long subscriptionStreamIdentifier)
		{
			_subscriptionStreamIdentifier = subscriptionStreamIdentifier;
		}

		/// <summary>
		/// Gets the subscription stream identifier.
		/// </summary>
		/// <value>The subscription stream identifier.</value>
		public long SubscriptionStreamIdentifier
		{
			get	{ return _subscriptionStreamIdentifier; }
		}

		public int Time
		{
			get	{ return _time; }
			set { _time = value; }
		}

		public TickFormatType FormatCode
		{
			get { return _formatCode; }
			set	{ _formatCode = value; }
		}

		public byte EventLengthInWords
		{
			get { return _eventLengthWords; }
			set	{ _eventLengthWords = value; }
		}

		public ushort EventId
		{
			get	{ return _eventId; }
			set	{ _eventId = value; }
		}

		/// <summary>
		/// The header grows from 16 to 20 bytes when the extension bit is set, so the bit must be
		/// set before this size is used to find the tick body.
		/// </summary>
		public int TickHeaderSizeInBytes
		{
			get
			{
				if (this.IsExtensionEvent)
				{
					return 20;
				}
				else
				{
					return 16;
				}
			}
		}

		public int TotalTickLengthInBytes
		{
			get { return _totalTickLength; }
			set	{ _totalTickLength = value; }
		}

		public ushort ExtendedTickLengthInWords
		{
			get { return _extendedTickLengthWords; }
			set	{ _extendedTickLengthWords = value; }
		}

		public ushort ExtendedEventId
		{
			get	{ return _extendedEventId; }
			set {_extendedEventId = value; }
		}

		public bool IsExtensionEvent
		{
			get	{ return _extensionBit; }
			set { _extensionBit = value; }
		}
	}
}
