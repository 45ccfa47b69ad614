/*
 * Presents a static request with overrides over a Request created with the static-override field
 * mask. Securities, fields, override values, mode, license, state and the reply event are
 * forwarded to that Request, and the implicit conversion and ToRequest return the same Request.
 */
using System;
using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	/* This class models a wrapper for static Override request
	 * 
	 */
	public sealed class RequestForStaticOverride : IRequestBase
	{
		private Request _Request;

		public RequestForStaticOverride()
		{
			_Request = new Request(FieldCollection.FieldTypeMaskValue.MaskStaticOverride);
		}

		/// <summary>
		/// Checks the source's fields against the static-override mask before building a new
		/// Request from the source's Request.
		/// </summary>
		public RequestForStaticOverride(RequestForStaticOverride rsov)
		{
			FieldCollection.ValidateFieldTypes(
				rsov._Request.Fields,
				FieldCollection.FieldTypeMaskValue.MaskStaticOverride
			);
			
			_Request = new Request(rsov._Request);
		}

		/// <summary>
		/// Returns the wrapped instance, not a copy, so edits made through the result also change
		/// this wrapper.
		/// </summary>
		public static implicit operator Request(RequestForStaticOverride rsov)
		{
			return rsov._Request;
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
