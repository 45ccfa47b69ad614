/*
 * Wraps a UserBlock of raw byte blocks together with a service code, exposing the blocks as a
 * lazily built list of RawDataBlockInfo and writing them to XML. New blocks go straight into the
 * UserBlock, and Count and TotalSize read from it. The RawDataBlocks list and the enumerator are
 * filled from the UserBlock only on first use.
 */
using System;
using System.Collections;
using System.Xml;
using Talrotro.PriroRa.BBCommProtocol;

namespace Talrotro.Api
{
	internal class RawData : IEnumerable
	{
		#region Private

		private int _serviceCode;
		private readonly UserBlock _userBlock;
		/// <summary>
		/// Null until ProcessUserBlock runs; it is built on first access and reused after that.
		/// </summary>
		private ArrayList _rawDataBlocks;

		internal class RawDataBlockInfo
		{
			private UserBlock.BlockInfo _blockInfo;

			public RawDataBlockInfo(Byte[] data, int count)
			{
				_blockInfo = new UserBlock.BlockInfo(data, count);
			}

			public Byte[] Data
			{
				get { return _blockInfo.Data; }
			}

			public Int32 Count
			{
				get { return _blockInfo.Count; }
			}
		}	// RawData.RawDataBlockInfo

		#endregion

		#region Constructors
		public RawData()
		{
			_userBlock = new UserBlock();
		}

		internal RawData(UserBlock userBlock)
		{
			_userBlock = userBlock;
		}
		#endregion

		#region Internal methods

		/// <summary>
		/// Rebuilds the list from scratch, wrapping each block's data and count in a new
		/// RawDataBlockInfo in the user block's order.
		/// </summary>
		internal void ProcessUserBlock()
		{
			_rawDataBlocks = new ArrayList();
			
			foreach (UserBlock.BlockInfo b in _userBlock.Blocks)
			{
				_rawDataBlocks.Add(new RawDataBlockInfo(b.Data, b.Count));
			}
		}

		internal void SerializeToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("RawData");
			writer.WriteAttributeString("serviceCode", _serviceCode.ToString());
				
			// A null user block yields a RawData element that carries only the serviceCode
			// attribute.
			if(_userBlock != null)
			{
				foreach (UserBlock.BlockInfo b in _userBlock.Blocks)
				{
					Byte[] data = b.Data;
					// Blocks with null or empty data are skipped. The size attribute is the array
					// length, not the block's Count, and the bytes are written as hex text.
					if ((data != null) && (data.Length != 0))
					{
						writer.WriteStartElement("Data");
						writer.WriteAttributeString("size", data.Length.ToString());
						writer.WriteBinHex(data, 0, data.Length);
						writer.WriteEndElement();
					}
				}
			}
			writer.WriteEndElement();
		}
		#endregion

		#region Public methods
		public int ServiceCode
		{
			get { return _serviceCode; }
			set { _serviceCode = value; }
		}

		public ArrayList RawDataBlocks
		{
			get 
			{ 
				if (_rawDataBlocks == null)
				{
					ProcessUserBlock();
				}
				return _rawDataBlocks; 	
			}
		}

		public void AddRawDataBlock(byte[] block, int count)
		{
			_userBlock.AddBlock(block, count);
		}

		public int Count
		{
			get { return _userBlock.Count; }
		}

		public int TotalSize
		{
			get { return _userBlock.TotalSize; }
		}

		internal UserBlock UserBlock
		{
			get { return _userBlock; }
		}
		#endregion

		public IEnumerator GetEnumerator()
		{
			if (_rawDataBlocks == null)
			{
				ProcessUserBlock();
			}
			return _rawDataBlocks.GetEnumerator();
		}
	}
}
