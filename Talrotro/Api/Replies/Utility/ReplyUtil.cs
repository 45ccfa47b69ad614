/*
 * Puts the data of a market reply in reverse order. ReverseOrderOfArray walks every security's
 * field map and calls Reverse on each field's points: for bars replies on the inner DataPoints of
 * each point via ReverseAspectValues, otherwise on the field's collection itself.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using Talrotro.Api.DataTypes;
using Talrotro.Api.Replies.Server;

namespace Talrotro.Api.Replies.Utility
{
    internal class ReplyUtil
    {
        #region Private Constructors ...

        /// <summary>
        /// Private, so the class is used only through its static methods.
        /// </summary>
        private ReplyUtil()
        { }
        #endregion
        /// <summary>
        /// Reverses the order of the values in the reply
        /// </summary>
        /// <param name="serverReply">Server reply</param>
        public static void ReverseOrderOfArray(MarketReply serverReply)
        {
            if (serverReply == null) throw new ArgumentNullException();
            IDictionaryEnumerator securityEnumerator = serverReply.SecuritiesFieldsMap.GetEnumerator();

            while (securityEnumerator.MoveNext())
            {
                // Each security's value must be a HybridDictionary and each field's value a
                // DataPointsCollection, or the casts throw InvalidCastException.
                IDictionaryEnumerator fields = ((HybridDictionary)securityEnumerator.Value).GetEnumerator();
                while (fields.MoveNext())
                {
                    if (serverReply is IntradayBarsReply)
                    {
                        ReverseAspectValues((DataPointsCollection)((DictionaryEntry)fields.Current).Value);
                    }
                    else //time series
                    {
                        ((DataPointsCollection)((DictionaryEntry)fields.Current).Value).Reverse();
                    }
                }
            }

        }


        private static void ReverseAspectValues(DataPointsCollection dpColl)
        {
            if (dpColl == null) throw new ArgumentNullException();
            foreach (DataPoint dp in dpColl)
            {
                // Each point's own values are reversed, while the order of the points in the
                // collection stays as it is.
                dp.DataPoints.Reverse();
            }

        }

    }
}
