using System;
using System.Collections;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// Raw data blocks of a user-block request or reply. On the wire: the block count, then each
	/// block as its byte count and its bytes.
	/// </summary>
	public class UserBlock
	{
		public class BlockInfo
		{
			public BlockInfo(byte[] data, int count)
			{
				Data = data;
				Count = count;
			}

			public byte[] Data { get; private set; }
			public int Count { get; private set; }
		}

		private readonly ArrayList _blocks = new ArrayList();

		public IList Blocks
		{
			get { return ArrayList.ReadOnly(_blocks); }
		}

		public int Count
		{
			get { return _blocks.Count; }
		}

		public int TotalSize
		{
			get
			{
				int total = 0;
				foreach (BlockInfo b in _blocks)
				{
					total += b.Count;
				}
				return total;
			}
		}

		public void AddBlock(byte[] data, int count)
		{
			_blocks.Add(new BlockInfo(data, count));
		}

		public void Serialize(NetworkOrderWriter writer)
		{
			writer.Write(_blocks.Count);
			foreach (BlockInfo b in _blocks)
			{
				writer.Write(b.Count);
				writer.Write(b.Data, 0, b.Count);
			}
			writer.Flush();
		}

		public void Deserialize(HostOrderReader reader)
		{
			_blocks.Clear();
			int n = reader.ReadInt32();
			for (int i = 0; i < n; i++)
			{
				int count = reader.ReadInt32();
				AddBlock(reader.ReadBytes(count), count);
			}
		}
	}
}
