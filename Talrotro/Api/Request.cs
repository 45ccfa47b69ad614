/*
 * Models a data request: securities, fields, override values, currencies and aspect fields, plus
 * date range, subscription, display and routing settings, and the reply handlers that are invoked
 * when results arrive. Callers fill a new instance through the collection properties and setters.
 * Fixup then returns a read-write copy with its dates reconciled, and Validate throws
 * ArgumentException at the first inconsistent combination. GetRequestType classifies the request
 * from its flags, dates and field kinds, and Validate relies on that result. Equality and hashing
 * use only RequestId, which both copy constructors carry over, so a copy equals its source. The
 * request can be written as XML and converted to and from a DataSet, the DataSet side using
 * reflection over its public properties.
 */
using System;
using System.Diagnostics;
using System.Xml;
using Talrotro.Api.DataTypes;
using Talrotro.PriroRa.Util;

namespace Talrotro.Api
{	
	/// <summary>
	/// Implements ICloneable through the read-write copy constructor. ToRequest returns the
	/// instance itself, so code that holds an IRequestBase can reach the concrete Request.
	/// </summary>
	public sealed class Request : IRequestBase, ICloneable
	{
		#region Member Variables
		
		// Collections that make up this Request
		private SecurityCollection				_Securities;
		/// <summary>
		/// The second constructor may build this collection with a field-type mask. NormalizeFields
		/// sorts this same collection in place and removes duplicates from it.
		/// </summary>
		private FieldCollection					_Fields;
		private OverrideFieldValueCollection	_OverrideFieldValues;
		private CurrencyCollection				_Currencies;

		// Simple Properties	
		private SubscriptionMode		_subscriptionMode;
		/// <summary>
		/// Both Validate and GetRequestType branch on this flag. For example, ByDelta mode is
		/// rejected unless it is true, and it decides between RequestForRealtime and
		/// RequestForHeader.
		/// </summary>
		private bool					_monitor;
		private bool					_displayAsQRM;
		private bool					_displayAsYield;
		private bool					_quoteGPA;

		
		/// <summary>
		/// Caller-supplied object carried along untouched. Copies hold the same reference, and
		/// ToString and SerializeToXml emit its ToString only when it is non-null.
		/// </summary>
		private object					_State;
 		/// <summary>
 		/// DateTime.MinValue means unset. Any intraday DateTime that differs from MinValue makes
 		/// Validate apply the intraday pairing rule.
 		/// </summary>
 		private DateTime				_dtStart;
 		private DateTime				_dtEnd;
 		/// <summary>
 		/// Null means unset. History requests use this pair of ExtendedDate values rather than the
 		/// DateTime pair, and Fixup can derive one from the other.
 		/// </summary>
 		private ExtendedDate			_extStartDate;
 		private ExtendedDate			_extEndDate;
 		/// <summary>
 		/// Both non-copy constructors start this at 99999. Nothing in this class checks its range.
 		/// </summary>
 		private int						_maxPoints;
 		private bool					_reverseChronological;
 		private NonTradingDayValue		_nonTradingDayValue;
 		private DisplayNonTradingDays	_displayNonTradingDays;

		private Periodicity             _periodicity;
        /// <summary>
        /// The value -1 means no bar size. Any other value makes Fixup and Validate treat the
        /// request as intraday. A value equal to AspectTimeBarSize.Raw makes GetRequestType pick
        /// raw intraday data.
        /// </summary>
        private int                     _AspectTimeBarSize;
		private AspectFieldCollection	_AspectFields;
        /// <summary>
        /// When non-null, GetRequestType returns RequestForRawData, unless a reporting request was
        /// already matched. That type skips the security and field checks in Validate.
        /// </summary>
        private RawData					_rawData;
		private ILicense				_License;
		
		/// <summary>
		/// Assigned once per new request and carried over by copies. It is the sole input to Equals
		/// and GetHashCode, and it becomes the id attribute in the XML output.
		/// </summary>
		private readonly Guid				_requestId;
		/// <summary>
		/// Starts equal to _requestId and is copied by both copy constructors. Only the internal
		/// setter can make the two ids differ.
		/// </summary>
		private Guid				_internalRequestId;
		private string				_statisticalData;
		private bool				_isReportingRequest;
        /// <summary>
        /// Stores what was set. The IsBidAskFilteredRequest getter reports it only when the adapter
        /// conditions hold.
        /// </summary>
        private bool				_isBidAskFiltered;

		private bool				_tickStream;

		private bool				_isCoreSubscription;
		private bool				_isCCSubscription;
		private bool				_isGreekSubscription;
		private bool				_isMarketDepthSubscription;
		private bool				_isVWAPSubscription;

		/// <summary>
		/// Backing delegate for the ReplyEvent accessors. CallReplyEvent walks its invocation list,
		/// and InvocationListCount and SerializeToXml report how many handlers it holds.
		/// </summary>
		private event ReplyEventHandler	_replyEvent = null;

		// Subscription through Topic
		private bool						_isTopicSubscriptionRequest;
		/// <summary>
		/// Backing delegate for TopicSubscriptionReplyEvent. The accessors of both events accept
		/// handlers only when they match the current value of _isTopicSubscriptionRequest.
		/// </summary>
		private event TopicSubscriptionReplyEventHandler	_topicSubscriptionReplyEvent = null;

		#endregion Member Variables
		
		#region Constructors
		
		// Default Constructor
		public Request()
		{
			// Each new request gets a fresh Guid, and the internal id begins as the same value.
			_requestId = Guid.NewGuid();
			_internalRequestId = _requestId;
		    _Securities		= new SecurityCollection();
			_Fields			= new FieldCollection();
			_OverrideFieldValues = new OverrideFieldValueCollection();
			_Currencies		= new CurrencyCollection();

			// The default constructor starts in ByRequest mode. The filtered constructor below
			// starts in ByField mode instead.
			_subscriptionMode		= SubscriptionMode.ByRequest;
            _periodicity            = Periodicity.Default;
            // -1 is the unset marker that Fixup and Validate compare against.
            _AspectTimeBarSize      = -1;
			_AspectFields			= new AspectFieldCollection();

			_monitor				= false;
			// Starting point count also used by the other non-copy constructor.
			_maxPoints				= 99999;
			_reverseChronological	= false;
			_displayAsYield			= false;
			_quoteGPA				= false;
			_rawData				= null;

			_State = null;

			_License			= null;

			_isCoreSubscription                 = false;
			_isCCSubscription                   = false;
			_isGreekSubscription                = false;
			_isMarketDepthSubscription          = false;
			_isVWAPSubscription					= false;
			_isReportingRequest					= false;

			_isTopicSubscriptionRequest			= false;
		}
		
		// Constructor
		public Request(FieldCollection.FieldTypeMaskValue fieldTypeFilter)
		{
			_requestId = Guid.NewGuid();
			_internalRequestId = _requestId;
		    _Securities		= new SecurityCollection();
			// Only this constructor passes a field-type mask. The read-write copy constructor
			// builds its FieldCollection from the items alone, without passing a mask.
			_Fields			= new FieldCollection(fieldTypeFilter);
			_OverrideFieldValues = new OverrideFieldValueCollection();
			_Currencies		= new CurrencyCollection();

			// ByField mode is also the one mode that Validate accepts for topic-subscription
			// requests.
			_subscriptionMode		= SubscriptionMode.ByField;
            _periodicity            = Periodicity.Default;
            _AspectTimeBarSize      = -1;
			_AspectFields			= new AspectFieldCollection();

			_monitor				= false;
			_maxPoints				= 99999;
			_reverseChronological	= false;
			_displayAsYield			= false;
			_quoteGPA				= false;
			_rawData				= null;

			_State = null;

			_License			= null;

			_tickStream = false;

			_isCoreSubscription                 = false;
			_isCCSubscription                   = false;
			_isGreekSubscription                = false;
			_isMarketDepthSubscription          = false;
			_isVWAPSubscription					= false;
			_isReportingRequest					= false;

			_isTopicSubscriptionRequest			= false;
		}

