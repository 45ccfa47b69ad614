/*
 * Builds an InterdayReply from a history reply message, keyed by security and field, and matches
 * the reply's securities and fields to the request's lists by index. A nonzero packet-level code
 * makes every requested security and field pair get one error point, and no data is read.
 * Per-security FAIL or NASec codes do the same for just that security. Otherwise each point
 * becomes a string value, a double value or an NANA error, and each security's distinct dates are
 * gathered into a series stored under the history-date field. A security whose points are all NA,
 * or which has no dates, gets NAHistory for its date series and for every field, and the whole
 * reply is reversed for reverse-chronological requests.
 */
using System;
using System.Collections;

using Talrotro.Api.DataTypes;
using Talrotro.Api.Replies.Server;
using Talrotro.PriroRa.DataServices;
using Talrotro.Api.Replies.Utility;
using Talrotro.Api.Requests.Server;
using Talrotro.Api.DataTypes.MetaData;
using Talrotro.PriroRa.Util;

namespace Talrotro.Api.Replies.RulesEngine
{
    /// <summary>
    /// Transforms history reply messages into interday replies.
    /// </summary>
    internal class InterdayTransformer
    {
        /// <summary>
        /// Used only to look up the history-date field that each security's date series is stored
        /// under.
        /// </summary>
        private FieldTable         _fieldTable;
        /// <summary>
        /// Starts at ReplyProcessor._InvalidTzaValue and changes only through TimezoneSecFromNY;
        /// TransformData never reads it.
        /// </summary>
        private int                _tza = ReplyProcessor._InvalidTzaValue;
        private object             _TzaLock = new object();
        /// <summary>
        /// One instance is kept for the transformer's lifetime and is used only to test double
        /// values with CheckAndDecodeRTError.
        /// </summary>
        private ReplyError         _replyError = new ReplyError();
        /// <summary>
        /// Being private, it stops the transformer from being built without a field table.
        /// </summary>
        private InterdayTransformer() { }	

        public InterdayTransformer(FieldTable fieldTable)
        {
            _fieldTable = fieldTable;
        }

        public InterdayReply TransformData( HistoryReplyMessage histReply, ServerRequest serverRequest )
        {
            // The reply carries the history message's correlation ID, so it can be matched to the
            // request that caused it.
            InterdayReply interdayReply = new InterdayReply(histReply.CorrelationID);

            HistoryField histField;
            Security requestSecurity = null;
            Field requestField = null;
            DataPointsCollection dataPointsCollection;
            Hashtable dates = new Hashtable();
            Hashtable shadow = new Hashtable();

            //
            // Check for FATAL error first
            //
            if ( histReply.PacketMisc != 0 )
            {
                // PacketMisc is copied as the error code into one point for each pair of the
                // request's securities and fields, whatever the reply holds.
                foreach ( Security security in serverRequest.Request.Securities )
                {
                    foreach ( Field field in serverRequest.Request.Fields )
                    {
                        DataPointsCollection dpc = new DataPointsCollection();
                        // Rebuilding the DateTime from its parts drops the milliseconds, so
                        // 10:15:30.742 becomes 10:15:30; the same stamp is built this way for
                        // every fallback point below.
                        dpc.Add( new DataPoint( new ReplyError( histReply.PacketMisc ), null, new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second ) ) );
                        interdayReply.SetValue( security, field, dpc );
                    }
                }

                return interdayReply;
            }



