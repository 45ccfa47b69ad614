using System;
using System.Collections;
using System.Collections.Specialized;
using Talrotro.Api.DataTypes;
using Talrotro.Api.Replies.Server;
using Talrotro.Api.Requests.Server;
using Talrotro.Api.Diagnostics;

namespace Talrotro.Api.Replies.RulesEngine
{
	internal partial class RTTransformer : IDisposable
	{
		/// <summary>
		/// creates a header reply holding the error data points for the requested fields of a security
		/// </summary>
		public HeaderReply TransformData(long correlationID, int errorCode, Security security, ServerRequest serverRequest)
		{
			ReplyError			error;
			HeaderReply			header;
			SecurityExtras		extra;

			error 		= null;
			header 		= new HeaderReply(correlationID);
			// The security may have no extras entry, and each use below checks for null.
			extra 		= (SecurityExtras)_mapSecurityExtras[security];

			switch(errorCode)
			{
				case -3001:
					error = new ReplyError(AvailableErrorCode.NACoreLimit);
					// Flag the security so later requests can tell its subscription failed at the
					// core limit.
					if (extra != null) extra._subscriptionError	= true; //set the subscription error for the Security entry
					break;
				case -3002:
					error = new ReplyError(AvailableErrorCode.NAMDLimit);
					break;
				case -3004:
					error = new ReplyError(AvailableErrorCode.NADerivedLimit);
					break;
				case -3008:
					error = new ReplyError(AvailableErrorCode.NAConditionCodeLimit);
					break;
				case -1:
					error = new ReplyError(AvailableErrorCode.NARlTim);
					// A -1 error resets both header flags, so the header counts as neither
					// complete nor waiting.
					if (extra != null)
					{
						extra._headerComplete	= false;
						extra._headerWaiting	= false;
					}
					break;
				case -2199:
					error = new ReplyError(AvailableErrorCode.NATim);
					break;
				default:
					// Unlisted codes pass through unchanged as the error code.
					error = new ReplyError(errorCode);
					break;
			}

			///the problem is that send subscription must be fulfilled for all date fields that results in current data failures
			foreach(Field field in serverRequest.Request.Fields)
			{
				DataPoint			point;
				DataPointsCollection	collection;

				// Each field gets its own one-point collection, so no two fields share a DataPoint
				// instance.
				point		= new DataPoint(error, null, -1);
				collection	= new DataPointsCollection();
				collection.Add(point);

				//MD, G and CC fields that are most important assume to be available; the NA flag will not be set
				switch(errorCode)
				{
					case -3001:
						// A -3001 core limit skips market depth and Greek fields, so each limit
						// code marks only the fields of its own kind and every other code marks
						// them all.
						if (!field.IsMarketDepth && !field.IsGreek) header.SetValue(security, field, collection);
						break;
					case -3002:
						if (field.IsMarketDepth) header.SetValue(security, field, collection);
						break;
					case -3004:
						if (field.IsGreek) header.SetValue(security, field, collection);
						break;
					case -3008:
						if (field.IsConditionCode) header.SetValue(security, field, collection);
						break;
					default:
						header.SetValue(security, field, collection);
						break;
				}
			}

			///but for an exception we want to overwrite all present data in the system (when a subscription is canceled)
			lock(_securityCache)
			{
				HybridDictionary map;

				map = (HybridDictionary)_securityCache.SecuritiesFieldsMap[security];
				// If the security has no cached field map, the cache is skipped and only the reply
				// is returned.
				if (map != null)
				{
					lock(map)
					{
						IDictionaryEnumerator	enumerator;
						ArrayList				fields;

						// Snapshot the keys into a list before any SetValue call, so that writing
						// to the cache can never change the map while it is being enumerated.
						enumerator	= map.GetEnumerator();
						fields		= new ArrayList();

						//analyze all available fields for the security
						while(enumerator.MoveNext())
						{
							Field		field;

							field	= (Field)enumerator.Key;
							// Only references below 9000 are overwritten; fields at 9000 or above
							// keep their cached values.
							if (field.FieldReference < 9000) fields.Add(field);
						}

						foreach(Field field in fields)
						{
							DataPoint			point;
							DataPointsCollection	collection;

							point		= new DataPoint(error, null, -1);
							collection	= new DataPointsCollection();
							collection.Add(point);

							//MD, G and CC fields that are most important assume to be available; the NA flag will not be set
							switch(errorCode)
							{
								case -3001:
									if (!field.IsMarketDepth && !field.IsGreek) _securityCache.SetValue(security, field, collection);
									break;
								case -3002:
									if (field.IsMarketDepth) _securityCache.SetValue(security, field, collection);
									break;
								case -3004:
									if (field.IsGreek) _securityCache.SetValue(security, field, collection);
									break;
								case -3008:
									if (field.IsConditionCode) _securityCache.SetValue(security, field, collection);
									break;
								default:
									// A -2199 error still marks fields in the reply, but it leaves
									// the cached values untouched.
									if (errorCode != -2199) _securityCache.SetValue(security, field, collection);
									break;
							}
						}

						return header;
					}
				}
				else
				{
					return header;
				}
			}
		}
	}
}
