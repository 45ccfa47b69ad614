/*
 * Wraps a Request created without a field mask to carry a RawData payload, exposing only the
 * payload, request id, license, state and reply event.
 */
using System;


namespace Talrotro.Api
{
	/// <summary>
	/// This class models a wrapper for raw data request.
	/// </summary>
	internal class RequestForRawData : IRequestBase
	{
		private Request _Request;

		public RequestForRawData()
		{
			_Request = new Request();
		}

		public RequestForRawData(RequestForRawData rrd)
		{
			// rrd is converted through the implicit operator below, so the new Request is built
			// from rrd's wrapped Request, and no field validation is done.
			_Request = new Request(rrd);
		}

		public static implicit operator Request(RequestForRawData rrd)
		{
			return rrd._Request;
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

		internal RawData RawData
		{
			get { return _Request.RawData; }
			set { _Request.RawData = value; }
		}

		public Guid RequestId
		{
			get { return _Request.RequestId; }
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


		public Request ToRequest()
		{
			return _Request;
		}
	}
}
