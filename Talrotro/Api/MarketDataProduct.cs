/*
 * Holds a product id, pricing source and pricing class that are fixed at internal construction.
 * EID and ProductId are two names that return the same stored id.
 */
namespace Talrotro.Api
{
	public class MarketDataProduct
	{
		private int _productId;
		private int _pricingSource;
		private int _pricingClass;

		internal MarketDataProduct(int productId, int pricingSource, int pricingClass)
		{
			_productId = productId;
			_pricingSource = pricingSource;
			_pricingClass = pricingClass;
		}

		public int EID
		{
			get {return _productId;}
		}

		public int ProductId
		{
			get {return _productId;}
		}

		public int PricingSource
		{
			get {return _pricingSource;}
		}

		public int PricingClass
		{
			get {return _pricingClass;}
		}
	}
} // namespace Talrotro.Api
