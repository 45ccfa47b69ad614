/*
 * Finds the object the host stored in the current application domain's data slot, calls its
 * non-public instance method QueryAppInfo with this agent through reflection, and reports success
 * only if AppInfo is non-null afterwards.
 */
using System;
using System.Reflection;

namespace Talrotro.Api
{
    [Serializable()]
    internal class GenericApplicationAgent
    {
        internal bool InvokeQueryAppInfo(out String exceptionMsg)
        {
            // Stays false when the slot is empty, the method is not found, or the call throws.
            bool ret = false;
            exceptionMsg = null;

            try
            {
                Object agentCtxObj = AppDomain.CurrentDomain.GetData(AgentSlot);
                if (agentCtxObj != null)
                {
                    Type agentCtxType = agentCtxObj.GetType();
                    MethodInfo mi = agentCtxType.GetMethod("QueryAppInfo", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (mi != null)
                    {
                        mi.Invoke(agentCtxObj, new object[] { this });
                        // The invoked method returns nothing here, so the only success signal is
                        // whether AppInfo was set during the call.
                        if (this.AppInfo != null) ret = true;
                    }
                }
            }
            catch (Exception qExp)
            {
                // Failures are reported through the out message instead of being thrown.
                exceptionMsg = String.Format("Exception during QueryAppInfo: {0}", qExp.ToString());
            }

            return ret;
        }

        /// <summary>
        /// The application domain data slot where the host puts its agent context.
        /// </summary>
        internal const string AgentSlot = "804B4E5E-DD23-412c-8DC6-3ED45E38981D";

        internal byte[] AppInfo { get { return _appId; } }

        private void SetAppId(byte[] appId)
        {
            _appId = appId;
        }

        private byte[] _appId;
    }
}
