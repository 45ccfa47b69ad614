/*
 * Stores reply data in a two-level map from security to field to DataPointsCollection, written
 * through SetValue and read through GetValue. A separate SecuritiesDataCollection is what
 * GetSecurityDataItem scans. SetValue and GetValue share a one-entry cache of the last security
 * and its field map, used under a lock on the outer map. While recording is switched on, each
 * SetValue also logs the security and field in a second map. FormatValueOutput turns raw-time
 * error codes found in values into ReplyError data points before they are stored.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	public class MarketReply : Reply, ICloneable, IDisposable
	{
		/// <summary>
		/// Field initializers run first, so here the security map is built with the default
		/// capacity of 1.
		/// </summary>
		internal MarketReply()
		{
			_mapSecurities = new HybridDictionary(_securityCapacity);
			_securitiesData = new SecuritiesDataCollection();
			_recordUpdatedSecuritiesAndFields = false;
			_recordedUpdatedSecurities = new System.Collections.Specialized.HybridDictionary();
			_recordedUpdatedFields = new System.Collections.Specialized.HybridDictionary();
		}

		internal MarketReply(int securityCapacity, int fieldCapacity, float loadFactor)
		{
			// The capacities are stored before the map is built, so the outer map gets
			// securityCapacity and each inner map that SetValue creates gets fieldCapacity.
			_securityCapacity = securityCapacity;
			_fieldCapacity = fieldCapacity;
			_loadFactor = loadFactor;
			_mapSecurities = new HybridDictionary(_securityCapacity);
			_securitiesData = new SecuritiesDataCollection();
			_recordUpdatedSecuritiesAndFields = false;
			_recordedUpdatedSecurities = new System.Collections.Specialized.HybridDictionary();
			_recordedUpdatedFields = new System.Collections.Specialized.HybridDictionary();
		}

		internal MarketReply(long requestID) : base(requestID)
		{
			_mapSecurities = new HybridDictionary(_securityCapacity);
			_securitiesData = new SecuritiesDataCollection();
			_recordUpdatedSecuritiesAndFields = false;
			_recordedUpdatedSecurities = new System.Collections.Specialized.HybridDictionary();
			_recordedUpdatedFields = new System.Collections.Specialized.HybridDictionary();
		}

		internal MarketReply(long requestID, int securityCapacity, int fieldCapacity, float loadFactor)
			: base(requestID)
		{
			_securityCapacity = securityCapacity;
			_fieldCapacity = fieldCapacity;
			_loadFactor = loadFactor;
			_mapSecurities = new HybridDictionary(_securityCapacity);
			_securitiesData = new SecuritiesDataCollection();
			_recordUpdatedSecuritiesAndFields = false;
			_recordedUpdatedSecurities = new System.Collections.Specialized.HybridDictionary();
			_recordedUpdatedFields = new System.Collections.Specialized.HybridDictionary();
		}
		
		internal MarketReply(MarketReply obj) : base(obj)
		{	
			// The security map gets new outer storage, and each security's inner field map is
			// copied from the source.
			_mapSecurities = new HybridDictionary(obj._securityCapacity);
			_mapSecurities.Clear();
			_invalidFields.Clear();
			
			if (obj._mapSecurities.Count > 0)
			{
				foreach (Object security in obj._mapSecurities.Keys)
				{
					HybridDictionary sourceFields = (HybridDictionary)obj._mapSecurities[security];
					HybridDictionary copiedFields = null;
					if (sourceFields != null)
					{
						copiedFields = new HybridDictionary(obj._fieldCapacity);
						foreach (DictionaryEntry entry in sourceFields)
						{
							copiedFields.Add(entry.Key, entry.Value);
						}
					}
					// A security whose source field map is null keeps a null entry here rather
					// than an empty map.
					_mapSecurities.Add(security, copiedFields);
				}
			}

			// The field initializer has already given this object its own Hashtable; the inner
			// Hashtables added to it are the source's own instances.
			if (obj._invalidFields.Count > 0)
			{
				foreach (Object key in obj._invalidFields.Keys)
				{
					_invalidFields.Add(key, (Hashtable)obj._invalidFields[key]);
				}
			}

			_replyError = obj._replyError;
			_securitiesData = obj._securitiesData;
			// The recording flag and maps are assigned rather than rebuilt, so the clone logs into
			// the same HybridDictionary instances as the source. The cache starts empty, so the
			// clone's first GetValue does a full lookup.
			_recordUpdatedSecuritiesAndFields = obj._recordUpdatedSecuritiesAndFields;
			_recordedUpdatedSecurities = obj._recordedUpdatedSecurities;
			_recordedUpdatedFields = obj._recordedUpdatedFields;
		}

		internal System.Collections.Hashtable InvalidFields
		{
			get{return _invalidFields;}
			set{_invalidFields = value;}
		}

		internal System.Collections.Specialized.HybridDictionary SecuritiesFieldsMap
		{
			get {return _mapSecurities;}
			set {_mapSecurities = value;}
		}

		internal int SecurityCount
		{
			get {return _mapSecurities.Count;}
		}

		public SecuritiesDataCollection SecuritiesData
		{
			get { return _securitiesData; }
		}

		/// <summary>
		/// Set-only switch; while it is true, both SetValue overloads log each written security and
		/// field into RecordedUpdatedSecuritiesAndFields.
		/// </summary>
		internal bool RecordUpdatedSecuritiesAndFields
		{
			set {_recordUpdatedSecuritiesAndFields = value;}
		}

		/// <summary>
		/// Maps each recorded security to a HybridDictionary whose keys and values are the fields
		/// written for it.
		/// </summary>
		internal System.Collections.Specialized.HybridDictionary RecordedUpdatedSecuritiesAndFields
		{
			get {return _recordedUpdatedSecurities;}
		}

		internal bool IsEmpty()
		{
			if (_mapSecurities.Count == 0) {
				return true;
			}
			return false;
		}

		internal void SetValue(
			Security security, Field field, DataPointsCollection dataPoints)
		{
			// Recording happens outside the lock on _mapSecurities; writing the same field again
			// overwrites its entry instead of adding a duplicate.
			if (_recordUpdatedSecuritiesAndFields)
			{
				HybridDictionary secMap = 
					(HybridDictionary)_recordedUpdatedSecurities[security];
				if (secMap == null)
				{
					secMap = new HybridDictionary();
					_recordedUpdatedSecurities[security] = secMap;
				}
				secMap[field] = field;
			}
			
			//acquire a lock
			lock(_mapSecurities)
			{
				// optimize so the map isn't continually recreated
				if (!security.Equals(_cachedSecurity))
				{
					// A cache miss reloads _mapField from the outer map; the result is null when
					// the security is new.
					_mapField = (HybridDictionary)_mapSecurities[security];
					_cachedSecurity = security;
				}
				// The new map is stored while _cachedSecurity stays on this security, so the cache
				// points at the live inner map and the next call for the same security skips the
				// outer lookup.
				if (_mapField == null)
				{
					// this is the first time we've encountered this security
					_mapField = new HybridDictionary(_fieldCapacity);
					_mapField[field] = dataPoints;
					_mapSecurities[security] = _mapField;
				}
				else
				{
					//acquire a lock
					lock(_mapField)
					{
						// Indexer assignment replaces any earlier collection for this field, so
						// the last write wins.
						_mapField[field] = dataPoints;
					}
				}
			}
			
		}

		internal void SetValue(Security security, Field field, DataPointsCollection dataPoints, 
			bool formatOutput)
		{
			if (_recordUpdatedSecuritiesAndFields)
			{
				System.Collections.Specialized.HybridDictionary secMap =
					(System.Collections.Specialized.HybridDictionary)_recordedUpdatedSecurities[security];
				if (secMap == null)
				{
					secMap = new HybridDictionary();
					_recordedUpdatedSecurities[security] = secMap;
				}
				secMap[field] = field;
			}

			// Both branches store through the three-argument overload, which logs the security and
			// field again; this has no effect because the entries are set by key, not added.
			if (formatOutput)
			{
				DataPointsCollection formattedValue = 
					FormatValueOutput(field, dataPoints);
				SetValue(security, field, formattedValue);
			}
			else
			{
				SetValue(security, field, dataPoints);
			}
		}

		/// <summary>
		/// Turns a count of seconds into hh:mm:ss text. For example, 3725 gives hours 1, minutes
		/// 125/60 = 2 and seconds 3725 - 120 - 3600 = 5, so "01:02:05". A value that
		/// CheckAndDecodeRTError flags becomes a ReplyError instead.
		/// </summary>
		Object ConvertSessionData(long numSecs)
		{
			// we need to check if this is according with the Raw Time Indicators
			// we check for bit 31
			if (!_tempReplyError.CheckAndDecodeRTError((Object)numSecs))
			{
				long hours       = (int)numSecs/3600;
				long mins        = (int)(numSecs%3600)/60;
				long secs        = (int)numSecs - mins*60 - hours*3600;
				return String.Format("{0:d02}:{1:d02}:{2:d02}",hours, mins, secs);
			}
			else
			{
				// is a Raw Time Indicator we pass the error code to the output
				return (ReplyError)_tempReplyError.Clone();
			}
		}

		/// <summary>
		/// Scratch error reused by every CheckAndDecodeRTError call in this reply; callers receive
		/// clones of it rather than this shared instance.
		/// </summary>
		private ReplyError _tempReplyError = new ReplyError();

		/// <summary>
		/// Always returns a new collection. A null input gives one point that holds a NANA error
		/// with sequence -1. A lone point whose value is not a raw-time error is copied as is.
		/// Otherwise each point is checked in turn, and an empty input yields an empty collection.
		/// </summary>
		internal DataPointsCollection FormatValueOutput(
			Field field, DataPointsCollection dataPoints)
		{
			DataPointsCollection retDataPoints;

			if (dataPoints == null)
			{
				// if there is no data, we return an empty data point.
				retDataPoints = new DataPointsCollection();
				retDataPoints.Add(new DataPoint(new ReplyError(AvailableErrorCode.NANA), null, -1));
				return retDataPoints;
			}
			
			DataPointsCollection tempDataPoints = new DataPointsCollection(dataPoints.Count);
	
			if (dataPoints.Count == 1 && !_tempReplyError.CheckAndDecodeRTError(dataPoints[0].Value))
			{
				tempDataPoints.AddRange(dataPoints);
			}
			else
			{
				foreach (DataPoint idp in dataPoints)
				{
					if (idp.ReplyError != null) 
					{
						// error fields are handled.  These appear on securities and fields
						// where we don't expect to receive data.
						tempDataPoints.Add(idp);
					}
					else if (
						idp.Value != null &&
						_tempReplyError.CheckAndDecodeRTError(idp.Value))
					{
						// The replacement keeps the point's time, but the time-based constructor
						// gives it sequence -1 and a null value, so its Value reads back as the
						// cloned error.
						tempDataPoints.Add(new DataPoint(
							(ReplyError) _tempReplyError.Clone(), 
							null,
							idp.Time));
					}
					else
					{
						tempDataPoints.Add(idp);
					}
				}
			}
			
			return tempDataPoints;
		}

		public override DataPointsCollection GetValue(Security security, Field field)
		{
			// Returns null when the security has no map, and also when a known security lacks the
			// field. A miss clears the cache so it never holds a security whose _mapField is null.
			lock(_mapSecurities)
			{
				// optimize so the map isn't continually recreated
				if (security.Equals(_cachedSecurity))
				{
					return (DataPointsCollection)_mapField[field];
				}
				_mapField = (HybridDictionary)_mapSecurities[security];
				if (_mapField == null)
				{
					_cachedSecurity = null;
					return null;
				}
				_cachedSecurity = security;
				return (DataPointsCollection)_mapField[field];
			}
		}

		/// <summary>
		/// The security must already be present: an unknown security gives a null map, and reading
		/// Count then throws NullReferenceException. This method reads without the lock that
		/// SetValue takes.
		/// </summary>
		internal long GetNumberOfFields(Security security)
		{
			HybridDictionary securityMap = (HybridDictionary)_mapSecurities[security];
			return securityMap.Count;
		}

		/// <summary>
		/// Scans _securitiesData linearly and returns the first item whose security is equal, or
		/// null if none matches; matching uses the security alone.
		/// </summary>
		public override SecurityDataItem GetSecurityDataItem(Security security, Field field)
		{
			foreach (SecurityDataItem item in _securitiesData)
			{
				if (item.Security.Equals(security))
				{
					return item;
				}
			}
			return null;
		}

		public override SecuritiesDataCollection GetSecurityDataItems()
		{
			return SecuritiesData;
		}

		public override string ToString()
		{
			// right now we return null
			return null;
		}

		/// <summary>
		/// Goes through the copy constructor, so the per-security field maps are new but the data
		/// point collections inside them are the same objects.
		/// </summary>
		public override Object Clone()
		{
			return(new MarketReply(this));
		}

		public void Dispose()
		{
			// After Dispose the maps are null, so a second Dispose or any later SetValue or
			// GetValue call throws.
			_mapSecurities.Clear();
			_mapSecurities = null;
			
			_invalidFields.Clear();
			_invalidFields = null;

			if (_mapField != null)
			{
				// Clears the cached field map, which is also the live entry for _cachedSecurity.
				_mapField.Clear();
			}
			_mapField = null;
		}

		private Hashtable _invalidFields = new Hashtable();
		/// <summary>
		/// These defaults apply in the parameterless and requestID constructors; _fieldCapacity
		/// sizes each inner field map that SetValue creates.
		/// </summary>
		private int _fieldCapacity = 1;
		private int _securityCapacity = 1;
		private float _loadFactor = 1.0F;
		private System.Collections.Specialized.HybridDictionary _mapSecurities;
		/// <summary>
		/// _mapField and _cachedSecurity form the one-entry cache: _mapField is the inner map of
		/// _cachedSecurity, and SetValue and GetValue change them only under the lock on
		/// _mapSecurities.
		/// </summary>
		private System.Collections.Specialized.HybridDictionary _mapField;
		private Security _cachedSecurity;

		internal SecuritiesDataCollection _securitiesData;
		private bool _recordUpdatedSecuritiesAndFields;
		private System.Collections.Specialized.HybridDictionary _recordedUpdatedSecurities;
		private System.Collections.Specialized.HybridDictionary _recordedUpdatedFields;
	}
} // namespace Talrotro.Api
