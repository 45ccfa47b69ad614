using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Talrotro.PriroRa.Util;

namespace Talrotro.Api.Replies.RulesEngine
{
	/// <summary>
	/// Decodes the condition codes packed in a tick's words, using the metadata blob the enable
	/// features reply brings. The blob (network byte order) holds three tables: the exchanges
	/// (<see cref="CompByteInfo"/>: comp byte, first local, number of locals), the locals of each
	/// exchange (<see cref="LclByteInfo"/>: local byte, the provider type for static and monitored
	/// ticks, and per provider type and level the two masks, word offsets and bit shifts, the
	/// first code number and the code count) and the codes (<see cref="CCBBDBInfo"/>: number and
	/// mnemonic). A security's object id starts with its comp byte and local byte, two bytes each.
	/// </summary>
	internal sealed class CCExtracter
	{
		private readonly Dictionary<ushort, CompByteInfo> _exchanges = new Dictionary<ushort, CompByteInfo>();
		private LclByteInfo[] _locals = new LclByteInfo[0];
		private readonly Dictionary<int, string> _codes = new Dictionary<int, string>();
		private byte[] _metadataBlob;

		public byte[] MetadataBlob
		{
			get { return _metadataBlob; }
			set
			{
				lock (this)
				{
					_metadataBlob = value;
					Load(value);
				}
			}
		}

		/// <summary>
		/// The mnemonics of the condition codes a tick carries; none when the security's exchange
		/// or local is not in the metadata.
		/// </summary>
		public int ExtractCCCodes(int[] tickWords, CCMetadataInfo.TickKind kind, byte[] objectId, out string[] codes)
		{
			List<string> found = new List<string>();
			int result = 0;
			lock (this)
			{
				LclByteInfo local = FindLocal(objectId);
				if (local == null)
				{
					result = CCMetadataInfo.CC_BBDB_EXCH_NOT_FOUND;
				}
				else
				{
					int ptype = kind == CCMetadataInfo.TickKind.tkrmon ? local.mntrId : local.staticId;
					if (ptype < 0 || ptype >= CCMetadataInfo.MAX_PTYPE)
					{
						result = CCMetadataInfo.CC_BBDB_EXTRACT_PTYPE_NOT_FOUND;
					}
					else
					{
						for (int level = 0; level < local.numLvls[ptype] && level < CCMetadataInfo.MAX_LVLS; level++)
						{
							for (int part = 0; part < 2; part++)
							{
								int mask = local.mask[ptype, level, part];
								int offset = local.wdOffsets[ptype, level, part];
								if (mask == 0 || tickWords == null || offset >= tickWords.Length)
									continue;
								int value = (int)(((uint)tickWords[offset] >> local.bitShift[ptype, level, part]) & (uint)mask);
								string mnemonic;
								if (value > 0 && value <= local.numCCLvl[ptype, level]
								    && _codes.TryGetValue(local.numFirstCC[ptype, level] + value - 1, out mnemonic))
								{
									found.Add(mnemonic);
								}
							}
						}
					}
				}
			}
			codes = found.ToArray();
			return result;
		}

		private LclByteInfo FindLocal(byte[] objectId)
		{
			if (objectId == null || objectId.Length < 4)
				return null;
			CompByteInfo exchange;
			if (!_exchanges.TryGetValue((ushort)(objectId[0] << 8 | objectId[1]), out exchange))
				return null;
			ushort localByte = (ushort)(objectId[2] << 8 | objectId[3]);
			for (int i = exchange.firstLclLookUp; i < exchange.firstLclLookUp + exchange.numLcls && i < _locals.Length; i++)
			{
				if (_locals[i].localByte == localByte)
					return _locals[i];
			}
			return null;
		}

		private void Load(byte[] blob)
		{
			_exchanges.Clear();
			_codes.Clear();
			_locals = new LclByteInfo[0];
			if (blob == null)
				return;

			MemoryStream stream = new MemoryStream(blob);
			HostOrderReader reader = new HostOrderReader(stream);
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				CompByteInfo exchange = new CompByteInfo();
				exchange.compByte = reader.ReadUInt16();
				exchange.firstLclLookUp = reader.ReadInt32();
				exchange.numLcls = reader.ReadByte();
				_exchanges[exchange.compByte] = exchange;
			}

			_locals = new LclByteInfo[reader.ReadInt32()];
			for (int i = 0; i < _locals.Length; i++)
			{
				LclByteInfo local = new LclByteInfo();
				local.localByte = reader.ReadUInt16();
				local.staticId = reader.ReadByte();
				local.mntrId = reader.ReadByte();
				for (int p = 0; p < CCMetadataInfo.MAX_PTYPE; p++)
				{
					local.numLvls[p] = reader.ReadByte();
					for (int l = 0; l < CCMetadataInfo.MAX_LVLS; l++)
					{
						for (int k = 0; k < 2; k++)
						{
							local.mask[p, l, k] = reader.ReadInt32();
							local.wdOffsets[p, l, k] = reader.ReadByte();
							local.bitShift[p, l, k] = reader.ReadByte();
						}
						local.numFirstCC[p, l] = reader.ReadInt32();
						local.numCCLvl[p, l] = reader.ReadByte();
					}
				}
				_locals[i] = local;
			}

			count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				CCBBDBInfo code = new CCBBDBInfo();
				code.CCNum = reader.ReadByte();
				code.CCMnem = reader.ReadBytes(CCMetadataInfo.MAX_CC_LNGTH);
				_codes[code.CCNum] = Encoding.ASCII.GetString(code.CCMnem).TrimEnd('\0', ' ');
			}
		}
	}
}
