namespace Talrotro.Api.Requests.Server {
    using System;
    using Talrotro.Api;
    using Talrotro.Api.DataTypes;
    using Talrotro.Api.Requests;
    using Talrotro.PriroRa.BBCommProtocol;
    using Talrotro.PriroRa.PriroRaProtocol;
    using Talrotro.PriroRa.DataServices;

    /// <summary>
    /// ExcelReportRequest
    /// </summary>
    sealed class ExcelReportingRequest : ServerRequest {

        /// <summary>
        /// Initializes a new instance of the ExcelReportingRequest class.
        /// </summary>
        /// <param name="clientRequest"></param>
        public ExcelReportingRequest(RequestContainer clientRequest) {
            // Only the statistics and reporting flags are copied, because the message this request
            // builds carries nothing but the request id.
            Request.StatisticalData = clientRequest.Request.StatisticalData;
            Request.IsReportingRequest = clientRequest.Request.IsReportingRequest;
        }

        /// <summary>
        /// Returns the DataServices Message of the request.
        /// </summary>
        /// <param name="addressFrom"></param>
        /// <returns></returns>
        public override Message GetDataServicesMessage(int addressFrom) {
            // The request id is cast to UInt32, so it is expected to be non-negative.
            Message retMsg = new EmptyRequest((UInt32)_requestID, addressFrom);
            return retMsg;
        }

    }
}
