/*
 * Buffers the partial replies that arrive for one market data request and decides when, and in
 * what shape, they reach the client, based on the request's subscription mode. Replies enter
 * through ProcessReplyToClient(MarketReply), which handles them in this order: error or empty
 * replies outside ByRequest mode go out at once, then delta ticks, then real-time ticks and
 * monitored header or static replies (combined with the real-time cache), and finally the
 * remaining replies, which are merged into the accumulated _reply. When the merge leaves a
 * security complete (BySecurity) or the whole request complete (ByRequest), StitchDataItems builds
 * the SecuritiesData items and aligns interday date series, and CallReplyEvents hands the reply to
 * the MarketDataAdapter. Across calls the code keeps _reply, the interday dates seen so far and
 * the real-time cache, which exists only after RegisterRTTransformer has been called.
 */
namespace Talrotro.Api {
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Threading;
	using System.Runtime.InteropServices;

	using Talrotro.PriroRa.Util;
	using Talrotro.Api.DataTypes;
	using Talrotro.Api.DataTypes.MetaData;
	using Talrotro.Api.Replies.Server;
	using Talrotro.Api.Replies.RulesEngine;
	using Talrotro.Api.Replies.RulesEngine.Bulk;
	

	/// <summary>
	/// Holds the state of one request from its first partial reply to disposal: the accumulated
	/// reply, the collected interday dates and lookup sets of the requested securities and fields.
	/// </summary>
	internal class RequestContainer : IDisposable {
		/// <summary>
		/// The request whose securities and fields drive nearly every loop below; the merge and
		/// completeness checks read its lists on every call.
		/// </summary>
		protected Request _Request;

		/// <summary>
		/// Receiver of finished replies; when it is null, CallReplyEvents drops replies without
		/// raising an error.
		/// </summary>
		private MarketDataAdapter _thisAdapter;
		/// <summary>
		/// Accumulator for ByRequest and BySecurity modes, where values from successive replies are
		/// merged until IsReplyComplete or IsSecurityComplete holds. It starts as an empty
		/// MarketReply and is replaced by a typed reply on the first ByRequest reply; in BySecurity
		/// mode, securities are removed from its map once sent.
		/// </summary>
		private MarketReply _reply;
		/// <summary>
		/// Security cache taken from the transformer in RegisterRTTransformer and null until then.
		/// MulticastRTCache and the real-time branches of ProcessReplyToClient read it, so
		/// registration must come first.
		/// </summary>
		private MarketReply _rtCache;
		/// <summary>
		/// Answers IsHeaderComplete for the real-time paths; it is set together with _rtCache.
		/// </summary>
		private RTTransformer _rtTransformer;
		/// <summary>
		/// Point count of the field whose FieldReference is 17142, recorded during BySecurity
		/// interday stitching before that series is realigned.
		/// </summary>
		private int _numberOfDates;
		/// <summary>
		/// Every distinct date seen in interday reply points, keyed by DateTime.GetHashCode() with
		/// the DateTime as value. InterdayRelativeDateFixup removes entries by the same hash key,
		/// so inserts and removals must keep that key form.
		/// </summary>
		HybridDictionary _mapInterdayDates = new HybridDictionary();
		/// <summary>
		/// Scratch list that each date fixup rebuilds from the map and sorts; its contents mean
		/// something only right after such a rebuild.
		/// </summary>
		ArrayList _arrInterdayDates = new ArrayList();
		/// <summary>
		/// Maps a security's string form, with the GetVWAPFieldKey suffix appended, to the security
		/// whose cache entries hold that VWAP value. This file only reads it; entries arrive
		/// through the VWAPResolvedSecurites property.
		/// </summary>
		HybridDictionary _mapVWAPResolvedSecurities = new HybridDictionary();
		/// <summary>
		/// Set of requested FullName strings, used to drop unrequested securities with one lookup;
		/// the value equals the key, and only whether it is non-null matters.
		/// </summary>
		HybridDictionary _quickKeySecurities = new HybridDictionary();
		/// <summary>
		/// Set of requested Field objects, used the same way for fields; duplicate fields collapse
		/// to one key.
		/// </summary>
		HybridDictionary _quickKeyFields = new HybridDictionary();
		/// <summary>
		/// Becomes true once any interday point with a real date has been recorded;
		/// InterdayDateFixup keeps a leading NAHistory or NASec error until then.
		/// </summary>
		private bool _interdayHasValues = false;

		#region Properties.
		
		public MarketDataAdapter thisAdapter
		{
			get {return (this._thisAdapter); }
			set {this._thisAdapter = value; }
		}

		/// <summary>
		/// Exposes the map object itself, so a caller that replaces or fills it changes what this
		/// container reads; Dispose clears it and sets it to null.
		/// </summary>
		public HybridDictionary VWAPResolvedSecurites
		{
			get {return (this._mapVWAPResolvedSecurities); }
			set {this._mapVWAPResolvedSecurities = value; }
		}

