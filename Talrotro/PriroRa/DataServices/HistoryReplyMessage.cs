/*
 * Parses a history reply into a grid of time series, one per security and field. The body has a
 * 16-byte header (total points, compression type, security count, field count), then a
 * string-field bit mask, one error code per security and a point count per security and field.
 * After that come 16-byte points, which may be compressed. For compression type 1 the points are
 * decompressed into a memory stream, and a second reader over it replaces the original for the
 * point loop.
 */
using System;
using System.IO;
using System.Text;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.BBCommProtocol.Exceptions;

using System.Diagnostics;

namespace Talrotro.PriroRa.DataServices
{
    [ServiceCode(95)]
    internal sealed class HistoryReplyMessage : ServerResponse
    {
        /// <summary>
        /// Bit j of the reply mask marks field j as holding 8 bytes of text instead of a double, so
        /// only ten fields can be described; the dimension check enforces that limit.
        /// </summary>
        private int[] _stringFieldMask = new int[] { 0x1, 0x2, 0x4, 0x8, 0x10, 0x20, 0x40, 0x80, 0x100, 0x200 };

        private int[]			_errors;
        private int 			_numOfPointsTotal;
        private int				_compressionType = 0;
		private int 			_cntSecurities;
        private int 			_cntFields;

        /// <summary>
        /// Entry [i, j] gives the length of _historyFields[i, j], the series for security i and
        /// field j.
        /// </summary>
        private int[,]			_pointsPerSecurityField;
        private HistoryField[,][] _historyFields;

        public HistoryReplyMessage() : base()
        {
            // These empty arrays let a headers-only reply, which returns before they are replaced,
            // still expose non-null grids.
            _historyFields = new HistoryField[0, 0][] { };
            _pointsPerSecurityField = new Int32[0, 0] { };
            _errors = new Int32[0] { };
        }

