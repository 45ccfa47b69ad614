using Talrotro.PriroRa.DataServices.MetaData;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
	/// <summary>
	/// Abstract base class for bb ticks, provides common properties such as
	/// monitor id and tick type.
	/// </summary>
	internal abstract class BaseTick
	{
		#region Private Member Variables

		/// <summary>
		/// Subclasses set this field directly in their constructors, because the public property
		/// has no setter.
		/// </summary>
		protected int _monitorID;
		protected TickType _tickType;
        /// <summary>
        /// A hybrid tick never reads the long-tick extension, even when the monitor id has the
        /// long-tick bit set.
        /// </summary>
        protected bool _isHybridTick;
        protected bool _isExtendedRawTick;
        #endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseTick"/> class.
		/// </summary>
		protected BaseTick()
		{
		}

		/// <summary>
		/// Decode the tick contents.
		/// </summary>
		/// <param name="reader">The reader.</param>
		internal abstract void DecodeTick(HostOrderReader reader);

		/// <summary>
		/// Gets the monitor id.
		/// </summary>
		/// <value>The monitor id.</value>
		public int MonitorID
		{
			get	{ return _monitorID; }
		}

		/// <summary>
		/// This is write-only, so internal code can reassign the monitor id after construction
		/// while callers only read it.
		/// </summary>
		internal int InternalMonitorID
		{
			set { _monitorID = value; }
		}

		/// <summary>
		/// Gets the type of the tick.
		/// </summary>
		/// <value>The type of the tick.</value>
		public TickType TickType
		{
			get	{ return _tickType; }
		}

		/// <summary>
		/// Gets if its a hybrid tick
		/// </summary>
		public bool IsHybridTick
		{
			get { return _isHybridTick; }
		}

        /// <summary>
        /// Gets if its Extended Raw Tick
        /// </summary>
        public bool IsExtendedRawTick
        {
            get { return _isExtendedRawTick; }
        }
	}
}
