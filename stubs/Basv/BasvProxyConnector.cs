// Stand-in for the client library of the terminal's service bus, which carries requests to the
// desktop services by name and version (a library of the terminal that can't be had here). No
// bus runs on this machine: the connector hands each request to the stand-in of the service it
// names, in this process, on a thread of the pool; the only service here is the fields service
// (FieldsService.cs). A request for another service, or one that takes longer than its timeout,
// fails when its answer is asked for.
using System;
using System.Threading;

namespace Talrotro.OfficeTools.DataModel.Basv
{
    /// <summary>Which router of the bus carries the requests.</summary>
    public enum BASRouterType
    {
        Node,
        Cluster
    }

    /// <summary>The service a connector talks to.</summary>
    public interface IServiceInformation
    {
        BASRouterType RouterType { get; }
        string ServiceName { get; }
        byte MajorVersion { get; }
        byte MinorVersion { get; }
    }

    public class ServiceInformation : IServiceInformation
    {
        public ServiceInformation(BASRouterType routerType, string serviceName, byte majorVersion, byte minorVersion)
        {
            RouterType = routerType;
            ServiceName = serviceName;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        public BASRouterType RouterType { get; private set; }
        public string ServiceName { get; private set; }
        public byte MajorVersion { get; private set; }
        public byte MinorVersion { get; private set; }
    }

    /// <summary>Sends requests of one type to a service and gives back its responses.</summary>
    public sealed class BasvProxyConnector<TRequest, TResponse> : IDisposable
    {
        private readonly IServiceInformation _service;
        private bool _disposed;

        public BasvProxyConnector(IServiceInformation service)
        {
            _service = service;
        }

        private sealed class Call : IAsyncResult
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public int Timeout;
            public TResponse Response;
            public Exception Error;
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return Done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return Done.WaitOne(0); } }
        }

        public IAsyncResult BeginAsyncRequest(TRequest request, int timeoutMilliseconds, AsyncCallback callback, object state)
        {
            if (_disposed)
                throw new ObjectDisposedException("BasvProxyConnector");
            Call call = new Call { AsyncState = state, Timeout = timeoutMilliseconds };
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    if (_service.ServiceName != FieldsService.Name || _service.MajorVersion != FieldsService.MajorVersion)
                        throw new InvalidOperationException("No service " + _service.ServiceName + " " + _service.MajorVersion + "." + _service.MinorVersion + " on the bus.");
                    call.Response = (TResponse)(object)FieldsService.Answer((Api.FieldsProxy.FieldsServiceDesktopRequest)(object)request);
                }
                catch (Exception ex)
                {
                    call.Error = ex;
                }
                call.Done.Set();
                if (callback != null)
                    callback(call);
            });
            return call;
        }

        public TResponse EndAsyncRequest(IAsyncResult asyncResult)
        {
            Call call = (Call)asyncResult;
            if (!call.Done.WaitOne(call.Timeout))
                throw new TimeoutException("The service did not answer within " + call.Timeout + " ms.");
            if (call.Error != null)
                throw new InvalidOperationException(call.Error.Message, call.Error);
            return call.Response;
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