        protected override void DeserializeMessageBody(HostOrderReader readerBase, int bodyLen)
        {
            long bodyBeginPosition = readerBase.BaseStream.Position;
            _numOfPointsTotal = readerBase.ReadInt32();
            _compressionType = readerBase.ReadInt32();
            _cntSecurities = readerBase.ReadInt32();
            _cntFields = readerBase.ReadInt32();

            //Nothing left, this could be the only case when we get headers only.
            if (bodyLen == 16)
                return;

            if (_cntSecurities < 0 || _cntFields < 0 || _cntFields > _stringFieldMask.Length)
                throw new ProtocolException(string.Format("HistoryReplyMessage has invalid dimensions: {0} securities, {1} fields", _cntSecurities, _cntFields));
            // Covers the mask, one error int per security and one point count per security and
            // field. For example, 2 securities and 3 fields need 20 + 4*2*4 = 52 bytes.
            if (20L + 4L * _cntSecurities * (1L + _cntFields) > bodyLen)
                throw new ProtocolException(string.Format("HistoryReplyMessage body length {0} too short for {1} securities and {2} fields", bodyLen, _cntSecurities, _cntFields));

            int mask = readerBase.ReadInt32();
            _errors = new int[_cntSecurities];
            for (int i = 0; i < _cntSecurities; ++i)
                _errors[i] = readerBase.ReadInt32();

            _pointsPerSecurityField = new int[_cntSecurities, _cntFields];
            _historyFields = new HistoryField[_cntSecurities, _cntFields][];
            for (int i = 0; i < _pointsPerSecurityField.GetLength(0); i++)
                for (int j = 0; j < _pointsPerSecurityField.GetLength(1); j++)
                    _pointsPerSecurityField[i, j] = readerBase.ReadInt32();

            // The start position is reused to hold the number of bytes read so far, so the rest of
            // the body divided by 16 gives how many whole points the raw body can hold.
            bodyBeginPosition = readerBase.BaseStream.Position - bodyBeginPosition;
            HostOrderReader reader = readerBase;
            long availablePoints = (bodyLen - bodyBeginPosition) / 16;

			//Be sure and set our time series with zero entries in case we get
			//no field values back from the server.
			if ( _numOfPointsTotal == 0 )
			{
                for (int i = 0; i < _cntSecurities; i++)
					for (int j = 0; j < _cntFields; j++)
                        _historyFields[i, j] = new HistoryField[0];
			}
			
			// Only type 1 is decompressed. For type 0 with points, the method logs and returns
			// after the grids are allocated but before any series is filled. Other types read
			// their points straight from the body.
			if ( _compressionType == 0 && _numOfPointsTotal != 0 )
			{
                Logger.WriteLineIf(TraceLevel.Error, "Received unsupported compression type from server for history response (Type: {0})", _compressionType);
				return;
			}
			else if ( _compressionType == 1 )
			{
				/*
				 * decompress the data
				 */

                if (_numOfPointsTotal < 0 || _numOfPointsTotal > int.MaxValue / 16)
                    throw new ProtocolException(string.Format("HistoryReplyMessage has invalid total point count {0}", _numOfPointsTotal));

                // The int.MaxValue / 16 cap keeps this buffer size from overflowing. The
                // decompressed length then clamps the total: if 10 points are announced but 96
                // bytes come out, the total becomes 6.
                CDEHelper cdeHelper = new CDEHelper(_numOfPointsTotal * 16);
                MemoryStream cdeDataStream = cdeHelper.GetDecompressedStream(reader.BaseStream, bodyLen - (int)bodyBeginPosition);

                int expectedPoints = (int)cdeDataStream.Length / 16;
                _numOfPointsTotal = ( _numOfPointsTotal > expectedPoints ) ? expectedPoints : _numOfPointsTotal;
                reader = new HostOrderReader(cdeDataStream);
                availablePoints = (cdeDataStream.Length - cdeDataStream.Position) / 16;
			}

            for ( int i = 0; i < _cntSecurities; ++i )
            {
                for ( int j = 0; j < _cntFields; ++j )
                {
                    int points = _pointsPerSecurityField[i, j];
                    // Every series draws on one shared budget, so the counts together cannot run
                    // past the data. A count larger than what is left throws before its array is
                    // allocated.
                    if (points < 0 || points > availablePoints)
                        throw new ProtocolException(string.Format("HistoryReplyMessage has invalid point count {0} for security {1}, field {2}", points, i, j));
                    availablePoints -= points;

                    _historyFields[i, j] = new HistoryField[points];

                    bool hasString = ( mask & _stringFieldMask[j] ) != 0;

                    for ( int k = 0; k < _pointsPerSecurityField[i, j]; k++ )
                    {
                        _historyFields[i, j][k].IsString = hasString;

                        // Each point is 16 bytes: a date int and an error int, then 8 bytes read
                        // either as a double or, for string fields, as ASCII text.
                        int date = reader.ReadInt32();
					    try
					    {
						    _historyFields[i, j][k].Date = TalrotroDateTime.BlpToCalendar( date );
					    }
					    catch ( ArgumentOutOfRangeException ex )
					    {
						    //Log the error; substitute DateTime.MinValue - an invalid date
                            Logger.WriteLineIf(TraceLevel.Warning, string.Format("Invalid date: {0} will substitute {1}. Exception in BlpToCalendar: {2}",
                                    date, DateTime.MinValue.ToShortDateString(), ex.ToString()));
						    _historyFields[i, j][k].Date = DateTime.MinValue;
					    }
				

					    int errorField = reader.ReadInt32();
					    if ( !hasString )
                            _historyFields[i, j][k].DoubleValue = reader.ReadDouble();
					    else
					    {
                            // The int mask is widened to long with sign extension, so this tests
                            // its top bit. When that bit is set, the 8 text bytes are reversed
                            // before decoding.
                            if ((mask & 0x80000000L) != 0)//little endian on big-endian
						    {
                                byte[] val = reader.ReadBytes(8);
                                Array.Reverse(val);
                                _historyFields[i, j][k].StringValue = Encoding.ASCII.GetString(val);
						    }
						    else
						    {
                                byte[] val = reader.ReadBytes(8);
                                _historyFields[i, j][k].StringValue = Encoding.ASCII.GetString(val);
						    }
					    }	
                    }
                }
            }
        }

        public int[] SecurityErrors
        {
            set { _errors = value; }
            get { return _errors; }
        }

        public int PointsTotal
        {
            get { return _numOfPointsTotal; }
        }

        public int SecuritiesCount
        {
            get { return _cntSecurities; }
        }

        public int FieldsCount
        {
            get { return _cntFields; }
        }

        public int[,] PointsPerSecurityField
        {
            get { return _pointsPerSecurityField; }
        }

        public HistoryField[,][] HistoryFields
        {
            get { return _historyFields; }
        }
    }
}
