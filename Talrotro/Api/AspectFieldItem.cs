/*
 * Pairs an AspectField with its DataPointsCollection in a read-only holder; the internal
 * constructor sets both, and the properties only return them.
 */
namespace Talrotro.Api
{
	public class AspectFieldItem
	{

		private AspectFieldItem()
		{
		}

		internal AspectFieldItem(AspectField aspectField, DataPointsCollection dataPoints)
		{
			_aspectField = aspectField;
			_dataPoints = dataPoints;
		}

		public AspectField AspectField
		{
			get {return _aspectField;}
		}

		public DataPointsCollection DataPoints
		{
			get {return _dataPoints;}
		}
		
		AspectField _aspectField;
		DataPointsCollection _dataPoints;
	}
} // namespace Talrotro.Api
