/*
 * Turns a delimited bulk-field string into a two-level DataPointsCollection. The string gives, in
 * order, a dimension count, that many sizes, and then alternating type and value tokens. The
 * helpers return either their result or a ReplyError, and Parse hands that error back as its
 * result instead of throwing. Any slot that no value reaches keeps a BLK_VAL_MISSING error.
 */
using System;
using System.Collections;
using System.Text;

using Talrotro.PriroRa.Util;

namespace Talrotro.Api.Replies.RulesEngine.Bulk
{
	/// <summary>
	/// Summary description for BulkFldsParser.
	/// </summary>
	internal sealed class BulkFldsParser
	{
		private enum eSTATES
		{
			DIMS_NO,
			ELEMS_NO,
			ELEM_TYPE,
			ELEM
		}

		private enum eAVAILABLE_BF_TYPES
		{
			CHAR				            = 1,
			INT_OR_REAL		                = 2,
			PRICE			                = 3,
			SECURITY_DESC		            = 4,
			DATE			                = 5,
			TIME			                = 6,
			DATE_OR_TIME	                = 7,
			BLK_FORMAT		                = 8,
			MONTH_YEAR		                = 9,
			BOOLEAN			                = 10,
			ISO_CURRENCY_CODE	            = 11,
			INT						        = 12,
			REAL					        = 13,
			LONG_CHAR				        = 14,
			UNKNOWN					        = 15
		}

		public BulkFldsParser()
		{
		}

		/// <summary>
		/// A ReplyError input is returned unchanged. Any other input must be a string, or the cast
		/// below throws.
		/// </summary>
		public static object Parse(object objFld)
		{
			if (objFld is ReplyError)
				return objFld;

			string str = (string)objFld;

			#region Basic str has no information or is incorrect
			if (str == null || str.Length <= 0)
				return new ReplyError(AvailableErrorCode.NANA);

			// The delimiter is the string's first character, taken through ASCII encoding. For an
			// ASCII first character, tokens[0] is the empty text before it and tokens[1] holds the
			// dimension count.
			byte[] chDelim = Encoding.ASCII.GetBytes(str);
			char[] delim = new Char[1];
			delim.SetValue(chDelim[0], 0);
			string[] tokens = str.Split(delim);

			object TmpValue = GetDims(tokens, str);
			// GetDims returns an int only when tokens[1] converts. A ReplyError, or the raw string
			// returned on a failed conversion, both end here as NANA.
			if (TmpValue.GetType() != typeof(int))
				return new ReplyError(AvailableErrorCode.NANA);

			if ((int)TmpValue < 1)
				return new ReplyError(AvailableErrorCode.INV_NMB_DIMS);

			TmpValue = GetDimSizes((int)TmpValue, tokens);
			if (TmpValue.GetType() == typeof(ReplyError))
				return TmpValue;

			// The first size sets the number of outer entries, and the sum of the remaining sizes
			// sets each entry's child count. For example, sizes [2,3] give 2 entries of 3 children
			// each, and sizes [4] give 4 entries of 1 child each, because GetMaxDimIdx turns an
			// empty sum into 1.
			int nMaxColDimSz = ((int[])TmpValue)[0];
			int nMaxRowDimSz = GetMaxDimIdx((int[])TmpValue);
			if (nMaxColDimSz <= 0) return new ReplyError(AvailableErrorCode.NANA);
			#endregion

			ArrayList arr = new ArrayList();
			for (int i = 0; i < nMaxRowDimSz; i++)
			{
				object[] vals = new object[nMaxColDimSz];
				for(int nLc = 0; nLc < nMaxColDimSz; nLc++)
					vals[nLc] = new DataPoint(new ReplyError(AvailableErrorCode.BLK_VAL_MISSING), null, -1);
				arr.Add(vals);
			}

			int nRow = 0;
			int nCol = 0;
			bool bFlip = false;
			BulkFldsParser.eAVAILABLE_BF_TYPES dataType = BulkFldsParser.eAVAILABLE_BF_TYPES.UNKNOWN;

