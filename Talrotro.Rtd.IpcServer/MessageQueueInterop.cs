namespace Talrotro.Rtd.IpcServer
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// The interop calls specific to using named pipes.
  /// </summary>
  public sealed class MessageQueueInterop
  {
    #region NativeMethods
    /// <summary>
    /// Ipc interops.
    /// </summary>
    const string DLL = "Talrotro.Rtd.Ipc.Interop.dll";

    /// <summary>
    /// Queue names are marshalled as ANSI strings (LPStr), so non-ANSI characters in a name do not
    /// survive the call.
    /// </summary>
    [DllImport(DLL)]
    public static extern void CreateMessageQueue(
      [MarshalAs(UnmanagedType.LPStr)]
      string queueName);

    [DllImport(DLL)]
    public static extern void DestroyMessageQueue(
      [MarshalAs(UnmanagedType.LPStr)]
      string queueName);

    /// <summary>
    /// The four out strings come back as BSTRs, which the marshaller frees after copying them. The
    /// call blocks until a startup message arrives.
    /// </summary>
    [DllImport(DLL)]
    public static extern void ReadRtdStartupMessage(
      [MarshalAs(UnmanagedType.LPStr)]
      string startupQueue,
      [MarshalAs(UnmanagedType.BStr)]
      out string instanceCookie,
      [MarshalAs(UnmanagedType.BStr)]
      out string fromServerQueue,
      [MarshalAs(UnmanagedType.BStr)]
      out string toServerQueue,
      [MarshalAs(UnmanagedType.BStr)]
      out string sharedMemoryName);

    /// <summary>
    /// Delegate for batching messages callbacks.
    /// </summary>
    public delegate void BatchMessageHandler();

    /// <summary>
    /// Delegate for new messages callbacks.
    /// </summary>
    /// <param name="topicId"></param>
    /// <param name="stringArray"></param>
    public delegate void SubscribeMessageHandler(
        int topicId,
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
        String[] stringArray,
        [MarshalAs(UnmanagedType.I1)]
        bool keepExistingValue);

    /// <summary>
    /// Delegate for disconnect messages callbacks.
    /// </summary>
    /// <param name="topicId"></param>
    public delegate void DisconnectMessageHandler(
        int topicId);

    /// <summary>
    /// Delegate for refresh messages callbacks.
    /// </summary>
    /// <param name="stringArray"></param>
    public delegate void RefreshMessageHandler(
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
        String[] stringArray);

    /// <summary>
    /// Reads the next message from the queue( blocking read ). Note, this
    /// method may look like 5 different calls that all return void, but it
    /// could also return one of five different messages, regardless of its
    /// return type being void.
    /// </summary>
    /// <returns></returns>
    [DllImport(DLL)]
    [return: MarshalAs(UnmanagedType.I1)]
    public static extern bool ReadRtdSessionMessage(
      string queueName,
      BatchMessageHandler BatchMessage,
      SubscribeMessageHandler SubscribeMessage,
      DisconnectMessageHandler DisconnectMessage,
      RefreshMessageHandler RefreshMessage);

    /// <summary>
    /// Send a number to Excel.
    /// </summary>
    /// <param name="value"></param>
    [DllImport(DLL)]
    public static extern void SendVariantDouble(
      string queueName,
      double value);

    /// <summary>
    /// Send a string to Excel.
    /// </summary>
    /// <param name="value"></param>
    [DllImport(DLL)]
    public static extern void SendVariantString(
      string queueName,
      [MarshalAs(UnmanagedType.BStr)]
      string value);

    /// <summary>
    /// Receive request outstanding (also used by Connect timeout)
    /// </summary>
    [DllImport(DLL)]
    public static extern void SendRequestOutstanding(string queueName);

    /// <summary>
    /// Send a DateTime to Excel.
    /// </summary>
    /// <param name="value"></param>
    [DllImport(DLL)]
    public static extern void SendVariantDate(string queueName, DateTime value);

    #endregion
  }
}
