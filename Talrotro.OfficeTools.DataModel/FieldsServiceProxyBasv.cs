/*
 * Adapts the fields-service calls to an asynchronous request/response connector. Each Begin method
 * wraps one search or lookup specification in a `FieldsServiceDesktopRequest` and sends it with
 * the configured timeout. The matching End method returns the response for the `IAsyncResult` that
 * Begin produced. Disposing the proxy disposes the connector.
 */
using System;

using Talrotro.OfficeTools.DataModel.Basv;

namespace Talrotro.OfficeTools.DataModel
{
    public sealed class FieldsServiceProxyBasv : IFieldsServiceProxy, IDisposable
    {
        private readonly BasvProxyConnector<Api.FieldsProxy.FieldsServiceDesktopRequest, Api.FieldsProxy.FieldsServiceDesktopResponse> _basAdapter;
        /// <summary>
        /// The initializer is always overwritten by the constructor argument.
        /// </summary>
        private readonly int _requestTimeout = 15000;

        public FieldsServiceProxyBasv(IServiceInformation proxyConfig, int requestTimeout)
        {
            _requestTimeout = requestTimeout;
            _basAdapter = new BasvProxyConnector<Api.FieldsProxy.FieldsServiceDesktopRequest, Api.FieldsProxy.FieldsServiceDesktopResponse>(proxyConfig);
        }


        /// <summary>
        /// The specification travels as the request's single `Item`, so one request carries exactly
        /// one kind of query.
        /// </summary>
        public IAsyncResult BeginCategorySearch(Api.FieldsProxy.CategorySearchSpecification categorySearchSpec, AsyncCallback callerCb, object callerState)
        {
            Api.FieldsProxy.FieldsServiceDesktopRequest request = new Api.FieldsProxy.FieldsServiceDesktopRequest();
            request.Item = categorySearchSpec;
            return _basAdapter.BeginAsyncRequest(request, _requestTimeout, callerCb, callerState);
        }

        /// <summary>
        /// Pass the `IAsyncResult` returned by `BeginCategorySearch`.
        /// </summary>
        public Api.FieldsProxy.FieldsServiceDesktopResponse EndCategorySearch(IAsyncResult ar)
        {
            return _basAdapter.EndAsyncRequest(ar);
        }


        public IAsyncResult BeginFieldsSearch(Api.FieldsProxy.FieldsSearchSpecification fieldsSearchSpec, AsyncCallback callerCb, object callerState)
        {
            Api.FieldsProxy.FieldsServiceDesktopRequest request = new Api.FieldsProxy.FieldsServiceDesktopRequest();
            request.Item = fieldsSearchSpec;
            return _basAdapter.BeginAsyncRequest(request, _requestTimeout, callerCb, callerState);
        }

        /// <summary>
        /// Pass the `IAsyncResult` returned by `BeginFieldsSearch`.
        /// </summary>
        public Api.FieldsProxy.FieldsServiceDesktopResponse EndFieldsSearch(IAsyncResult ar)
        {
            return _basAdapter.EndAsyncRequest(ar);
        }


        public IAsyncResult BeginFieldsLookup(Api.FieldsProxy.FieldLookupSpecification lookupSpec, AsyncCallback callerCb, object callerState)
        {
            Api.FieldsProxy.FieldsServiceDesktopRequest request = new Api.FieldsProxy.FieldsServiceDesktopRequest();
            request.Item = lookupSpec;
            return _basAdapter.BeginAsyncRequest(request, _requestTimeout, callerCb, callerState);
        }

        /// <summary>
        /// Pass the `IAsyncResult` returned by `BeginFieldsLookup`.
        /// </summary>
        public Api.FieldsProxy.FieldsServiceDesktopResponse EndFieldsLookup(IAsyncResult ar)
        {
            return _basAdapter.EndAsyncRequest(ar);
        }


        /// <summary>
        /// The null check guards against an instance whose constructor threw before `_basAdapter`
        /// was assigned.
        /// </summary>
        public void Dispose()
        {
            if (_basAdapter != null)
            {
                _basAdapter.Dispose();
            }
        }
    }
}
