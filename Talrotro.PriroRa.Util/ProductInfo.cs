namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// The version of one product, as a version request reports it: product id, date and version.
	/// </summary>
	public sealed class ProductInfo
	{
		/// <summary>
		/// Product ids of the version report. The protocol and API ids are the report's own
		/// communication (1) and API (2) entries; the tail protocol's id is chosen here.
		/// </summary>
		public enum AvailableTalrotroProductIds
		{
			BBCOMMPROTOCOL = 1,
			L2BCOMMAPI = 2,
			TAILPROTOCOL = 7
		}

		private readonly AvailableTalrotroProductIds _productId;
		private readonly int _date;
		private readonly int _version;

		public ProductInfo(AvailableTalrotroProductIds productId, int date, int version)
		{
			_productId = productId;
			_date = date;
			_version = version;
		}

		public AvailableTalrotroProductIds ProductId
		{
			get { return _productId; }
		}

		public int Date
		{
			get { return _date; }
		}

		public int Version
		{
			get { return _version; }
		}

		public void Serialize(NetworkOrderWriter writer)
		{
			writer.Write((int)_productId);
			writer.Write(_date);
			writer.Write(_version);
		}
	}
}
