/*
 * Presents an intraday tick request over a Request created with the intraday field mask and a bar
 * size of 0. The time range, ordering, display flags, collections and reply event are forwarded to
 * that Request. The implicit conversion and ToRequest return that same Request.
 */
using System;

using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	/* This class models a wrapper for intraday ticks request
	 * 
	 */
	public sealed class RequestForIntradayRaw : IRequestBase
	{
		private Request _Request;

		public RequestForIntradayRaw()
		{
			_Request = new Request(FieldCollection.FieldTypeMaskValue.MaskIntraday);
			// A bar size of 0 is the only setting that separates a new Request here from the one
			// RequestForIntradayBars builds with 15.
			_Request.AspectTimeBarSize = 0;
		}

		/// <summary>
		/// Validates the source's fields against the intraday mask, then builds a new Request from
		/// the source's Request. The bar size is not set again here.
		/// </summary>
		public RequestForIntradayRaw(RequestForIntradayRaw rar)
		{
			FieldCollection.ValidateFieldTypes(
				rar._Request.Fields,
				FieldCollection.FieldTypeMaskValue.MaskIntraday
			);

			_Request = new Request(rar._Request);
		}

		public static implicit operator Request(RequestForIntradayRaw rir)
		{
			return rir._Request;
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

		public bool DisplayAsQRM
		{
			get { return _Request.DisplayAsQRM; }
			set { _Request.DisplayAsQRM = value; }
		}

		public bool DisplayAsYield
		{
			get { return _Request.DisplayAsYield; }
			set { _Request.DisplayAsYield = value; }
		}

		public Request ToRequest()
		{
			return _Request;
		}
	}
}
