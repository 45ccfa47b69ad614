namespace Talrotro.PriroRa.DataServices
{
	using Talrotro.PriroRa.BBCommProtocol;
	using Talrotro.PriroRa.Util;

	// This enumeration is replicated in order to match:
	// smartbase/pc/smsys/AllDat/bbtickdata.h
	//		enum bbsTimeSeriesDataType
	//
	// Whoever programmed this in the first place apparently didn't consider this,
	// and this is bad programming practice (two copies of the same thing),
	// and takes a licks to show we're doing it intentionally here
	//
    internal class SelfDescriptionField
    {
        #region Enums

        /// <summary>
        /// These numbers are sent as type codes, so each value must stay fixed. Add new types
        /// before the LAST_FIELD_TYPE entry.
        /// </summary>
        public enum SmartFieldResearchType
        {
            // From end64/msg/bbdataservicemsg.h
            bResearchCHAR = 0,       /*     1 byte (signed char)                     */
            bResearchUCHAR = 1,       /*     1 unsigned byte (unsigned char)          */
            bResearchSHORT = 2,       /*     2 bytes (short)                          */
            bResearchUSHORT = 3,       /*     2 unsigned bytes (unsigned short)        */
            bResearchLONG = 4,       /*     4 bytes (int)                            */
            bResearchULONG = 5,       /*     unsigned long (unsigned int)             */
            bResearchFLOAT_IEEE = 6,       /*     4 bytes (float, IEEE Floating Point)     */
            bResearchDOUBLE_IEEE = 7,       /*     8 bytes (double, IEEE Floating Point)    */
            bResearchDATE = 8,       /*     YYYYMMDD - 4 byte integer year (2000),
											   2 byte month (1-12), 2 byte day (1-31)   */
            bResearchTIME = 9,       /*     HHMMSSsss - 3 byte hours, 2 byte minutes,
											   2 byte seconds, 3 byte milliseconds      */
            bResearchDATETIME = 10,      /*     we have option to add nanoseconds
											   1 byte day, 1 byte hours, 1 byte minutes,
											   1 byte seconds, 4 byte yearmonth, 4 byte msoffsec
											   */
            bResearchSTRING = 11,      /* this is variable length */
            bResearchCOMPLEXTTYPE = 12,
            bResearchLAST_FIELD_TYPE = 13
        }
        #endregion

        /// <summary>
        /// Stores its arguments as given. fieldData is kept by reference, not copied. DataType,
        /// DataSize and Value are not set here and keep their defaults until assigned.
        /// </summary>
        public SelfDescriptionField(
            SmartFieldResearchType researchDataType,
            bool isArray,
            bool isExtension,
            bool isNull,
            int fieldIdentifier,
            byte[] fieldData)
        {
            _researchDataType = researchDataType;
            _isArray = isArray;
            _isExtension = isExtension;
            _fieldIdentifier = fieldIdentifier;
            _fieldData = fieldData;
            _isNull = isNull;
		}

		#region Public data members
		/// <summary>
		/// These fields are public and writable, unlike the constructor values, which are exposed
		/// only through getters.
		/// </summary>
		public SmartTick.DataTYPE DataType;

		/// <summary>
		/// size in number of elements
		/// </summary>
		public int DataSize;

		public SmartTick.TickValue Value;
		#endregion

		#region Accessor methods
		public SmartFieldResearchType ResearchDataType
		{
			get { return _researchDataType; }
		}

		public bool IsArray
		{
			get { return _isArray; }
		}

		public bool IsExtension
		{
			get { return _isExtension; }
		}

		public int FieldIdentifier
		{
			get { return _fieldIdentifier; }
		}

		public bool IsNull
		{
			get { return _isNull; }
		}

		public byte[] FieldData
		{
			get { return _fieldData; }
		}
		#endregion

		#region Private data members
		private SmartFieldResearchType _researchDataType;

		private bool _isArray;

		private bool _isExtension;

		private int _fieldIdentifier; // We're using data control ordering of fields, not backoffice

		private byte[] _fieldData;

		private bool _isNull;
		#endregion
	}
} // end namespace