		// Constructor
		public Request(Request srcreq)
		{
			// Keeping the source id means the copy compares equal to its source and hashes the
			// same. The two objects are interchangeable as dictionary keys.
			_requestId							= srcreq._requestId;
			_internalRequestId					= srcreq._internalRequestId;
			
			if (srcreq._Securities != null)
			{
				// Each collection is rebuilt from a ToArray snapshot. Adding or removing items on
				// the copy leaves the source collection unchanged, but the elements themselves are
				// not cloned here.
				_Securities = new SecurityCollection(srcreq._Securities.ToArray());
			}
			else
			{
				// A null source collection produces an empty one, so the copy never ends up with a
				// null collection.
				_Securities = new SecurityCollection();
			}

			if (srcreq._Fields != null)
			{
				_Fields = new FieldCollection(  srcreq._Fields.ToArray());
			}
			else
			{
				_Fields = new FieldCollection();
			}

			if (srcreq._OverrideFieldValues != null)
			{
				_OverrideFieldValues = new OverrideFieldValueCollection(srcreq._OverrideFieldValues.ToArray());
			}
			else
			{
				_OverrideFieldValues = new OverrideFieldValueCollection();
			}

			if (srcreq._Currencies != null)
			{
				_Currencies = new CurrencyCollection(  srcreq._Currencies.ToArray());
			}
			else
			{
				_Currencies = new CurrencyCollection();
			}

			_subscriptionMode					= srcreq._subscriptionMode;
            _periodicity                        = srcreq._periodicity;
            _AspectTimeBarSize                  = srcreq._AspectTimeBarSize;

			if (srcreq._AspectFields != null)
			{
				_AspectFields = new AspectFieldCollection(srcreq._AspectFields.ToArray());
			}
			else
			{
				_AspectFields = new AspectFieldCollection();
			}

			_monitor							= srcreq._monitor;
			_maxPoints							= srcreq._maxPoints;
			_reverseChronological				= srcreq._reverseChronological;
			_displayAsYield						= srcreq._displayAsYield;
			_quoteGPA							= srcreq._quoteGPA;
			_displayAsQRM						= srcreq._displayAsQRM;
			_displayNonTradingDays				= srcreq._displayNonTradingDays;
			_nonTradingDayValue					= srcreq._nonTradingDayValue;
			// Raw data, state, license and both event delegates are assigned by reference, so the
			// copy starts with the same reply handlers. Because delegates are immutable, a later
			// += or -= on either object does not affect the other.
			_rawData							= srcreq._rawData;
			_replyEvent							= srcreq._replyEvent;
			_State								= srcreq._State;
			_dtStart							= srcreq._dtStart;
			_dtEnd								= srcreq._dtEnd;
			_extStartDate						= srcreq._extStartDate;
			_extEndDate							= srcreq._extEndDate;
			_License							= srcreq._License;
			_tickStream							= srcreq._tickStream;
			_isCoreSubscription                 = srcreq._isCoreSubscription;
			_isCCSubscription                   = srcreq._isCCSubscription;
			_isGreekSubscription                = srcreq._isGreekSubscription;
			_isMarketDepthSubscription          = srcreq._isMarketDepthSubscription;
			_isVWAPSubscription					= srcreq._isVWAPSubscription;
  			_statisticalData					= srcreq._statisticalData;
  			_isReportingRequest					= srcreq._isReportingRequest;
            _isBidAskFiltered                   = srcreq._isBidAskFiltered;
			_topicSubscriptionReplyEvent		= srcreq._topicSubscriptionReplyEvent;
			_isTopicSubscriptionRequest			= srcreq._isTopicSubscriptionRequest;
		}

		// Constructor
		public Request(Request srcreq, bool readOnly)
		{
			// Passing false throws a plain Exception before anything is copied. The parameter acts
			// only as a guard on how this constructor is called.
			if (!readOnly)
				throw new Exception("Request(srcreq, readOnly), readOnly should always be true when calling this constructor!");

			_requestId							= srcreq._requestId;
			_internalRequestId					= srcreq._internalRequestId;
			
			if (srcreq._Securities != null)
			{
				// Uses each collection type's ReadOnly factory on the source collection. The
				// read-write constructor copies the items through ToArray instead.
				_Securities = SecurityCollection.ReadOnly(srcreq._Securities);
			}
			else
			{
				_Securities = new SecurityCollection();
			}

			if (srcreq._Fields != null)
			{
				_Fields = FieldCollection.ReadOnly(srcreq._Fields);
			}
			else
			{
				_Fields = new FieldCollection();
			}

			if (srcreq._OverrideFieldValues != null)
			{
				_OverrideFieldValues = OverrideFieldValueCollection.ReadOnly(srcreq._OverrideFieldValues);
			}
			else
			{
				_OverrideFieldValues = new OverrideFieldValueCollection();
			}

			if (srcreq._Currencies != null)
			{
				_Currencies = CurrencyCollection.ReadOnly(srcreq._Currencies);
			}
			else
			{
				_Currencies = new CurrencyCollection();
			}

			_subscriptionMode					= srcreq._subscriptionMode;
			_periodicity                        = srcreq._periodicity;
			_AspectTimeBarSize                  = srcreq._AspectTimeBarSize;

			if (srcreq._AspectFields != null)
			{
				// Aspect fields go through the constructor that takes the source collection, not a
				// ReadOnly factory.
				_AspectFields = new AspectFieldCollection(srcreq._AspectFields);
			}
			else
			{
				_AspectFields = new AspectFieldCollection();
			}

			_monitor							= srcreq._monitor;
			_maxPoints							= srcreq._maxPoints;
			_reverseChronological				= srcreq._reverseChronological;
			_displayAsYield						= srcreq._displayAsYield;
			_quoteGPA							= srcreq._quoteGPA;
			_displayAsQRM						= srcreq._displayAsQRM;
			_displayNonTradingDays				= srcreq._displayNonTradingDays;
			_nonTradingDayValue					= srcreq._nonTradingDayValue;
			_rawData							= srcreq._rawData;
			_replyEvent							= srcreq._replyEvent;
			_State								= srcreq._State;
			_dtStart							= srcreq._dtStart;
			_dtEnd								= srcreq._dtEnd;
			_extStartDate						= srcreq._extStartDate;
			_extEndDate							= srcreq._extEndDate;
			_License							= srcreq._License;
			_statisticalData					= srcreq._statisticalData;
			_isReportingRequest					= srcreq._isReportingRequest;
			_tickStream							= srcreq._tickStream;
			_isCoreSubscription                 = srcreq._isCoreSubscription;
			_isCCSubscription                   = srcreq._isCCSubscription;
			_isGreekSubscription                = srcreq._isGreekSubscription;
			_isMarketDepthSubscription          = srcreq._isMarketDepthSubscription;
			_isVWAPSubscription					= srcreq._isVWAPSubscription;
            _isBidAskFiltered                   = srcreq._isBidAskFiltered;
			_topicSubscriptionReplyEvent		= srcreq._topicSubscriptionReplyEvent;
			_isTopicSubscriptionRequest			= srcreq._isTopicSubscriptionRequest;
		}
		#endregion Constructors

