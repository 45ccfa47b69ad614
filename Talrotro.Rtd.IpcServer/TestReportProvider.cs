namespace Talrotro.Rtd.IpcServer
{
  using System;
  using Talrotro.Rtd.Framework;
  using Talrotro.Util;
  using Talrotro.Util.Collections;
  using Talrotro.Util.Report;

  public class TestReportProvider : IReportProvider
  {
    /// <summary>
    /// Shared by all instances and never reset, so each request gets values that continue from the
    /// previous one: with six values per request, the first request yields 0 to 5 and the second 6
    /// to 11. Access is not synchronized.
    /// </summary>
    static int dataSeed = 0;

    /// <summary>
    /// Sends a data request.
    /// </summary>
    ///
    /// <param name="funcArgs">List of function arguments including function
    /// name itself.</param>
    ///
    /// <param name="receiver">Object to receive data notifications.</param>
    ///
    /// <param name="state">Opaque state to be received with data notifications.
    /// </param>
    public object SendRequest(
      IStringList funcArgs,
      IReportReceiver receiver,
      object state)
    {
      object[] values = new object[6];

      for (int ix = 0; ix < values.Length; ++ix)
      {
        values[ix] = dataSeed++; // ++ is important for test
      }

      IReportData data = new ReportDataAdaptor(values, false);

      // Data is delivered synchronously, before SendRequest returns its cookie.
      receiver.OnReportData(data, state);

      // A fresh Guid serves as the cookie; CancelRequest ignores it.
      return Guid.NewGuid();
    }

    /// <summary>
    /// Cancels a data request.
    /// </summary>
    ///
    /// <param name="cookie">Data request cookie returned by a previous call
    /// to SendRequest.</param>
    public void CancelRequest(object cookie)
    {
    }

    public void StartProvider()
    {
    }

    public void StopProvider()
    {
    }
  }
}
