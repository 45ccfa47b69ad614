/*
 * Presents an intraday bar request over a Request created with the intraday field mask, setting
 * the bar size to 15 by default. All settings, collections and the reply event are forwarded to
 * that Request. Callers reach the same Request through the implicit conversion or ToRequest, so
 * any change made there is seen here too.
 */
using System;
using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	/* This class models a wrapper for intraday bars request.
	 * 
	 */
	public sealed class RequestForIntradayBars : IRequestBase
	{
		private Request _Request;

		public RequestForIntradayBars()
		{
			_Request = new Request(FieldCollection.FieldTypeMaskValue.MaskIntraday);
			// New requests start with a bar size of 15. RequestForIntradayRaw uses the same mask
			// but starts at 0, so the two wrappers differ in this starting value.
			_Request.AspectTimeBarSize = 15;
		}

		/// <summary>
		/// Checks the source's fields against the intraday mask with ValidateFieldTypes, then
		/// builds a new Request from the source's Request. The bar size is not assigned again here.
		/// </summary>
		public RequestForIntradayBars(RequestForIntradayBars rib)
		{
			FieldCollection.ValidateFieldTypes(
				rib._Request.Fields,
				FieldCollection.FieldTypeMaskValue.MaskIntraday
			);

			_Request = new Request(rib._Request);
		}

		public static implicit operator Request(RequestForIntradayBars rib)
		{
			return rib._Request;
		}

		public event ReplyEventHandler ReplyEvent
		{
			add
			{
				_Request.ReplyEvent += value;
			}

			remove
			{
				_Request.ReplyEvent -= value;
			}
		}

		public Guid RequestId
		{
			get { return _Request.RequestId; }
		}

		public SecurityCollection Securities
		{
			get { return _Request.Securities; }
		}

		public FieldCollection Fields
		{
			get { return _Request.Fields; }
		}

		public object State
		{
			get { return _Request.State; }
			set { _Request.State = value; }
		}

		public SubscriptionMode SubscriptionMode
		{
			get { return _Request.SubscriptionMode; }
			set { _Request.SubscriptionMode = value; }
		}

		public ILicense License
		{
			get { return _Request.License; }
			set { _Request.License = value; }
		}

		public DateTime StartDateTime
		{
			get { return _Request.StartDateTime; }
			set { _Request.StartDateTime = value; }
		}

		public DateTime EndDateTime
		{
			get { return _Request.EndDateTime; }
			set { _Request.EndDateTime = value; }
		}

		public bool ReverseChronological
		{
			get { return _Request.ReverseChronological; }
			set { _Request.ReverseChronological = value; }
		}
    
		public AspectFieldCollection AspectFields
		{
			get { return _Request.AspectFields; }
		}

		/// <summary>
		/// Stored as an int, and this wrapper does no range check on it.
		/// </summary>
		public int AspectTimeBarSize
		{
			get { return _Request.AspectTimeBarSize; }
			set { _Request.AspectTimeBarSize = value; }
		}

		public bool DisplayAsYield
		{
			get { return _Request.DisplayAsYield; }
			set { _Request.DisplayAsYield = value; }
		}

		public NonTradingDayValue NonTradingDayValue
		{
			get { return _Request.NonTradingDayValue; }
			set { _Request.NonTradingDayValue = value; }
		}

		public DisplayNonTradingDays DisplayNonTradingDays
		{
			get { return _Request.DisplayNonTradingDays; }
			set { _Request.DisplayNonTradingDays = value; }
		}

		public Request ToRequest()
		{
			return _Request;
		}
	}
}