		#region Events
		/// <summary>
		/// Adding or removing a handler throws ApplicationException while the request is flagged as
		/// a topic subscription. Such requests deliver through TopicSubscriptionReplyEvent instead.
		/// </summary>
		public event ReplyEventHandler ReplyEvent
		{
  			add
			{
				if (_isTopicSubscriptionRequest)
				{
					throw new System.ApplicationException("Cannot setup a \"ReplyEvent\" handler on a \"RequestForTopicSubscription\"");
				}
				_replyEvent += value; 
			}
			remove 
			{
				if (_isTopicSubscriptionRequest)
				{
					throw new System.ApplicationException("Cannot setup a \"ReplyEvent\" handler on a \"RequestForTopicSubscription\"");
				}
				// With no handlers attached, removal is skipped instead of being applied to a null
				// delegate.
				if (_replyEvent != null)
				{
					_replyEvent -= value;
				}
			}
		}

		/// <summary>
		/// Mirrors ReplyEvent with the condition reversed. IsTopicSubscriptionRequest must already
		/// be true before a handler is attached or detached, otherwise ApplicationException is
		/// thrown.
		/// </summary>
		public event TopicSubscriptionReplyEventHandler TopicSubscriptionReplyEvent
		{
  			add
			{
				if (!_isTopicSubscriptionRequest)
				{
					throw new System.ApplicationException("Cannot setup a \"TopicSubscriptionReplyEvent\" handler on a request that is NOT \"RequestForTopicSubscription\"");
				}
				_topicSubscriptionReplyEvent += value; 
			}
			remove 
			{
				if (!_isTopicSubscriptionRequest)
				{
					throw new System.ApplicationException("Cannot setup a \"TopicSubscriptionReplyEvent\" handler on a request that is NOT \"RequestForTopicSubscription\"");
				}
				if (_topicSubscriptionReplyEvent != null)
				{
					_topicSubscriptionReplyEvent -= value;
				}
			}
		}
		#endregion Events

		#region Properties
        
		// Read only
		public Guid RequestId
		{
			get { return this._requestId;}
		}

		internal Guid InternalRequestId
		{
			get { return this._internalRequestId;}
			set { _internalRequestId = value;}
		}

		public object State
		{
			get { return this._State;}
			set { this._State = value;}
		}

		// Required sub-collections
		// Read only
  		public SecurityCollection Securities
		{
			// Returns the live collection rather than a copy. With no setter, callers fill the
			// request by adding through this reference.
			get { return this._Securities;}
		}

  		public FieldCollection Fields
		{
			get { return this._Fields;}
		}

  		public OverrideFieldValueCollection OverrideFieldValues
		{
			get { return this._OverrideFieldValues;}
		}

   		public CurrencyCollection Currencies
		{
			get { return this._Currencies;}
		}

  		public AspectFieldCollection AspectFields
		{
			get { return this._AspectFields;}
		}

		// Necessary properties
		public SubscriptionMode SubscriptionMode
		{
			get { return this._subscriptionMode;}
			set { this._subscriptionMode = value;}
		}

		public ILicense License
		{
			get { return this._License;}
			set { this._License = value;}
		}

		public bool Monitor
		{
			get { return this._monitor;}
			set { this._monitor = value;}
		}

		public bool DisplayAsQRM
		{
			get { return this._displayAsQRM;}
			set { this._displayAsQRM = value;}
		}

		public bool DisplayAsYield
		{
			get { return this._displayAsYield;}
			set { this._displayAsYield = value;}
		}

		public bool QuoteGPA
		{
			get { return this._quoteGPA;}
			set { this._quoteGPA = value;}
		}

		public DateTime StartDateTime
		{
			get { return this._dtStart;}
			set { this._dtStart = value;}
		}

		public DateTime EndDateTime
		{
			get { return this._dtEnd;}
			set { this._dtEnd = value;}
		}

		public ExtendedDate StartExtendedDate
		{
			get { return this._extStartDate;}
			set { this._extStartDate = value;}
		}

		public ExtendedDate EndExtendedDate
		{
			get { return this._extEndDate;}
			set { this._extEndDate = value;}
		}

		public int MaxPoints
		{
			get { return this._maxPoints;}
			set { this._maxPoints = value;}
		}

   		public bool ReverseChronological
		{
			get { return this._reverseChronological;}
			set { this._reverseChronological = value;}
		}

		public NonTradingDayValue NonTradingDayValue
		{
			get { return this._nonTradingDayValue;}
			set { this._nonTradingDayValue = value;}
		}

		public DisplayNonTradingDays DisplayNonTradingDays
		{
			get { return this._displayNonTradingDays;}
			set { this._displayNonTradingDays = value;}
		}

		public Periodicity Periodicity
		{
			get { return this._periodicity;}
			set { this._periodicity = value;}
		}

		public int AspectTimeBarSize
		{
			get { return this._AspectTimeBarSize;}
			set { this._AspectTimeBarSize = value;}
		}

		internal RawData RawData
		{
			get { return this._rawData;}
			set { this._rawData = value;}
		}

		internal string StatisticalData
		{
			get { return this._statisticalData;}
			set { this._statisticalData = value;}
		}

		/// <summary>
		/// Changing this flag moves which event accepts handlers. It also makes Validate apply the
		/// ByField, at-most-one-security and at-most-one-field rules.
		/// </summary>
		public bool IsTopicSubscriptionRequest
		{
			get { return this._isTopicSubscriptionRequest;}
			set { this._isTopicSubscriptionRequest = value;}
		}

		internal bool IsReportingRequest
		{
			get { return this._isReportingRequest;}
			set { this._isReportingRequest = value;}
		}

		/// <summary>
		/// Returns the stored flag only when three conditions hold: the adapter is started, its
		/// field table supports bid/ask filtering, and its reported version is at least 2090000.
		/// Otherwise it returns false, whatever was set.
		/// </summary>
		internal bool IsBidAskFilteredRequest
		{
			get
			{
				if (!MarketDataAdapter.IsAdapterStarted())
					return false;
				if (!MarketDataAdapter.FieldTable.SupportBidAskFiltering)
					return false;
				if (MarketDataAdapter.BBCommVersion < 2090000)
					return false;
				return this._isBidAskFiltered;
			}
			set { this._isBidAskFiltered = value;}
		}
		
		internal bool IsTickStream
		{
			get { return this._tickStream;}
			set { this._tickStream = value;}
		}

		internal bool IsCoreSubscription
		{
			get { return this._isCoreSubscription; }
			set { this._isCoreSubscription = value;}
		}
		
		internal bool IsCCSubscription
		{
			get { return this._isCCSubscription; }
			set { this._isCCSubscription = value;}
		}

		internal bool IsGreekSubscription
		{
			get { return this._isGreekSubscription; }
			set { this._isGreekSubscription = value; }
		}

		internal bool IsMarketDepthSubscription
		{
			get { return this._isMarketDepthSubscription; }
			set { this._isMarketDepthSubscription = value; }
		}

		internal bool IsVWAPSubscription
		{
			get { return this._isVWAPSubscription; }
			set { this._isVWAPSubscription = value; }
		}
		#endregion Properties

		#region ToString Overrides / Equals / HashCode
		public override int GetHashCode()
		{ 			
			// Hashes the id alone, consistent with Equals, so two requests with different contents
			// but the same id collide on purpose.
			return _requestId.GetHashCode();
		}
		
		public override bool Equals(object obj)
		{
			// Null and any non-Request object compare unequal. Two requests are equal exactly when
			// their RequestId values match, regardless of securities, fields or settings.
			if ( (obj == null) || (!(obj is Request)))
			{
				return false;
			}

			Request objectToCompare = (Request) obj;

			if (objectToCompare.RequestId == this._requestId)
			{
				return true;
			}
			return false;

		}
		
