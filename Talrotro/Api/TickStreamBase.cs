/*
 * Wraps a Request built from a tick-stream request and exposes part of the IRequestBase surface
 * over it. Securities and License pass straight through to the wrapped Request, and ToRequest
 * returns that same instance. ReplyEvent, RequestId and State throw on any access, so tick-stream
 * callers must not touch them.
 */
using System;

using Talrotro.Api.Requests;
using Talrotro.PriroRa;
using Talrotro.PriroRa.DataServices;
using Talrotro.Api.DataTypes;
using Talrotro.PriroRa.Util;

namespace Talrotro.Api
{
    internal class TickStreamBase : IRequestBase
    {
        protected Request _Request;

        public TickStreamBase(RequestForTickStream req)
        {
            _Request = new Request(req);
        }

        //copy ctor
        public TickStreamBase(TickStreamBase rid)
        {
            // Passes the other wrapper's Request to a new Request instead of reusing the same
            // reference.
            _Request = new Request(rid._Request);
        }

        public SecurityCollection Securities
        {
            get { return _Request.Securities; }
        }

        public event ReplyEventHandler ReplyEvent
        {
            // Subscribing or unsubscribing with += or -= throws, not only raising the event.
            add{throw new Exception("Not supported for TickStream Requests!");}
            remove{throw new Exception("Not supported for TickStream Requests!");}
        }

        public Guid RequestId
        {
            get{throw new Exception("Not supported for TickStream Requests!");}
        }

        public object State
        {
            get{throw new Exception("Not supported for TickStream Requests!");}
            set{throw new Exception("Not supported for TickStream Requests!");}
        }

        public ILicense License
        {
            get {return _Request.License;}
            set{_Request.License = value;}
        }

        public Request ToRequest()
        {
            return _Request;
        }
    }
}
