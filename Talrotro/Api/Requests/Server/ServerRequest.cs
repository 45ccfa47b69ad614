/*
 * Holds a request together with the client RequestContainer subscribers attached to it: a Request
 * of securities and fields, the RequestConstraints that cap their counts, and a numeric id. The
 * vacancy checks compare the current counts with the constraints to decide whether more securities
 * or fields still fit. ProcessReply drops null replies and tick replies with no securities, then
 * hands the rest to subscribers while holding a lock on the subscriber list. AddSubscriber and
 * MulticastRTCacheToSubscribers lock that same list. Subclasses supply the outgoing message
 * through GetDataServicesMessage and override Clone, and ToString renders the state as indented
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.Api.Replies;
using Talrotro.Api.Replies.Server;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.Util;

namespace Talrotro.Api.Requests.Server
{
    internal class ServerRequest : ICloneable
    {
        /// <summary>
        /// HasSecurityVacancy reports room only while this is 0; it is also written as the XML id
        /// attribute and narrowed to uint when StaticRequest builds its message.
        /// </summary>
        protected long _requestID;
        /// <summary>
        /// Left null by the parameterless constructor, and every vacancy check dereferences it, so
        /// a subclass must assign it before those checks run.
        /// </summary>
        protected RequestConstraints _requestConstraints;
        /// <summary>
        /// Values are cast to Field when copied; the keys are copied as they are.
        /// </summary>
        private Hashtable _invalidFields;

        private Request _request;
        private Message _rawMessage;

        /// <summary>
        /// Holds RequestContainer entries and is also the lock object for adding subscribers and
        /// for delivering replies and cache data to them.
        /// </summary>
        private ArrayList _collSubscribers;

        public ServerRequest()
        {
            this._request = new Request();
            this._requestConstraints = null;
            this._collSubscribers = new ArrayList();
            this._invalidFields = new Hashtable();
        }

        /// <summary>
        /// The new list holds the same RequestContainer references as the source. The invalid-field
        /// table is copied entry by entry, and RawMessage is not carried over, so a copy starts
        /// with it null.
        /// </summary>
        public ServerRequest(ServerRequest obj)
        {
            this._collSubscribers = new ArrayList();
            this._invalidFields = new Hashtable();

            this._requestID = obj._requestID;
            this._collSubscribers.Clear();
            this._invalidFields.Clear();
            foreach (object k in obj._collSubscribers)
            {
                this._collSubscribers.Add(k);
            }
            if (obj._invalidFields.Count > 0)
            {
                foreach (Object key in obj._invalidFields.Keys)
                {
                    this._invalidFields.Add(key, (Field)obj._invalidFields[key]);
                }
            }
            // The constraints object is shared with the source, while the Request is duplicated
            // through its own Clone.
            this._requestConstraints = obj._requestConstraints;
            this._request = (Request)obj._request.Clone();
        }

        public Request Request
        {
            get { return _request; }
        }

        internal Message RawMessage
        {
            get { return this._rawMessage; }
            set { this._rawMessage = value; }
        }

        public bool HasSecurityVacancy()
        {
            // Both counts must be under their limits and RequestID must still be 0. For example,
            // with SecuritiesMaximum 10, nine securities and RequestID 0 give true; the same
            // counts with RequestID 5 give false.
            if ((this.Request.Securities.Count < this._requestConstraints.SecuritiesMaximum) && (this.RequestID == 0))
            {
                return true;
            }
            return false;
        }


        public bool HasFieldVacancy()
        {
            if (this.Request.Fields.Count < this._requestConstraints.FieldsMaximum)
            {
                return true;
            }
            return false;
        }

        public bool HasVacancy()
        {
            // Unlike HasSecurityVacancy, this ignores RequestID and needs room for both securities
            // and fields.
            if ((this.Request.Fields.Count < this._requestConstraints.FieldsMaximum) && (this.Request.Securities.Count < this._requestConstraints.SecuritiesMaximum))
            {
                return true;
            }
            return false;
        }

        public RequestConstraints GetConstraints()
        {
            return _requestConstraints;
        }

        public void AddSubscriber(RequestContainer clientRequest)
        {
            lock (this._collSubscribers)
            {
                // IndexOf compares with Equals, so adding the same container twice keeps a single
                // entry.
                if (this._collSubscribers.IndexOf(clientRequest) < 0)
                {
                    this._collSubscribers.Add(clientRequest);
                }
            }
        }

        /// <summary>
        /// Takes no lock, so the caller must coordinate with the locked methods. It removes every
        /// subscriber whose request has the given InternalRequestId and returns true if at least
        /// one matched.
        /// </summary>
        public bool RemoveSubscriberUnSynchronized(Guid requestId)
        {
            bool retResult = false;
            ArrayList removeList = new ArrayList();
            for (int i = 0; i < _collSubscribers.Count; i++)
            {
                if (((RequestContainer)_collSubscribers[i]).Request.InternalRequestId == requestId)
                {
                    removeList.Add(_collSubscribers[i]);
                    retResult = true;
                }
            }
            // Removal happens after the scan so the indexed loop never sees the list shift
            // underneath it.
            foreach (RequestContainer r in removeList)
            {
                _collSubscribers.Remove(r);
            }
            return retResult;
        }

        public Hashtable InvalidFields
        {
            get { return _invalidFields; }
            set { _invalidFields = value; }
        }

        /// <summary>
        /// Returns the live list, so outside code that changes it should lock on it as the methods
        /// here do.
        /// </summary>
        public ArrayList Subscribers
        {
            get { return _collSubscribers; }
        }

        public long RequestID
        {
            get { return _requestID; }
            set { _requestID = value; }
        }

        public virtual Object Clone()
        {
            return new ServerRequest(this);
        }

        public void MulticastRTCacheToSubscribers(ArrayList arrSubscribedSecurities, ArrayList excludedSubscribers)
        {
            lock (this._collSubscribers)
            {
                IEnumerator enumerator = this._collSubscribers.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    RequestContainer cachedSubScriber = (RequestContainer)enumerator.Current;
                    // Every subscriber receives the same list instance.
                    cachedSubScriber.MulticastRTCache(arrSubscribedSecurities);
                }
            }
        }

        public void ProcessReply(Reply reply, ref System.Collections.Hashtable ignoreSubscriptions)
        {
            // Null replies are logged at Info level and go no further.
            if (reply == null)
            {
                Talrotro.PriroRa.Util.Logger.WriteLineIf(System.Diagnostics.TraceLevel.Info,
                    "Reply discarded. Most likely discarded due to a subscription error, or security was not initialized yet.");
                return;
            }
            // A tick reply that carries zero securities is dropped before any subscriber sees it.
            if (reply is TickReply)
            {
                if (((MarketReply)reply).SecurityCount == 0)
                {
                    return;
                }
            }
            lock (this._collSubscribers)
            {
                foreach (RequestContainer subscriber in this._collSubscribers)
                {
                    // The caller passes the same table across calls, so a subscriber already
                    // recorded there is not given this reply a second time.
                    if (ignoreSubscriptions[subscriber] != null)
                    {
                        continue;
                    }
                    //using out request counters to not send redundant tick info that would not be used by the app
                    if ((subscriber.Request.IsTopicSubscriptionRequest) ||
                        !((subscriber.Request.InvocationListCount == 0) && (MarketDataAdapter.InvocationListCount == 0) && reply is TickReply))
                    {
                        // Control reaches this point when the subscriber is a topic subscription,
                        // when the reply is not a tick, or when some invocation list is non-empty.
                        // For example, a TickReply for a non-topic request whose
                        // InvocationListCount is 0, while MarketDataAdapter.InvocationListCount is
                        // also 0, skips this block and leaves the subscriber unrecorded.
                        if (ignoreSubscriptions[subscriber] == null)
                        {
                            ignoreSubscriptions[subscriber] = subscriber;
                        }
                        // Dispatch is by runtime type. The subscriber is already recorded above
                        // even if the reply is neither kind.
                        if (reply is MarketReply)
                        {
                            subscriber.ProcessReplyToClient((MarketReply)reply);
                        }
                        if (reply is RawDataReply)
                        {
                            subscriber.ProcessReplyToClient((RawDataReply)reply);
                        }
                    }

                }
            }
        }

        public void ProcessReply(Reply reply)
        {
            if (reply == null)
            {
                Talrotro.PriroRa.Util.Logger.WriteLineIf(System.Diagnostics.TraceLevel.Info,
                    "Reply discarded. Most likely discarded due to a subscription error, or security was not initialized yet.");
                return;
            }
            if (reply is TickReply)
            {
                if (((MarketReply)reply).SecurityCount == 0)
                {
                    return;
                }
            }
            lock (this._collSubscribers)
            {
                // Unlike the overload above, every subscriber receives the reply with no dedupe
                // table and no invocation-count filter.
                foreach (RequestContainer subscriber in this._collSubscribers)
                {
                    if (reply is MarketReply)
                    {
                        subscriber.ProcessReplyToClient((MarketReply)reply);
                    }
                    if (reply is RawDataReply)
                    {
                        subscriber.ProcessReplyToClient((RawDataReply)reply);
                    }
                }
            }
        }

        /// <summary>
        /// Throws in the base class, so only subclasses that override it can produce a message.
        /// </summary>
        public virtual Message GetDataServicesMessage(int addressFrom)
        {
            throw new Exception("No Implementation in ServerRequest() class!");
        }

        public override string ToString()
        {
            // Declared outside the try so the finally block can close whichever writers were
            // created.
            System.IO.StringWriter writer = null;
            System.Xml.XmlTextWriter xmlWriter = null;
            try
            {
                writer = new System.IO.StringWriter();
                xmlWriter = new System.Xml.XmlTextWriter(writer);
                xmlWriter.Formatting = System.Xml.Formatting.Indented;
                xmlWriter.Indentation = 3;
                xmlWriter.IndentChar = ' ';
                this.SerializeToXml(xmlWriter);
                xmlWriter.Flush();
                // The result is taken before the finally block closes the writers.
                return writer.ToString();
            }
            catch
            {
                // Any failure while building the XML yields this fixed empty element instead of an
                // exception.
                return "<ServerRequest/>";
            }
            finally
            {
                if (xmlWriter != null) xmlWriter.Close();
                if (writer != null) writer.Close();
            }
        }

        public void SerializeToXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("ServerRequest");
            try
            {
                writer.WriteAttributeString("id", this._requestID.ToString());
                writer.WriteAttributeString("type", this.GetType().FullName);
                if (this._request != null) this._request.SerializeToXml(writer);
                // The raw message is written under the element name RawMessage.
                if (this._rawMessage != null) this._rawMessage.SerializeToXml(writer, "RawMessage");
                if (this._collSubscribers != null)
                {
                    // The Subscribers element lists each subscriber's Request and omits
                    // subscribers whose Request is null.
                    writer.WriteStartElement("Subscribers");
                    foreach (RequestContainer rc in this._collSubscribers)
                    {
                        if (rc.Request != null)
                            rc.Request.SerializeToXml(writer);
                    }
                    writer.WriteEndElement();
                }
            }
            catch { }
            // Sits outside the try, so the closing call still runs after an error in the body is
            // swallowed.
            writer.WriteEndElement(); // ServerRequest
        }
    }
}