		/// <summary>
		/// Builds a multi-line dump by concatenation, with one angle-bracketed line per security,
		/// field and aspect field. Extended dates and State appear only when non-null, while
		/// DateTime values are printed even when they are MinValue.
		/// </summary>
		public override string ToString()
		{
			// most important
			String retValue = "RequestId: " + this._requestId.ToString() + "\nSecurities:\n";
			foreach (Object item in this._Securities)
			{
				retValue += "<" + item.ToString() + ">\n"; 
			}
			retValue += "\nFields:\n";
			foreach (Object item in this._Fields)
			{
				retValue += "<" + item.ToString() + ">\n"; 
			}
			retValue += "\n"; 
			retValue += "StartDateTime: <" + this._dtStart + ">\n";
			retValue += "EndDateTime: <" + this._dtEnd + ">\n";
 			
			if (this._extStartDate != null)
			{
				retValue += "Historical Start Date: <" + this._extStartDate + ">\n";
			}
			
			if (this._extEndDate != null)
			{
				retValue += "Historical End Date: <" + this._extEndDate + ">\n";
			}
			
			retValue += "Subscription Mode: <" + this._subscriptionMode + ">\n"; // Optional
			
			retValue += "Periodicity: <" + this._periodicity + ">\n"; // Optional			
			retValue += "AspectTimeBarSize: <" + this._AspectTimeBarSize + ">\n"; // Optional											

			// Aspect fields are listed without a heading, directly after the bar size line.
			foreach (AspectField aField in this._AspectFields)
			{
				Object item = aField;
				retValue += "<" + item.ToString() + ">\n"; 
			}

			retValue += "Monitor: <" + this._monitor.ToString() + ">\n"; // Optional
			retValue += "NonTradingDayValue: <" + this._nonTradingDayValue + ">\n"; // Optional
			retValue += "DisplayNonTradingDays: <" + this._displayNonTradingDays + ">\n"; // Optional
			retValue += "MaxPoints: <" + this._maxPoints + ">\n"; // Optional
 			
			if (this._State != null) // Optional
			{
				retValue += "State: <" + this._State + ">\n"; 
			}

			return retValue;
		}
		#endregion ToString Overrides / Equals / HashCode

		// Returns this request
		public Request ToRequest()
		{
			return this;
		}

		// Returns a copy of this request
		public object Clone()
		{
			// The clone has the same RequestId as this request, so Equals treats it as the same
			// request even though its collections are separate.
			return new Request(this);
		}

		/// <summary>
		/// True only when the override collection exists and holds at least one item.
		/// GetRequestType uses this to detect static-override requests.
		/// </summary>
		internal bool ContainsOverrides()
		{
			if ( (this.OverrideFieldValues != null) &&
				(this.OverrideFieldValues.Count > 0))
			{
				return true;
			}

			return false;
		}

        /// <summary>
        /// Zero when no handler is attached. Otherwise it is the number of delegates in the reply
        /// event's invocation list, e.g. 2 after two distinct += calls.
        /// </summary>
        internal int InvocationListCount
        {
			get
			{
				if (this._replyEvent == null)
					return 0;
				return this._replyEvent.GetInvocationList().Length;
			}
        }

		/// <summary>
		/// Calls each handler on its own, so an exception in one handler is logged and the later
		/// handlers still run. ThreadAbortException is logged at Info level and every other
		/// exception at Warning. The outer catch logs anything thrown outside the individual
		/// handler calls.
		/// </summary>
		internal void CallReplyEvent(Reply reply)
		{
			try
			{
				if (this._replyEvent == null)
					return;
				
				// GetInvocationList returns an array snapshot, so handlers added or removed while
				// the loop runs do not change this pass.
				foreach(Delegate d in this._replyEvent.GetInvocationList())
				{
					try 
					{ 
						((ReplyEventHandler) d)(reply);
					}
					catch (Exception e)
					{ 
						Logger.WriteLineIf(((e is System.Threading.ThreadAbortException) ? TraceLevel.Info : TraceLevel.Warning), e.ToString() + " exception while invoking Request.ReplyEvent with reply: " + reply.ToString());
					}
				}
			}		
			catch (Exception e)
			{		
				Logger.WriteLineIf(((e is System.Threading.ThreadAbortException) ? TraceLevel.Info : TraceLevel.Warning), "Failed invoking Request.ReplyEvent: " + e.ToString());
			}
		}

		/// <summary>
		/// Same isolation per handler as CallReplyEvent, passing the caller's state and data point
		/// through to each topic-subscription handler in turn.
		/// </summary>
		internal void CallTopicSubscriptionReplyEvent(object state, DataPoint dataPoint)
		{
			try
			{
				if (this._topicSubscriptionReplyEvent == null)
					return;
				Delegate[] invocationList = this._topicSubscriptionReplyEvent.GetInvocationList();
				if (invocationList != null)
				{
					foreach(Delegate d in invocationList)
					{
						try 
						{ 
							((TopicSubscriptionReplyEventHandler) d)(state, dataPoint);
						}
						catch (Exception e)
						{ 
							Logger.WriteLineIf(((e is System.Threading.ThreadAbortException) ? TraceLevel.Info : TraceLevel.Warning), e.ToString() + " exception while invoking Request.TopicSubscriptionReplyEvent with reply: " + dataPoint.ToString());
						}
					}
				}
			}		
			catch (Exception e)
			{		
				Logger.WriteLineIf(((e is System.Threading.ThreadAbortException) ? TraceLevel.Info : TraceLevel.Warning), "Failed invoking Request.TopicSubscriptionReplyEvent: " + e.ToString());
			}
		}

		// Similar to Validate, but instead of throwing an exception it fixes up what can be fixed.
		internal static Request Fixup(IRequestBase reqbase)
		{
   			// make a local read-write copy of this object
			Request fixedRequest = new Request(reqbase.ToRequest());

			// only handle these fixups for Request, not for HistoryRequest
			if (reqbase is Request)
			{
				// The block runs only when reqbase is a plain Request and at least one of its four
				// dates is set. All edits go to fixedRequest, a new read-write copy, so the object
				// passed in is not modified.
				if (fixedRequest.StartExtendedDate != null ||
					fixedRequest.EndExtendedDate != null ||
					fixedRequest.StartDateTime != DateTime.MinValue ||
					fixedRequest.EndDateTime != DateTime.MinValue)
				{
  					// Intraday case. A missing DateTime is filled from the Date of the matching
  					// ExtendedDate's anchor, but only when that ExtendedDate is not extended. If
  					// either DateTime is still MinValue afterwards, an ArgumentException is
  					// thrown.
  					if (fixedRequest.AspectTimeBarSize != -1) // Intraday, convert undefined dates to defined dates
					{
						if (fixedRequest.StartDateTime == DateTime.MinValue && 
							fixedRequest.StartExtendedDate != null &&
							fixedRequest.StartExtendedDate.IsExtended == false)
						{
							fixedRequest.StartDateTime = fixedRequest.StartExtendedDate.Anchor.Date;
						}

						if (fixedRequest.EndDateTime == DateTime.MinValue && 
							fixedRequest.EndExtendedDate != null && 
							fixedRequest.EndExtendedDate.IsExtended == false)
						{
						
							fixedRequest.EndDateTime = fixedRequest.EndExtendedDate.Anchor.Date;
						}

						if (fixedRequest.StartDateTime == DateTime.MinValue ||
							fixedRequest.EndDateTime == DateTime.MinValue)
						{
							throw new ArgumentException("Intraday Request must contain BOTH StartDateTime AND EndDateTime", "EndDateTime");	    
						}
					}
					else // History
					{
						//Convert DateTime to ExtendedDate
						if (fixedRequest.StartExtendedDate == null && fixedRequest.StartDateTime != DateTime.MinValue)
							fixedRequest.StartExtendedDate = new ExtendedDate(fixedRequest.StartDateTime);
						// History case. Each set DateTime fills a missing ExtendedDate on the same
						// side, so a request holding only StartDateTime and EndDateTime gets both
						// ExtendedDate values. A side left with neither form throws.
						if (fixedRequest.EndExtendedDate == null && fixedRequest.EndDateTime != DateTime.MinValue )
							fixedRequest.EndExtendedDate = new ExtendedDate(fixedRequest.EndDateTime);

						//again check for missing dates
						if (fixedRequest.StartExtendedDate == null)
							throw new ArgumentException("History Request must contain BOTH StartExtendedDate AND corresponding EndExtendedDate", "StartExtendedDate");
						if (fixedRequest.EndExtendedDate == null)
							throw new ArgumentException("History Request must contain BOTH StartExtendedDate AND corresponding EndExtendedDate", "EndExtendedDate");
					}
				}
			}

			// only handle these fixups for HistoryRequest, not for Request
			if (reqbase is RequestForHistory)
			{
				// For RequestForHistory the start must be present and carry an anchor or an
				// offset. An ExtendedDate whose Anchor and Offset are both null counts as missing.
				if (fixedRequest.StartExtendedDate == null || (fixedRequest.StartExtendedDate.Anchor == null && fixedRequest.StartExtendedDate.Offset == null))
				{
					throw new ArgumentException("History Request must contain StartDate", "StartExtendedDate");
				}
			}

			// The copy is returned even when no branch applied, so callers always receive a fresh
			// object.
			return fixedRequest;
		}

