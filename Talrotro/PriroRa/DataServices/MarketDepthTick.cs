using System;
using System.Collections;

using Talrotro.PriroRa.DataServices.MetaData;
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
	/// <summary>
	/// Class to represent Market Depth Tick.
	/// </summary>
	internal class MarketDepthTick : BaseTick
	{
		#region Private Member Variables

		private int _time;
		private const int MaxMarketDepthLevels = 5;
		private const int MaxMarketDepthDimensions = 2;
		private ArrayList _tickItems = new ArrayList(MaxMarketDepthLevels);

		#endregion

		internal MarketDepthTick(int monid, int type)
		{
			_monitorID = monid;
			_tickType = (TickType)type;
		}

		internal class TickItem
		{
			public int FieldId;
			public object Value;
		}

		internal IList TickItems
		{
			get	{ return _tickItems; }
		}

		internal int Time
		{
			get { return _time;	}
		}

        private static int[,] BestBidArray = new int[5, 2]
		{
			{931,941},
			{932,942},
			{933,943},
			{934,945},
			{935,946}
		};

		private static int[,] BestAskArray = new int[5, 2]
		{
			{936,947},
			{937,948},
			{938,949},
			{939,950},
			{940,951}
		};

		internal override void DecodeTick(HostOrderReader reader)
		{
			// ignore 12 bytes here since they have already been decoded by the calling function
			reader.ReadBytes(12);

			_time = reader.ReadInt32();

			byte[] flag = reader.ReadBytes(4);
			
			int[] Num_flds = reader.ReadInt32Array(2);

			// Each level uses three words, price, size and a synthetic id, so the level count is
			// flag[1] divided by 3, capped at 5.
			int numberOfItems = Math.Min(flag[1]/3, MaxMarketDepthLevels);

			if (numberOfItems <= 0)
			{
				// Read out last 2 bytes, those are not in use, but needed to be read
				// otherwise the remaining ticks in the buffer will not be read properly anymore
				reader.ReadBytes(2);
				return;
			}

			for (int i = 0; i < numberOfItems; ++i)
			{
				for (int j = 0; j < MaxMarketDepthDimensions; ++j)
				{
					TickItem tickItem = new TickItem();

					// The field id is chosen from the second count word. For any other type,
					// FieldId stays 0 and the values are still read.
					switch ((TickType)Num_flds[1])
					{
						case TickType.bTickBID:
						case TickType.bTickBID_BEST:
						{
							tickItem.FieldId = BestBidArray[i,j];
							break;
						}						
						case TickType.bTickASK:
						case TickType.bTickASK_BEST:
						{
							tickItem.FieldId = BestAskArray[i,j];
							break;
						}
					}

					if (j == 0)
					{
						// The first column of a level is a price, which is rounded like other
						// prices. The second column is a raw integer size.
						tickItem.Value = FloatConv.bRound6(FloatConv.r4ieeeIntel(reader.ReadBytes(4)));
					}
					else
					{
						tickItem.Value = reader.ReadInt32();
					}

					_tickItems.Add(tickItem);

				}

				//Returns synthetic ID as the fourth field.
				reader.ReadInt32();
			}
		}
	}
}
