using System;
using System.IO;
using System.Text;
using System.Net;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// NetworkOrderWriter converts the higher order primitives in the base stream to network order.
	/// More importantly, it will convert float to underlying single in network order.
	/// </summary>
	public sealed class NetworkOrderWriter : BinaryWriter
	{
		#region private data
		private bool _closeBaseStream = false;
		#endregion

		#region constructors

		/// <summary>
		/// Construct an instance of this class.
		/// </summary>
		public NetworkOrderWriter() : base()
		{

		}
		/// <summary>
		/// Construct an instance of this class based upon a stream.
		/// </summary>
		/// <param name="stm">Underlying stream event writer serializes to.</param>
		/// <param name="closeBaseStream">If true, the underlying stream will be closed when the <code>Close</code> 
		/// method is called.</param>
		public NetworkOrderWriter(Stream stm, bool closeBaseStream) : base(stm)
		{
			_closeBaseStream=closeBaseStream;
		}
		/// <summary>
		/// Construct an instance of this class with the specified character encoding and underlying stream.
		/// </summary>
		/// <param name="stm">Underlying stream event writer serialized to.</param>
		/// <param name="enc">Specified character encoding used when serializing.</param>
		public NetworkOrderWriter(Stream stm, Encoding enc) : base(stm, enc )
		{
		}
		#endregion
		#region override methods

		public override void Close()
		{
			if (_closeBaseStream)
				base.Close();
		}
		//https://support.microsoft.com/en-my/help/319248/how-to-encode-into-and-decode-from-network-byte-order-in-a-visual-c-application
		public override void Write(Int32 value)
		{
			// Each override swaps bytes before the base writer stores them little-endian, so the
			// bytes leave big-endian on a little-endian host.
			base.Write(IPAddress.HostToNetworkOrder(value));
		}
		
		public override void Write(Single value)
		{
			// Reverses the float's bytes and reinterprets them as a float, so the base writer
			// emits them big-endian. Pattern-altering NaNs may not round-trip.
			byte[] temp = BitConverter.GetBytes(value);
			Array.Reverse(temp);				
			value = BitConverter.ToSingle(temp, 0);
			base.Write(value);
		}
		public override void Write(UInt32 value)
		{
			base.Write(IPAddress.HostToNetworkOrder((Int32) value));
		}
		public override void Write(Int16 value)
		{
			base.Write(IPAddress.HostToNetworkOrder(value));
		}

		/// <summary>
		/// A null array throws NullReferenceException.
		/// </summary>
		public void Write(Int32[] value)
		{
			for (int i=0; i< value.Length; i++)
				this.Write(value[i]);
		}
		#endregion
	}
	
}