		/// <summary>
		/// Throws ArgumentException at the first broken rule and returns normally otherwise;
		/// IsValid turns this into a bool. The checks run in this order: tick stream, reporting,
		/// topic subscription, content checks for types other than raw data, then date pairing.
		/// </summary>
		internal static void Validate(IRequestBase reqbase)
		{
  			Request request = reqbase.ToRequest();
			
			// Check for necessary info
			if (request.IsTickStream)
			{
				// A tick stream needs at least one security only when it has no raw data entries.
				// It then returns early and skips every later rule, including date pairing.
				if ((request.RawData == null) || (request.RawData.Count == 0))
				{
					if ((request.Securities == null) || (request.Securities.Count == 0))
					{
						throw new System.ArgumentException("Request must contain at least one Security", "Securities");
					}
				}

				return;
			}
			// RequestForExcelReporting does not require any Securities or Fields
			if (request.IsReportingRequest)
			{	
				// Reporting requests skip all remaining rules, including the date checks.
				return;
			}
			
			// Additional check for RequestForTopicSubscription
			if (request._isTopicSubscriptionRequest)	
			{
				// Topic subscriptions allow at most one security and one field here. Zero passes
				// this block, but the content checks below still demand at least one of each
				// unless the type is raw data.
				if (request.SubscriptionMode != SubscriptionMode.ByField)
				{
						throw new System.ArgumentException("TopicSubcriptionRequests MUST have SubscriptionMode.ByField");
				}
				if (request.Securities.Count > 1)
				{
						throw new System.ArgumentException(String.Format("TopicSubcriptionRequests may contain at most 1 Security. This one contains {0} Securities.", request.Securities.Count));
				}

				if (request.Fields.Count > 1)
				{
						throw new System.ArgumentException(String.Format("TopicSubcriptionRequests may contain at most 1 Field. This one contains {0} Fields.", request.Fields.Count));
				}
			}

			if (request.GetRequestType() != RequestType.RequestForRawData)
			{
				if ((request.RawData == null) || (request.RawData.Count == 0))
				{
					if ((request.Securities == null) || (request.Securities.Count == 0))
					{
						throw new System.ArgumentException("Request must contain at least one Security", "Securities");
					}
					
					if ((request.Fields == null) || (request.Fields.Count == 0))
					{
						throw new System.ArgumentException("Request must contain at least one Field", "Fields");
					}

					// ByDelta is accepted only together with Monitor. A non-monitored request in
					// ByDelta mode throws here.
					if ((request.Monitor == false) && request.SubscriptionMode == SubscriptionMode.ByDelta)
					{
						throw new System.ArgumentException("SubscriptionMode byDelta is only valid for realtime requests.");
					}
						
					if (request.Monitor == true)
					{
						// Applies when Monitor is on and any field carries either VWAP flag. Every
						// override must then be one of the six VWAP_ mnemonics listed below. The
						// comparison is case-sensitive, so an override on vwap_start_time is
						// rejected.
						bool isMarketDefinedVWAPSpecified = false;
						bool isTalrotroVWAPSpecified = false;
           				foreach (DataTypes.Field field in request.Fields)
						{
							if (field.IsMarketDefinedVWAP )
							{
								isMarketDefinedVWAPSpecified = true;
							}
							if (field.IsTalrotroVWAP )
							{
								isTalrotroVWAPSpecified = true;
							}
						}

						if ((request.OverrideFieldValues != null) && 
							(request.OverrideFieldValues.Count > 0) &&
							(isTalrotroVWAPSpecified || isMarketDefinedVWAPSpecified))
						{
							foreach(OverrideFieldValue overrideFieldValue in request.OverrideFieldValues)
							{
								if (overrideFieldValue.Field.Mnemonic != "VWAP_START_TIME" &&
									overrideFieldValue.Field.Mnemonic != "VWAP_END_TIME" &&
									overrideFieldValue.Field.Mnemonic != "VWAP_MIN_SIZE" &&
									overrideFieldValue.Field.Mnemonic != "VWAP_MAX_SIZE" &&
									overrideFieldValue.Field.Mnemonic != "VWAP_MIN_PX" &&
									overrideFieldValue.Field.Mnemonic != "VWAP_MAX_PX")
								{
									throw new System.ArgumentException("Invalid override <" + overrideFieldValue.Field.Mnemonic + "> specified for CustomVWAP realtime request.\n Valid fields are VWAP_START_TIME, VWAP_END_TIME, VWAP_MIN_SIZE, VWAP_MAX_SIZE, VWAP_MIN_PX, VWAP_MAX_PX");
								}
							}
						}
					}

					// Make sure that all fields are of the same type (i.e all Realtime or no Realtime)
					// Else Monitor flag has to be false

					if (request.Monitor == true && SubscriptionMode.ByRequest == request.SubscriptionMode)
					{
						// Only monitored ByRequest requests are checked. The loop stops as soon as
						// both a realtime and a non-realtime field have been seen, and that mix
						// throws.
						bool hasRealTimeFields = false; // set to true when there is at least one realtime field
						bool hasNoRealTimeFields = false; // set to true when there is at least one non realtime field

						foreach (DataTypes.Field field in request.Fields )
						{
							if (field.IsRealTime == true)
							{
								hasRealTimeFields = true;
							}
							else
							{
								hasNoRealTimeFields = true;
							}

							if (hasRealTimeFields && hasNoRealTimeFields)
							{
								break;
							}
						}

						if (hasRealTimeFields && hasNoRealTimeFields)
						{
							throw new System.ArgumentException("Any Request with SubscriptionMode set to \"ByRequest\", and which contains a combination of RealTime and non-RealTime Fields, must have Monitor flag set to \"false\"", "Monitor");
						}
					}
				} // if request holds no raw data
			}
			
			// The request counts as intraday when its type is raw or bars, a bar size is set, or
			// either DateTime is set; both DateTimes are then required. Otherwise the history rule
			// applies when the type is history or either ExtendedDate is set, and both
			// ExtendedDates are required.
			if ((request.GetRequestType() == RequestType.RequestForIntradayRaw) || (request.GetRequestType() == RequestType.RequestForIntradayBars) || (request.AspectTimeBarSize != -1) || (request.StartDateTime != DateTime.MinValue) || (request.EndDateTime != DateTime.MinValue))            
			{
				if (request.EndDateTime == DateTime.MinValue)
				{
					throw new System.ArgumentException("Intraday Request must contain BOTH StartDateTime AND corresponding EndDateTime", "EndDateTime");	    
				}
				if (request.StartDateTime == DateTime.MinValue)
				{
					throw new System.ArgumentException("Intraday Request must contain BOTH StartDateTime AND corresponding EndDateTime", "StartDateTime");	    
				}
			}
			else if ((request.GetRequestType() == RequestType.RequestForHistory) || request.StartExtendedDate != null || request.EndExtendedDate != null)
			{
				if (request.EndExtendedDate == null)
				{
					throw new System.ArgumentException("History Request must contain BOTH StartExtendedDate AND corresponding EndExtendedDate", "EndExtendedDate");
				}
				if (request.StartExtendedDate == null)
				{
					throw new System.ArgumentException("History Request must contain BOTH StartExtendedDate AND corresponding EndExtendedDate", "StartExtendedDate");
				}
			}
		}
		
