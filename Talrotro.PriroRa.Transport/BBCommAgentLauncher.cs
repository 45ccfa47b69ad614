using System;
using System.IO;
using System.Diagnostics;

using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.Transport.Exceptions;
using System.Runtime.InteropServices;


namespace Talrotro.PriroRa.Transport
{
	/// <summary>
	/// Starts the local agent when it is not already running. All members are static.
	/// </summary>
	public sealed class BBCommAgentLauncher
	{
		/// <summary>
		/// The maximum time in seconds to wait for startBbcomm to start bbcomm and 
		/// for bbcomm to register with dapisup library
		/// </summary>
		private const int START_BBCOMM_TIMEOUT_SECS = 5;
		private const string BBCOMM_EXE = "bbcomm.exe";

        /// <summary>
        /// File name of native library which exports native functions like bbcomm startup, etc.
        /// </summary>
		private const string DAPISUP_Dll_NAME = "blpdapisup_64.dll";
		/// <summary>
		/// Native exports are loaded on first call. A missing or wrong-architecture DLL surfaces as
		/// an exception, which is wrapped below.
		/// </summary>
		[DllImport(DAPISUP_Dll_NAME)]
		private static extern int blpdapisup_getDefaultBbcommPort();

		[DllImport(DAPISUP_Dll_NAME)]
		private static extern int blpdapisup_startBbcomm(int timeoutSeconds);

		#region Private Construction - make it static
		private BBCommAgentLauncher()
		{
            // no construction necessary
        }
		#endregion

        #region Public static members
        /// <summary>
        /// See if we have a BBCOMM agent running 
        /// </summary>
        /// <returns>true if agent process alive</returns>
        public static bool IsBBCommAgentAlive (string bbCommPath)
        {
            // Only the file name is matched, so an agent of that name started from any directory
            // counts as alive.
            return Win32Import.FindProcessByName(Path.GetFileName(bbCommPath));
        }

        /// <summary>
        /// Make an instance of a BBCOMM agent process.
        /// </summary>
        /// <param name="isServerApi">True when we are using the API in the context of .NET server environment...
        /// fancy pants broadcast APIs will not want us to start a BBCOMM agent so thats what this is for...</param>
        /// <returns>True if process was started, false if agent already alive</returns>
        public static bool MakeBBCommAgentAlive (bool isServerApi, string bbCommFullPath)
        {
            /* let launch it!*/
            bool processStarted = false;
            // only if API user...not server mode, we don't want to start the agent in the SAPI case.
            ProcessStartInfo psi = null; 
            // In server mode the agent is never started unless an explicit path is given. On
            // Citrix, clients rely on the native starter instead of launching the exe.
            if (!isServerApi)
            {
                if (CRegistry.IsThisPossiblyACitrixEnvironment)
                {
                    try
                    {
                        int bbcommPort = blpdapisup_startBbcomm(START_BBCOMM_TIMEOUT_SECS);

                        // A non-positive result means no port was reported, and the previously
                        // stored port is kept.
                        if(0 < bbcommPort)
                        {
                            CRegistry.BBCommPort = bbcommPort;
                            Logger.WriteLine("BBComm startup returned connection port: " + bbcommPort);
                        }
                    }
                    catch(Exception e)
                    {
                        throw new BBCommNotStartedException("Unable to start local bbcomm agent. "+e.Message, e);
                    }

                } 
                else if (bbCommFullPath == null || bbCommFullPath.Length == 0) 
                {
                    // With no path given, the agent is taken from the registry directory and run
                    // from there as its working directory.
                    if (! IsBBCommAgentAlive (BBCOMM_EXE))
                    {
                        psi = new ProcessStartInfo();
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        psi.CreateNoWindow = true;

                        psi.FileName = Path.Combine(CRegistry.BBCommPath, BBCOMM_EXE);
                        psi.WorkingDirectory = CRegistry.BBCommPath;
                    } 
                }
                else 
                {
                    if (! IsBBCommAgentAlive (bbCommFullPath))
                    {
                        psi = new ProcessStartInfo ();
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        psi.CreateNoWindow = true;

                        psi.FileName = bbCommFullPath;
                        // get the worker dir for it - it's in the same place
                        psi.WorkingDirectory = Path.GetDirectoryName (bbCommFullPath);
                    }
                } 
            }
            else
            {
                // this is a SAPI ...we should specify a bbComm path
                if (bbCommFullPath != null && bbCommFullPath.Length > 0)
                {
                    if (! IsBBCommAgentAlive (bbCommFullPath))
                    {
                        psi = new ProcessStartInfo ();
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        psi.CreateNoWindow = true;

                        psi.FileName = bbCommFullPath;
                        // get the worker dir for it - it's in the same place
                        psi.WorkingDirectory = Path.GetDirectoryName (bbCommFullPath);
                    }
                }
            }
                
            // start process if needed
            if (psi != null)
            {
                try
                {
                    // The process handle is not kept. Connect only uses the true result to allow
                    // more connect retries.
                    Process newProcess = Process.Start (psi);
                    processStarted = true;
                }
                catch (Exception ex)
                {
                    // if the port is mapped dynamically, e.g. the Citrix TSE scenario, then
                    // we purposefully skip starting the agent - it is started on the Citrix
                    // adapter startup.
                    if(!CRegistry.IsThisPossiblyACitrixEnvironment)
                    {
                        throw new BBCommNotStartedException ("Unable to start local (bbcomm) agent: "+psi.FileName, ex);
                    }
                }
            }
            return processStarted;
        }
        #endregion
    }
}
