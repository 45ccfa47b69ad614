/*
 * Presents a history request over a Request created with the history field mask, passing every
 * property, the collections and the reply event straight through to it. The date range, point
 * limit, ordering, periodicity and non-trading-day handling set here are stored on the wrapped
 * Request. The implicit conversion and ToRequest hand that same Request to callers.
 */
using System;

using Talrotro.Api.DataTypes;
using Talrotro.Api.Diagnostics;

using Talrotro.PriroRa.BBCommProtocol;

namespace Talrotro.Api
{
	/* This class models a wrapper for historical data request
	 * 
	 */
	public sealed class RequestForHistory : IRequestBase
	{
		/// <summary>
		/// This is the only state, and every member below reads or writes it.
		/// </summary>
		private Request _Request;

		public RequestForHistory()
		{
			_Request = new Request(FieldCollection.FieldTypeMaskValue.MaskHistory);
		}

		/// <summary>
		/// Runs ValidateFieldTypes on the source's fields against the history mask, then builds a
		/// new Request from the source's Request. A null source throws NullReferenceException at
		/// the first member access.
		/// </summary>
		public RequestForHistory(RequestForHistory rid)
		{
			FieldCollection.ValidateFieldTypes(
				rid._Request.Fields,
				FieldCollection.FieldTypeMaskValue.MaskHistory
			);

			_Request = new Request(rid._Request);
		}

		/// <summary>
		/// Returns the wrapped instance itself, so changes made through the Request are seen in
		/// this wrapper and the reverse.
		/// </summary>
		public static implicit operator Request(RequestForHistory rid)
		{
			return rid._Request;
		}

		/// <summary>
		/// Handlers are stored on the wrapped Request rather than on this wrapper.
		/// </summary>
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

        public CurrencyCollection Currencies
        {
            get { return _Request.Currencies; }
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

		public bool DisplayAsYield
		{
			get { return _Request.DisplayAsYield; }
			set { _Request.DisplayAsYield = value; }
		}

		public bool QuoteGPA
		{
			get { return _Request.QuoteGPA; }
			set { _Request.QuoteGPA = value; }
		}

		/// <summary>
		/// Maps onto StartExtendedDate on the Request, in the same way that EndDate maps onto
		/// EndExtendedDate.
		/// </summary>
		public ExtendedDate StartDate
		{
			get { return _Request.StartExtendedDate; }
			set { _Request.StartExtendedDate = value; }
		}

		public ExtendedDate EndDate
		{
			get { return _Request.EndExtendedDate; }
			set { _Request.EndExtendedDate = value; }
		}

		public int MaxPoints
		{
			get { return _Request.MaxPoints; }
			set { _Request.MaxPoints = value; }
		}

		public bool ReverseChronological
		{
			get { return _Request.ReverseChronological; }
			set { _Request.ReverseChronological = value; }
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

		public Periodicity Periodicity
		{
			get { return _Request.Periodicity; }
			set { _Request.Periodicity = value; }
		}

		public OverrideFieldValueCollection OverrideFieldValues
		{
			get { return _Request.OverrideFieldValues; }
		}

		public Request ToRequest()
		{
			return _Request;
		}
	}
}