            // Reply security i is assumed to be request security i, so the reply must not hold
            // more securities than the request.
            for( int securityIndex = 0; securityIndex < histReply.SecuritiesCount; securityIndex++ )
            {
                requestSecurity = serverRequest.Request.Securities[securityIndex];

                // A null or empty error array means no security-level errors, and the security is
                // read normally.
                if( ( histReply.SecurityErrors != null && histReply.SecurityErrors.Length != 0 ) )
                {
                    if( ( histReply.SecurityErrors[securityIndex] == (int)AvailableErrorCode.FAIL ) ||
                        ( histReply.SecurityErrors[securityIndex] == (int)AvailableErrorCode.NASec ) )
                    {
                        // One collection is built and then passed to SetValue for every requested
                        // field, so all fields of this security get the same collection object.
                        DataPointsCollection fieldData = new DataPointsCollection();

                        if( histReply.SecurityErrors[securityIndex] == (int)AvailableErrorCode.NASec )
                        {
                            fieldData.Add(
                                new DataPoint(
                                    new ReplyError( AvailableErrorCode.NASec ),
                                    null	   ,
                                    new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second )
                                )
                            );
                        }
                        else
                        {
                            fieldData.Add(
                                new DataPoint(
                                    new ReplyError( AvailableErrorCode.NAHistory ),
                                    null	   ,
                                    new DateTime(
                                        DateTime.Now.Year,
                                        DateTime.Now.Month,
                                        DateTime.Now.Day,
                                        DateTime.Now.Hour,
                                        DateTime.Now.Minute,
                                        DateTime.Now.Second
                                    )
                                )
                            );
                        }

                        // This loop runs over the request's fields, not the reply's FieldsCount,
                        // because no field data is read here.
                        for( int fieldIndex = 0; fieldIndex < serverRequest.Request.Fields.Count; fieldIndex++ )
                        {
                            requestField = serverRequest.Request.Fields[fieldIndex];
                            interdayReply.SetValue( requestSecurity, requestField, fieldData );
                        }

                        continue;
                    }
                }

                dataPointsCollection = new DataPointsCollection();
                dates.Clear();

                requestSecurity = serverRequest.Request.Securities[securityIndex];

                // zone counts numeric points decoded as NA, and totalPoints counts every point;
                // they are compared after all fields to see whether the security has any usable
                // value.
                int zone = 0;

                int totalPoints = 0;

                for( int fieldIndex = 0; fieldIndex < histReply.FieldsCount; fieldIndex++ )
                {
                    DataPointsCollection fieldData = new DataPointsCollection();

                    // As with securities, reply field j is taken to be request field j.
                    requestField = serverRequest.Request.Fields[fieldIndex];

                    for( int pointIndex = 0; pointIndex < histReply.PointsPerSecurityField[securityIndex,fieldIndex]; pointIndex++ )
                    {
                        totalPoints += 1;

                        histField = histReply.HistoryFields[securityIndex,fieldIndex][pointIndex];

                        if( histField.IsString )
                        {
                            fieldData.Add(
                                new DataPoint(
                                    null,
                                    histField.StringValue,
                                    histField.Date
                                )
                            );
                        }
                        else
                        {
                            // A double that CheckAndDecodeRTError accepts is stored as an NANA
                            // error at its date, not as a number, and adds one to zone.
                            if( _replyError.CheckAndDecodeRTError( histField.DoubleValue ) )
                            {
                                // Check for NA value and indicate on the reply
                                fieldData.Add(
                                    new DataPoint(
                                        new ReplyError( AvailableErrorCode.NANA ),
                                        null	   ,
                                        histField.Date
                                    )
                                );
                                zone += 1;
                            }
                            else
                            {
                                fieldData.Add(
                                    new DataPoint(
                                        null	,
                                        histField.DoubleValue,
                                        histField.Date
                                    )
                                );
                            }
                        }

                        //
                        // Build Historical Date Array
                        //
                        if( dates[histField.Date] == null )
                        {
                            // The dates table is created once per call and is reset per
                            // security. A date is added to a security's date series only if no
                            // earlier point of this security used it.
                            dates[histField.Date] = histField.Date;

                            // Each date entry uses the date as both its value and its time, in the
                            // order first met across the security's fields.
                            dataPointsCollection.Add(
                                new DataPoint(
                                    null,
                                    histField.Date,
                                    histField.Date
                                )
                            );
                        }

                        //
                        // Check For Duplicate Dates
                        //
                        try
                        {
                            // Hashtable.Add throws when the key is already present, so a date
                            // repeated within the current field lands in the catch. The point has
                            // already been added to fieldData, so it stays in the reply.
                            shadow.Add( histField.Date, histField.Date );
                        }
                        catch( Exception )
                        {
                            // The duplicate is only logged when the logger level is Error or
                            // higher; nothing else changes.
                            if( Logger.Level >= System.Diagnostics.TraceLevel.Error )
                            {
                                Logger.WriteLine(
                                    "Duplicate Date Error <" +
                                    histField.Date.ToString() +
                                    "> for interday request's field <" +
                                    requestField +
                                    "> security <" +
                                    requestSecurity +
                                    ">."
                                );
                            }
                        }

                    }

                    // shadow is emptied after each field, so duplicates are found only within one
                    // field, while dates spans all fields of the security.
                    shadow.Clear();

                    // A field with zero points from the reply gets a single NAHistory point
                    // instead of an empty collection.
                    if( fieldData.Count > 0 )
                    {
                        interdayReply.SetValue( requestSecurity, requestField, fieldData );
                    }
                    else
                    {
                        ReplyError e1 = new ReplyError( AvailableErrorCode.NAHistory );

                        if( dataPointsCollection.Count > 0 )
                        {
                            // The point is stamped with the first date found so far for this
                            // security, which comes only from earlier fields; if this is the first
                            // field, no date exists yet and the current time is used.
                            DateTime t1 = dataPointsCollection[0].Time;
                            fieldData.Add(
                                new DataPoint(
                                    e1,
                                    null	   ,
                                    new DateTime( t1.Year, t1.Month, t1.Day, t1.Hour, t1.Minute, t1.Second )
                                )
                            );
                        }
                        else
                        {
                            fieldData.Add(
                                new DataPoint(
                                    e1,
                                    null	   ,
                                    new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second )
                                )
                            );
                        }

                        interdayReply.SetValue( requestSecurity, requestField, fieldData );
                    }
                }

