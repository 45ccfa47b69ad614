namespace Talrotro.Api.Requests.Server {
    using System;
    using System.Collections.Generic;
    using Talrotro.Api.DataTypes;
    using Talrotro.Api.Requests;
    using Talrotro.PriroRa.BBCommProtocol;
    using Talrotro.PriroRa.PriroRaProtocol;
    using Talrotro.PriroRa.DataServices;

    /// <summary>
    /// HeaderRequest
    /// </summary>
    sealed class HeaderRequest : ServerRequest, ICloneable {

        public HeaderRequest() {}

        /// <summary>
        /// Creates a new Server Request
        /// </summary>
        /// <param name="clientRequest"></param>
        /// <param name="restraints"></param>
        public HeaderRequest(RequestContainer clientRequest,RequestConstraints restraints) {
            // Only License and Monitor are copied here; the securities are expected to be added to
            // Request separately before the message is built.
            Request.License = clientRequest.Request.License;
            Request.Monitor = clientRequest.Request.Monitor;
            _requestConstraints = restraints;
        }
      
        /// <summary>
        /// Copy ctor.
        /// </summary>
        /// <param name="obj"></param>
        public HeaderRequest(HeaderRequest obj) : base(obj) {}

        /// <summary>
        /// Provides access to the BBComm DataServices message.
        /// </summary>
        /// <param name="addressFrom"></param>
        /// <returns></returns>
        public override Message GetDataServicesMessage(int addressFrom) {
            // The array filled here is not the one passed on; the message gets its own array from
            // Securities.ToArray().
            Security[] securities = new Security[Request.Securities.Count];
            Request.Securities.CopyTo(securities);
            Message retMsg = new HeaderRequestMessage(
              (UInt32)_requestID,
              addressFrom,
              Request.Securities.ToArray()
              );
            return retMsg;

        }

        /// <summary>
        /// Returns a clone of the object.
        /// </summary>
        /// <returns></returns>
        public override Object Clone() {return new HeaderRequest(this); }
    }
}
