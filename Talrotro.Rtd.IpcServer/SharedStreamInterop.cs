/*
 * Declares P/Invoke entry points into the native IPC interop library. These write topic updates
 * into a shared stream identified by name and close that stream. Each Add call takes the stream
 * name, a length, topic ids, values, a header length and type counts. The request-outstanding
 * variant has no value array.
 */
using System;
using System.Runtime.InteropServices;

namespace Talrotro.Rtd.IpcServer
{
    public class SharedStreamInterop
    {
        const string DLL = @"Talrotro.Rtd.Ipc.Interop.dll";

        [DllImport(DLL)]
        public static extern void AddSharedStreamDouble(
            string sharedName,
            int length,
            int[] topicId,
            double[] data,
            int lengthHeader,
            int[] typeCounts);

        [DllImport(DLL)]
        public static extern void AddSharedStreamDateTime(
            string sharedName, 
            int length,
            int[] topicId,
            DateTime[] data,
            int lengthHeader,
            int[] typeCounts);

        [DllImport(DLL)]
        public static extern void AddSharedStreamRequestOutstanding(string sharedName,
            int length,
            int[] topicId,
            int lengthHeader,
            int[] typeCounts);

        /// <summary>
        /// String values are marshalled as an array of BSTRs.
        /// </summary>
        [DllImport(DLL)]
        public static extern void AddSharedStreamString(string sharedName,
            int length,
            int[] topicId,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.BStr)] string[] data,
            int lengthHeader,
            int[] typeCounts);

        [DllImport(DLL)]
        public static extern void CloseSharedStream(string sharedName);
    }
}