                //
                // Set Historical Date Array
                //
                if( ( dataPointsCollection.Count > 0 ) && ( zone != totalPoints ) )
                {
                    // The date series is stored for the security under the history-date field from
                    // the field table.
                    interdayReply.SetValue( requestSecurity, _fieldTable[(int) Api.Tags.DataTypes.Defines.FIELDS.FID_HISTDATE], dataPointsCollection );
                }
                else
                {
                    ReplyError e1 = new ReplyError( AvailableErrorCode.NAHistory );

                    // Any dates already collected are dropped, so the date series holds only the
                    // NAHistory point.
                    dataPointsCollection.Clear();

                    dataPointsCollection.Add(
                        new DataPoint(
                            e1,
                            null	   ,
                            new DateTime(
                            DateTime.Now.Year,
                            DateTime.Now.Month,
                            DateTime.Now.Day,
                            DateTime.Now.Hour,
                            DateTime.Now.Minute,
                            DateTime.Now.Second
                            )
                        )
                    );

                    interdayReply.SetValue( requestSecurity, _fieldTable[(int) Api.Tags.DataTypes.Defines.FIELDS.FID_HISTDATE], dataPointsCollection );

                    // SetValue is called again for every requested field with a fresh NAHistory
                    // point stamped with the current time, after the per-field values set above.
                    foreach ( Field reqField in serverRequest.Request.Fields )
                    {
                        DataPointsCollection fieldData = new DataPointsCollection();

                        fieldData.Add(
                            new DataPoint(
                                e1,
                                null	   ,
                                new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second )
                            )
                        );

                        interdayReply.SetValue( requestSecurity, reqField, fieldData );
                    }
                }
            }

            //
            // If reverseChronological then reverse the order of the data array
            //
            if( serverRequest.Request.ReverseChronological )
            {
                // The reversal runs once on the whole reply, after every security, so fallback
                // error points are passed through it as well.
                ReplyUtil.ReverseOrderOfArray( interdayReply );
            }

            // Clear the hashtable to help the GC
            dates.Clear();dates = null;

            return interdayReply;
        }

        /// <summary>
        /// The lock makes reads and writes of the offset from different threads go through one
        /// guard.
        /// </summary>
        public int TimezoneSecFromNY 
        {
            get 
            {
                lock(_TzaLock)
                {
                    return _tza; 
                }
            }
            set 
            { 
                lock(_TzaLock)
                {
                    _tza = value; 
                }
            }
        }
    }
}
