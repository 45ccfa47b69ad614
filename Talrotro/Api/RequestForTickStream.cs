/*
 * Builds a monitored tick-stream subscription over a Request created without a field mask. The
 * constructor marks the Request as a tick stream and core subscription in BySecurity mode, then
 * fills its field list from MarketDataAdapter.FieldTable plus one field built inline. Unlike the
 * other request wrappers, it does not implement IRequestBase and exposes no reply event, request
 * id, license or state. Callers add securities, switch on extra subscription kinds and reach the
 * Request through the implicit conversion.
 */
using System;
using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	[CLSCompliant(false)]
    public sealed class RequestForTickStream
	{
		/// <summary>
		/// Holds every setting, and each member below reads or writes it.
		/// </summary>
		private Request _Request;

		/// <summary>
		/// Fields are added in the order of the Add calls. Some names, such as mid, vwap and
		/// last_yld, are added more than once, and FieldCollection.Add decides how repeats are
		/// handled.
		/// </summary>
		public RequestForTickStream()
		{
			_Request = new Request();
			_Request.Monitor = true;
			_Request.IsTickStream = true;
			// Each entry is fetched by name from MarketDataAdapter.FieldTable, so the names must
			// match that table's keys.
			_Request.Fields.Add(MarketDataAdapter.FieldTable["last_price"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["bid"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["ask"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["volume"]);
			// scale
			_Request.Fields.Add(MarketDataAdapter.FieldTable["volume_scale"]);

			_Request.Fields.Add(MarketDataAdapter.FieldTable["open"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["high"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["low"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["up_limit"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["down_limit"]);

			_Request.Fields.Add(MarketDataAdapter.FieldTable["number_ticks"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["ses_start"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["ses_end"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["time"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["trading_dt_realtime"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["prev_ses_last_price"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["bid_size"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["ask_size"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["open_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["high_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["low_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["last_price_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["bid_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["ask_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["bid_yld_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["ask_yld_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["volume_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["ask_size_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["bid_size_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["vwap"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["open_yld"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["high_yld"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["low_yld"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["last_yld"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["bid_yld"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["ask_yld"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["last_yld_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["mid"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["last_at_trade"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["rt_pricing_source"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["last_yld"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["last_yld_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["open_yld"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["open_yld_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["high_yld"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["high_yld_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["low_yld"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["low_yld_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["prev_ses_last_yld"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["last_at_trade"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["mid"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["mid_tdy"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["last_trade"]);
			_Request.Fields.Add(MarketDataAdapter.FieldTable["vwap"]);
			// This field is built directly with the Field constructor rather than fetched from
			// FieldTable, and it is added last.
			_Request.Fields.Add(new Field(9000, "SCALE", "", false, false, false, false, true, false, false, false, false, false, false, false, 0, 0, "Scale", "Scale"));
			
			// These are set after the field list is filled. This wrapper has no SubscriptionMode
			// setter, so BySecurity can be changed only on the Request itself.
			_Request.IsCoreSubscription = true;
			_Request.SubscriptionMode = SubscriptionMode.BySecurity;
		}

		/// <summary>
		/// Builds a new Request from the source's Request without any field-type validation, unlike
		/// the masked wrappers.
		/// </summary>
		public RequestForTickStream(RequestForTickStream rid)
		{
			_Request = new Request(rid._Request);
		}

		/// <summary>
		/// Returns the wrapped Request itself, which is the only way to reach its reply event,
		/// request id and the other settings not exposed here.
		/// </summary>
		public static implicit operator Request(RequestForTickStream rr)
		{
			return rr._Request;
		}

		public SecurityCollection Securities
		{
			get { return _Request.Securities; }
		}

		/// <summary>
		/// Maps to IsCCSubscription on the Request. The Greek, market depth and custom VWAP
		/// switches below map to their own flags the same way, and each can be set without the
		/// others.
		/// </summary>
		public bool ConditionCodeSubscription
		{
			get { return _Request.IsCCSubscription; }
			set { _Request.IsCCSubscription = value; }
		}

		public bool GreekSubscription
		{
			get { return _Request.IsGreekSubscription; }
			set { _Request.IsGreekSubscription = value; }
		}

		public bool MarketDepthSubscription
		{
			get { return _Request.IsMarketDepthSubscription; }
			set { _Request.IsMarketDepthSubscription = value; }
		}

		public bool CustomVWAPSubscription
		{
			get { return _Request.IsVWAPSubscription; }
			set { _Request.IsVWAPSubscription = value; }
		}

		public OverrideFieldValueCollection OverrideFieldValues
		{
			get { return _Request.OverrideFieldValues; }
		}
	}
}