		/// <summary>
		/// Sorts the fields by mnemonic ignoring case, then drops each entry whose FieldReference
		/// is == to the last kept entry. Only duplicates left adjacent by the sort are removed. For
		/// example, [LAST_PRICE, bid, last_price] sorts so that both LAST_PRICE entries sit
		/// together, and the second goes if its FieldReference matches.
		/// </summary>
		internal void NormalizeFields()
		{
			// Sort Fields alphabetically
		    System.Collections.IComparer comp			= new FieldComparer();
			FieldCollection fields						= this.Fields;
            DataTypes.Field curFld						= null;
			DataTypes.Field prevFld						= null;

			// Sorting happens in place on the live collection, so callers holding Fields see the
			// new order.
			fields.Sort(comp);
			int i = 0;

			while (i < fields.Count)
			{
				curFld = fields[i];

				if (prevFld != null)
				{
					if (curFld.FieldReference == prevFld.FieldReference)
					{   
						fields.RemoveAt(i);
						// no need to increment i, since all items above shift down into our spot
						continue;
					}
					else
					{
						i++;
					}
				}
				else
				{
					i++;
				}

				// prevFld advances only past entries that are kept, because the duplicate branch
				// continues before reaching this line.
				prevFld = curFld;
			}
			// that's it, all fields are unique
		}

		/// <summary>
		/// Compares two fields by Mnemonic with CaseInsensitiveComparer. Casting a non-Field item
		/// throws InvalidCastException.
		/// </summary>
		public class FieldComparer: System.Collections.IComparer
		{
			int System.Collections.IComparer.Compare(object x, object y) 
			{
				Talrotro.Api.DataTypes.Field xField = (Talrotro.Api.DataTypes.Field)x;
				Talrotro.Api.DataTypes.Field yField = (Talrotro.Api.DataTypes.Field)y;
				// need case insensitive comparer, otherwise, LAST_PRICE and last_price are NOT the same
				return new System.Collections.CaseInsensitiveComparer().Compare(xField.Mnemonic, yField.Mnemonic);
			}
		}