		public Request Request
		{
			get { return (this._Request); }
			set { this._Request = value; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Needs a request whose Securities and Fields are non-null. The lookup sets are built from
		/// them here once, so later edits to the request's lists are not reflected in them.
		/// </summary>
		public RequestContainer(Request req, MarketDataAdapter mda)
		{
			this._reply = new MarketReply();
			this._Request = req;
			this._thisAdapter = mda;
			// Bucket count for the securities set; for example, 20 securities give 29.
			int numberOfSecurities = this.GetQuickPrimeNumber(this._Request.Securities.Count);
			int numberOfFields = this.GetQuickPrimeNumber(this._Request.Fields.Count);
			// Keyed by the FullName string, so a security with overrides and its plain form match
			// the same entry.
			this._quickKeySecurities = new HybridDictionary(numberOfSecurities);
			foreach(Security sec in this._Request.Securities)
				this._quickKeySecurities[sec.FullName] = sec.FullName;
			// Field objects are the keys here, so lookups rely on Field's own equality and
			// hashing.
			foreach(Talrotro.Api.DataTypes.Field fld in this._Request.Fields)
				this._quickKeyFields[fld] = fld;
		}
		#endregion
		// Assumption:  the reply object exaclty matches the request.  This needs to be
		// checked during request validation.
		public void CallReplyEvents(Reply reply)
		{
			// A reply with no security data is logged and dropped, unless it carries an error or
			// belongs to a topic subscription; those continue so that the client still sees the
			// error or a topic value.
			if(reply.GetSecurityDataItems() == null
				|| reply.GetSecurityDataItems().Count == 0)
			{
				// some of the replies, other than success, are okay without Security Data items
				if (reply.ReplyError == null && !reply.Request.IsTopicSubscriptionRequest)
				{
					// Logging needs both the SpewFilter check for this key with 10000 and
					// Error-level tracing; the return below discards the reply whether or not
					// anything was logged.
					if((SpewFilter.MustLogItem("NoSecurityDataItemsError", 10000))
						 && Logger.Level >= System.Diagnostics.TraceLevel.Error)
					{
						Logger.WriteLine("");
						Logger.WriteLine("Warning: Discarding reply object with no SecurityDataItems.");
						Logger.WriteLine(this.Request.ToString());
						this.SearchAndLogReplyContents(reply);
						Logger.WriteLine("");
					}
					return;
				}
			}
			if(_thisAdapter != null)
			{
				// Ordinary requests pass the whole reply to the adapter unchanged.
				if (!this.Request.IsTopicSubscriptionRequest)
					this._thisAdapter.ProcessReplyEvent(reply);
				else
				{
					// A topic subscription gets exactly one data point: the reply error if there
					// is one, else the first point for the request's first security and first
					// field, else an NAAvailable error point.
					DataPoint dp = null;
					if(reply.ReplyError != null)
						dp = new DataPoint(reply.ReplyError,
							null, DateTime.Now);
					else
					{
						// Only index 0 of the request's securities and fields is consulted, so a
						// topic request needs at least one of each.
						DataPointsCollection dpc = 
							reply.GetValue(this.Request.Securities[0],
							this.Request.Fields[0]);
						if (dpc != null && dpc.Count > 0)
							dp = dpc[0];
					}

					if (dp == null)
						dp = new DataPoint(new ReplyError(AvailableErrorCode.NAAvailable),
							null, DateTime.Now);
					this._thisAdapter.ProcessTopicSubscriptionReplyEvent(this.Request,
						dp);
				}
			}
			// Clears only the local parameter; the caller's reference and the adapter's reference
			// are unaffected.
			reply = null;
		}

		#region Reply handling functions.

		/// <summary>
		/// Turns one error into a HeaderReply holding an error point for every requested security
		/// and field pair. With 2 securities and 3 fields that is 6 one-point collections, all
		/// sharing the same replyError object, which is then handed to ProcessReplyToClient.
		/// </summary>
		public void MulticastError(ReplyError replyError)
		{
            HeaderReply reply = new HeaderReply();
			foreach(Talrotro.Api.DataTypes.Security sec in this.Request.Securities)
				foreach(Talrotro.Api.DataTypes.Field fld in this.Request.Fields)
				{
					// Each pair gets its own collection, so a later change to one pair's
					// collection doesn't touch another.
					DataPointsCollection col = new DataPointsCollection();
					col.Add(new DataPoint(replyError, replyError, DateTime.Now));
					reply.SetValue(sec, fld, col);
				}
			this.ProcessReplyToClient(reply);
		}

		/// <summary>
		/// Sends the cached real-time values of already-subscribed securities as one TickReply of
		/// type 0, limited to securities in this request. It reads _rtCache, so
		/// RegisterRTTransformer must run first. Nothing is sent if no pair has a cached value.
		/// </summary>
		public void MulticastRTCache(ArrayList arrSubscribedSecurities)
		{
			TickReply trTickReply = null; 
			if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
				Logger.WriteLine("Multicasting realtime cache...");

			// Subscribed securities outside Request.Securities are skipped, so one shared
			// subscription list can serve several containers.
			foreach(Talrotro.Api.DataTypes.Security sec in arrSubscribedSecurities)
				if (this.Request.Securities.Contains(sec))
					foreach(Talrotro.Api.DataTypes.Field fld in this.Request.Fields)
					{
						DataPointsCollection dpc = this._rtCache.GetValue(sec,
							fld);
						if(dpc != null)
						{
							if(trTickReply == null)
								trTickReply = new TickReply(0);
							trTickReply.SetValue(sec, fld, dpc, true);

							// For a VWAP field whose plain cache entry exists, the entry under the
							// VWAP-resolved security overwrites the value just set, so the client
							// sees the VWAP value under the name it asked for. For example, a
							// security whose string form is S and a field with IsTalrotroVWAP look
							// up S + "TalrotroVWAP".
							string key = this.GetVWAPFieldKey(fld);
							if (key != null)
							{
								Security vwapResSec = (Security)VWAPResolvedSecurites[
									sec + key];
								if (vwapResSec != null)
								{
									dpc = this._rtCache.GetValue(vwapResSec, fld);
									if(dpc != null)
									{
										if(trTickReply == null)
											trTickReply = new TickReply(0);
										trTickReply.SetValue(sec, fld, dpc, true);
									}
								}
							}
						}
					}
			
			if(trTickReply != null)
			{
				if(Logger.Level >= System.Diagnostics.TraceLevel.Verbose)
				{
					Logger.WriteLine("Sending server response to client event.");
					Logger.WriteLine(trTickReply.ToString());
				}
				this.ProcessReplyToClient(trTickReply);
			}
		}

		/// <summary>
		/// Must be called before any path that reads _rtCache or asks IsHeaderComplete; calling it
		/// again replaces both the transformer and the cache reference.
		/// </summary>
		public void RegisterRTTransformer(RTTransformer rtTransformer)
		{
			this._rtTransformer = rtTransformer;
			this._rtCache = _rtTransformer.GetSecurityCache();
		}

		/// <summary>
		/// Delegates to the registered transformer, so calling this before RegisterRTTransformer
		/// throws NullReferenceException.
		/// </summary>
		public bool IsHeaderComplete(Security security)
		{
			return this._rtTransformer.IsHeaderComplete(security);
		}

		/// <summary>
		/// Entry point for raw data replies: stamps the request's service code onto the reply's raw
		/// data and sets the back-reference before delivery, with no merging or completeness check
		/// on this path.
		/// </summary>
		public void ProcessReplyToClient(RawDataReply reply)
		{
			reply.GetRawData().ServiceCode = this.Request.RawData.ServiceCode;
			reply._requestContainer = this;
			this.CallReplyEvents(reply);
		}

		/// <summary>
		/// Trims the collected interday dates to the earliest numberOfDates of them. For example,
		/// if the map holds 5 dates and numberOfDates is 3, sorting and then GetRange(3, 2) pick
		/// the two latest dates, which are removed. A map holding numberOfDates dates or fewer is
		/// left as it is.
		/// </summary>
		public void InterdayRelativeDateFixup(int numberOfDates)
		{
			if(_mapInterdayDates.Count > numberOfDates)
			{
				this._arrInterdayDates.Clear();
				IDictionaryEnumerator enumerator = _mapInterdayDates.GetEnumerator();
				while(enumerator.MoveNext())
				{
					DateTime date = (DateTime)enumerator.Value;
					this._arrInterdayDates.Add(date);
				}
				this._arrInterdayDates.Sort();
				ArrayList arrRemoveDates = this._arrInterdayDates.GetRange(numberOfDates,
					this._arrInterdayDates.Count - numberOfDates);
				foreach(object obj in arrRemoveDates)
				{
					// Removed by the same hash-code key that was used when the date was stored.
					this._mapInterdayDates.Remove(
						((DateTime)obj).GetHashCode());
				}
			}
		}

		/// <summary>
		/// Aligns an intraday series to the collected dates: the output has one point per known
		/// date, in sorted order or reversed for reverse chronological requests. For example, dates
		/// D1, D2 and D3 with points at D1 and D3 give D1, an NANA error at D2, and D3. Points
		/// whose time is not a known date are dropped, and for duplicate times the last point wins.
		/// The collection must not be empty, since index 0 is read first.
		/// </summary>
		public DataPointsCollection IntradayDateFixup(DataPointsCollection dpColl)
		{
			if(dpColl[0].IsError)
			{
				if(dpColl[0].ReplyError.Code == AvailableErrorCode.NAHistory
					|| dpColl[0].ReplyError.Code == AvailableErrorCode.NASec)
				{
					// With no known dates the input comes back unchanged, leading error included;
					// otherwise that NAHistory or NASec error is removed before aligning.
					if(this._mapInterdayDates.Count == 0)
						return dpColl;
					dpColl.RemoveAt(0);
				}
			}

			this._arrInterdayDates.Clear();
			IDictionaryEnumerator enumerator = _mapInterdayDates.GetEnumerator();
			while(enumerator.MoveNext())
			{
				DateTime date = (DateTime)enumerator.Value;
				this._arrInterdayDates.Add(date);
			}
			this._arrInterdayDates.Sort();
			// The reversal happens after sorting, so reverse chronological output runs from the
			// newest date to the oldest.
			if(this.Request.ReverseChronological)
				this._arrInterdayDates.Reverse();
			
			// Create a hashtable for dates.
			Hashtable ht = new Hashtable();
			// Points are indexed by time so that each known date costs one lookup.
			foreach(DataPoint dp in dpColl)
				ht[dp.Time] = dp;

			DataPointsCollection outColl = new DataPointsCollection();
			foreach(DateTime time in this._arrInterdayDates)
			{
				DataPoint dp = (DataPoint)ht[time];
				if(dp == null)
					outColl.Add(new DataPoint(new ReplyError(
						AvailableErrorCode.NANA),
						null, time));
				else
					outColl.Add(dp);
			}
			return outColl;
		}

		/// <summary>
		/// Aligns an interday series in place to the collected dates, padding gaps with NANA error
		/// points and trimming extras, so that each security's series has one point per date.
		/// Points are assumed to be ordered the same way as the final date list, and index 0 must
		/// exist.
		/// </summary>
		public void InterdayDateFixup(DataPointsCollection dpColl)
		{
			// A leading NAHistory or NASec error is kept as it is unless the request is ByRequest
			// and some dated value has been seen; in that case it is dropped and the rest is
			// aligned. A collection whose count already equals the number of known dates is left
			// untouched, without checking that its dates match.
			if(dpColl[0].IsError
				&& (dpColl[0].ReplyError.Code == AvailableErrorCode.NAHistory
					|| dpColl[0].ReplyError.Code == AvailableErrorCode.NASec))
			{
				if(this.Request.SubscriptionMode != SubscriptionMode.ByRequest)
					return;
				if(!_interdayHasValues)
					return;
				dpColl.RemoveAt(0);
			}
			else
			if(dpColl.Count == _mapInterdayDates.Count)
				return;

			

				// Fix up dats collection.
			this._arrInterdayDates.Clear();
			// The date list is rebuilt from the map and sorted ascending before any trimming.
			IDictionaryEnumerator enumerator = _mapInterdayDates.GetEnumerator();
			while(enumerator.MoveNext())
			{
				DateTime date = (DateTime)enumerator.Value;
				this._arrInterdayDates.Add(date);
			}
			this._arrInterdayDates.Sort();
			
			// Keeps only the latest MaxPoints dates, then drops leading points earlier than the
			// first kept date. For example, 6 dates with MaxPoints 4 lose their two earliest
			// dates, along with any points before the third date. The scan over leading points
			// assumes the points are in ascending order.
			if(this._arrInterdayDates.Count > this.Request.MaxPoints)
			{
				this._arrInterdayDates.RemoveRange(0,
					this._arrInterdayDates.Count - this.Request.MaxPoints);
				int startIndex = 0;
				foreach(DataPoint datapoint in dpColl)
				{
					if(datapoint.Time < (DateTime)this._arrInterdayDates[0])
						startIndex++;
					else
						break;
				}
				if(startIndex > 0)
					dpColl.RemoveRange(0, startIndex);
			}
			
			// The reversal comes after the MaxPoints trim, so the trim always discards the oldest
			// dates.
			if(this.Request.ReverseChronological)
				this._arrInterdayDates.Reverse();

			// Walks dates and points together. When the point at ind lies beyond the expected date
			// (later in ascending order, earlier when reversed), an NANA point for that date is
			// inserted; when the points run out, NANA points are appended. For example, in
			// ascending order with dates D1, D2, D3 and points D1, D3, at ind 1 D3 > D2, so
			// NANA@D2 is inserted, giving D1, NANA, D3.
			int ind = 0;
			foreach(DateTime time in this._arrInterdayDates)
			{
				if (ind >= dpColl.Count)
				{
					dpColl.Add(new DataPoint(new ReplyError(
						AvailableErrorCode.NANA),
						null, time));
					ind++;
					continue;
				}
				if(this.Request.ReverseChronological)
				{
					if(dpColl[ind].Time < time)
						dpColl.Insert(ind, new DataPoint(new ReplyError(
							AvailableErrorCode.NANA),
							null, time));
				}
				else
				if(dpColl[ind].Time > time)
					dpColl.Insert(ind, new DataPoint(new ReplyError(
						AvailableErrorCode.NANA),
						null, time));
				ind++;
			}
			// Points left past the date count are cut, so the series length equals the number of
			// known dates.
			if(dpColl.Count > this._arrInterdayDates.Count )
				dpColl.RemoveRange(this._arrInterdayDates.Count, 
					dpColl.Count - this._arrInterdayDates.Count);
		}

		/// <summary>
		/// Builds a reply's SecuritiesData items from its stored values, one item per security,
		/// with the item type chosen from the reply type. ByRequest walks the reply's request in
		/// order, and BySecurity walks the securities present in the reply with all request fields;
		/// both realign interday series using the dates gathered during the merge. Other modes walk
		/// each security's own field map, filtered to requested fields.
		/// </summary>
		public void StitchDataItems(MarketReply reply)
		{
			// Stitch security data items.
			if(this.Request.SubscriptionMode == SubscriptionMode.ByRequest)
			{
				// Only the first security's series for the 17142 field sets the relative date
				// trim, and the loop stops at the first such field.
				if(reply is InterdayReply)
				{
				
					// Fixup relative dates.
					foreach(Talrotro.Api.DataTypes.Field field in reply.Request.Fields)
						if(field.FieldReference == 17142)
						{
							DataPointsCollection coll = reply.GetValue(
								reply.Request.Securities[0], field);
							if(coll == null)
								break;
							this.InterdayRelativeDateFixup(coll.Count);
							break;
						}
				}
				// For topic subscriptions no field data collection is built, and static, header
				// and tick items are not added.
				foreach(Talrotro.Api.DataTypes.Security sec in reply.Request.Securities)
				{
					bool isBulkyItem = false;
					Talrotro.Api.FieldsDataCollection fld_data_coll = null;
					if (!this.Request.IsTopicSubscriptionRequest)
						fld_data_coll = new FieldsDataCollection(
							MarketDataAdapter.FieldTable);
					foreach(Talrotro.Api.DataTypes.Field field in reply.Request.Fields)
					{
						DataPointsCollection coll = reply.GetValue(sec, field);
						if (coll != null)
						{
							if(reply is InterdayReply)
								this.InterdayDateFixup(coll);

							if (reply is IntradayBarsReply)
							{
								// For bars, each point is paired with the aspect field at the same
								// index, so point j maps to _aspectFields[j]. An error point
								// becomes a one-point child collection holding only its error,
								// with time -1.
								int j = 0;
								AspectFieldsDataCollection afdataColl = new 
									AspectFieldsDataCollection();
								foreach(DataPoint dp in coll)
								{
									AspectFieldItem aspItem;
									if(! dp.IsError)
										aspItem = 
											new AspectFieldItem(
											((IntradayBarsReply)reply)._aspectFields[j++], 
											dp.DataPoints);
									else
									{
										DataPointsCollection dpc = new DataPointsCollection();
										dpc.Add(new DataPoint(dp.ReplyError, null, -1));
										aspItem = 
											new AspectFieldItem(
											((IntradayBarsReply)reply)._aspectFields[j++], 
											dpc);
									}
									afdataColl.Add(aspItem);
								}
								fld_data_coll.Add(
									new AspectFieldDataItem(
									field, 
									afdataColl));
							}
							else
							{
								// Any bulk field turns the whole security into a BulkItem,
								// whatever the reply type.
								if (!this.Request.IsTopicSubscriptionRequest)
									fld_data_coll.Add(
										new FieldDataItem(field, coll));
								if(field.IsBulkData)
									isBulkyItem = true;
							}
						}
					}
					// Bulk data item.
					if(isBulkyItem)
					{
						// Item type precedence is bulk, then static, interday, intraday raw, bars,
						// header and tick; a reply matching none of them adds no item for this
						// security.
						reply.SecuritiesData.Add(
							new BulkItem(sec, fld_data_coll));
						isBulkyItem = false; // reset bulk item flag.
					}
					else if(reply is StaticReply && !this.Request.IsTopicSubscriptionRequest)
						reply.SecuritiesData.Add(
							new StaticItem(sec, fld_data_coll));
					else if (reply is InterdayReply)
						reply.SecuritiesData.Add(new HistoryItem(
							sec, fld_data_coll));
					else if(reply is IntradayRawReply)
						reply.SecuritiesData.Add(new IntradayRawItem(
							sec, fld_data_coll));
					else if(reply is IntradayBarsReply)
						reply.SecuritiesData.Add(new IntradayBarsItem(
							sec, fld_data_coll));
					else if(reply is HeaderReply
						&& !this.Request.IsTopicSubscriptionRequest)
						reply.SecuritiesData.Add(
							new HeaderItem(sec, fld_data_coll));
					else if(reply is TickReply
						&& !this.Request.IsTopicSubscriptionRequest)
						reply.SecuritiesData.Add(new TickItem(sec, fld_data_coll));
				}
			}
			else
			if(this.Request.SubscriptionMode == SubscriptionMode.BySecurity)
			{
				// Only securities present in this reply's map are stitched; when called from the
				// BySecurity send step, these are the complete securities copied from _reply.
				IDictionaryEnumerator securitiesEnumerator = 
					reply.SecuritiesFieldsMap.GetEnumerator();
				while(securitiesEnumerator.MoveNext())
				{
					Talrotro.Api.DataTypes.Security sec = 
						(Talrotro.Api.DataTypes.Security)securitiesEnumerator.Key;
					// Securities that were not requested are skipped by FullName.
					if(this._quickKeySecurities[sec.FullName] == null)
						continue;
					// Unlike ByRequest, the relative date trim runs for each security with that
					// security's own 17142 series, and it changes the shared date map for the
					// securities that follow.
					if(reply is InterdayReply)
					{
						// Fixup relative dates.
						foreach(Talrotro.Api.DataTypes.Field field in reply.Request.Fields)
							if(field.FieldReference == 17142)
							{
								DataPointsCollection coll = reply.GetValue(
									sec, field);
								if(coll == null)
									break;
								this.InterdayRelativeDateFixup(coll.Count);
								break;
							}
					}
					bool isBulkyItem = false;
					FieldsDataCollection fld_data_coll = null;
					if (!this.Request.IsTopicSubscriptionRequest)
						fld_data_coll =	new FieldsDataCollection(
							MarketDataAdapter.FieldTable);
					foreach(Talrotro.Api.DataTypes.Field field in reply.Request.Fields)
					{
						DataPointsCollection coll = reply.GetValue(sec, field);
						if (coll != null)
						{
							// The 17142 series count is recorded before InterdayDateFixup pads or
							// trims it.
							if(reply is InterdayReply && reply.Request.Fields.Count  > 0)
							{
								if(field.FieldReference == 17142)
									this._numberOfDates = coll.Count;

								this.InterdayDateFixup(coll);
							}

							if (reply is IntradayBarsReply)
							{
								int j = 0;
								AspectFieldsDataCollection afdataColl = new 
									AspectFieldsDataCollection();
								foreach(DataPoint dp in coll)
								{
									AspectFieldItem aspItem;
									if(! dp.IsError)
										aspItem = 
											new AspectFieldItem(
											((IntradayBarsReply)reply)._aspectFields[j++], 
											dp.DataPoints);
									else
									{
										DataPointsCollection dpc = new DataPointsCollection();
										dpc.Add(new DataPoint(dp.ReplyError, null, -1));
										aspItem = 
											new AspectFieldItem(
											((IntradayBarsReply)reply)._aspectFields[j++], 
											dpc);
									}
									afdataColl.Add(aspItem);
								}
								fld_data_coll.Add(
									new AspectFieldDataItem(
									field, 
									afdataColl));
							}
							else 
							{
								if (!this.Request.IsTopicSubscriptionRequest)
									fld_data_coll.Add(
										new FieldDataItem(field, coll));
								if(field.IsBulkData)
									isBulkyItem = true;
							}
						}
					}
					// Bulk data item.
					if(isBulkyItem)
					{
						reply.SecuritiesData.Add(
							new BulkItem(sec, fld_data_coll));
						isBulkyItem = false; // reset bulk item flag.
					}
					else if(reply is StaticReply && !this.Request.IsTopicSubscriptionRequest)
						reply.SecuritiesData.Add(new StaticItem(
							sec, fld_data_coll));
					else if (reply is InterdayReply)
						reply.SecuritiesData.Add(new HistoryItem(
							sec, fld_data_coll));
					else if(reply is IntradayRawReply)
						reply.SecuritiesData.Add(new IntradayRawItem(
							sec, fld_data_coll));
					else if(reply is IntradayBarsReply)
						reply.SecuritiesData.Add(new IntradayBarsItem(
							sec, fld_data_coll));
					else if(reply is HeaderReply
						&& !this.Request.IsTopicSubscriptionRequest)
						reply.SecuritiesData.Add(new
							HeaderItem(sec, fld_data_coll));
					else if(reply is TickReply
						&& !this.Request.IsTopicSubscriptionRequest)
						reply.SecuritiesData.Add(new TickItem(sec, fld_data_coll));
				}
			}
			else
			{
				// In other modes, fields come from each security's own field map, so only fields
				// this reply carries are stitched, and no interday date alignment happens here.
				IDictionaryEnumerator securitiesEnumerator = 
					reply.SecuritiesFieldsMap.GetEnumerator();
				while(securitiesEnumerator.MoveNext())
				{
					Talrotro.Api.DataTypes.Security sec = 
						(Talrotro.Api.DataTypes.Security)securitiesEnumerator.Key;
					if(this._quickKeySecurities[sec.FullName] == null)
						continue;
					HybridDictionary fieldsMap = 
						(HybridDictionary)securitiesEnumerator.Value;
					IDictionaryEnumerator fieldsEnumerator = fieldsMap.GetEnumerator();
					bool isBulkyItem = false;
					FieldsDataCollection fld_data_coll = null;
					if (!this.Request.IsTopicSubscriptionRequest)
						fld_data_coll = new FieldsDataCollection(
							MarketDataAdapter.FieldTable);
					while(fieldsEnumerator.MoveNext())
					{
						Talrotro.Api.DataTypes.Field field = 
							(Talrotro.Api.DataTypes.Field)fieldsEnumerator.Key;
						// Fields not in the request are skipped.
						if(this._quickKeyFields[field] == null)
							continue;
						DataPointsCollection coll = reply.GetValue(sec, field);
						if (coll != null)
						{
							if (reply is IntradayBarsReply)
							{
								int j = 0;
								AspectFieldsDataCollection afdataColl = new 
									AspectFieldsDataCollection();
								foreach(DataPoint dp in coll)
								{
									AspectFieldItem aspItem;
									if(! dp.IsError)
										aspItem = 
											new AspectFieldItem(
											((IntradayBarsReply)reply)._aspectFields[j++], 
											dp.DataPoints);
									else
									{
										DataPointsCollection dpc = new DataPointsCollection();
										dpc.Add(new DataPoint(dp.ReplyError, null, -1));
										aspItem = 
											new AspectFieldItem(
											((IntradayBarsReply)reply)._aspectFields[j++], 
											dpc);
									}
									afdataColl.Add(aspItem);
								}
								fld_data_coll.Add(
									new AspectFieldDataItem(
									field, 
									afdataColl));
							}
							else
							{
								if (!this.Request.IsTopicSubscriptionRequest)
									fld_data_coll.Add(
										new FieldDataItem(field, coll));

								if(field.IsBulkData)
									isBulkyItem = true;
							}
						}
					}
					// Bulk data item.
					if(isBulkyItem)
					{
						reply.SecuritiesData.Add(
							new BulkItem(sec, fld_data_coll));
						isBulkyItem = false; // reset bulk item flag.
					}
					else if(reply is StaticReply && !this.Request.IsTopicSubscriptionRequest)
					{
						reply.SecuritiesData.Add(
							new StaticItem(sec, fld_data_coll));
						continue;
					}
					else if (reply is InterdayReply)
					{
						reply.SecuritiesData.Add(new HistoryItem(
							sec, fld_data_coll));
						continue;
					}
					else if(reply is IntradayRawReply)
					{
						reply.SecuritiesData.Add(new IntradayRawItem(
							sec, fld_data_coll));
						continue;
					}
					else if(reply is IntradayBarsReply)
					{
						reply.SecuritiesData.Add(new IntradayBarsItem(
							sec, fld_data_coll));
						continue;
					}
					else if(reply is HeaderReply
						&& !this.Request.IsTopicSubscriptionRequest)
					{
						reply.SecuritiesData.Add(
							new HeaderItem(sec, fld_data_coll));
						continue;
					}
					else if(reply is TickReply
						&& !this.Request.IsTopicSubscriptionRequest)
					{
						reply.SecuritiesData.Add(new TickItem(sec, fld_data_coll));
						continue;
					}
				}
			}
		}

		/// <summary>
		/// Main entry point for market replies. The steps below run in a fixed order and several
		/// return early: forwarding errors, building the reply objects, delta ticks, real-time
		/// BySecurity or ByField, real-time ByRequest or delta header, and then the merge into
		/// _reply followed by sending whatever is complete.
		/// </summary>
		public void ProcessReplyToClient(MarketReply reply)
		{

			// We will Multicast only if we have securities and if we are able to reduce number
			// of hashtable buckets to use.  In Realitime cache case, we can use only first few
			// of the hashtable for multicasting to the client.
			MarketReply multicastReply = null;
			int numberOfSecurities;
			int numberOfFields;
			// A load factor of 1 is used for every reply object built in this method.
			float loadFactor = 1f;
			// Empty or error replies go straight to the client outside ByRequest mode; in
			// ByRequest mode they fall through, so the error is merged and reported with the whole
			// reply.
			if(reply.SecurityCount == 0
				|| reply.ReplyError != null) // Send any errors to the client.
			{
				if(this.Request.SubscriptionMode != SubscriptionMode.ByRequest)
				{
					reply._requestContainer = this;
					this.CallReplyEvents(reply);
					return;
				}
			}

			// First, reply container is empty, create a reply object.
			if (this._reply.SecurityCount == 0
				&& this._Request.SubscriptionMode == SubscriptionMode.ByRequest)
			{
				// Hash sizes come from the request's counts; for example, 40 securities give 53. A
				// tick reply, or a monitored static or header reply, matches none of the types
				// here and leaves _reply as it was.
				numberOfSecurities = this.GetQuickPrimeNumber(this._Request.Securities.Count);
				numberOfFields = this.GetQuickPrimeNumber(this._Request.Fields.Count);

				// Create a new reply object for container.
				if(reply is InterdayReply)
					this._reply = new InterdayReply(reply.RequestID,
						numberOfSecurities, numberOfFields, loadFactor);
				else
				if(reply is IntradayRawReply)
					this._reply = new IntradayRawReply(reply.RequestID,
						numberOfSecurities, numberOfFields, loadFactor, reply.IsIncomplete);
				else
				if(reply is IntradayBarsReply)
				{
						// Each bars reply gets its own copy of the request's aspect fields; with
						// no aspect fields the array is empty.
						int fieldCount;
						if (this.Request!=null && this.Request.AspectFields!=null)
						{ // if there's no aspect fields just create an array with 0 elements.
							fieldCount=this.Request.AspectFields.Count;
						}
						else
						{
							fieldCount=0;
						}
						AspectField[] arrayAspectFields=new AspectField[fieldCount];
						if (fieldCount>0)
							this.Request.AspectFields.CopyTo(arrayAspectFields, 0);
					this._reply = new IntradayBarsReply(reply.RequestID,
						arrayAspectFields, numberOfSecurities, numberOfFields, loadFactor);
				}
				else
				if(reply is StaticReply && this.Request.Monitor == false)
					this._reply = new StaticReply(reply.RequestID,
						numberOfSecurities, numberOfFields, loadFactor);
				else
				if(reply is HeaderReply && this.Request.Monitor == false)
					this._reply = new HeaderReply(reply.RequestID,
						numberOfSecurities, numberOfFields, loadFactor);
			}
			else
			{
				// Later ByRequest replies, and every reply in other modes, get a fresh
				// multicastReply sized from this reply's security count. Header replies and
				// monitored static replies are not built here; the next step covers them.
				numberOfSecurities = this.GetQuickPrimeNumber(
					reply.SecurityCount);
				numberOfFields = this.GetQuickPrimeNumber(
					this.Request.Fields.Count);
				if(reply is InterdayReply)
					multicastReply = new InterdayReply(reply.RequestID, numberOfSecurities,
						numberOfFields, loadFactor);
				else
				if(reply is IntradayRawReply)
					multicastReply = new IntradayRawReply(reply.RequestID, numberOfSecurities,
						numberOfFields, loadFactor, reply.IsIncomplete);
				else
				if(reply is IntradayBarsReply)
				{
						int fieldCount;
						if (this.Request!=null && this.Request.AspectFields!=null)
						{ // if there's no aspect fields just create an array with 0 elements.
							fieldCount=this.Request.AspectFields.Count;
						}
						else
						{
							fieldCount=0;
						}
						AspectField[] arrayAspectFields=new AspectField[fieldCount];
						if (fieldCount>0)
							this.Request.AspectFields.CopyTo(arrayAspectFields, 0);
					multicastReply = new IntradayBarsReply(reply.RequestID,
						arrayAspectFields, numberOfSecurities, numberOfFields, loadFactor);
				}
				else
				if(reply is StaticReply && this.Request.Monitor == false)
					multicastReply = new StaticReply(reply.RequestID, numberOfSecurities,
						numberOfFields, loadFactor);
			}
			// Tick, header and monitored static replies always get a new multicastReply here,
			// replacing any built above. numberOfFields comes from whichever branch above ran.
			if(reply is TickReply)
				multicastReply = new TickReply(((TickReply)reply).Type,
					this.GetQuickPrimeNumber(reply.SecurityCount),
					numberOfFields, loadFactor);
			else
			if(reply is HeaderReply)
				multicastReply = new HeaderReply(reply.RequestID,
					this.GetQuickPrimeNumber(reply.SecurityCount),
					numberOfFields, loadFactor);
			else
			if(reply is StaticReply && this.Request.Monitor == true)
				multicastReply = new StaticReply(reply.RequestID,
					this.GetQuickPrimeNumber(reply.SecurityCount),
					numberOfFields, loadFactor);

			// Delta ticks forward only the requested fields present in the tick, formatted,
			// without consulting the cache or waiting for the header to be complete.
			if(reply is TickReply
				&& this.Request.SubscriptionMode == SubscriptionMode.ByDelta)
			{
				// Delta rules for tick reply.
				foreach(DictionaryEntry secEntry in reply.SecuritiesFieldsMap)
				{
					Talrotro.Api.DataTypes.Security security = (Talrotro.Api.DataTypes.Security)secEntry.Key;
					FieldsDataCollection fieldsData = new FieldsDataCollection(
						MarketDataAdapter.FieldTable);
					foreach(DictionaryEntry fieldEntry in (HybridDictionary)secEntry.Value)
					{
						if(this._quickKeyFields[fieldEntry.Key] == null)
							continue;
						Talrotro.Api.DataTypes.Field field = 
							(Talrotro.Api.DataTypes.Field)fieldEntry.Key;
						// A security whose resolved name differs from its full name is replaced by
						// a plain Security built from FullName, so the client sees the name it
						// requested.
						if(security.ResolvedSecurityFullName != security.FullName)
							security = new Security(security.FullName);
						DataPointsCollection dpc = (DataPointsCollection)fieldEntry.Value;
						DataPointsCollection formattedDpc = multicastReply.FormatValueOutput(
							field, dpc);

						multicastReply.SetValue(security, field, formattedDpc, false);
						fieldsData.Add(new FieldDataItem(field, formattedDpc));
					}

					// A security with none of the requested fields in this tick adds no item.
					if(fieldsData.Count > 0)
						multicastReply.SecuritiesData.Add(
							new TickItem(security, fieldsData));
				}
				// The message goes out only when at least one security produced an item.
				if(multicastReply.SecuritiesData.Count > 0)
				{
					multicastReply._requestContainer = this;
					this.CallReplyEvents(multicastReply);
				}
				return;
			}

			// RealTimeCache or RealTimeDirect.
			if(reply is TickReply
				|| (reply is HeaderReply && this.Request.Monitor == true)
				|| (reply is StaticReply && this.Request.Monitor == true))
			{
				// Real-time values in BySecurity or ByField mode: each security in the reply is
				// handled on its own and gets its own multicastReply, filled from the reply or
				// from the cache.
				if(this.Request.SubscriptionMode == SubscriptionMode.BySecurity
					|| this.Request.SubscriptionMode == SubscriptionMode.ByField)
				{
					System.Collections.IDictionaryEnumerator securitiesMapEnumerator =
						reply.SecuritiesFieldsMap.GetEnumerator();
					while(securitiesMapEnumerator.MoveNext())
					{
						FieldsDataCollection fld_data_coll = null;
						Talrotro.Api.DataTypes.Security sec = 
							(Talrotro.Api.DataTypes.Security)securitiesMapEnumerator.Key;
						// Remove unwanted securities.
						if(this._quickKeySecurities[sec.FullName] == null)
							continue;

						// If request contains headerreply, and the original reply
						// Does not contain that security, don't send it back to client.
						if((reply is HeaderReply || reply is StaticReply)
							&& !this.Request.Securities.Contains(sec))
							continue;
						// In realtime subscription case, we shouldn't send 
						// back the header or static reply to client until the cache is complete.
						if(reply is TickReply
							&& !this._rtTransformer.IsHeaderComplete(sec)
							&& !sec.HasOverrides)
							continue;
						// Tracks whether this security (or, in ByField mode, this field) has
						// anything new worth sending.
						bool fieldsPresent = false;

						// Create new fields data collection to replace old collection.
						if (!this.Request.IsTopicSubscriptionRequest)
							fld_data_coll = new FieldsDataCollection(
								MarketDataAdapter.FieldTable);
						foreach(Talrotro.Api.DataTypes.Field field in 
							this.Request.Fields)
						{
							if(this._quickKeyFields[field] == null)
								continue;		
							DataPointsCollection coll = null;
							DataPointsCollection replyColl = null;
							// For a plain field in BySecurity mode, the reply value is used, with
							// the cache as fallback. Only a reply value sets fieldsPresent, so a
							// security goes out only when this reply touched one of its requested
							// fields, yet the message then carries every requested field.
							if(this.Request.SubscriptionMode == SubscriptionMode.BySecurity
								&& !field.IsTalrotroVWAP && !field.IsMarketDefinedVWAP
								&& !sec.HasOverrides)
							{
								replyColl = reply.GetValue(sec, field);
								if(replyColl == null)
									coll = this._rtCache.GetValue(sec, field);
								else
								{
									coll = replyColl;
									fieldsPresent = true;
								}
							}
							else
							{
								// A VWAP field without overrides is read only from the cache,
								// under the VWAP-resolved security found by the security string
								// plus this key.
								string key = this.GetVWAPFieldKey(field);
								if((field.IsTalrotroVWAP || field.IsMarketDefinedVWAP)
									&& !sec.HasOverrides)
								{
									Security vwapResSec = (Security)VWAPResolvedSecurites[
										sec + key];
									if(vwapResSec != null)
										replyColl = this._rtCache.GetValue(vwapResSec, field);
									if(vwapResSec != null && replyColl != null)
									{
										coll = replyColl;
										fieldsPresent = true;
									}
								}
								else
								if(sec.HasOverrides && !field.IsTalrotroVWAP && !field.IsMarketDefinedVWAP)
									coll = this._rtCache.GetValue(new Security(sec.FullName),
										field);
								else
								{
									// The remaining cases are ByField without overrides, or VWAP
									// with overrides. These use the reply value first, then the
									// cache under the resolved VWAP security or under the plain
									// full name; the plain-name fallback is skipped in ByField
									// mode.
									coll = reply.GetValue(sec, field);
									if(coll == null)
									{
										if(sec.HasOverrides && (field.IsTalrotroVWAP ||
											field.IsMarketDefinedVWAP))
										{
											Security vwapResSec = (Security)
												VWAPResolvedSecurites[sec + key];
											coll = this._rtCache.GetValue(vwapResSec, field);
										}
										else
										if(this.Request.SubscriptionMode != SubscriptionMode.ByField)
											coll = this._rtCache.GetValue(new Security(sec.FullName), 
												field);
									}
									if(coll != null)
										fieldsPresent = true;
								}
							}

							// Overridden securities are reported under their plain full name, and
							// sec stays replaced for the rest of this security's fields.
							if(sec.HasOverrides)
								sec = new Security(sec.FullName);

							// A first point that has no error, no value and no children counts as
							// missing.
							if(coll != null
								&& !coll[0].IsError && coll[0].Value == null && !coll[0].HasChildren)
								coll = null;

							// Format to replicate old Server behavior for
							// missing ticks or missing header.
							if(coll == null && this.Request.SubscriptionMode
								== SubscriptionMode.BySecurity)
							{
								// In BySecurity mode a missing value becomes an NANA error stored
								// with the fake flag on, so the client receives every requested
								// field.
								DataPoint dp = new DataPoint(
									new ReplyError(AvailableErrorCode.NANA), null, -1);
								DataPointsCollection newColl = new DataPointsCollection(1);
								newColl.Add(dp);
								multicastReply.SetValue(sec, field,
									newColl, true); //set with fake flag on.
								if (!this.Request.IsTopicSubscriptionRequest)
									fld_data_coll.Add(new
										FieldDataItem(field, newColl));
							}
							else
							if(this.Request.SubscriptionMode == SubscriptionMode.ByField
								&& coll != null || this.Request.SubscriptionMode
								== SubscriptionMode.BySecurity)
							{
								DataPointsCollection newColl = multicastReply.
									FormatValueOutput(
									field, coll);
								multicastReply.SetValue(sec, field,
									newColl, false); // set with fake flag off.
								if (!this.Request.IsTopicSubscriptionRequest)
									fld_data_coll.Add(new FieldDataItem(field,
										newColl));
								if(this.Request.SubscriptionMode == SubscriptionMode.ByField)
									fieldsPresent = true;
							}
							
							// In ByField mode each field with new data is sent as its own message
							// right away, and the field collection starts over.
							if(this.Request.SubscriptionMode == SubscriptionMode.ByField
								&& fieldsPresent)
							{
								multicastReply._requestContainer = this;
								if (!this.Request.IsTopicSubscriptionRequest)
								{
									if (reply is TickReply)
										multicastReply.SecuritiesData.Add(
											new TickItem(sec, fld_data_coll));
									else if (reply is StaticReply)
										multicastReply.SecuritiesData.Add(
											new StaticItem(sec, fld_data_coll));
									else if (reply is HeaderReply)
										multicastReply.SecuritiesData.Add(
											new HeaderItem(sec, fld_data_coll));
								}
								this.CallReplyEvents(multicastReply);
								fieldsPresent = false;
								if (!this.Request.IsTopicSubscriptionRequest)
									fld_data_coll = new FieldsDataCollection(
										MarketDataAdapter.FieldTable);
							}

							// In ByField mode the reply object is renewed after every field, even
							// when nothing was sent.
							if(this.Request.SubscriptionMode == SubscriptionMode.ByField)
							{
								if(reply is TickReply)
									multicastReply = new TickReply(
										((TickReply)reply).Type,
										this.GetQuickPrimeNumber(reply.SecurityCount),
										numberOfFields, loadFactor);
								else
								if(reply is HeaderReply)
									multicastReply = new HeaderReply(reply.RequestID,
										this.GetQuickPrimeNumber(reply.SecurityCount), numberOfFields, loadFactor);
								else
								if(reply is StaticReply)
									multicastReply = new StaticReply(reply.RequestID,
										this.GetQuickPrimeNumber(reply.SecurityCount), numberOfFields, loadFactor);
							}
						}
						// Other modes send one message per security after all its fields, and only
						// when new data arrived.
						if(this.Request.SubscriptionMode != SubscriptionMode.ByField
							&& fieldsPresent)
						{
							multicastReply._requestContainer = this;
							if (!this.Request.IsTopicSubscriptionRequest)
							{
								if (reply is TickReply)
									multicastReply.SecuritiesData.Add(
										new TickItem(sec, fld_data_coll));
								else if (reply is StaticReply)
									multicastReply.SecuritiesData.Add(
										new StaticItem(sec, fld_data_coll));
								else if (reply is HeaderReply)
									multicastReply.SecuritiesData.Add(
										new HeaderItem(sec, fld_data_coll));
							}
							this.CallReplyEvents(multicastReply);
							fieldsPresent = false;
						}
						
						// A fresh reply object is created for the next security, so messages don't
						// share state.
						if(this.Request.SubscriptionMode != SubscriptionMode.ByField)
						{
							if(reply is TickReply)
								multicastReply = new TickReply(((TickReply)reply).Type,
									this.GetQuickPrimeNumber(reply.SecurityCount),
									numberOfFields, loadFactor);
							else
							if(reply is HeaderReply)
								multicastReply = new HeaderReply(reply.RequestID,
									this.GetQuickPrimeNumber(reply.SecurityCount),
									numberOfFields, loadFactor);
							else
							if(reply is StaticReply)
								multicastReply = new StaticReply(reply.RequestID,
									this.GetQuickPrimeNumber(reply.SecurityCount),
									numberOfFields, loadFactor);
						}
					}
					return;
				}
			}

			// Populate whatever we have in reply object and capture the rest
			// in the RequestContainer object.
			if(reply is TickReply
				|| (reply is HeaderReply && this.Request.Monitor == true)
				|| (reply is StaticReply && this.Request.Monitor == true))
			{
				// Real-time ByRequest, or a monitored header reply in delta mode, builds one
				// message covering every requested security from the cache alone; the incoming
				// reply only triggers it.
				if(this.Request.SubscriptionMode == SubscriptionMode.ByRequest
					|| (this.Request.SubscriptionMode == SubscriptionMode.ByDelta
					&& reply is HeaderReply))
				{
					// Set once any requested field is visited, so the message is sent whenever at
					// least one security passes the header-complete check.
					bool fieldsPresent = false;
					foreach(Talrotro.Api.DataTypes.Security sec in
						this.Request.Securities)
					{
						// In realtime subscription case, we shouldn't send 
						// back the tick reply to client until the cache is complete.
						if(reply is TickReply && !this._rtTransformer.IsHeaderComplete(sec))
							continue;
						// Tick messages skip securities whose header isn't complete yet, so such
						// securities are absent from the message rather than filled with errors.
						FieldsDataCollection fld_data_coll = null;
						if (!this.Request.IsTopicSubscriptionRequest)
							fld_data_coll = new FieldsDataCollection(
								MarketDataAdapter.FieldTable);
						foreach(Talrotro.Api.DataTypes.Field field in this.Request.Fields)
						{
							if(this._quickKeyFields[field] == null)
								continue;
							DataPointsCollection coll = null;
							fieldsPresent = true;
							// Plain securities and fields read the cache directly. VWAP fields
							// read under the VWAP-resolved security when one is mapped, and under
							// sec otherwise. Overridden non-VWAP fields read under the plain full
							// name.
							if(!sec.HasOverrides 
								&& !field.IsTalrotroVWAP && !field.IsMarketDefinedVWAP)
								coll = this._rtCache.GetValue(sec, field);
							else
							if(field.IsTalrotroVWAP || field.IsMarketDefinedVWAP)
							{
								string key2 = this.GetVWAPFieldKey(field);
								Security vwapRevSec = (Security)VWAPResolvedSecurites[
									sec + key2];
								if(vwapRevSec != null)
									coll = this._rtCache.GetValue(vwapRevSec, field);
								else
								if(sec.HasOverrides && !field.IsTalrotroVWAP
									&& !field.IsMarketDefinedVWAP)
									coll = this._rtCache.GetValue(
										new Security(sec.FullName), field);
								else
									coll = this._rtCache.GetValue(sec, field);
							}
							else
								coll = this._rtCache.GetValue(
									new Security(sec.FullName), field);

							if(coll != null)
							{
								DataPointsCollection formattedColl = 
									multicastReply.FormatValueOutput(
									field, coll);
								multicastReply.SetValue(sec, field, formattedColl, false);
								if (!this.Request.IsTopicSubscriptionRequest)
									fld_data_coll.Add(new FieldDataItem(
										field, formattedColl));
							}
							else
							{
								// A missing cache value becomes an NANA error point stored with
								// the fake flag on.
								DataPoint dp = new DataPoint(new ReplyError(
									AvailableErrorCode.NANA), null, -1);
								DataPointsCollection newColl = new DataPointsCollection(1);
								newColl.Add(dp);
								multicastReply.SetValue(sec, field,
									newColl, true); //set with fake flag on.
								if (!this.Request.IsTopicSubscriptionRequest)
									fld_data_coll.Add(new
										FieldDataItem(field, newColl));
							}
						}
						if (!this.Request.IsTopicSubscriptionRequest)
						{
							if (reply is TickReply)
								multicastReply.SecuritiesData.Add(
									new TickItem(sec, fld_data_coll));
							else if (reply is StaticReply)
								multicastReply.SecuritiesData.Add(
									new StaticItem(sec, fld_data_coll));
							else if (reply is HeaderReply)
								multicastReply.SecuritiesData.Add(
									new HeaderItem(sec, fld_data_coll));
						}
					}
					multicastReply._requestContainer = this;
					if(fieldsPresent)
						this.CallReplyEvents(multicastReply);
					return;
				}
			}

			// Updated values to reply container only if they are not null.
			IDictionaryEnumerator securitiesEnumerator = 
				reply.SecuritiesFieldsMap.GetEnumerator();
			// Merge step for everything not returned above: this reply's values for requested
			// securities are copied into multicastReply in ByField mode and into _reply otherwise,
			// and then completeness decides what is sent.
			while(securitiesEnumerator.MoveNext())
			{
				Talrotro.Api.DataTypes.Security sec = 
					(Talrotro.Api.DataTypes.Security)securitiesEnumerator.Key;
				// Unrequested securities are skipped, and below, ticks for securities whose header
				// is incomplete are skipped too.
				if(this._quickKeySecurities[sec.FullName] == null)
					continue;
				// In realtime subscription case, we shouldn't send 
				// back the tick reply to client until the cache is complete.
				if(reply is TickReply && !this._rtTransformer.IsHeaderComplete(sec))
					continue;
				// Only request fields are read, so extra fields in the reply are ignored.
				foreach(Talrotro.Api.DataTypes.Field field in this.Request.Fields)
				{
					DataPointsCollection dauDataColl = null;
					dauDataColl = reply.GetValue(sec, field);
					if(dauDataColl != null)
					{
						// Interday points add their dates to the shared date map, except NAHistory
						// or NASec errors and points dated DateTime.MinValue. A date already
						// present is overwritten, so the map holds each date once.
						if(reply is InterdayReply)
						{
							foreach(DataPoint dp in dauDataColl)
							{
								if(dp.IsError && (dp.ReplyError.Code
									== AvailableErrorCode.NAHistory
									|| dp.ReplyError.Code
									== AvailableErrorCode.NASec))
									continue;

								if(dp.Time != DateTime.MinValue)
								{
									this._mapInterdayDates[dp.Time.GetHashCode()]
										= dp.Time;
									// Give dates just second try.
									if(!this._interdayHasValues)
										this._interdayHasValues = true;
								}
							}
						}
						// In BySecurity mode values go into _reply for the completeness check
						// below; in ByField mode they go straight into multicastReply for
						// immediate sending.
						if(this.Request.SubscriptionMode == SubscriptionMode.BySecurity
							|| this.Request.SubscriptionMode == SubscriptionMode.ByField)
						{
							if(field.IsBulkData)
							{
								// A bulk field arrives as one value in the first point and is
								// parsed into a collection. A parse error becomes a parent point
								// with a single child error point, which keeps the bulk shape.
								Object bulkyData = BulkFldsParser.Parse(dauDataColl[0].Value);
								if(bulkyData is ReplyError)
								{
									DataPoint dp = new DataPoint(new ReplyError(
										(ReplyError)bulkyData), null, -1);
									DataPointsCollection parentColl =
										new DataPointsCollection(1);
									DataPointsCollection childColl =
										new DataPointsCollection(1);
									childColl.Add(dp);
									parentColl.Add(new DataPoint(null, null, -1,
										childColl));
									if(this.Request.SubscriptionMode
										== SubscriptionMode.BySecurity)
										this._reply.SetValue(sec, field,
										parentColl);
									else
										multicastReply.SetValue(sec, field,
										parentColl);
								}
								else
								if(this.Request.SubscriptionMode
									== SubscriptionMode.BySecurity)
									this._reply.SetValue(sec, field,
										(DataPointsCollection)bulkyData);
								else
									multicastReply.SetValue(sec, field,
										(DataPointsCollection)bulkyData);
							}
							else
							{
								// Header values are formatted before being stored; other reply
								// types are stored as received.
								if(this.Request.SubscriptionMode
									== SubscriptionMode.BySecurity)
								{
									if(reply is HeaderReply)
									dauDataColl = this._reply.FormatValueOutput(
										field, dauDataColl);
									this._reply.SetValue(sec, field, dauDataColl);
								}
								else
								{
									if(reply is HeaderReply)
										dauDataColl = multicastReply.FormatValueOutput(
											field, dauDataColl);
									multicastReply.SetValue(sec, field, 
									dauDataColl);
								}
								if(reply is IntradayBarsReply)
								{
									int j = 0;
									AspectFieldsDataCollection afdataColl = new 
										AspectFieldsDataCollection();
									foreach(DataPoint dp in dauDataColl)
									{
										AspectFieldItem aspItem;
										if(! dp.IsError)
											aspItem = 
												new AspectFieldItem(
												((IntradayBarsReply)reply)._aspectFields[j++], 
												dp.DataPoints);
										else
										{
											DataPointsCollection dpc = new DataPointsCollection();
											dpc.Add(new DataPoint(dp.ReplyError, null, -1));
											aspItem = 
												new AspectFieldItem(
												((IntradayBarsReply)reply)._aspectFields[j++], 
												dpc);
										}
										afdataColl.Add(aspItem);
									}
								}
							}

							// In ByField mode each requested field of each security is stitched
							// and sent right after merging, and a fresh multicastReply of the same
							// type then replaces it.
							if(this.Request.SubscriptionMode == SubscriptionMode.ByField)
							{
								multicastReply._requestContainer = this;
								this.StitchDataItems(multicastReply);
								this.CallReplyEvents(multicastReply);
								if(reply is InterdayReply)
									multicastReply = new InterdayReply(reply.RequestID,
										numberOfSecurities, numberOfFields, loadFactor);
								else
								if(reply is IntradayRawReply)
									multicastReply = new IntradayRawReply(reply.RequestID,
										 numberOfSecurities, numberOfFields, loadFactor, reply.IsIncomplete);
								else
								if(reply is IntradayBarsReply)
								{
										int fieldCount;
										if (this.Request!=null && this.Request.AspectFields!=null)
										{ // if there's no aspect fields just create an array with 0 elements.
											fieldCount=this.Request.AspectFields.Count;
										}
										else
										{
											fieldCount=0;
										}
										AspectField[] arrayAspectFields=new AspectField[fieldCount];
										if (fieldCount>0)
											this.Request.AspectFields.CopyTo(arrayAspectFields, 0);
									multicastReply = new IntradayBarsReply(reply.RequestID,
										arrayAspectFields, numberOfSecurities, numberOfFields, loadFactor);
								}
								else
								if(reply is StaticReply && this.Request.Monitor == false)
									multicastReply = new StaticReply(reply.RequestID,
										numberOfSecurities, numberOfFields, loadFactor);
								else
								if(reply is HeaderReply && this.Request.Monitor == false)
									multicastReply = new HeaderReply(reply.RequestID,
										numberOfSecurities, numberOfFields, loadFactor);
							}
						}
						else
						{
							// ByRequest and the remaining modes only accumulate into _reply here;
							// the send decision comes after the loop.
							if(field.IsBulkData)
							{
								Object bulkyData = BulkFldsParser.Parse(dauDataColl[0].Value);
								if(bulkyData is ReplyError)
								{
									DataPoint dp = new DataPoint(new ReplyError(
										(ReplyError)bulkyData), null, -1);
									DataPointsCollection parentColl =
										new DataPointsCollection(1);
									DataPointsCollection childColl =
										new DataPointsCollection(1);
									childColl.Add(dp);
									parentColl.Add(new DataPoint(null, null, -1,
										childColl));
									this._reply.SetValue(sec, field,
										parentColl);
								}
								else
									this._reply.SetValue(sec, field,
										(DataPointsCollection)bulkyData);
							}
							else
							{
								// Formatting goes through multicastReply, which for a header reply
								// is the object created just before the delta step.
								if(reply is HeaderReply)
									dauDataColl = multicastReply.FormatValueOutput(
										field, dauDataColl);
								this._reply.SetValue(sec, field, dauDataColl);
								if(reply is IntradayBarsReply)
								{
									int j = 0;
									AspectFieldsDataCollection afdataColl = new 
										AspectFieldsDataCollection();
									foreach(DataPoint dp in dauDataColl)
									{
										AspectFieldItem aspItem;
										if(! dp.IsError)
											aspItem = 
												new AspectFieldItem(
												((IntradayBarsReply)reply)._aspectFields[j++], 
												dp.DataPoints);
										else
										{
											DataPointsCollection dpc = new DataPointsCollection();
											dpc.Add(new DataPoint(dp.ReplyError, null, -1));
											aspItem = 
												new AspectFieldItem(
												((IntradayBarsReply)reply)._aspectFields[j++], 
												dpc);
										}
										afdataColl.Add(aspItem);
									}
								}
							}
						}
					}
					else
					if(reply.InvalidFields[field.FieldReference] != null
						// If there was any invalid field, we don't have to wait
						// for it.
						 || (reply is HeaderReply && !field.IsStatic))
					{
						// When a requested field is absent but the reply lists it as invalid, or
						// it is a non-static field on a header reply, the pair is filled with an
						// error so completeness checks don't wait for it: NAHistory for intraday
						// replies, NANA otherwise.
						DataPoint dp;
						if(reply is IntradayReply)
							 dp = new DataPoint(
								new ReplyError(AvailableErrorCode.NAHistory),
								null, -1);
						else
							 dp = new DataPoint(
								new ReplyError(AvailableErrorCode.NANA),
								null, -1);
						DataPointsCollection dpc = new DataPointsCollection(1);
						dpc.Add(dp);
						// The same collection is stored in _reply, the incoming reply and
						// multicastReply, so all three report the pair as present.
						this._reply.SetValue(sec, field, dpc);
						// Put same values in reply object, just to fool checking
						// routine.
						reply.SetValue(sec, field, dpc);
						if(multicastReply != null)
							multicastReply.SetValue(sec, field, dpc);
					}
				}
			}

			// In BySecurity mode, multicastReply is emptied and reused as the outgoing message for
			// each complete security; that security's field map and existing data items are copied
			// in from _reply.
			if(this.Request.SubscriptionMode == SubscriptionMode.BySecurity)
			{
				// Empty securities fields table.
				multicastReply.SecuritiesFieldsMap.Clear();
				multicastReply.SecuritiesData.Clear();

				// Create a temp. list.  If we attempt to remove while enumerating
				// the hash, we end up with exception.
				ArrayList tmpList = new ArrayList();
				foreach(Talrotro.Api.DataTypes.Security sec in this.Request.Securities)
				{
					// A security is complete once _reply holds a value for every request field.
					if(this.IsSecurityComplete(sec))
					{
						multicastReply.SecuritiesFieldsMap[sec] = 
							this._reply.SecuritiesFieldsMap[sec];
						foreach(SecurityDataItem secDataItem in 
							this._reply.SecuritiesData)
							if(secDataItem.Security.Equals(sec))
								multicastReply._securitiesData.Add(secDataItem);

						tmpList.Add(sec);
					}
					// This check sits inside the loop, so each complete security goes out in its
					// own message, followed by a fresh reply object.
					if(multicastReply.SecurityCount > 0)
					{
						multicastReply._requestContainer = this;
						this.StitchDataItems(multicastReply);
						this.CallReplyEvents(multicastReply);
						if(reply is InterdayReply)
							multicastReply = new InterdayReply(reply.RequestID,
								numberOfSecurities, numberOfFields, loadFactor);
						else
						if(reply is IntradayRawReply)
							multicastReply = new IntradayRawReply(reply.RequestID,
								numberOfSecurities, numberOfFields, loadFactor, reply.IsIncomplete);
						else
						if(reply is IntradayBarsReply)
						{
							int fieldCount;
							// Special care for intraday bars reply.
							// We pass an array of aspect field in membder variable.
							// As we are assigning, we need to make a copy for each multicast reply.
							// Otherwise, we end up passing same array for each multicast reply.
							// To avoid too many array allocations, check request to estimate number of
							// elements we need in new array.
							if (this.Request!=null && this.Request.AspectFields!=null)
							{ // if there's no aspect fields just create an array with 0 elements.
								fieldCount=this.Request.AspectFields.Count;
							}
							else
							{
								fieldCount=0;
							}
							AspectField[] arrayAspectFields=new AspectField[fieldCount];
							if (fieldCount>0)
								this.Request.AspectFields.CopyTo(arrayAspectFields, 0);
							multicastReply=new IntradayBarsReply(reply.RequestID,
								arrayAspectFields, numberOfSecurities, numberOfFields, loadFactor);
						}
						else
						if(reply is StaticReply && this.Request.Monitor == false)
							multicastReply = new StaticReply(reply.RequestID,
								numberOfSecurities, numberOfFields, loadFactor);
						else
						if(reply is HeaderReply && this.Request.Monitor == false)
							multicastReply = new HeaderReply(reply.RequestID,
								numberOfSecurities, numberOfFields, loadFactor);
					}
				}
				// Remove complete securities from original reply
				foreach(Talrotro.Api.DataTypes.Security sec in tmpList)
					this._reply.SecuritiesFieldsMap.Remove(sec);
			}
			else
			if(this.Request.SubscriptionMode == SubscriptionMode.ByRequest)
				if(this.IsReplyComplete())
				{
					// In ByRequest mode nothing is sent until every requested pair has a value;
					// the whole accumulated reply is then stitched and delivered once.
					this._reply._requestContainer = this;
					this.StitchDataItems(this._reply);
					this.CallReplyEvents(this._reply);
				}
		}
		#endregion

		/// <summary>
		/// Orders SecurityCurrencyPair items by ticker, ignoring case; both arguments must be
		/// SecurityCurrencyPair instances or the cast throws.
		/// </summary>
		public class SecurityComparer: IComparer
		{
			int IComparer.Compare(object x, object y)
			{
				Talrotro.Api.DataTypes.Security secX
					= ((SecurityCurrencyPair)x)._security;
				Talrotro.Api.DataTypes.Security secY
					= ((SecurityCurrencyPair)y)._security;
				return new CaseInsensitiveComparer().Compare(secX.Ticker,
					secY.Ticker);
			}
		}

		/// <summary>
		/// Orders Field objects by mnemonic, ignoring case; both arguments must be Field instances.
		/// </summary>
		public class FieldComparer: IComparer
		{
			int IComparer.Compare(object x, object y)
			{
				Talrotro.Api.DataTypes.Field fieldX =
					(Talrotro.Api.DataTypes.Field)x;
				Talrotro.Api.DataTypes.Field fieldY =
					(Talrotro.Api.DataTypes.Field)y;
				return new CaseInsensitiveComparer().Compare(fieldX.Mnemonic,
					fieldY.Mnemonic);
			}
		}

		/// <summary>
		/// Returns the suffix for VWAPResolvedSecurites keys. IsTalrotroVWAP is checked first, and
		/// a non-VWAP field gets null.
		/// </summary>
		private string GetVWAPFieldKey(Talrotro.Api.DataTypes.Field field)
		{
			string key = null;
			if(field.IsTalrotroVWAP)
				key = "TalrotroVWAP";
			else
			if(field.IsMarketDefinedVWAP)
				key = "MarketDefinedVWAP";
			return key;
		}
		// If all the fields are present in that security, we can send it back
		// to the client.
		internal bool IsSecurityComplete(Talrotro.Api.DataTypes.Security security)
		{
			// Reads the field map directly rather than through GetValue. A security with no map,
			// or any request field whose entry is missing or null, is incomplete; for example,
			// request fields A and B with a map holding only A give false.
			HybridDictionary fieldsMap = (HybridDictionary)this._reply.
				SecuritiesFieldsMap[security];
			if(fieldsMap == null)
				return false;
			foreach(Talrotro.Api.DataTypes.Field field in this.Request.Fields)
			{
				Object val = fieldsMap[field];
				if(val == null)
					return false;
			}
			return true;
		}

		// When the request is complete, we can send the reply back to the client.
		public bool IsReplyComplete()
		{
			// True when every security and field pair of the request has a value in _reply; a
			// request with no securities or no fields counts as complete at once.
			foreach(Talrotro.Api.DataTypes.Security sec in this.Request.Securities)
				foreach(Talrotro.Api.DataTypes.Field field in this.Request.Fields)
				{
					Object val = this._reply.GetValue(sec, field);
					if(val == null)
						return false;
				}
			return true;
		}
		// Removes securities that repeat the one directly before them.
		public void NormalizeRequest()
		{
			// Removes a security only when it equals the one directly before it, taking its
			// currency with it; for example, A, A, B, A becomes A, B, A. The request's lists are
			// rewritten in place.
			Security sec = null;
			Security lastSec = null;
			IComparer secComparer = new SecurityComparer();
			IComparer fieldComparer = new FieldComparer();
			ArrayList secCurrencies = new ArrayList();
			// Populate SecurityCurrency class.
			for(int i = 0; i < this.Request.Securities.Count; i++)
			{
				// Currencies pair with securities by index; a security past the end of the
				// currency list gets null.
				SecurityCurrencyPair secc = new SecurityCurrencyPair();
				// Currencies and securities must correspond.
				if(i < this.Request.Currencies.Count)
					secc._currency = this.Request.Currencies[i];
				else
					secc._currency = null;
				secc._security = this.Request.Securities[i];
				secCurrencies.Add(secc);
			}
			int index = 0;
			// index advances only when nothing was removed, so a run such as A, A, A collapses to
			// a single A.
			while(index < secCurrencies.Count)
			{
				sec = ((SecurityCurrencyPair)secCurrencies[index])._security;
				if(lastSec != null)
				if(sec.Equals(lastSec))
				{
					secCurrencies.RemoveAt(index);
					continue;
				}
				else
					index++;
				else
					index++;
				lastSec = sec;
			}
			// The request's lists are cleared and refilled from the surviving pairs in their
			// original order.
			this.Request.Securities.Clear();
			this.Request.Currencies.Clear();
			for(int i = 0; i < secCurrencies.Count; i++)
			{
				this.Request.Securities.Add(
					((SecurityCurrencyPair)secCurrencies[i])._security);
				// Pairs without a currency add nothing to Currencies.
				if(((SecurityCurrencyPair)secCurrencies[i])._currency != null)
					this.Request.Currencies.Add(
						((SecurityCurrencyPair)secCurrencies[i])._currency);
			}
		}
		
		// @DESCRIPTION: This does not calculate prime number to use in the
		// hashtable.  It picks a size from a fixed list of primes
		// to find certain number of items in the hashtable quickly.
		private int GetQuickPrimeNumber(int origNumber)
		{
			// Maps a count to a fixed bucket size at or above it for counts below 2500. For
			// example, 0 or 1 gives 1, 20 gives 29, 25 gives 53, 1000 gives 1009, and any count
			// from 2500 upward gives 4003.
			if(origNumber <= 1)
				return 1;
			if(origNumber <= 3)
				return 3;
			if(origNumber <= 7)
				return 7;
			if(origNumber <= 11)
				return 11;
			if(origNumber <= 13)
				return 13;
			if(origNumber < 25)
				return 29;
			if(origNumber < 50)
				return 53;
			if(origNumber < 100)
				return 101;
			if(origNumber < 250)
				return 251;
			if(origNumber < 500)
				return 503;
			if(origNumber <= 1000)
				return 1009;
			if(origNumber < 2500)
				return 2503;
			return 4003;
		}

		private void SearchAndLogReplyContents(Reply reply)
		{
			// Writes the reply error, then for each request security and field either every point,
			// a marker for parent points, or a no-data marker.
			Logger.WriteLine("Dumping reply object contents:");
			if(reply.ReplyError != null)
			{
				Logger.WriteLine("Reply Error: <" +
					reply.ReplyError.ToString() + ">");
			}
			foreach(Talrotro.Api.DataTypes.Security sec in this.Request.Securities)
			{
				foreach(Talrotro.Api.DataTypes.Field field in this.Request.Fields)
				{
					Logger.WriteLine("Security <" + sec + ">  Field <" + field +
						">");
					DataPointsCollection dpc = reply.GetValue(sec, field);
					if(dpc != null)
					{
						Logger.WriteLine("Data:");
						foreach(DataPoint dp in dpc)
						{
							if(dp.HasChildren)
								Logger.WriteLine("<Datapoint has children>");
							else
								Logger.WriteLine("<" + dp.ToString() +
									">");
						}
					}
					else
						Logger.WriteLine("<No Data.>");
				}
			}
		}

		#region IDisposable methods.
		/// <summary>
		/// Drops references and empties the lookup maps, while the adapter and transformer fields
		/// are kept. Any later call that reaches these maps or the request fails with
		/// NullReferenceException, so the container must not be used after Dispose.
		/// </summary>
		public void Dispose()
		{
			this._Request = null;
			this._reply = null;
			this._rtCache = null;
			this._mapInterdayDates.Clear();
			this._mapInterdayDates = null;
			this._arrInterdayDates.Clear();
			this._arrInterdayDates = null;
			this._mapVWAPResolvedSecurities.Clear();
			this._mapVWAPResolvedSecurities = null;
			this._quickKeySecurities.Clear();
			this._quickKeySecurities = null;
			this._quickKeyFields.Clear();
			this._quickKeyFields = null;
		}
		
		#endregion

		/// <summary>
		///  This private class needs to exist because having securities with same full name 
		///  but having a different currency would collapse the entry if these securities
		///  were not kept in this container.
		///  So instead of normalizing and collapsing the securities, we temporarily create
		///  an internal collection that keeps security and its currency.
		/// </summary>
		private class SecurityCurrencyPair
		{
			/// <summary>
			/// Public fields read directly by NormalizeRequest and SecurityComparer; _currency may
			/// be null when the request had fewer currencies than securities.
			/// </summary>
			public Security _security;
			public Currency _currency;
		}
	}
}
