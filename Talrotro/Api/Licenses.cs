using System;
using System.Net;
using System.Xml;
using Talrotro.Api.DataTypes;
using Talrotro.PriroRa.DataServices;
using Talrotro.Util.Collections;

namespace Talrotro.Api
{
	/// <summary>
	/// A licence under which requests are made; the licence store tells licences apart by type.
	/// </summary>
	public interface ILicense
	{
	}

	/// <summary>
	/// The identity of a server API user, sent with each request made under it.
	/// </summary>
	[Serializable]
	public class ServerApiLicense : ILicense
	{
		public ServerApiLicense()
		{
		}

		public ServerApiLicense(int uuid, int sid, int sidInstance, int terminalSid, int terminalSidInstance)
		{
			UUID = uuid;
			SID = sid;
			SIDInstance = sidInstance;
			TerminalSID = terminalSid;
			TerminalSIDInstance = terminalSidInstance;
		}

		public int UUID { get; set; }
		public int SID { get; set; }
		public int SIDInstance { get; set; }
		public int TerminalSID { get; set; }
		public int TerminalSIDInstance { get; set; }
		public string CustomerAlias { get; set; }

		public void SerializeToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("ServerApiLicense");
			if (CustomerAlias != null)
				writer.WriteAttributeString("CustomerAlias", CustomerAlias);
			writer.WriteElementString("Uuid", UUID.ToString());
			writer.WriteElementString("Sid", SID.ToString());
			writer.WriteElementString("SidInstance", SIDInstance.ToString());
			writer.WriteElementString("TerminalSid", TerminalSID.ToString());
			writer.WriteElementString("TerminalSidInstance", TerminalSIDInstance.ToString());
			writer.WriteEndElement();
		}

