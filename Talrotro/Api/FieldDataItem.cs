/*
 * Binds a Field to its data points. AspectFieldDataItem instead keeps per-aspect data and passes
 * null as the base collection.
 */
using System;

using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	public class FieldDataItem
	{
		public FieldDataItem()
		{
		}

		internal FieldDataItem(Field field, DataPointsCollection dataPoints)
		{
			_field = field;
			_dataPoints = dataPoints;
		}

		public DataPoint this[int idx]
		{
			// Indexes the collection by position; on an AspectFieldDataItem that collection is
			// null, so its data must be read through AspectFieldItems.
			get {return _dataPoints[idx];}
		}

		public DataPointsCollection DataPoints
		{
			get
			{
				// Guards the subclass case, where the base collection is null and the data lives
				// in AspectFieldItems.
				if (this is AspectFieldDataItem)
				{
					throw new Exception("Please use AspectFieldDataItem to handle IntradayBars replies.");
				}
				return _dataPoints;
			}
		}

		public Field Field
		{
			get {return _field;}
		}

		readonly Field _field;
		readonly DataPointsCollection _dataPoints;
	}

	public class AspectFieldDataItem : FieldDataItem
	{
		public AspectFieldDataItem()
		{
		}

		internal AspectFieldDataItem(Field field, AspectFieldsDataCollection aspectFieldItems) :
			base(field, null)
		{
			_aspectFieldItems = aspectFieldItems;
		}

		public AspectFieldsDataCollection AspectFieldItems
		{
			get
			{
				return _aspectFieldItems;
			}
		}

		readonly AspectFieldsDataCollection _aspectFieldItems;
	}
} // namespace Talrotro.Api
