/*
 * Decodes a server's version reply, whose optional body holds one 32-bit word that sets a single
 * flag telling the client whether application information is required.
 */
#region Using Directives

using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.Transport;
using Talrotro.Api.DataTypes;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;

#endregion

namespace Talrotro.PriroRa.DataServices
{
    internal sealed class VersionReplyMessage : ServerResponse
    {
        private bool _isApplicationInfoRequired;

        #region Constructor
        public VersionReplyMessage() : base() { }
        #endregion

        #region Properties
        /// <summary>
        /// Reads false until DeserializeMessageBody has run on a non-empty body holding a nonzero
        /// word.
        /// </summary>
        public bool IsApplicationInfoRequired
        {
            get { return _isApplicationInfoRequired; }
        }
        #endregion
  
        protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
        {
            // An empty body leaves the flag false; otherwise any nonzero 32-bit value reads as
            // true.
            if (bodyLen > 0) _isApplicationInfoRequired = (reader.ReadInt32() == 0) ? false : true;
        }
    }
}