		// Returns false if request is invalid
		public bool IsValid()
		{
			// Any exception from Validate, not only ArgumentException, yields false.
			try
			{				
   				Request.Validate(this);
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The checks run in a fixed order and the first match wins: reporting, raw data, dated
		/// requests, static overrides, tick stream, then field kinds. For example, a reporting
		/// request that also holds raw data still returns RequestForExcelReporting.
		/// </summary>
		internal RequestType GetRequestType()
		{
			// Computed before the other checks because the static-override check further down
			// needs it.
			bool isVWAPSpecified = false;
			foreach (DataTypes.Field vwapField in this.Fields)
			{
				if (vwapField.IsMarketDefinedVWAP || vwapField.IsTalrotroVWAP)
				{
					isVWAPSpecified = true;
					break; //no need to continue, we've found what we needed
				}
			}

			// Does Request hold a reporting request?
			if (this.IsReportingRequest == true)
			{
				return RequestType.RequestForExcelReporting;
			}

			// Does Request hold raw data?
			if (this.RawData != null)
			{
				return RequestType.RequestForRawData;
			}

			// Does Request hold intraday or history request?
			if ((this.StartDateTime != this.EndDateTime) || 
				this.StartExtendedDate != null || 
				this.EndExtendedDate != null)
			{
				// A request counts as dated when its two DateTimes differ or either ExtendedDate
				// is set. Equal start and end times therefore do not count. Among dated requests,
				// aspect fields or the Raw bar size mean intraday, Raw giving raw data and
				// anything else bars; without either, the request is history.
				if (this.AspectFields.Count > 0 || this.AspectTimeBarSize == (int) DataTypes.AspectTimeBarSize.Raw)
				{
					if (this.AspectTimeBarSize == (int) DataTypes.AspectTimeBarSize.Raw)
					{
						return RequestType.RequestForIntradayRaw;
					}
					else
					{
						return RequestType.RequestForIntradayBars;
					}
				}
				else
				{
					return RequestType.RequestForHistory;
				}
			}

			// Does Request hold static overrides?
			if ((this.ContainsOverrides() == true) && (isVWAPSpecified == false))
			{
				// Overrides make a static-override request only when no field has a VWAP flag.
				// With a VWAP field present, the overrides fall through to the later checks.
				return RequestType.RequestForStaticOverride;
			}

			// Does Request hold tickstream?
			if (this.IsTickStream == true)
			{
				return RequestType.RequestForTickStream;
			}

			DataTypes.Field field;
			FieldCollection fields			= this.Fields;
			SecurityCollection securities	= this.Securities;

			// Additional predefined bool flags for intelligence, inspect each field
			bool hasStatic		= false;
			bool hasRealTime	= false;
			bool hasHeaderField	= false;

			// check if it contains static fields
			for (int i = 0; i < securities.Count; i++)
			{
				// The flags depend only on the fields. The outer loop merely requires at least one
				// security, so an empty security list leaves every flag false and yields
				// AmbiguousRequest.
				for (int j = 0; j < fields.Count; j++)
				{	
					field = fields[j];

					// A field flagged both static and realtime counts as realtime. The header flag
					// is read only for fields that are not static-only.
					if (field.IsStatic && (!field.IsRealTime))
					{
						hasStatic = true;
					}
					else
					{
						if (field.IsRealTime)
						{
							hasRealTime = true;
						}
						if (field.IsHeader)
						{	
							hasHeaderField = true;
						}
					}					
				} // inner for-loop
			} // outer for-loop


			// Realtime fields without static fields give realtime when Monitor is on and header
			// when it is off. Static fields alone give static whatever Monitor says. Monitored
			// header fields without realtime fields give realtime. A static and realtime mix, or
			// nothing recognised, is ambiguous.
			if (hasRealTime && (!hasStatic) && this.Monitor) 
			{
				return RequestType.RequestForRealtime;
			}
			else if (hasRealTime && (!hasStatic) && (!this.Monitor))
			{
				return RequestType.RequestForHeader;
			}
			else if (hasStatic && (!hasRealTime)) // only for static fields the monitor flag will be ignored...
			{ 
				return RequestType.RequestForStatic;
			}
			else if ((!hasRealTime) && hasHeaderField && this.Monitor == true) // monitored header fields without realtime fields -> realtime
			{
				return RequestType.RequestForRealtime;
			}
			else // ambiguous ...
			{
				return RequestType.AmbiguousRequest;
			}	
		}
		
		/// <summary>
		/// Writes one Request element with an id attribute, followed by child elements; optional
		/// parts appear only when set. An exception inside the body is swallowed and the closing
		/// WriteEndElement still runs.
		/// </summary>
		public void SerializeToXml(System.Xml.XmlTextWriter writer)
		{
			writer.WriteStartElement("Request");

			try
			{
				writer.WriteAttributeString("id", this._requestId.ToString());

				writer.WriteElementString("SubscriptionMode", this._subscriptionMode.ToString());
				writer.WriteElementString("Monitor", this._monitor.ToString());
				writer.WriteElementString("DisplayAsQRM", this._displayAsQRM.ToString());
				writer.WriteElementString("DisplayAsYield", this._displayAsYield.ToString());
				writer.WriteElementString("QuoteGPA", this._quoteGPA.ToString());

				// Year > 1 skips unset values, since DateTime.MinValue is in year 1. Dates are
				// written with DateTime.ToString, which formats with the current culture.
				if (this._dtStart.Year > 1)
					writer.WriteElementString("StartDate", this._dtStart.ToString());

				if (this._dtEnd.Year > 1)
					writer.WriteElementString("EndDate", this._dtEnd.ToString());

				if (this._extStartDate != null)
					writer.WriteElementString("ExtendedStartDate", this._extStartDate.ToString());

				if (this._extEndDate != null)
					writer.WriteElementString("ExtendedEndDate", this._extEndDate.ToString());

				writer.WriteElementString("MaxPoints", this._maxPoints.ToString());
				writer.WriteElementString("ReverseChronological", this._reverseChronological.ToString());
				writer.WriteElementString("NonTradingDayValue", this._nonTradingDayValue.ToString());
				writer.WriteElementString("DisplayNonTradingDays", this._displayNonTradingDays.ToString());
                writer.WriteElementString("Periodicity", this._periodicity.ToString());
				writer.WriteElementString("AspectTimeBarSize", this._AspectTimeBarSize.ToString());

				// Only the number of reply handlers is written, never the handlers themselves.
				int invocationListCount = 0;
				if (this._replyEvent != null)
					invocationListCount = this._replyEvent.GetInvocationList().Length;
					
				writer.WriteElementString("EventHandlerCount", invocationListCount.ToString());

				if ((this._Securities != null) && (this._Securities.Count > 0))
				{
					writer.WriteStartElement("Securities");

					foreach (Talrotro.Api.DataTypes.Security sec in this._Securities)
					{
						sec.SerializeToXml(writer);
					}
					
					writer.WriteEndElement();
				}

				if ((this._Fields != null) && (this._Fields.Count > 0))
				{
					writer.WriteStartElement("Fields");

					foreach (DataTypes.Field fld in this._Fields)
					{
						fld.SerializeToXml(writer);

					}

					writer.WriteEndElement();
				}
				
				if ((this._OverrideFieldValues != null) && (this._OverrideFieldValues.Count > 0))
				{
					writer.WriteStartElement("OverrideValues");

					foreach (OverrideFieldValue item in this._OverrideFieldValues)
					{
						item.SerializeToXml(writer);
					}
					
					writer.WriteEndElement();
				}

				if ((this._Currencies != null) && (this._Currencies.Count > 0))
				{
					writer.WriteStartElement("Currencies");

					foreach (DataTypes.MetaData.Currency cur in this._Currencies)
					{
						cur.SerializeToXml(writer);
					}
				
					writer.WriteEndElement();
				}

				if ((this._AspectFields != null) && (this._AspectFields.Count > 0))
				{
					writer.WriteStartElement("AspectFields");

					foreach (AspectField aspField in this._AspectFields)
					{
						// Each aspect field is written as its enum name inside its own Aspect
						// element.
						writer.WriteElementString("Aspect", aspField.ToString());
					}

					writer.WriteEndElement();
				}

				if (this._rawData != null)
				{
					this._rawData.SerializeToXml(writer);
				}

				if (this._State != null)
				{
					writer.WriteStartElement("State");
					// State is written as CDATA holding its ToString, so markup characters in the
					// text do not need escaping.
					writer.WriteCData(this._State.ToString());
					writer.WriteEndElement();
				}
 
				// Only a license of type ServerApiLicense is serialized; any other ILicense is
				// omitted.
				if (this._License is Talrotro.Api.ServerApiLicense)
				{
					((ServerApiLicense) this._License).SerializeToXml(writer);
				}
			}
			catch
			{
			}

			writer.WriteEndElement();
		}


		#region Method : From DataSet
		/// <summary>
		/// Reads tables in the layout that ToDataSet produces and appends to the existing
		/// collections rather than replacing them. It uses the first column of each collection
		/// table, Mnemonic and Value from Overrides, and the single row of Attributes. A missing
		/// table makes the lookup return null, and its loop then throws.
		/// </summary>
		public void FromDataSet(System.Data.DataSet ds)
		{
			Type myType = this.GetType();
			System.Reflection.PropertyInfo[] myProps = myType.GetProperties();
			
			// Securities
			System.Data.DataTable secTable = ds.Tables["Securities"];
			foreach(System.Data.DataRow row in secTable.Rows)
			{
				this.Securities.Add((string) row[0]);
			}

			// Fields
			System.Data.DataTable fldTable = ds.Tables["Fields"];
			foreach(System.Data.DataRow row in fldTable.Rows)
			{
				// Field names are resolved through MarketDataAdapter.FieldTable, so the adapter's
				// field table must already be loaded.
				this.Fields.Add(MarketDataAdapter.FieldTable[(string) row[0]]);
			}

			// Currencies
			System.Data.DataTable currTable = ds.Tables["Currencies"];
			foreach(System.Data.DataRow row in currTable.Rows)
			{
				this.Currencies.Add((string) row[0]);
			}

			// aspect Fields
			System.Data.DataTable aspFldTable = ds.Tables["AspectFields"];
			foreach(System.Data.DataRow row in aspFldTable.Rows)
			{
				// Cells that are not strings, including DBNull, are skipped. A string that is not
				// an AspectField name makes Enum.Parse throw.
				string strRow = (row[0] as string );
				if (strRow != null)
				{
					AspectField oEnum = (AspectField)Enum.Parse(typeof(AspectField), strRow);
					this.AspectFields.Add(oEnum);
				}
			}

			// Overrides
			System.Data.DataTable ovrTable = ds.Tables["Overrides"];
			foreach(System.Data.DataRow row in ovrTable.Rows)
			{
				this.OverrideFieldValues.Add(new OverrideFieldValue(MarketDataAdapter.FieldTable[ row["Mnemonic"] ], (string)  row["Value"]));
			}

			object val = null;
			
			// Process Attributes Table
			System.Data.DataTable infoTable = ds.Tables["Attributes"];
			foreach(System.Data.DataColumn col in infoTable.Columns)
			{
				try
				{
					// Only row 0 is read. Columns matched by name below are handled explicitly and
					// then skip the reflection step. Any parse error in this block goes to the
					// catch and moves on to the next column.
					val = infoTable.Rows[0][col];
			
					if (col.ColumnName == "RequestId")
					{
						continue;
					}
					else if (col.ColumnName == "SubscriptionMode")
					{
						SubscriptionMode = (SubscriptionMode) Enum.Parse(typeof(SubscriptionMode), val.ToString());
						continue;
					}
					else if (col.ColumnName == "StartDateTime")
					{
						// DBNull is not null, so an empty cell reaches DateTime.Parse as an empty
						// string. That throws, and the catch leaves the date unchanged.
						if (val != null)
						{
							StartDateTime = DateTime.Parse(val.ToString());
						}
						continue;
					}
					else if (col.ColumnName == "EndDateTime")
					{
						if (val != null)
						{
							EndDateTime = DateTime.Parse(val.ToString());
						}
						continue;
					}
					else if (col.ColumnName == "StartExtendedDate")
					{
						StartExtendedDate = new ExtendedDate((string) val);
						continue;
					}
					else if (col.ColumnName == "EndExtendedDate")
					{
						EndExtendedDate = new ExtendedDate((string) val);
						continue;
					}				
					else if (col.ColumnName == "NonTradingDayValue")
					{
						NonTradingDayValue = (NonTradingDayValue) Enum.Parse(typeof(NonTradingDayValue), val.ToString());
						continue;
					}
					else if (col.ColumnName == "DisplayNonTradingDays")
					{
						DisplayNonTradingDays = (DisplayNonTradingDays) Enum.Parse(typeof(DisplayNonTradingDays), val.ToString());
						continue;
					}
					else if (col.ColumnName == "Periodicity")
					{
						Periodicity = (Periodicity) Enum.Parse(typeof(Periodicity), val.ToString());
						continue;
					}
				}
				catch (Exception)
				{
					continue;
				}
				
				try
				{
					// Columns not matched above, such as Monitor or MaxPoints, are assigned by
					// name through reflection. A value the property cannot accept is logged at
					// Warning level and skipped.
					if (val != null && !(val is System.DBNull))
					{
						myType.InvokeMember(col.ColumnName, (System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.SetProperty  ), null, this, new Object[]{val});
					}
				}
				catch
				{
					Logger.WriteLineIf(TraceLevel.Warning, "Not able to set property: " + col.ColumnName);
					continue;
				}
			}
		}
		
		#endregion Method : From DataSet

		#region Method : ToDataSet
		
		/// <summary>
		/// Builds six tables in a DataSet named after the type: Securities, Fields, Currencies,
		/// AspectFields, Overrides and Attributes. If any step throws, all tables are cleared and a
		/// single Error table holds the message and the full exception text.
		/// </summary>
		public System.Data.DataSet ToDataSet()
		{
			System.Data.DataSet ds = new System.Data.DataSet(this.GetType().Name);

			try
			{
				ds.Tables.Add(ConstructAndPopulateCollectionTable("Securities", this.Securities));
				ds.Tables.Add(ConstructAndPopulateCollectionTable("Fields", this.Fields));
				ds.Tables.Add(ConstructAndPopulateCollectionTable("Currencies", this.Currencies));
				ds.Tables.Add(ConstructAndPopulateCollectionTable("AspectFields", this.AspectFields));
				ds.Tables.Add(ConstructAndPopulateOverridesTable(this.OverrideFieldValues));
				ds.Tables.Add(ConstructAndPopulateAttributesTable("Attributes"));
			}
			catch (Exception e)
			{
				ds.Tables.Clear();
				ds.Tables.Add(ConstructAndPopulateErrorDataTable(e.Message, e.ToString()));
			}

			return ds;
		}	
		
		#region Method : Build Collection Table
		
		/// <summary>
		/// Produces one string column named after the table and one row per item, holding that
		/// item's ToString. An empty collection gives a table with the column and no rows.
		/// </summary>
		private System.Data.DataTable ConstructAndPopulateCollectionTable(string colName, System.Collections.ICollection collection)
		{
			System.Data.DataTable returnTable = new System.Data.DataTable(colName);
			
			System.Data.DataColumn col;
			col = new System.Data.DataColumn(colName, typeof(System.String));
			returnTable.Columns.Add(col);

			foreach (object prop in collection)
			{
				System.Data.DataRow oRow = returnTable.NewRow();
				oRow[0] = prop.ToString();
				returnTable.Rows.Add(oRow);
			}

			return returnTable;

		}				
		/// <summary>
		/// Each override becomes a row with its field's mnemonic and its value, the two columns
		/// FromDataSet reads back.
		/// </summary>
		private System.Data.DataTable ConstructAndPopulateOverridesTable(OverrideFieldValueCollection ovrColl)
		{
            System.Data.DataTable returnTable = new System.Data.DataTable("Overrides");
			System.Data.DataColumn col;
			col = new System.Data.DataColumn("Mnemonic", typeof(System.String));
			returnTable.Columns.Add(col);
			col = new System.Data.DataColumn("Value", typeof(System.String));
			returnTable.Columns.Add(col);

			foreach (OverrideFieldValue prop in ovrColl)
			{
				System.Data.DataRow oRow = returnTable.NewRow();
				oRow["Mnemonic"] = prop.Field.Mnemonic;
				oRow["Value"] = prop.Value;
				returnTable.Rows.Add(oRow);
			}

			return returnTable;

		}		
		#endregion
		
		#region Method : ConstructAndPopulateAttributesTable (.NET camelCase changes)

		/// <summary>
		/// Creates columns for the public properties declared on Request, skipping four collections
		/// by name and any type that implements IEnumerable. Primitive and DateTime properties keep
		/// their type, and all other types become string columns. One row is then filled by reading
		/// each property through reflection, with null stored as DBNull.
		/// </summary>
		private System.Data.DataTable ConstructAndPopulateAttributesTable(string tableName)
		{
			Type myType = this.GetType();
			 System.Reflection.PropertyInfo[] myProps = myType.GetProperties();
			
			
			System.Data.DataTable returnTable = new System.Data.DataTable(tableName);

			foreach (System.Reflection.PropertyInfo prop in myProps)
			{
				if (prop.DeclaringType == myType && 
					prop.Name.ToString()!="Securities" && 
					prop.Name.ToString()!="Fields" && 
					prop.Name.ToString()!="AspectFields" && 
					prop.Name.ToString()!="Currencies" )
				{
					// Determine if property is a list
					bool isList = false;
					Type[] intList = prop.PropertyType.GetInterfaces();

					foreach (Type type in intList)
					{
						if (type == typeof(System.Collections.IEnumerable))
						{
							isList = true;
							break;
						}
					}
					
					if (isList == false)
					{
						System.Data.DataColumn col;

						if (prop.PropertyType.IsPrimitive)
						{
							col = new System.Data.DataColumn(prop.Name, prop.PropertyType);
						}
						else if (prop.PropertyType == typeof(System.DateTime))
						{
							col = new System.Data.DataColumn(prop.Name, prop.PropertyType);
						}
						else
						{
							col = new System.Data.DataColumn(prop.Name, typeof(System.String));
						}
						returnTable.Columns.Add(col);				
					}
				}
			}
		
			System.Data.DataRow row = returnTable.NewRow();

			foreach(System.Data.DataColumn col in returnTable.Columns)
			{
				object val = myType.InvokeMember(col.ColumnName, (System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty), null, this, null);
				if (val == null)
				{
					row[col] = DBNull.Value;
				}
				else
				{
					row[col] = val;
				}
			}

			returnTable.Rows.Add(row);
			return returnTable;
		}

		#endregion

		#region Method : ConstructAndPopulateErrorDataTable (.NET camelCase changes)

		/// <summary>
		/// Holds the exception message as DisplayText and its full text as Description, both in a
		/// single row.
		/// </summary>
		private System.Data.DataTable ConstructAndPopulateErrorDataTable(string displayText, string description)
		{
					
			System.Data.DataTable returnTable = new System.Data.DataTable("Error");

			System.Data.DataColumn col;
			
			col = new System.Data.DataColumn("DisplayText", typeof(System.String));
			returnTable.Columns.Add(col);

			col = new System.Data.DataColumn("Description", typeof(System.String));
			returnTable.Columns.Add(col);		
							
			System.Data.DataRow row = returnTable.NewRow();
			
			row["DisplayText"] = displayText;
			row["Description"] = description;

			returnTable.Rows.Add(row);
			return returnTable;
		}

		#endregion

		#endregion Method : ToDataset
	}
}
