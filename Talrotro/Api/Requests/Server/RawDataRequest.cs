namespace Talrotro.Api.Requests.Server {
    using System;
    using Talrotro.Api.Requests;
    using Talrotro.PriroRa.BBCommProtocol;
    using Talrotro.PriroRa.PriroRaProtocol;

    /// <summary>
    /// RawDataRequest
    /// </summary>
    sealed class RawDataRequest : ServerRequest, ICloneable {

        /// <summary>
        /// Initializes a new instance of the RawDataRequest class.
        /// </summary>
        public RawDataRequest() {}

        /// <summary>
        /// Initializes a new instance of the RawDataRequest class.
        /// </summary>
        /// <param name="obj"></param>
        public RawDataRequest(RawDataRequest obj) : base(obj) {}

        /// <summary>
        /// Initializes a new instance of the RawDataRequest class.
        /// </summary>
        /// <param name="clientRequest"></param>
        public RawDataRequest(RequestContainer clientRequest) {
            // RawData is copied by reference, so later changes to the client's block show up in
            // this request too.
            Request.License = clientRequest.Request.License;
            Request.RawData = clientRequest.Request.RawData;
        }

        /// <summary>
        /// Returns the DataServices Message for the Request.
        /// </summary>
        /// <param name="addressFrom"></param>
        /// <returns></returns>
        public override Message GetDataServicesMessage(int addressFrom) {
            // No addressFrom is used; the block is sent as it is under its service code.
            Message retMsg = new UserBlockClientRequest(
                (UInt32)_requestID,
                Request.RawData.ServiceCode,
                Request.RawData.UserBlock
                );
            return retMsg;
        }

        /// <summary>
        /// Returns a clone of the object.
        /// </summary>
        /// <returns></returns>
        public override Object Clone() { return new RawDataRequest(this); }
    }
}
