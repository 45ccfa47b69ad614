using System;
using System.Reflection;
using System.Xml;

namespace Talrotro.Api
{
    /// <summary>
    /// The smart-client host's agent: besides the application id (as <see cref="GenericApplicationAgent"/>),
    /// the host may hand over the API configuration. The host's agent context answers a
    /// non-public QueryConfig(object caller) by calling back the caller's SetConfig(XmlNode).
    /// </summary>
    [Serializable()]
    internal class SmartClientAgent : GenericApplicationAgent
    {
        private XmlNode _configNode;

        internal bool InvokeQueryConfig(out String exceptionMsg)
        {
            exceptionMsg = null;
            try
            {
                Object agentCtxObj = AppDomain.CurrentDomain.GetData(AgentSlot);
                if (agentCtxObj != null)
                {
                    MethodInfo mi = agentCtxObj.GetType().GetMethod("QueryConfig", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (mi != null)
                    {
                        mi.Invoke(agentCtxObj, new object[] { this });
                    }
                }
            }
            catch (Exception qExp)
            {
                exceptionMsg = String.Format("Exception during QueryConfig: {0}", qExp.ToString());
            }
            return _configNode != null;
        }

        internal XmlNode ConfigNode { get { return _configNode; } }

        private void SetConfig(XmlNode configNode)
        {
            _configNode = configNode;
        }
    }
}