			// Data begins after the empty token, the count and the sizes, and the last token is
			// never read. For a string starting ";2;2;3;", i starts at 4.
			for (int i = 2 + ((int[])TmpValue).Length; i < tokens.Length - 1; i++)
			{
				if (bFlip)
				{
					// Values fill the grid column by column: nRow climbs to the row count, then
					// resets to 0 as nCol advances. A value that arrives after every slot is full
					// logs a warning and ends parsing.
					if (nCol >= nMaxColDimSz)
					{
						Logger.WriteLineIf (System.Diagnostics.TraceLevel.Warning, "Bulk field data longer than max dimensions indicated.");
						break;
					}
					((object[])arr[nRow++])[nCol] = new DataPoint (null, GetFld (tokens[i], dataType), -1);
					if (nRow == nMaxRowDimSz)
					{
						nRow = 0;
						nCol++;
					}
					bFlip = false;
				}
				else
				{
					// Each type code is read by GetDataType. The token that follows it is stored
					// through GetFld as its own string.
					dataType = BulkFldsParser.GetDataType (tokens[i]);
					bFlip = true;
				}
			}

			DataPointsCollection retval = new DataPointsCollection();
			for(int tmpC = 0; tmpC < nMaxColDimSz; tmpC++)
			{
				DataPointsCollection tmpColl = new DataPointsCollection();
				for(int tmpR = 0; tmpR < nMaxRowDimSz; tmpR++)
				{
					DataPoint tmpData = (DataPoint)((object[])arr[tmpR])[tmpC];
					tmpColl.Add(tmpData);
				}
				retval.Add(new DataPoint (null, null, DateTime.MinValue, tmpColl));
			}

			return retval;
		}

		private static int GetMaxDimIdx(int[] arr)
		{
			int tmpRetVal = 0;
			for(int i = 1; i < arr.Length; i++)
				tmpRetVal += arr[i];
	
			if (tmpRetVal != 0)
				return tmpRetVal;
			else
				return 1;
		}

		private static object GetDims( string[] tokens, string initstr )
		{
			if (tokens == null || tokens.Length == 0)
				return new ReplyError(AvailableErrorCode.INV_BUF_SUPPLIED);

			if (tokens.Length < 2)
				return new ReplyError(AvailableErrorCode.DIMS_NO_UNABLE_CONV);

			try
			{
				return Convert.ToInt32(tokens[1]);
			}
			catch(Exception)
			{
				return initstr;
			}
		}

		private static eAVAILABLE_BF_TYPES GetDataType( string tkn )
		{
			if (tkn == null || tkn.Length <= 0)
				return BulkFldsParser.eAVAILABLE_BF_TYPES.UNKNOWN;

			try
			{
				return (BulkFldsParser.eAVAILABLE_BF_TYPES)Convert.ToInt32( tkn );
			}
			catch(Exception)
			{
				return BulkFldsParser.eAVAILABLE_BF_TYPES.UNKNOWN;
			}
		}

		private static object GetFld( string tkn, BulkFldsParser.eAVAILABLE_BF_TYPES dt )
		{
			object obj = tkn;
			return obj;
		}

		private static object GetDimSizes(int dims, string[] tokens)
		{
			if (dims <= 0)
				return new ReplyError(AvailableErrorCode.INV_NMB_DIMS);

			if (tokens == null || tokens.Length == 0)
				return new ReplyError(AvailableErrorCode.INV_BUF_SUPPLIED);

			if (tokens.Length < 3)
				return new ReplyError(AvailableErrorCode.ELEMS_NO_UNABLE_CONV);

			try
			{
				int[] retVal = new int[dims];
				for(int i = 0; i < dims; i++)
					retVal[i] = Convert.ToInt32(tokens[i + 2]);

				return retVal;
			}
			catch(Exception)
			{
				return new ReplyError(AvailableErrorCode.ELEMS_NO_UNABLE_CONV);
			}
		}
	}
}
