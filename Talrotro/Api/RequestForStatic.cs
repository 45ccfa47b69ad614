/*
 * Wraps one Request whose fields are limited by the PureSecurityOrUnclassifiedField mask, and
 * forwards every event and property to it. The copy constructor checks the source's fields against
 * that mask before copying. The implicit conversion, the Request property and ToRequest all return
 * the same wrapped instance, so changes made through either side are seen by both.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Talrotro.Api.DataTypes;
using Talrotro.Api.Diagnostics;

namespace Talrotro.Api
{
    #region RequestForStatic
    public sealed class RequestForStatic : IRequestBase
    {
        private Request _Request;
        public RequestForStatic()
        {
            _Request = new Request(FieldCollection.FieldTypeMaskValue.PureSecurityOrUnclassifiedField);
        }

        public RequestForStatic(RequestForStatic rid)
        {
            // The check runs before the copy, against the same mask the default constructor uses.
            // A null rid throws NullReferenceException here.
            FieldCollection.ValidateFieldTypes(rid._Request.Fields, FieldCollection.FieldTypeMaskValue.PureSecurityOrUnclassifiedField);
            _Request = new Request(rid._Request);
        }

        /// <summary>
        /// Lets this type be passed wherever a Request is expected. A null rs throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator Request(RequestForStatic rs)
        {
            return rs._Request;
        }

        /// <summary>
        /// Handlers are stored only on the wrapped Request, so they receive the replies it raises.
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
            get
            {
                return _Request.RequestId;
            }
        }

        public SecurityCollection Securities
        {
            get
            {
                return _Request.Securities;
            }
        }

        public FieldCollection Fields
        {
            get
            {
                return _Request.Fields;
            }
        }

        /// <summary>
        /// The setter writes straight through, so the value is visible through any Request handed
        /// out earlier.
        /// </summary>
        public SubscriptionMode SubscriptionMode
        {
            get
            {
                return _Request.SubscriptionMode;
            }
            set
            {
                _Request.SubscriptionMode = value;
            }
        }

        public ILicense License
        {
            get
            {
                return _Request.License;
            }
            set
            {
                _Request.License = value;
            }
        }

        public Object State
        {
            get
            {
                return _Request.State;
            }
            set
            {
                _Request.State = value;
            }
        }

        public Request Request
        {
            get { return _Request; }
        }

        public Request ToRequest()
        {
            return _Request;
        }
    }
    #endregion RequestForStatic
}
