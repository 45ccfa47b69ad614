/*
 * Defines a ServerRequest variant and the factory that creates it from the "Static" constraint
 * entry. The factory registers itself and reads that entry when constructed and again on each
 * constraint update. It gives that entry to every StaticRequest it creates, which also copies
 * three settings from the client request. GetDataServicesMessage packs the request id, sender
 * address, securities and fields into a StaticRequestMessage, adding override fields and values
 * when any exist.
 */
using System;
using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.PriroRa.DataServices;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.PriroRaProtocol;

namespace Talrotro.Api.Requests.Server
{
    internal sealed class StaticRequest : ServerRequest, ICloneable
    {
        public StaticRequest()
        {
        }
        public StaticRequest(StaticRequest obj)
            : base(obj)
        {
        }
        /// <summary>
        /// Only subscription mode, license and statistical-data settings come from the client
        /// request; securities and fields are not copied here.
        /// </summary>
        public StaticRequest(RequestContainer clientRequest, RequestConstraints restraints)
        {
            this.Request.SubscriptionMode = clientRequest.Request.SubscriptionMode;
            this.Request.License = clientRequest.Request.License;
            this.Request.StatisticalData = clientRequest.Request.StatisticalData;
            _requestConstraints = restraints;
        }

        public override Message GetDataServicesMessage(int addressFrom)
        {
            Message message;
            if (this.Request.OverrideFieldValues.Count > 0)
            {
                // Both arrays are filled in the same loop, so index i in each describes the same
                // override entry.
                String[] values = new String[this.Request.OverrideFieldValues.Count];
                Field[] overrideFields = new Field[this.Request.OverrideFieldValues.Count];

                int i = 0;
                foreach (OverrideFieldValue over in this.Request.OverrideFieldValues)
                {
                    values[i] = over.Value;
                    overrideFields[i] = over.Field;
                    ++i;
                }
                message = new StaticRequestMessage(
                    (uint)_requestID,
                    addressFrom,
                    this.Request.Securities.ToArray(),
                    this.Request.Fields.ToArray(),
                    overrideFields,
                    values);
            }
            else
            {
                message = new StaticRequestMessage(
                    (uint)_requestID,
                    addressFrom,
                    this.Request.Securities.ToArray(),
                    this.Request.Fields.ToArray());
            }
            return message;
        }

        public override Object Clone()
        {
            return new StaticRequest(this);
        }
    }

    internal sealed class StaticRequestFactory : ServerRequestFactory
    {
        public StaticRequestFactory()
            : base()
        {
            // Registration lets a later Update refresh this instance's constraints through
            // NotifyConstraintUpdate.
            this.RegisterFactory(this);
            this.SetConstraints("Static");
        }

        public override ServerRequest CreateServerRequest(RequestContainer clientRequest)
        {
            return new StaticRequest(clientRequest, this._requestConstraints);
        }

        public override void NotifyConstraintUpdate()
        {
            this.SetConstraints("Static");
        }
    }
}
