using System;
using System.Collections.Generic;
using System.Diagnostics;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.DataServices;
using Talrotro.PriroRa.Util;
using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
    /// <summary>
    /// Provides methods Retrieve and Manage Licenses SerialNumbers and check Licensing Permissions for other 
    /// Adapters
    /// </summary>
    public sealed class LicenseManager
    {
        /// <summary>
        /// Process-wide store shared by every caller. Licences are told apart only by their runtime
        /// type, so at most one licence of each concrete type is held.
        /// </summary>
        private static LicenseCollection _LicenseCollection = new LicenseCollection();
        private static RestrictionList EmptyRestrictionList = new RestrictionList();

        /// <summary>
        /// Replaces an existing Individual License hosted in the LicenseAdapter with a
        /// new Individual License.
        /// <br/>
        /// If the License doesn't exist in the AdapterLicense, a new License is created and added
        /// </summary>
        /// <param name="license">License that will be placed into the LicenseAdapter</param>
        public static void Replace(ILicense license) 
        {
            // Removal has to come first, because Add refuses any licence whose type is already
            // present. If the order were swapped, the old licence would stay and the new one would
            // be dropped.
            Remove(license);
            Add(license);
        }

        /// <summary>
        /// Adds a Individual License to the LicenseManager's Active License Collection
        /// </summary>
        /// <param name="license">Object containing License information to add to the Active License Collection</param>
        /// <returns>true if License was added, false if License is already contained in the Active License Collection</returns>
        public static bool Add(ILicense license)
        {
            // first guarantee, that we don't already contain the license
            if (ContainsLicense(license))
            {
                // A licence counts as a duplicate when it has the same runtime type, even if its
                // values differ, so Add never overwrites. Use Replace to swap a licence of the
                // same type.
                return false;
            }

            // now try to add it
            if (_LicenseCollection.Add(license) >= 0) 
            {
                return true;
            } 
            else {
                return false;
            }
        }


        /// <summary>
        /// Removes all Licenses from the Active License Collection
        /// </summary>
        public static void Clear()
        {
            _LicenseCollection.Clear();
        }

        /// <summary>
        /// Removes a Licene from the Active License Collection
        /// </summary>
        /// <param name="license">'Similar' License to remove from Active License Collection</param>
        /// <remarks>This call will search the Active License Collection for any License that has the same
        /// type as the 'Similar' License and remove it from the collection</remarks>
        /// <returns>true if License was removed, false if License does not exist in the Active License Collection</returns>
        public static bool Remove(ILicense license) 
        {
            Type licenseType = license.GetType();
            // Only the first licence of the matching type is removed. This is enough because Add
            // keeps the types unique.
            foreach (ILicense checkLicense in _LicenseCollection) 
            {
                if (licenseType == checkLicense.GetType()) 
                {
                    _LicenseCollection.Remove(checkLicense);
                    // Return straight after removing, so the enumeration does not carry on over
                    // the collection it has just changed.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Retrives the License stored in the LicenseManager that has the same type as the Requested License
        /// </summary>
        /// <param name="license">'Similiar' License</param>
        /// <returns>null if License does not exist in the Active License Collection</returns>
        public static ILicense Find(ILicense license) 
        {
            // Matching is by exact runtime type. A licence of a derived type does not match a
            // lookup made with its base type.
            Type licenseType = license.GetType();
            foreach (ILicense checkLicense in _LicenseCollection) 
            {
                if (licenseType == checkLicense.GetType()) 
                {
                    return checkLicense;
                }
            }
            return null;
        }

        /// <summary>
        /// Retrives the License stored in the LicenseManager that has the same Type as the Requested Type
        /// </summary>
        /// <param name="LicenseType">Type of the License to Find</param>
        /// <returns>null if License does not exist in the Active License Collection</returns>
        public static ILicense Find(Type LicenseType)
        {
            foreach (ILicense checkLicense in _LicenseCollection)
            {
                if (LicenseType == checkLicense.GetType())
                {
                    return checkLicense;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns true if the given license is contained in the Active License Collection
        /// </summary>
        /// <param name="license">License to check if it maintained in the Active License Collection</param>
        /// <returns>true if license is contained in the Active License Collection, false otherwise</returns>
        public static bool ContainsLicense(ILicense license)
        {
            // This uses the same type-only rule as Find and Remove, so the three stay consistent.
            Type licenseType = license.GetType();
            foreach (ILicense checkLicense in _LicenseCollection)
            {
                if (licenseType == checkLicense.GetType())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the Talrotro Terminal session to see if a given Order Entry User has permissions
        /// to recieve Realtime data.
        /// </summary>
        /// <param name="uuid">Order Entry User's UUID</param>
        /// <param name="sid">Order Entry User's SID</param>
        /// <returns>true if the Order Entry user has permissions, false otherwise</returns>
        [Obsolete("Method has been replaced by \"GetRestrictions\" method", true)]
        public static bool IsRealtimeEnabledForUser(int uuid, int sid) 
        {
            // The Obsolete attribute with error set to true already blocks compiled calls. This
            // throw only catches late-bound callers.
            throw new Exception("IsRealtimeEnabledForUser(int uuid, int sid) has been disabled. \nPlease use new method call for IsRealtimeEnabledForUser(int uuid, int sid, int sidInst, int terminalSid, int terminalSidInst)");
        }

        /// <summary>
        /// Checks the Talrotro Terminal session to see if a given Order Entry User has permissions
        /// to recieve Realtime data.
        /// </summary>
        /// <param name="uuid">Order Entry User's UUID</param>
        /// <param name="sid">Order Entry User's SID</param>
        /// <param name="sidInst">Order Entry User's SID.Instance</param>
        /// <param name="terminalSid">Talrotro Terminal Session's User SID</param>
        /// <param name="terminalSidInst">Talrotro Terminal Session's SID.Instance</param>
        /// <returns>true if the Order Entry user has permissions, false otherwise</returns>
        [Obsolete("Method has been replaced by \"GetRestrictions\" method", false)]
        public static bool IsRealtimeEnabledForUser(int uuid, int sid, int sidInst, int terminalSid, int terminalSidInst)
        {
            RealtimePermissionRequestMessage permRequest = 
                new RealtimePermissionRequestMessage(uuid, 
                                                     sid, 
                                                     sidInst, 
                                                     terminalSid, 
                                                     terminalSidInst);
            // This legacy check uses a fixed 60-second timeout, unlike the newer calls, which take
            // the timeout from the caller.
            TimeSpan timeout = new TimeSpan(0, 0, 60);
            object result = 
                MarketDataAdapter.SendMessageAndWaitForResponse(permRequest, timeout);

            // Any other reply, including a server error message or null, ends up as
            // NotSupportedException rather than a typed error.
            if (!(result is RealtimePermissionReplyMessage))
            {
                throw new NotSupportedException();
            }

            return ((RealtimePermissionReplyMessage)result).IsRealtimeEnabled;
        }

        /// <summary>
        /// Retrieves the Order Entry Users's RestrictionList Permissions for a given Order Entry Users
        /// based upon the Order Entry User's Identification Token and the Talrotro GOE User License
        /// </summary>
        /// <param name="UUID">User Machine UUID</param>
        /// <param name="SID">Order Entry User SID</param>
        /// <param name="SIDInstance">OEI one-up instance number</param>
        /// <param name="PrivilegedInstance">Order Entry User's privileged instance (0 or 1)</param>
        /// <param name="TerminalSID">Talrotro Personal GOE User License</param>
        /// <param name="timeoutMilliseconds">Request timeout in milliseconds</param>
        /// <returns>Restriction List that holds permissions</returns>
        public static ServerApiUserRestrictions GetRestrictions(
            int UUID,
            int SID,
            int SIDInstance,
            int PrivilegedInstance,
            int TerminalSID,
            int TerminalSIDInstance,
            int timeoutMilliseconds)
        {
            // Both overloads build the same ServerApiLicense from UUID, SID, SIDInstance,
            // TerminalSID and TerminalSIDInstance, then delegate.
            return GetRestrictions(new ServerApiLicense(UUID, SID, SIDInstance, TerminalSID, TerminalSIDInstance), timeoutMilliseconds);
        }

        public static ServerApiUserRestrictions GetRestrictions(
            int UUID, 
            int SID,
            int SIDInstance, 
            int TerminalSID, 
            int TerminalSIDInstance,
            int timeoutMilliseconds)
        {
            return GetRestrictions(new ServerApiLicense(UUID, SID, SIDInstance, TerminalSID, TerminalSIDInstance), timeoutMilliseconds);
        }

        public static ServerApiUserRestrictions GetRestrictions(ServerApiLicense serverApiLicense, int timeoutMilliseconds) 
        {
            // Checked before building the request, so callers get
            // MarketDataAdapterNotStartedException rather than a send failure.
            if (MarketDataAdapter.IsAdapterStarted() == false)
            {
                throw new MarketDataAdapterNotStartedException();
            }

            ServerApiUserRestrictionsRequestMessage request =
                new ServerApiUserRestrictionsRequestMessage(
                    serverApiLicense.UUID,
                    serverApiLicense.SID,
                    serverApiLicense.SIDInstance,
                    serverApiLicense.TerminalSID,
                    serverApiLicense.TerminalSIDInstance);

            object result = null;
            try
            {
                // The timeout is given in milliseconds and turned into a TimeSpan. For example,
                // 5000 becomes 5 seconds.
                result = MarketDataAdapter.SendMessageAndWaitForResponse(request, new TimeSpan(0, 0, 0, 0, timeoutMilliseconds));
            }
            catch (TimeoutException e)
            {
                Talrotro.PriroRa.Util.Logger.WriteLineIf(System.Diagnostics.TraceLevel.Error, e.ToString());
                // A bare throw rethrows the exception with its stack intact. Timeouts and other
                // failures are both logged and passed to the caller unchanged.
                throw;
            }
            catch (Exception e)
            {
                Talrotro.PriroRa.Util.Logger.WriteLineIf(System.Diagnostics.TraceLevel.Error, e.ToString());
                throw;
            }

            // The reply is identified by type. A null result fails both casts and falls through to
            // the unexpected-reply branch.
            ServerApiUserRestrictionsReplyMessage reply = result as ServerApiUserRestrictionsReplyMessage;

            ServerResponseErrorMessage errResp = null;
            if (reply == null)
            {
                errResp = result as ServerResponseErrorMessage;
            }

            string errorDescription = null;

            if (reply != null)
            {
                // The total reported by the server is passed through as sent. The list holds only
                // the entries carried in this reply message.
                return new ServerApiUserRestrictions(
                    serverApiLicense,
                    reply.TotalRestrictions,
                    CreateRestrictionListFromReplyMsg(reply));
            }
            else if (errResp != null)
            {
                // A server error is turned into a typed exception chosen by CreateException, with
                // the licence attached.
                throw CreateRestrictionsException(serverApiLicense, errResp);
            }
            else
            {
                errorDescription = String.Format("Talrotro GetRestrictions request has failed. Unexpected reply returned: {0}",
                    result == null ? "NULL" : result.ToString());
                Logger.WriteLineIf(TraceLevel.Error, errorDescription);
                throw new ApplicationException(errorDescription);
            }
        }

        /// <summary>
        /// Retrieves the security entitlements of the given securities by the ServerAPI
        /// </summary>
        /// <param name="securities">SecurityCollection object containing the Securities to get entitlements for.</param>
        /// <param name="timeoutMilliseconds">Request timeout in milliseconds</param>
        /// <returns>ServerApiSecurityEntitlements Object that represents the Security Entitlements returned from BBCOMM</returns>
        public static ServerApiSecurityEntitlements[] GetSecurityEntitlements(SecurityCollection securities, int timeoutMilliseconds)
        {
            // validate arguments
            if(securities == null || securities.Count == 0)
            {
                throw new ArgumentException("Securities collection must be non-null and contain at least 1 Security", "securities");
            }

            // make sure the adapters are started
            if (MarketDataAdapter.IsAdapterStarted() == false)
            {
                throw new MarketDataAdapterNotStartedException();
            }

            // Break the securities into chunks of 10
            ServerApiSecurityEntitlementsRequestMessage[] requests = null;
            try
            {
                // The request for the results follows chunk order: 10 securities per message, with
                // the remainder in the last one.
                requests = CreateSecurityEntitlementsRequests(securities);
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(TraceLevel.Warning, e.ToString());
                throw;
            }

            // loop over the messages and send them
            object[] responses = null;
            try
            {
                responses = MarketDataAdapter.SendMessagesAndWaitForResponse(requests, 4, timeoutMilliseconds);
            }
            catch (TimeoutException e)
            {
                Logger.WriteLineIf(TraceLevel.Warning, e.ToString());
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(TraceLevel.Warning, e.ToString());
                throw;
            }

            // make sure we received n response messages where n is the number of request messages
            if (responses.Length != requests.Length)
            {
                throw new ApplicationException(string.Format("Unable to process all requests. Request packets: {0}, Reply packets: {1}", requests.Length, responses.Length));
            }

            // do the conversion to a public object here...
            ServerApiSecurityEntitlements[] entitlements =
                TransformServerApiSecurityEntitlementsResponses(securities.Count, requests, responses);

            return entitlements;
        }

        public static ServerApiSecurityEntitlements GetSecurityEntitlements(Security security, int timeoutMilliseconds)
        {
            SecurityCollection securities = new SecurityCollection();
            securities.Add(security);
            // One security always makes a single chunk, so element 0 is its entitlement.
            return GetSecurityEntitlements(securities, timeoutMilliseconds)[0];
        }

        /// <summary>
        /// Retrieves a given Populous user's Populous entitlements
        /// </summary>
        /// <param name="timeoutMilliseconds">Request timeout in milliseconds</param>
        public static ServerApiUserEntitlements[] GetUserEntitlements(ServerApiLicense[] serverApiLicenses, int timeoutMilliseconds)
        {
            //validate arguments
            if (serverApiLicenses == null || serverApiLicenses.Length == 0)
            {
                // The parameter name given here is "serverApiLicense", while the argument is
                // serverApiLicenses.
                throw new ArgumentException("ServerApiLicense collection must be non-null and contain at least 1 License", "serverApiLicense");
            }

            // make sure the adapters are started
            if (MarketDataAdapter.IsAdapterStarted() == false)
            {
                throw new MarketDataAdapterNotStartedException();
            }

            //create the message
            ServerApiUserEntitlementsRequestMessage[] requests = CreateUserEntitlementsRequests(serverApiLicenses); 
            object[] result = null;
            try
            {
                result = MarketDataAdapter.SendMessagesAndWaitForResponse(requests, 2, timeoutMilliseconds);
            }
            catch(Exception e)
            {
                Logger.WriteLineIf(TraceLevel.Warning, e.ToString());
                throw;
            }

            // make sure we received n response messages where n is the number of request messages
            if (result.Length != requests.Length)
            {
                throw new ApplicationException(string.Format("Unable to process all requests. Request packets: {0}, Reply packets: {1}", requests.Length, result.Length));
            }

            // do the conversion to a public object here...
            ServerApiUserEntitlements[] entitlements =
                TransformServerApiUserEntitlementsResponses(serverApiLicenses, result);

            return entitlements;
        }

        public static ServerApiUserEntitlements GetUserEntitlements(ServerApiLicense serverApiLicense, int timeoutMilliseconds)
        {
            ServerApiLicense[] licenses = new ServerApiLicense[1];
            licenses[0] = serverApiLicense;
            ServerApiUserEntitlements[] entitlements = GetUserEntitlements(licenses, timeoutMilliseconds);
            // A single licence gives a one-element result, and element 0 belongs to it.
            return entitlements[0];
        }

        /// <summary>
        /// Creates an array of Messages to get user entitlements
        /// </summary>
        private static ServerApiUserEntitlementsRequestMessage[] CreateUserEntitlementsRequests(ServerApiLicense[] serverApiLicenses)
        {
            ServerApiUserEntitlementsRequestMessage[] messages = new ServerApiUserEntitlementsRequestMessage[serverApiLicenses.Length];
            for (int i = 0; i < serverApiLicenses.Length; i++)
            {
                messages[i] = new ServerApiUserEntitlementsRequestMessage(serverApiLicenses[i].UUID, serverApiLicenses[i].SID, serverApiLicenses[i].SIDInstance, serverApiLicenses[i].TerminalSID, serverApiLicenses[i].TerminalSIDInstance);
            }
            return messages;

        }

        /// <summary>
        /// Creates an array of messages needed to get entitlements.  Each message is broken up into chunks of 
        /// 10 securities.
        /// </summary>
        private static ServerApiSecurityEntitlementsRequestMessage[] CreateSecurityEntitlementsRequests(SecurityCollection securities)
        {
            // Break the securities into chunks of 10 per message
            int numChunks =
                ((securities.Count - 1) / 10) + 1;

            // allocate n messages
            ServerApiSecurityEntitlementsRequestMessage[] messages =
                new ServerApiSecurityEntitlementsRequestMessage[numChunks];

            // make the messages
            int start = 0;
            for (int i = 0; i < numChunks; i++)
            {
                int chunkLength;
                if (i + 1 < numChunks)
                {
                    chunkLength = 10;
                }
                else
                {
                    // Only the last chunk can be short. 25 % 10 gives 5, but 30 % 10 gives 0,
                    // which means the last chunk is a full 10.
                    chunkLength = securities.Count % 10;
                    if (chunkLength == 0)
                    {
                        chunkLength = 10;
                    }
                }
                messages[i] = new ServerApiSecurityEntitlementsRequestMessage(
                    securities.GetRange(start, chunkLength).ToArray());

                // Chunks start at 0, 10, 20, and so on, which GetRange relies on. 25 securities
                // use ranges (0,10), (10,10) and (20,5).
                start += 10;
            }

            return messages;
        }

        private static ServerApiSecurityEntitlements[] TransformServerApiSecurityEntitlementsResponses(int totalSecs, ServerApiSecurityEntitlementsRequestMessage[] requests, object[] responses)
        {
            // create the outcome array
            ServerApiSecurityEntitlements[] results = new ServerApiSecurityEntitlements[totalSecs];

            // The write position moves forward by each chunk's size. With 25 securities, the
            // copies land at 0, 10 and 20.
            int resultIndex = 0;
            for (int i = 0; i < responses.Length; i++)
            {
                object result = responses[i];

                ServerResponseErrorMessage errResp = null;
                ServerApiSecurityEntitlementsReplyMessage reply = result as ServerApiSecurityEntitlementsReplyMessage;
                if (reply == null)
                {
                    errResp = result as ServerResponseErrorMessage;
                }

                string errorDescription = null;

                if (reply != null)
                {
                    ServerApiSecurityEntitlements[] some =
                        TransformSecurityEntitlementsReplyMessage(new SecurityCollection(requests[i].Securities), 
                                                                     reply);
                    // The copy length comes from the request rather than the reply. The helper has
                    // already checked that the two counts are equal.
                    Array.Copy(some, 0,
                        results, resultIndex,
                        requests[i].Securities.Length);

                    resultIndex += requests[i].Securities.Length;
                }
                else if (errResp != null)
                {
                    // One error reply aborts the whole batch, and the entitlements converted so
                    // far are discarded. Compare user entitlements, which keep going.
                    throw CreateSecurityEntitlementsException(errResp);
                }
                else
                {
                    errorDescription = String.Format("Talrotro GetSecurityEntitlements request has failed. Unexpected reply returned: {0}",
                        result == null ? "NULL" : result.ToString());
                    Logger.WriteLineIf(TraceLevel.Error, errorDescription);
                    throw new ApplicationException(errorDescription);
                }
            }
            return results;
        }

        private static ServerApiSecurityEntitlements[] TransformSecurityEntitlementsReplyMessage(SecurityCollection secs, ServerApiSecurityEntitlementsReplyMessage reply)
        {
            // A null entitlement array counts as 0, so it is reported as a count mismatch instead
            // of failing on dereference.
            int numSecs = reply.SecurityEntitlements == null ? 0 : reply.SecurityEntitlements.Length;
            if (numSecs != secs.Count)
            {
                throw new ApplicationException(String.Format("Number SecurityEntitlements returned:{0} does not equal the number of SecurityEntitlements requested: {1}", numSecs, secs.Count));
            }

            ServerApiSecurityEntitlements[] numEnts = new ServerApiSecurityEntitlements[secs.Count];
            for (int i = 0; i < secs.Count; i++)
            {
                // The order of securities in a reply is assumed to match the order sent in the
                // request.
                numEnts[i] = new ServerApiSecurityEntitlements(secs[i], reply.SecurityEntitlements[i]);
            }
            return numEnts;
        }

        private static ServerApiUserEntitlements[] TransformServerApiUserEntitlementsResponses(ServerApiLicense[] serverApiLicenses, object[] responses)
        {
            // create the outcome array
            ServerApiUserEntitlements[] results = new ServerApiUserEntitlements[responses.Length];

            for (int i = 0; i < responses.Length; ++i)
            {
                object result = responses[i];

                ServerResponseErrorMessage errResp = null;
                ServerApiUserEntitlementsReplyMessage reply = result as ServerApiUserEntitlementsReplyMessage;
                if (reply == null)
                {
                    errResp = result as ServerResponseErrorMessage;
                }

                string errorDescription = null;

                if (reply != null)
                {
                    results[i] = new ServerApiUserEntitlements(serverApiLicenses[i],                         
                        reply.Eids);
                }
                else if (errResp != null)
                {
                    errorDescription = string.Format(
                        "Talrotro GetUserEntitlements has failed: {0}"
                        + "Full Error Code: {1}{0}"
                        + "Reason: {2}{0}"
                        + "ServiceId: {3}{0}"
                        + "ServiceCode: {4}{0}"
                        + "NodeId: {5}",
                        Environment.NewLine,
                        errResp.PacketMisc,
                        errResp.Error,
                        errResp.ServiceId,
                        errResp.PacketServiceCode,
                        errResp.NodeID);

                    Logger.WriteLineIf(TraceLevel.Error, errorDescription);
                    
                    // An error reply for one licence is recorded in its own result, with the code
                    // and description, and processing continues with the other licences. Only an
                    // unrecognised reply aborts.
                    results[i] = new ServerApiUserEntitlements(serverApiLicenses[i], errResp.PacketMisc, errorDescription);
                }
                else
                {
                    errorDescription = String.Format("Talrotro GetUserEntitlements request has failed. Unexpected reply returned: {0}",
                        result == null ? "NULL" : result.ToString());
                    Logger.WriteLineIf(TraceLevel.Error, errorDescription);
                    throw new ApplicationException(errorDescription);
                }
            }

            return results;
        }

        private static RestrictionList CreateRestrictionListFromReplyMsg(ServerApiUserRestrictionsReplyMessage reply)
        {
            // Every reply with no restrictions gets back the same shared static list instance.
            if (reply.TotalRestrictionsThisMessage == 0)
            {
                return EmptyRestrictionList;
            }

            RestrictionList restrictions = new RestrictionList();

            foreach(ServerApiUserRestrictionsReplyMessage.RawRestrictionInfo info in reply.RestrictionInfo)
            {
                // Null entries in the raw restriction info are skipped, so the list can be shorter
                // than the raw array.
                if (info != null)
                {
                    MarketDataProduct p = new MarketDataProduct(
                        info._entitlementId, info._pcs, info._pcsClass);

                    // The raw flags are integers, and any non-zero value becomes true.
                    Restriction latestRestriction =
                        new Restriction(p,
                                            info._reasonCode,
                                            info._showPcsClass != 0 ? true : false,
                                            info._showMop != 0 ? true : false,
                                             info._asidMopLevel,
                                            info._asidShowInsidePrice != 0 ? true : false,
                                            info._userMopLevel,
                                            info._userShowInsidePrice != 0 ? true : false);

                    restrictions.Add(latestRestriction);
                }
            }
                    
            return restrictions;
        }

        // Error handling helpers:

        private static ApplicationException CreateSecurityEntitlementsException(ServerResponseErrorMessage errResp)
        {
            string description = string.Format(
                "Talrotro GetSecurityEntitlements has failed: {0}"
                + "Full Error Code: {1}{0}"
                + "Reason: {2}{0}"
                + "ServiceId: {3}{0}"
                + "ServiceCode: {4}{0}"
                + "NodeId: {5}",
                Environment.NewLine,
                errResp.PacketMisc,
                errResp.Error,
                errResp.ServiceId,
                errResp.PacketServiceCode,
                errResp.NodeID);

            Logger.WriteLineIf(TraceLevel.Error, description);

            // No licence is passed for security entitlement errors, so a credentials exception
            // raised from this path carries a null licence.
            return CreateException(null, errResp, description);
        }

        private static ApplicationException CreateRestrictionsException(ServerApiLicense serverApiLicense, ServerResponseErrorMessage errResp)
        {
            string description = string.Format(
               "Talrotro GetRestrictions request has failed: {0}"
               + "Full Error Code: {1}{0}"
               + "Reason: {2}{0}"
               + "ServiceId: {3}{0}"
               + "ServiceCode: {4}{0}"
               + "NodeId: {5}{0}"
               + "{6}",
               Environment.NewLine,
               errResp.PacketMisc,
               errResp.Error,
               errResp.ServiceId,
               errResp.PacketServiceCode,
               errResp.NodeID,
               serverApiLicense.ToString());

            // This path does not log here. GetRestrictions relies on the caller seeing the
            // exception.
            return CreateException(serverApiLicense, errResp, description);
        }

        private static ApplicationException CreateException(
            ServerApiLicense serverApiLicense,
            ServerResponseErrorMessage errResp,
            string errorDescription)
        {
            ApplicationException exceptionMatchingPacketMisc = null;

            int packetMisc = errResp.PacketMisc;
            // PacketMisc is checked before Error and wins over it. For example, PacketMisc -4001
            // gives DataLimitExceededException whatever Error holds.
            switch (packetMisc)
            {
                case -4003:
                case -4002:
                case -4001:
                    exceptionMatchingPacketMisc = new DataLimitExceededException(errorDescription);
                    break;

                default:
                    break;

            }

            if (exceptionMatchingPacketMisc != null)
            {
                return exceptionMatchingPacketMisc;
            }

            // Only reached when PacketMisc matched nothing. The same three data-limit codes are
            // accepted here when they arrive in Error instead.
            int errorCode = (int)errResp.Error;
            switch (errorCode)
            {
                case 248:
                case 250:
                    return new InvalidApiInstallationException(errorDescription);

                case 60:
                case 253:
                case 254:
                case 258:
                case 259:
                case 264:
                case 2455:
                case 2609:
                    return new InvalidUserCredentialsException(errorDescription, serverApiLicense);

                case -4003:
                case -4002:
                case -4001:
                    return new DataLimitExceededException(errorDescription);

                default:
                    break;
            }

            // Codes not listed above come back as a plain ApplicationException that carries the
            // full description.
            return new System.ApplicationException(errorDescription);
        }

        private static Message[] CreateUserEntitlementsForSecuritiesFromExch(int uuid, int sid, SecurityCollection securities)
        {
            // Break the securities into chunks of 10
            int numChunks =
                ((securities.Count - 1) / 10) + 1;

            // allocate n messages
            Message[] messages =
                new Message[numChunks];

            // make the messages
            int start = 0;
            for (int i = 0; i < numChunks; i++)
            {
                int chunkLength;
                if (i + 1 < numChunks)
                {
                    chunkLength = 10;
                }
                else
                {
                    chunkLength = securities.Count % 10;
                    if (chunkLength == 0)
                    {
                        chunkLength = 10;
                    }
                }
                messages[i] = new SAPIUserExchEntitlementsRequestMessage(uuid, sid,
                    securities.GetRange(start, chunkLength).ToArray());

                start += 10;
            }

            return messages;
        }

        public static SAPIUserExchEntitlements GetUserEntitlementsForSecuritiesFromExchange(int uuid, int sid, Security[] securities, int timeoutMilliseconds)
        {         
            SAPIUserExchEntitlements res = null;

            ServerApiSecurityEntitlements[] secEnts = null;

            //validate arguments
            if (securities == null || securities.Length == 0)
            {
                // An empty array is rejected, for the same reason as the other batch calls: the
                // chunking would still create one message.
                throw new ArgumentException("Must have at least one security", "Security");
            }

            // adapter must be started
            if (MarketDataAdapter.IsAdapterStarted() == false)
            {
                throw new MarketDataAdapterNotStartedException();
            }

            //create message
            Message[] requests = CreateUserEntitlementsForSecuritiesFromExch(
                uuid, sid, new SecurityCollection(securities));

            object result = null;
            try
            {
                result = MarketDataAdapter.SendMessagesAndWaitForResponse(requests, 4, timeoutMilliseconds);
            }
            catch (TimeoutException e)
            {
                Logger.WriteLineIf(TraceLevel.Error, e.ToString());
                throw;
            }
            catch (Exception e)
            {
                Logger.WriteLineIf(TraceLevel.Error, e.ToString());
                throw;
            }

            string errorDescription;

            if (result != null)
            {
                // The reply set is read as an array of per-chunk replies. Anything else leaves the
                // result null.
                Array userExchEntitlements = result as Array;
                if (userExchEntitlements != null)
                {
                    // count the number of message replies..
                    int msgRepliesCount = 0;
                    // Every reply is checked before anything is allocated. The first error or
                    // unrecognised reply throws, and nothing partial is returned.
                    foreach (object response in userExchEntitlements)
                    {
                        SAPIUserExchEntitlementsReplyMessage repMsg = response as SAPIUserExchEntitlementsReplyMessage;
                        if (repMsg != null && repMsg.UserEntitlements != null)
                        {
                            msgRepliesCount += repMsg.UserEntitlements.Length;
                        }
                        else
                        {
                            ServerResponseErrorMessage errResp = response as ServerResponseErrorMessage;
                            if (errResp != null)
                            {
                                errorDescription = string.Format(
                                    "Talrotro GetSecurityEntitlementsForUser (GetUserEntitlementsForSecuritiesFromExchange) has failed: {0}"
                                    + "Full Error Code: {1}{0}"
                                    + "Reason: {2}{0}"
                                    + "ServiceId: {3}{0}"
                                    + "ServiceCode: {4}{0}"
                                    + "NodeId: {5}",
                                    Environment.NewLine,
                                    errResp.PacketMisc,
                                    errResp.Error,
                                    errResp.ServiceId,
                                    errResp.PacketServiceCode,
                                    errResp.NodeID);

                                Logger.WriteLineIf(TraceLevel.Error, errorDescription);
                            }
                            else
                            {
                                errorDescription = String.Format("Talrotro GetSecurityEntitlementsForUser (GetUserEntitlementsForSecuritiesFromExchange) request has failed. Unexpected reply returned: {0}",
                                    result == null ? "NULL" : result.ToString());
                                Logger.WriteLineIf(TraceLevel.Error, errorDescription);
                            }

                            throw new ApplicationException(errorDescription);
                        }
                    }

                    // The array is sized by the total number of entitlements across all replies,
                    // not by the number of securities.
                    secEnts = new ServerApiSecurityEntitlements[msgRepliesCount];

                    foreach (SAPIUserExchEntitlementsReplyMessage repMsg in userExchEntitlements)
                    {
                        // Only replies whose entitlement count equals the full input array length
                        // are copied in, and each copy writes from index 0.
                        if (repMsg.UserEntitlements.Length > 0 && repMsg.UserEntitlements.Length == securities.Length)
                        {
                            for (int i = 0; i < repMsg.UserEntitlements.Length; i++)
                            {
                                secEnts[i] =
                                    new ServerApiSecurityEntitlements(
                                        securities[i],
                                        new ServerApiSecurityEntitlementsElement(
                                            repMsg.UserEntitlements[i].Status,
                                            repMsg.UserEntitlements[i].Eids));
                            }
                        }
                    }

                    // The verification error is taken from the first reply's PacketMisc alone.
                    res = new SAPIUserExchEntitlements((SAPIUserExchEntitlements.UserVerificationError)((SAPIUserExchEntitlementsReplyMessage)userExchEntitlements.GetValue(0)).PacketMisc, secEnts);
                }
            }

            // Null when the send returned null or something that is not an array.
            return res;
        }
    }
}
