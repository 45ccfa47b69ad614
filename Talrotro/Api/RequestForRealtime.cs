/*
 * Presents a realtime request over a Request created with the realtime field mask, which
 * subscribes by field and monitors by default. All other settings, the collections and the reply
 * event are forwarded to that Request. The implicit conversion and ToRequest expose the same
 * Request.
 */
using System;
using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	/* This class models a wrapper for realtime request
	 * 
	 */
	public sealed class RequestForRealtime : IRequestBase
	{
		private Request _Request;

		public RequestForRealtime()
		{
			_Request = new Request(FieldCollection.FieldTypeMaskValue.MaskRealtime);
			// New requests start in ByField mode with Monitor on, and the properties below can
			// change both.
			_Request.SubscriptionMode = SubscriptionMode.ByField;
			_Request.Monitor = true;
		}

		/// <summary>
		/// Validates the source's fields against the realtime mask, then builds a new Request from
		/// the source's Request. The ByField and Monitor defaults are not applied again here.
		/// </summary>
		public RequestForRealtime(RequestForRealtime rid)
		{
			FieldCollection.ValidateFieldTypes(
				rid._Request.Fields,
				FieldCollection.FieldTypeMaskValue.MaskRealtime
			);

			_Request = new Request(rid._Request);
		}

		public static implicit operator Request(RequestForRealtime rr)
		{
			return rr._Request;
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

		public OverrideFieldValueCollection OverrideFieldValues
		{
			get { return _Request.OverrideFieldValues; }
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

		public object State
		{
			get { return _Request.State; }
			set { _Request.State = value; }
		}

		public bool Monitor
		{
			get { return _Request.Monitor; }
			set { _Request.Monitor = value; }
		}

		public Request ToRequest()
		{
			return _Request;
		}
	}
}