		public override string ToString()
		{
			return String.Format("UUID={0} SID={1} SIDInstance={2} TerminalSID={3} TerminalSIDInstance={4}{5}",
				UUID, SID, SIDInstance, TerminalSID, TerminalSIDInstance,
				CustomerAlias == null ? "" : " CustomerAlias=" + CustomerAlias);
		}
	}

	/// <summary>
	/// The licences of the licence store.
	/// </summary>
	internal class LicenseCollection : TypedList<ILicense>, IILicenseList
	{
		public IILicenseEnumerator GetEnumerator()
		{
			return new LicenseEnumerator(this);
		}

		private sealed class LicenseEnumerator : Enumerator, IILicenseEnumerator
		{
			public LicenseEnumerator(LicenseCollection licenses) : base(licenses)
			{
			}
		}
	}

	/// <summary>
	/// A product a server API user may not see, and how the user and the application may.
	/// </summary>
	public class Restriction
	{
		private readonly MarketDataProduct _product;
		private readonly int _reasonCode;
		private readonly bool _showPcsClass;
		private readonly bool _showMop;
		private readonly int _asidMopLevel;
		private readonly bool _asidShowInsidePrice;
		private readonly int _userMopLevel;
		private readonly bool _userShowInsidePrice;

		public Restriction(MarketDataProduct product, int reasonCode, bool showPcsClass, bool showMop,
			int asidMopLevel, bool asidShowInsidePrice, int userMopLevel, bool userShowInsidePrice)
		{
			_product = product;
			_reasonCode = reasonCode;
			_showPcsClass = showPcsClass;
			_showMop = showMop;
			_asidMopLevel = asidMopLevel;
			_asidShowInsidePrice = asidShowInsidePrice;
			_userMopLevel = userMopLevel;
			_userShowInsidePrice = userShowInsidePrice;
		}

		public MarketDataProduct RestrictedProduct { get { return _product; } }
		public int RestrictionMismatchReasonCode { get { return _reasonCode; } }
		public bool ShowPcsClass { get { return _showPcsClass; } }
		public bool ShowMop { get { return _showMop; } }
		public int AsidMOPLevel { get { return _asidMopLevel; } }
		public bool AsidShowInsidePrice { get { return _asidShowInsidePrice; } }
		public int UserMOPLevel { get { return _userMopLevel; } }
		public bool UserShowInsidePrice { get { return _userShowInsidePrice; } }

		/// <summary>
		/// Text for a mismatch reason code.
		/// </summary>
		public static string GetMismatchReasonCodeDescription(int reasonCode)
		{
			return reasonCode == 0 ? "No mismatch" : String.Format("Restriction mismatch, reason code {0}", reasonCode);
		}
	}

	public class RestrictionList : TypedList<Restriction>, IRestrictionList
	{
		public IRestrictionEnumerator GetEnumerator()
		{
			return new RestrictionEnumerator(this);
		}

		private sealed class RestrictionEnumerator : Enumerator, IRestrictionEnumerator
		{
			public RestrictionEnumerator(RestrictionList restrictions) : base(restrictions)
			{
			}
		}
	}

	/// <summary>
	/// The restrictions of one server API user.
	/// </summary>
	public class ServerApiUserRestrictions
	{
		private readonly ServerApiLicense _identity;
		private readonly int _totalRestrictions;
		private readonly RestrictionList _restrictions;

		public ServerApiUserRestrictions(ServerApiLicense identity, int totalRestrictions, RestrictionList restrictions)
		{
			_identity = identity;
			_totalRestrictions = totalRestrictions;
			_restrictions = restrictions;
		}

		public ServerApiLicense ServerApiUserIdentity { get { return _identity; } }
		public int TotalRestrictions { get { return _totalRestrictions; } }
		public RestrictionList Restrictions { get { return _restrictions; } }

		public bool HasRestrictions
		{
			get { return _totalRestrictions > 0 || (_restrictions != null && _restrictions.Count > 0); }
		}
	}

	/// <summary>
	/// The entitlement ids of one server API user, or the error the query for them got.
	/// </summary>
	public class ServerApiUserEntitlements
	{
		private readonly ServerApiLicense _identity;
		private int[] _eids;
		private readonly ReplyError _error;
		private readonly string _errorDescription;

		public ServerApiUserEntitlements(ServerApiLicense identity, int[] eids)
		{
			_identity = identity;
			_eids = eids;
		}

		public ServerApiUserEntitlements(ServerApiLicense identity, int errorCode, string description)
		{
			_identity = identity;
			_error = new ReplyError(errorCode);
			_errorDescription = description;
		}

		public ServerApiLicense UserIdentity { get { return _identity; } }
		public int[] EntitlementIds { get { return _eids; } }
		public bool IsError { get { return _error != null; } }
		public ReplyError Error { get { return _error; } }
		public string ErrorDescription { get { return _errorDescription; } }

		internal void setEids(int[] eids)
		{
			_eids = eids;
		}
	}

	/// <summary>
	/// The entitlement ids a security needs, as the server answered for it.
	/// </summary>
	public class ServerApiSecurityEntitlements
	{
		private readonly Security _security;
		private readonly ServerApiSecurityEntitlementsElement _element;

		internal ServerApiSecurityEntitlements(Security security, ServerApiSecurityEntitlementsElement element)
		{
			_security = security;
			_element = element;
		}

		public Security Security { get { return _security; } }

		public int[] EntitlementIds { get { return _element == null ? null : _element.Eids; } }

		/// <summary>The server's status for the security; 0 is success.</summary>
		public int Status { get { return _element == null ? 0 : _element.Status; } }

		public bool IsError { get { return _element == null || _element.Status != 0; } }

		internal void setEids(int[] eids)
		{
			if (_element != null)
				_element.setEids(eids);
		}
	}

	/// <summary>
	/// The server refused a query because it asks for more data than allowed.
	/// </summary>
	public class DataLimitExceededException : ApplicationException
	{
		public DataLimitExceededException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// The identity of a server API user whose logon state is asked for or monitored, and that
	/// state.
	/// </summary>
	public class ServerAPILogonInfo
	{
		public ServerAPILogonInfo(int uuid, int sid, int sidInstance, int terminalSid, int terminalSidInstance, IPAddress terminalHostIP)
		{
			UUID = uuid;
			Sid = sid;
			SidInstance = sidInstance;
			TerminalSid = terminalSid;
			TerminalSidInstance = terminalSidInstance;
			TerminalHostIP = terminalHostIP;
		}

		public int UUID { get; private set; }
		public int Sid { get; private set; }
		public int SidInstance { get; private set; }
		public int TerminalSid { get; private set; }
		public int TerminalSidInstance { get; private set; }
		public IPAddress TerminalHostIP { get; private set; }
		public TerminalMonitor.LogonStatus LogonStatus { get; set; }
	}
}
