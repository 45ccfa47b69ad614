using System;
using System.Text;
using System.Net;

namespace Talrotro.PriroRa.DataServices
{
	/// <summary>
	/// Used to convert values.
	/// </summary>
	internal sealed class FloatConv
	{
		/// <summary>
		/// Will be set when a value is not available, e.g. value not yet received,
		/// value can not be calculated yet, etc.
		/// </summary>
		public static int			BBValMissing = unchecked((int)0xC0000000);
		/// <summary>
		/// These missing markers differ by width; compare each value with the marker of its own
		/// type.
		/// </summary>
		public static short			BBValMissingShort = 0x0c00;
		public static byte			BBValMissingByte = 0x0c;
		public static byte[]		BBValMissingByteArr = ASCIIEncoding.ASCII.GetBytes("#N/A");
		public static ulong			BBValMissingULong = 0xC008000000000000;


		private FloatConv()
		{
		}

		/// <summary>
		/// Converts a network (big-endian) byte[] order to host byte[] order (little-endian)
		/// </summary>
		/// <param name="array">Array to be converted</param>
		/// <returns></returns>
		public static float NetworkToHostFloat(byte[] array)
		{
			uint iParsedData = BitConverter.ToUInt32(array, 0);
			// This swaps the four bytes, for example 01 02 03 04 becomes 04 03 02 01, and then
			// reinterprets the result as a float.
			iParsedData = (uint)IPAddress.NetworkToHostOrder((int)iParsedData);
			byte[] fVal = BitConverter.GetBytes(iParsedData);
			return BitConverter.ToSingle(fVal, 0);
		}

		/// <summary>
		/// Rounds a VWAP.
		/// </summary>
		/// <param name="f">A VWAP.</param>
		/// <returns></returns>
		public static double bRoundVWAP(float f)
		{
			double ret = 0.0;
			double round_to;
			int open_disp = 0;
			
			if (f == 0.0)
				return 0.0;
			// The int marker becomes a float when compared, so a missing value passes through
			// without being rounded.
			if (f == FloatConv.BBValMissing)
				return FloatConv.BBValMissing;

			open_disp = api_vwap_disp2_flt(f);

			switch (open_disp)
			{
				case 4: round_to = 10000.0; break;
				case 3 : round_to = 1000.0; break;
				case 2: round_to = 100.0; break;
				case 1: round_to = 10.0; break;
				case 0: round_to = 1.0; break;
				default: round_to = 10000.0; break;
			}

			// Halves are rounded away from zero. For example, 1234.56785 below 10000 keeps 3
			// decimals and gives 1234.568.
			if (f > 0)
				ret = Math.Floor(f * round_to + 0.5) / round_to;
			else
				ret = Math.Ceiling(f * round_to - 0.5) / round_to;

			return ret;
		}

		/// <summary>
		/// Most data fields are first converted from Intel format to a 6 significant digit representation
		///     with the system call "r4ieeeIntel". Then "bRound6" rounds the result to 6 significant digits.
		/// </summary>
		/// <param name="f"></param>
		/// <returns></returns>
		public static double bRound6(float f)
		{
			//Test specific values to make sure they don't change on rounding
			//0
			//3.2212255E9 	NO_PERMISSION
			//MISSING

			if (f == 0.0)
				return 0.0;
			// This sentinel, like zero and missing, is returned as is so rounding cannot change
			// it.
			if (f == (float)0xC00C0000)
				return (double)0xC00C0000;
			if (f == FloatConv.BBValMissing)
				return FloatConv.BBValMissing;

			double alter;
			double abs_f = Math.Abs(f);

			// Values under 1000 that are exact multiples of 1/256, such as 12.375, are already
			// exact and are returned unrounded.
			if (abs_f < 1000.0 && abs_f *256.0 == Math.Floor(abs_f*256.0))
				return f;

			double test;
			if (abs_f >= 1000.0)
				test = 1000000.0;
			else
				test = 100000.0;

			alter = 1.0;

			// This scales the value until it sits at about 6 digits, or 7 when it is 1000 or
			// above. For example, 12.3456789 gets alter 10000, giving 12.3457.
			while ((abs_f * alter) > test)
			{
				alter *= 0.1;
				if (alter == 0.0) 
					return abs_f = 0.0;
			}
			while ((abs_f * alter) < test)
			{
				alter *= 10.0;
				if (alter == 0.0) 
					return abs_f = 0.0;
			}

			abs_f = Math.Floor(f * alter + 0.5) / alter;
			// For large values the scaling factor is below 1, so the result is rounded again to a
			// whole number.
			if (alter < 1.0) abs_f = Math.Floor(abs_f + 0.5);
			return abs_f;
		}

		/// <summary>
		/// Convert float in Intel format to float in IEEE format.
		/// </summary>
		/// <param name="buf"></param>
		/// <returns></returns>
		public static float r4ieeeIntel(byte[] buf)
		{
			int ans = BitConverter.ToInt32(buf, 0);
			//Bit conversion for Intel Endianess
			ans = r4ieeeIntel(ans);
			buf = BitConverter.GetBytes(ans);
			return BitConverter.ToSingle(buf, 0);
		}

        /// <summary>
        /// Convert float in Intel format to float in IEEE format.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static int r4ieeeIntel(int val)
		{
			uint d;
			uint c;

			if (val == 0)
				return val;

			// The low 7 bits hold an exponent biased by 64 in base 16; this turns it into an IEEE
			// exponent biased by 127. An out-of-range result gives a fixed special pattern.
			c = (uint)((((val)&0x7f)-64)*4+127) ;
			if (c >= 255 || c <= 0)
			{
				val = unchecked((int)0x7fc0c000);
				return val;     /* infinity */
			}

			/* byte swap */
			d = ((((uint)(val)) & 0xFF000000) >> 24 | (((uint)(val) & 0xFF0000) >> 8)
				| (((uint)(val) & 0xFF00) << 8));
	
			if (d == 0)
			{
				val = unchecked((int)0x7fc0c000);
				return(val);    /* Missing representation */
			}

			// The mantissa is shifted until bit 24 is set, and the exponent is lowered by one for
			// each shift. A zero mantissa was already rejected above, so the loop always ends.
			do
			{
				d = d << 1;
				c--;
			} while ((d & (1L << 24)) == 0);

			// Bit 7 of the source is the sign.
			val = ((val)&0x80)  !=0 ? unchecked((int)0x80000000) : 0 ;
			val |= ((int)c) << 23 ;
			val |= (int)((d & 0x00ffffff) >> 1);
			return val;
		}

		/// <summary>
		/// This returns the number of decimals: 4 below 1000, one fewer for each power of ten above
		/// that, and 0 from 1000000 up.
		/// </summary>
		private static int api_vwap_disp2_flt(float vwap)
		{
			if (vwap < 1000.0)
				return 4;
			if (vwap < 10000.0)
				return 3;
			if (vwap < 100000.0)
				return 2;
			if (vwap < 1000000.0)
				return 1;
			return 0;
		}
	}
}
