using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using Talrotro.PriroRa.Util;
using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	/// <summary>
	/// Public class for obtaining Customer Permissions (entitlements) for Talrotro Api Users.  This class allows
	/// the Customer to determine what merchandise a Talrotro Api user is entitled to.  For each user, the permissions returned
	/// are determined by the permissions granted to both the Server API ASID and the user's UUID.  If the API user is restricted,
	/// then certain entitlements may not be returned while the restrictions remain in force.  
	/// 
	/// <para>The Customer may obtain the data which describes each User's entitlements (or restrictions) by invoking methods within
	/// this class.  In addition to retrieving the data, the Customer may elect to create a <see cref="DataSet"/> which will
	/// encapsulate the user entitlement (or restriction) data.  Customers process the <see cref="DataSet"/> and correlate
	/// the entitlements with licensing rights/groupings as defined in the Customer's Reference Manual.</para>
	/// 
	/// <para>As a Customer, you define <b>substitution</b> merchandise. In order to provide a richer experience for Users, traders and contributors 
	/// can substitute one security for another (RED). This field enables the ability to take a data requirement and say 
	/// that the user can view either the original or the substitute. Custom applications may need to retrieve both the 
	/// merchandise and the substitute merchandise and make a decision on what to display to the user. The firm may also 
	/// decide to specify particular substitute merchandise for regulatory reasons.</para> 
	/// <para><see cref="EntitlementsManager"/>  provides applications with a mechanism to 
	/// specify securities and recieve as part of the data returned to the Customer, all of the substitute merchandise for
	/// the securities.  The <see cref="DataSet"/> allows Customers to correct reference the Security (original merchandise) and
	/// the created Entitlement/s.</para>
	/// <para> Notes:<br></br>
	/// The case of execution is considered when retrieving entitlements - any processing dependencies upon entitlements
	/// are required to be case sensitive.  This means that if you have security "MSFT US Equity" it must be specified this
	/// way and not "MSFT Us Equity", etc...</para>
	/// 
	/// <para> Be sure to read the differences in behavior when compared with Talrotro's ApiMktData and EntitlementLib in Entitlement Manager,
	/// as listed below:<br></br>	
	/// <list type="bullet">
	/// <item><description><b>1.</b> Public custom solutions will require a Real Time pass for each of their Users (Entitlement Manager in the pilot phase didn't require Real Time passes)</description></item>
	/// <item><description><b>2.</b> There is no MDMMaint requirement to distrubute data via SolutionPacks</description></item>
	/// <item><description><b>3.</b> There is no preceding step of using a utility to download data - created or updated entitlements are returned immediately</description></item>
	/// <item><description><b>4.</b> Entitlements and restrictions are aggregated in the same DataSet</description></item>
	/// </list></para>
	/// </summary>
	public sealed class EntitlementsManager
	{		
		/// <summary>
		/// Structure with properties describing the outcome of an asynchronous request in
		/// "EntitlementsManager".  When an intervening error prevents completion of the request, the
		/// <see cref="DataSet"/> may be incomplete or missing.
		/// </summary>
		public class EntitlementsEventArgs: EventArgs
		{
			private readonly Guid _requestId;
			private readonly bool _completedSuccessfully;
			private readonly DataSet _entitlementsDataSet;
			private readonly string _statusMessage;

			internal EntitlementsEventArgs(Guid requestId, bool completedSuccessfully, DataSet entitlementsDataSet, 
				string statusMessage)
			{
				_requestId = requestId;
				_completedSuccessfully = completedSuccessfully;
				_entitlementsDataSet = entitlementsDataSet;
				// A successful result always reports "Success", regardless of the message passed
				// in.
				if (!_completedSuccessfully)
					_statusMessage = statusMessage;
				else
					_statusMessage = "Success";
			}
			
			/// <summary>
			/// The <see cref="Guid"/> returned from the initial call for the asynchronous request previously invoked.
			/// </summary>
			public Guid RequestId
			{
				get {return _requestId;}
			}
		
			/// <summary>
			/// Returns <b>true</b> if the request was completed successfully.
			/// </summary>
			/// <remarks>Sometimes asynchronous requests encounter an intervening error or aren't completed because of
			/// a timeout.  Incomplete data can still be provided to the Customer by the EntitlementsManager for 
			/// purposes such as debugging or further analysis.</remarks>
			public bool CompletedSuccessfully
			{
				get {return _completedSuccessfully;}
			}

			/// <summary>
			/// The <see cref="DataSet"/> that was created for the request.
			/// </summary>
			/// <remarks>If the <see cref="CompletedSuccessfully"/> property is set to <B>false</B> the data contained
			/// in the <see cref="DataSet"/> may not be be complete and should be used with discretion</remarks>
			public DataSet EntitlementsDataSet
			{
				get {return _entitlementsDataSet;}
			}

			/// <summary>
			/// Provides description of the intervening error encountered in completing the request.
			/// </summary>
			public string StatusMessage
			{
				get{return _statusMessage;}
			}
		}

      /// <summary>
      /// Delegate invoked when an asynchronous request issued through the API completes or expires.
      /// </summary>
      public delegate void EntitlementsRequestCompleteHandler(object sender, EntitlementsEventArgs args);

      /// <summary>
      /// Raised when an asynchronous request completes or is expired by the <see cref="EntitlementsManager"/>.
      /// </summary>
      public static event EntitlementsRequestCompleteHandler RequestCompleteEvent
      {
         add {lock(_entitlementsSingletonLock) 
                {_theEntitlementsManager._requestCompleteEvent += value;}}

         // Removal goes through a try/catch because the singleton is reached through the lock; any
         // failure while unsubscribing is ignored.
         remove { lock(_entitlementsSingletonLock) { try {_theEntitlementsManager._requestCompleteEvent -= value;} catch {} }}
      }

      #region Public API
      /// <summary>
      /// Tests whether this user is restricted
      /// </summary>
      /// <remarks>
      /// Note this method is provided for customer convenience and that your primary usage
      /// of the API should be via the if you are using one of the
	   /// UpdateLocalCache family of methods.	
      /// </remarks>
      public static bool IsUserRestricted(ServerApiLicense serverApiLicense)
      {
         return IsUserRestricted(serverApiLicense, 
            DateTime.Now.Subtract(TimeSpan.FromDays(_defaultFromDays)),
            _defaultIsEntitledRestrictedMilliseconds);
      }

      /// <summary>
      /// Tests whether this user is restricted
      /// </summary>
      /// <remarks>
      /// Note this method is provided for customer convenience and that your primary usage
      /// of the API should be via the if you are using one of the UpdateLocalCache family of methods.	
      /// </remarks>
      public static bool IsUserRestricted(ServerApiLicense serverApiLicense, DateTime refreshIfOlderThanDate,
         int timeoutMilliseconds)
      {
         return _theEntitlementsManager._IsUserRestricted(serverApiLicense, refreshIfOlderThanDate, timeoutMilliseconds);
      }
		

      /// <summary>
      /// Tests whether this user is restricted
      /// </summary>
      /// <remarks>
      /// Note this method is provided for customer convenience and that your primary usage
      /// of the API should be via the if you are using one of the UpdateLocalCache family of methods.	
      /// </remarks>
      public static bool IsUserRestricted(int UUID, int SID, int SIDInstance, int TerminalSID, int TerminalSIDInstance)
      {
         ServerApiLicense serverApiLicense = new ServerApiLicense(UUID, SID, SIDInstance, TerminalSID, TerminalSIDInstance);
         return IsUserRestricted(serverApiLicense, 
            DateTime.Now.Subtract(TimeSpan.FromDays(_defaultFromDays)),
            _defaultIsEntitledRestrictedMilliseconds);
      }

      /// <summary>
      /// Tests whether a user is entitled for a security.
      /// </summary>
      /// <remarks>Use this method when simply checking entitlement.</remarks>
      public static bool IsUserEntitledForSecurity(ServerApiLicense serverApiLicense, string security)
      {
         return IsUserEntitledForSecurity(serverApiLicense, new Security(security), 
            DateTime.Now.Subtract(TimeSpan.FromDays(_defaultFromDays)),
            _defaultIsEntitledRestrictedMilliseconds);
      }

      /// <summary>
      /// Tests whether a user is entitled for a security.
      /// </summary>
      /// <remarks>Use this method when simply checking entitlement.</remarks>
      public static bool IsUserEntitledForSecurity(ServerApiLicense serverApiLicense, Security security)
      {
         return IsUserEntitledForSecurity(serverApiLicense, security, 
            DateTime.Now.Subtract(TimeSpan.FromDays(_defaultFromDays)),
            _defaultIsEntitledRestrictedMilliseconds);
      }

      /// <summary>
      /// Tests whether a user is entitled for a security - if not, requests entitlement.
      /// </summary>
      public static bool IsUserEntitledForSecurity(ServerApiLicense serverApiLicense, string security, 
         DateTime refreshIfOlderThanDate, int timeoutMilliseconds)
      {
         return IsUserEntitledForSecurity(serverApiLicense, new Security(security), refreshIfOlderThanDate, timeoutMilliseconds);
      }
		
      /// <summary>
      /// Tests whether a user is entitled for a security - if not, requests entitlement.
      /// </summary>
      public static bool IsUserEntitledForSecurity(ServerApiLicense serverApiLicense, Security security, 
         DateTime refreshIfOlderThanDate, int timeoutMilliseconds)
      {
         return _theEntitlementsManager._IsUserEntitledForSecurity(serverApiLicense, security, 
            refreshIfOlderThanDate, timeoutMilliseconds);
      }

      /// <summary>
      /// Primary method for retrieving information from the server to populate the cache and
      /// <see cref="UserEntitlements"/>, <see cref="SecurityEntitlements"/> and/or <see cref="UserRestrictions"/>
      /// collections.
      /// </summary>
      public static bool UpdateLocalCache(int UUID, int SID, int SIDInstance,
         int TerminalSID, int TerminalSIDInstance, 	
         string security, int timeoutMilliseconds)
      {
         ServerApiLicense serverApiLicense = new ServerApiLicense(UUID, SID, SIDInstance, TerminalSID, TerminalSIDInstance);
         Security sec = new Security(security);
         return UpdateLocalCache(serverApiLicense, sec, timeoutMilliseconds);
      }

      /// <summary>
      /// Primary method for retrieving information from the server to populate the cache and versions
      /// of me <see cref="UserEntitlements"/>, <see cref="SecurityEntitlements"/> and/or <see cref="UserRestrictions"/>
      /// collections.
      /// </summary>
      public static bool UpdateLocalCache(ServerApiLicense serverApiLicense, Security security, 
         int timeoutMilliseconds)
      {
         SecurityCollection secs = new SecurityCollection();
         secs.Add(security);
         return UpdateLocalCache(new ServerApiLicense[] {serverApiLicense}, secs, timeoutMilliseconds);
      }

      /// <summary>
      /// Primary method for retrieving information from the server to populate the cache and versions
      /// of me <see cref="UserEntitlements"/>, <see cref="SecurityEntitlements"/> and/or <see cref="UserRestrictions"/>
      /// collections.
      /// </summary>
      public static bool UpdateLocalCache(ServerApiLicense[] serverApiLicenses, 
         SecurityCollection securities, int timeoutMilliseconds)
      {
         ValidateInputs(serverApiLicenses, securities);

         // Restrictions are requested only when licenses are given, because the restriction lookup
         // goes through each license.
         bool processRestrictions = _theEntitlementsManager._localCacheIncludesUserRestrictionData && null != serverApiLicenses;
         EntitlementsRequestStateUpdateLocalCache requestState = 
            new EntitlementsRequestStateUpdateLocalCache(false, 
            timeoutMilliseconds + 10000, serverApiLicenses, securities, 
            processRestrictions,
            _theEntitlementsManager._localCacheIncludesEntitlementsData,
            false);
         RequestProcessorUpdateLocalCache request = 
            new RequestProcessorUpdateLocalCache(
            new EntitlementsDelegate(_theEntitlementsManager.UpdateLocalCacheImpl), 
            requestState, 
            null);

         // On timeout this returns false without cancelling; the background thread still runs and
         // updates the cache later.
         if (request.AsyncWaitHandle.WaitOne(timeoutMilliseconds, false))
         {
            if (requestState.EntitlementsException != null) 
               throw requestState.EntitlementsException;

            return requestState.CompletedSuccessfully;
         }

         return false;
      }

      /// <summary>
      /// Retrieves information from the server to populate the cache and returns the resulting
      /// <see cref="DataSet"/> built from the complete contents of the cache.
      /// </summary>
      public static bool UpdateLocalCache(ServerApiLicense[] serverApiLicenses, 
         SecurityCollection securities, int timeoutMilliseconds, out DataSet entitlementsDataSet)
      {
         entitlementsDataSet = null;
         ValidateInputs(serverApiLicenses, securities);

         bool processRestrictions = _theEntitlementsManager._localCacheIncludesUserRestrictionData && null != serverApiLicenses;
         EntitlementsRequestStateUpdateLocalCache requestState = 
            new EntitlementsRequestStateUpdateLocalCache(true, 
            timeoutMilliseconds + 10000, serverApiLicenses, securities, 
            processRestrictions,
            _theEntitlementsManager._localCacheIncludesEntitlementsData,
            true);
         RequestProcessorUpdateLocalCache request = 
            new RequestProcessorUpdateLocalCache(
            new EntitlementsDelegate(_theEntitlementsManager.UpdateLocalCacheImpl), 
            requestState, 
            null);

         if (request.AsyncWaitHandle.WaitOne(timeoutMilliseconds, false))
         {
            if (requestState.EntitlementsException != null) 
               throw requestState.EntitlementsException;

            entitlementsDataSet = requestState.EntitlementsDataSet;
            return requestState.CompletedSuccessfully;
         }

         return false;
      }

      /// <summary>
      /// Method for constructing a <see cref="DataSet"/>.
      /// </summary>
      public static bool BuildDataSet(out DataSet entitlementsDataSet, int timeoutMilliseconds)
      {
         entitlementsDataSet = null;
         EntitlementsRequestStateBuildDatabase requestState = 
            new EntitlementsRequestStateBuildDatabase(true, timeoutMilliseconds + 3000);
         RequestProcessorUpdateLocalCache request = 
            new RequestProcessorUpdateLocalCache(
            new EntitlementsDelegate(_theEntitlementsManager.BuildDataSetImpl), 
            requestState, 
            null);

         if (request.AsyncWaitHandle.WaitOne(timeoutMilliseconds, false))
         {
            if (requestState.EntitlementsException != null) 
               throw requestState.EntitlementsException;

            entitlementsDataSet = requestState.EntitlementsDataSet;
            return requestState.CompletedSuccessfully;
         }

         return false;
      }

      /// <summary>
      /// Method for initiating asynchronous request for a <see cref="DataSet"/>.
      /// </summary>
      /// <returns>The <see cref="Guid"/> represents the request id of the issued request.  Identical in 
      /// function to <see cref="UpdateLocalCacheAsync(ServerApiLicense[], SecurityCollection, bool)">UpdateLocalCacheAsync</see>. Use 
      /// the <see cref="RequestCompleteEvent"/> with the <see cref="Guid"/> value within the arguments resulting from the call to 
      /// determine when a request has been completed.  Access the <see cref="DataSet"/> value and check 
      /// the <see cref="EntitlementsEventArgs"/> object to see whether the request was completed successfully.</returns>
      public static Guid BuildDataSetAsync()
      {
         EntitlementsRequestStateBuildDatabase requestState =
            new EntitlementsRequestStateBuildDatabase(false, AsyncRequestMaxTime);
         RequestProcessorUpdateLocalCache request = 
            new RequestProcessorUpdateLocalCache(
            new EntitlementsDelegate(_theEntitlementsManager.BuildDataSetImpl), 
            requestState, 
            new AsyncCallback(_theEntitlementsManager.EndUpdateLocalCache) );

         // The request is tracked slightly beyond its maximum lifetime; if it is not removed by
         // completion first, CacheItemExpired raises a failure event with it.
         _theEntitlementsManager._expiringCache.AddItem(requestState.RequestId, request,
            AsyncRequestMaxTime + _requestCacheExpirationBuffer,
            new WaitCallback(_theEntitlementsManager.CacheItemExpired));

         return requestState.RequestId;
      }

      /// <summary>
      /// Method for clearing all data resulting from the results of calls to the "UpdateLocalCache" family.
      /// Removes all entitlement users, securities, etc. from the cache.
      /// </summary>
      public static void ClearCache()
      {
         _theEntitlementsManager._ClearCache();
      }

      /// <summary>
      /// Method for clearing all entitlements.  Removes all entitlement users, securities, etc from the cache and
      /// from the <see cref="DataSet"/> but not the restrictions information.
      /// </summary>
      public static void ClearEntitlements()
      {
         _theEntitlementsManager._ClearEntitlements();
      }

      /// <summary>
      /// Method for clearing all restrictions from cache and rows of the <see cref="DataSet"/> that pertain to 
      /// restrictions but leaving the entitlements data intact.
      /// </summary>
      public static void ClearRestrictions()
      {
         _theEntitlementsManager._ClearRestrictions();
      }
      #endregion

      #region Public Properties
      /// <summary>
      /// Returns an empty <see cref="DataSet"/> with the same schema as the <see cref="DataSet"/> that would be returned by 
      /// using the "BuildDataSet" family of methods.
      /// </summary>
      /// <remarks>This empty DataSet will always include all of the <see cref="DataTable"/> definitions
      /// available and will not include any procesing error data.  This property is most useful for simplicity
      /// and ease.  Once you have populated an instance of an <see cref="DataSet"/> that includes the code 
      /// currently executing then you need not continue to call this mechanism to populate the next <see cref="DataSet"/>
      /// instance.</remarks>
      public static DataSet EmptyEntitlementsDataSet
      {
         get {return _theEntitlementsManager.CreateDataSet(false);}
      }

      /// <summary>
      /// Indicates whether to aggregate Entitlements data in the <see cref="EntitlementsManager"/>.  CAUTION:
	   /// changing this property from true to false will cause the <see cref="EntitlementsManager"/> to clear all 
	   /// existing entitlements information from the cache.
      /// </summary>
      public static bool IncludeEntitlements
      {
		   get{return _theEntitlementsManager._localCacheIncludesEntitlementsData;}
		   set 
		   {
			   // At least one of entitlements or restrictions must stay enabled; the getters and
			   // validation assume this.
			   if (!value && !_theEntitlementsManager._localCacheIncludesUserRestrictionData)
			      throw new ArgumentException(bothFalseErrMsg);

			   // Turning entitlements off clears the cached entitlement data before the flag
			   // changes, so no stale data remains.
			   if (!value && _theEntitlementsManager._localCacheIncludesEntitlementsData) 
				   ClearEntitlements();

			   _theEntitlementsManager._localCacheIncludesEntitlementsData = value;
		   }
      }

      /// <summary>
      /// Indicates whether to aggregate user restriction data in the <see cref="EntitlementsManager"/>. CAUTION:
	   /// changing this property from true to false will cause the <see cref="EntitlementsManager"/> to clear all 
	   /// existing restrictions data from the cache.
      /// </summary>
      public static bool IncludeRestrictions
      {
         get{return _theEntitlementsManager._localCacheIncludesUserRestrictionData;}
         set 
         {
            if (!value && !_theEntitlementsManager._localCacheIncludesEntitlementsData)
               throw new ArgumentException(bothFalseErrMsg);

            if (!value && _theEntitlementsManager._localCacheIncludesUserRestrictionData) 
               ClearRestrictions();

            _theEntitlementsManager._localCacheIncludesUserRestrictionData = value;
         }
      }

      /// <summary>
      /// The collection of <see cref="ServerApiUserEntitlements"/> defining all Talrotro Users whose entitlements
      /// are currently defined in the entitlements cache.
      /// </summary>
      /// <remarks>Calls to this method are thread-safe.</remarks>
      public static ServerApiUserEntitlements[] UserEntitlements 
      {
         get 
         {
            bool acquiredMutex = false;
            try
            {
               // Waits on _defaultMutexWaitMilliseconds, which is 1000 times the 20-minute update
               // period, yet the message reports the 20-minute figure.
               acquiredMutex = _theEntitlementsManager._entitlementsMutex.WaitOne(
                  _defaultMutexWaitMilliseconds,
                  false);
               if(!acquiredMutex) 
                  throw new TimeoutException(String.Format("Timed out after {0} minutes.", 
                     (double) _defaultUpdateMilliseconds / (60 * 1000)));

               return _theEntitlementsManager.GetUserEntitlementsArray();
            }
            finally
            {
               if(acquiredMutex)
                  _theEntitlementsManager._entitlementsMutex.ReleaseMutex();
            }
         }
      }

      /// <summary>
      /// Collection of <see cref="ServerApiSecurityEntitlements"/> defining all securities whose entitlements
      /// are currently defined in the entitlements cache.
      /// </summary>
      /// <remarks>Calls to this method are thread-safe.</remarks>
      public static ServerApiSecurityEntitlements[] SecurityEntitlements 
      {
         get 
         {
            bool acquiredMutex = false;
            try
            {
               acquiredMutex = _theEntitlementsManager._entitlementsMutex.WaitOne(
                  _defaultUpdateMilliseconds,
                  false);
               if(!acquiredMutex) 
                  throw new TimeoutException(String.Format("Timed out after {0} minutes.", 
                     _defaultUpdateMilliseconds / 1000d / 60));

               return _theEntitlementsManager.GetSecurityEntitlementsArray();
            }
            finally
            {
               if(acquiredMutex)
                  _theEntitlementsManager._entitlementsMutex.ReleaseMutex();
            }
         }
      }

      /// <summary>
      /// Collection of <see cref="ServerApiUserRestrictions"/> defining all User's whose entitlements
      /// are currently defined in the entitlements cache.
      /// </summary>
      /// <remarks>Calls to this method are thread-safe.</remarks>
      public static ServerApiUserRestrictions[] UserRestrictions 
      {
         get 
         {
            bool acquiredMutex = false;
            try
            {
               acquiredMutex = _theEntitlementsManager._entitlementsMutex.WaitOne(
                  _defaultUpdateMilliseconds,
                  false);
               if(!acquiredMutex) 
                  throw new TimeoutException(String.Format("Timed out after {0} minutes.", 
                     _defaultUpdateMilliseconds / 1000d / 60));

               return _theEntitlementsManager.GetUserRestrictionsArray();
            }
            finally
            {
               if(acquiredMutex)
                  _theEntitlementsManager._entitlementsMutex.ReleaseMutex();
            }
         }
      }

      /// <summary>
      /// The number of milliseconds before the API automatically cancels any submitted 
      /// asynchronous request.  This prevents
      /// a process from running for an indefinite period of time and does not ensure success.
      /// </summary>
      public static int AsyncRequestMaxTime {get{return _defaultUpdateMilliseconds;}}

      /// <summary>
      /// Method for initiating asynchronous request for <see cref="DataSet"/> data.  Returns a <see cref="Guid"/>
      /// that represents the request id of the issued request.  Use the 
      /// <see cref="RequestCompleteEvent"/> with the <see cref="Guid"/> value within the arguments resulting 
      /// from the call to determine when a request has been completed.  Access the <see cref="DataSet"/> value 
      /// and check the <see cref="EntitlementsEventArgs"/> object to see whether the request was completed 
      /// successfully.
      /// </summary>
      /// <param name="buildDataSet">Indicates whether to create a DataSet, populate it,
      /// and return it to the customer via the RequestCompleteHandler.</param>
      public static Guid UpdateLocalCacheAsync(ServerApiLicense[] serverApiLicenses, SecurityCollection securities,
         bool buildDataSet)
      {
         ValidateInputs(serverApiLicenses, securities);

         bool processDataSet = _theEntitlementsManager._localCacheIncludesUserRestrictionData && null != serverApiLicenses;
         EntitlementsRequestStateUpdateLocalCache requestState = 
            new EntitlementsRequestStateUpdateLocalCache(false, 
            _defaultUpdateMilliseconds, serverApiLicenses, securities, 
            processDataSet,
            _theEntitlementsManager._localCacheIncludesEntitlementsData,
            buildDataSet);
         RequestProcessorUpdateLocalCache request = 
            new RequestProcessorUpdateLocalCache(
            new EntitlementsDelegate(_theEntitlementsManager.UpdateLocalCacheImpl), 
            requestState, 
            new AsyncCallback(_theEntitlementsManager.EndUpdateLocalCache));

         _theEntitlementsManager._expiringCache.AddItem(requestState.RequestId, request,
            AsyncRequestMaxTime + _requestCacheExpirationBuffer,
            new WaitCallback(_theEntitlementsManager.CacheItemExpired));

         return requestState.RequestId;
      }

      /// <summary>
      /// Method for initiating asynchronous request for entitlements data for the given securities via 
      /// their <see cref="Security"/> objects.
      /// </summary>
      /// <param name="buildLocalDataSet">Indicates whether to create a DataSet, populate it,
      /// and return it to the customer via the RequestCompleteHandler.</param>
      public static Guid UpdateLocalCacheAsync(SecurityCollection securities,
         bool buildLocalDataSet)
      {
         return UpdateLocalCacheAsync(null, securities, buildLocalDataSet);
      }

      /// <summary>
      /// Method for initiating asynchronous request for user's data for the given <see cref="ServerApiLicense"/>objects
      /// using the <see cref="DataSet"/> results.
      /// </summary>
      /// <param name="buildLocalDataSet">Indicates whether to create a DataSet, populate it,
      /// and return it to the customer via the RequestCompleteHandler.</param>
      public static Guid UpdateLocalCacheAsync(ServerApiLicense[] serverApiLicenses, 
         bool buildLocalDataSet)
      {
         return UpdateLocalCacheAsync(serverApiLicenses, (SecurityCollection)null, buildLocalDataSet);
      }

      /// <summary>
      /// Initiates asynchronous request for entitlments for the given <see cref="ServerApiLicense"/>s 
      /// and securities passed as strings.
      /// </summary>
      /// <param name="buildLocalDataSet">Indicates whether to create a DataSet, populate it,
      /// and return it to the customer via the RequestCompleteHandler.</param>
      public static Guid UpdateLocalCacheAsync(ServerApiLicense[] serverApiLicenses, 
         string[] securities, bool buildLocalDataSet)
      {
         SecurityCollection secs = new SecurityCollection();
         foreach(string sec in securities) 
            secs.Add(sec);
         return UpdateLocalCacheAsync(serverApiLicenses, secs, buildLocalDataSet);
      }

      /// <summary>
      /// Initiates asynchronous request for entitlements for the given user and securities.
      /// </summary>
      /// <param name="buildLocalDataSet">Indicates whether to create a DataSet, populate it,
      /// and return it to the customer via the RequestCompleteHandler.</param>
      public static Guid UpdateLocalCacheAsync(int UUID, int SID, int SIDInstance,
         int TerminalSID, int TerminalSIDInstance, 	
         string[] securities, bool buildLocalDataSet)
      {
         ServerApiLicense serverApiLicense = new ServerApiLicense(UUID, SID, SIDInstance, TerminalSID, TerminalSIDInstance);
         SecurityCollection secs = new SecurityCollection();
         foreach(string sec in securities) 
            secs.Add(sec);
         return UpdateLocalCacheAsync(new ServerApiLicense[]{serverApiLicense}, secs, buildLocalDataSet);
      }
		#endregion

		#region Static helper methods
		private static DataTable CreateUserSecurityEntitlementsTable()
		{
			DataTable table = new DataTable("UserSecurityEntitlements");
			table.Columns.Add(new DataColumn("UUID", typeof(Int32)));
			table.Columns.Add(new DataColumn("Security", typeof(string)));
			table.Columns.Add(new DataColumn("EID", typeof(Int32)));
         table.Columns.Add(new DataColumn("LastUpdate", typeof(DateTime)));

			table.PrimaryKey = new DataColumn[] {table.Columns[0], table.Columns[1], table.Columns[2]};
			return table;
		}
	
		private static DataTable CreateSecurityEntitlementsTable()
		{
			DataTable table = new DataTable("SecurityEntitlements");
			table.Columns.Add(new DataColumn("Security", typeof(string)));
			table.Columns.Add(new DataColumn("EID", typeof(Int32)));
			table.PrimaryKey = new DataColumn[] {table.Columns["Security"], table.Columns["EID"]};
			return table;
		}

		private static DataTable CreateErrorTable()
		{
			DataTable table = new DataTable("ProcessingErrors");
			table.Columns.Add(new DataColumn("DateTime", typeof(DateTime)));
			table.Columns.Add(new DataColumn("Category", typeof(string)));
			table.Columns.Add(new DataColumn("Message", typeof(string)));
			table.Columns.Add(new DataColumn("Code", typeof(Int32)));
			table.Columns.Add(new DataColumn("ServiceCode", typeof(Int32)));
			table.Columns.Add(new DataColumn("NodeID", typeof(Int32)));
			table.Columns.Add(new DataColumn("ServiceID", typeof(Int32)));
			return table;
		}

      /// <summary>
      /// Returns each repeated UUID once, or null if there are none. Sorting a copy makes repeats
      /// adjacent; for {7,3,7,7} the sorted {3,7,7,7} yields [7].
      /// </summary>
      private static ArrayList CheckForDups(int[] uuids)
      {
         ArrayList duplicates = null;
         if (null != uuids && uuids.Length > 1)
         {
            int[] ids = new int[uuids.Length];
            Array.Copy(uuids, ids, uuids.Length);
            Array.Sort(ids);

            int i = 1;
            while (i < ids.Length)
            {
               if (ids[i] == ids[i-1])
               {
                  if (null == duplicates)
                     duplicates = new ArrayList();
                  duplicates.Add(ids[i]);
                  // Skips over the rest of the run of equal values, so a value repeated three
                  // times is reported once.
                  do 
                  {
                     if (++i >= ids.Length)
                        break;
                  } while (ids[i] == ids[i-1]);
               }
               else
                  ++i;
            }
         }

         return duplicates;
      }

      /// <summary>
      /// The string counterpart of the UUID check, comparing names with ordinal ==, so the check is
      /// case sensitive; "A" and "a" do not count as duplicates.
      /// </summary>
      private static ArrayList CheckForDups(string[] secs)
      {
         ArrayList duplicates = null;
         if (null != secs && secs.Length > 1)
         {
            string[] names = new string[secs.Length];
            Array.Copy(secs, names, secs.Length);
            Array.Sort(names);

            int i = 1;
            while (i < names.Length)
            {
               if (names[i] == names[i-1])
               {
                  if (null == duplicates)
                     duplicates = new ArrayList();
                  duplicates.Add(names[i]);
                  do
                  {
                     if (++i >= names.Length)
                        break;
                  } while (names[i] == names[i-1]);
               }
               else
                  ++i;
            }
         }

         return duplicates;
      }

      private static void ValidateInputs(int[] uuids, string[] securities)
      {
         if ((null == uuids || uuids.Length == 0) && 
             (null == securities || securities.Length == 0))
            throw new ArgumentException("You must provide either uuids or securities");

         if (!_theEntitlementsManager._localCacheIncludesEntitlementsData &&
            _theEntitlementsManager._localCacheIncludesUserRestrictionData &&
            (null == uuids || uuids.Length == 0))
            throw new ArgumentException(_mustHaveLicenseInfo, "serverApiLicenses");

         if (!_theEntitlementsManager._localCacheIncludesEntitlementsData &&
            _theEntitlementsManager._localCacheIncludesUserRestrictionData &&
            null != securities && securities.Length != 0)
            throw new ArgumentException(_securitiesNotProcessed, "securities");

         ArrayList duplicates;
         duplicates = CheckForDups(uuids);
         if (null != duplicates)
            throw new DuplicateArgumentException(_removeDupUsers, "serverApiLicenses", duplicates.ToArray());

         duplicates = CheckForDups(securities);
         if (null != duplicates)
            throw new DuplicateArgumentException(_removeDupSecs, "securities", duplicates.ToArray());
      }

		/// <summary>
		/// Validation runs before any request thread starts. Licenses are compared only by UUID,
		/// and securities only by DisplayName.
		/// </summary>
		private static void ValidateInputs(ServerApiLicense[] serverApiLicenses, SecurityCollection securities)
		{
			if ((null == serverApiLicenses || serverApiLicenses.Length == 0) &&
				(null == securities || securities.Count == 0))
				throw new ArgumentException("You must provide either a Server API License or a security.");

         // In restrictions-only mode, restrictions are fetched per license, so at least one
         // license is required and securities are rejected.
         if (!_theEntitlementsManager._localCacheIncludesEntitlementsData &&
            _theEntitlementsManager._localCacheIncludesUserRestrictionData &&
            (null == serverApiLicenses || serverApiLicenses.Length == 0))
            throw new ArgumentException(_mustHaveLicenseInfo, "serverApiLicenses");

         if (!_theEntitlementsManager._localCacheIncludesEntitlementsData &&
            _theEntitlementsManager._localCacheIncludesUserRestrictionData &&
            null != securities && securities.Count != 0)
            throw new ArgumentException(_securitiesNotProcessed, "securities");

			if (serverApiLicenses != null && serverApiLicenses.Length > 1)
			{
				int[] uuids = new int[serverApiLicenses.Length];
				for(int i=0; i<serverApiLicenses.Length; i++) 
					uuids[i] = serverApiLicenses[i].UUID;

            ArrayList duplicates = CheckForDups(uuids);
				if (null != duplicates)
               throw new DuplicateArgumentException(_removeDupUsers, "serverApiLicenses", duplicates.ToArray());
			}

			if (null != securities && securities.Count > 1)
			{
				string[] secNames = new string[securities.Count];
				for(int i=0; i<securities.Count; i++) 
					secNames[i] = securities[i].DisplayName;

            ArrayList duplicates = CheckForDups(secNames);
				if (null != duplicates)
               throw new DuplicateArgumentException(_removeDupSecs, "securities", duplicates.ToArray());
			}
		}
	
      private static void ExtractDataTables(DataSet entitlementsDataSet, 
         out DataTable usersTable, 
         out DataTable userEntitlementsTable, 
         out DataTable securitiesTable, 
         out DataTable entitlementsTable, 
         out DataTable userSecurityEntitlementsTable,
         out DataTable userRestrictionsTable,
         out DataTable restrictionReasonsTable,
         out DataTable errorTable)
      {
         usersTable = entitlementsDataSet.Tables["TalrotroUsers"];
         userEntitlementsTable = entitlementsDataSet.Tables["UserEntitlements"];
         securitiesTable = entitlementsDataSet.Tables["Securities"];
         entitlementsTable = entitlementsDataSet.Tables["Entitlements"];
         userSecurityEntitlementsTable = entitlementsDataSet.Tables["UserSecurityEntitlements"];
         userRestrictionsTable = entitlementsDataSet.Tables["UserRestrictions"];
         restrictionReasonsTable = entitlementsDataSet.Tables["RestrictionReasons"];
         errorTable = entitlementsDataSet.Tables["ProcessingErrors"];
      }


      private static void SetupRelationships(DataSet ds)
      {
         // The final false creates no constraint, so CustomerTalrotroUsers rows need no matching
         // parent.
         ds.Relations.Add(new DataRelation("CustomerTalrotroUsersRelation", 
            ds.Tables["TalrotroUsers"].Columns["UUID"],
            ds.Tables["CustomerTalrotroUsers"].Columns["UUID"],
            false));

         ds.Relations.Add(new DataRelation("UserSecurityEntitlements", 
            ds.Tables["TalrotroUsers"].Columns["UUID"],
            ds.Tables["UserSecurityEntitlements"].Columns["UUID"],
            true));

         ds.Relations.Add(new DataRelation("UserEntitlements", 
            ds.Tables["TalrotroUsers"].Columns["UUID"],
            ds.Tables["UserEntitlements"].Columns["UUID"],
            true));

         ds.Relations.Add(new DataRelation("SecurityEntitlements", 
            ds.Tables["Securities"].Columns["Security"],
            ds.Tables["SecurityEntitlements"].Columns["Security"],
            true));

         ds.Relations.Add(new DataRelation("SecurityUserEntitlements", 
            ds.Tables["Securities"].Columns["Security"],
            ds.Tables["UserSecurityEntitlements"].Columns["Security"],
            true));

         ds.Relations.Add(new DataRelation("EntitlementsUserSecurity", 
            ds.Tables["Entitlements"].Columns["EID"],
            ds.Tables["UserSecurityEntitlements"].Columns["EID"],
            true));

         ds.Relations.Add(new DataRelation("UserUserRestrictions", 
            ds.Tables["TalrotroUsers"].Columns["UUID"],
            ds.Tables["UserRestrictions"].Columns["UUID"],
            true));

         // Built without the constraint flag, unlike the relations above, which create foreign-key
         // constraints.
         ds.Relations.Add(new DataRelation("MismatchReasonDescriptions",
            ds.Tables["RestrictionReasons"].Columns["MismatchReasonCode"],
            ds.Tables["UserRestrictions"].Columns["MismatchReasonCode"]));
      }

      /// <summary>
      /// Sorts EIDs in place and swaps in a deduplicated copy only when repeats exist; the merge
      /// step's binary search depends on this order.
      /// </summary>
      private static void SortEids(RequestProcessorGetUserEntitlements userEnts, 
         RequestProcessorGetSecurityEntitlements secEnts)
      {
         if (null != userEnts)
         {
            foreach(ServerApiUserEntitlements ue in userEnts.UserEntitlements)
            {
               if (null != ue.EntitlementIds)
               {
                  Array.Sort(ue.EntitlementIds);
                  int[] dedupedEnts;
                  if (DedupEnts(ue.EntitlementIds, out dedupedEnts))
                     ue.setEids(dedupedEnts);
               }
            }
         }
         if (null != secEnts)
         {
            foreach(ServerApiSecurityEntitlements se in secEnts.SecurityEntitlements)
            {
               if (null != se.EntitlementIds)
               {
                  Array.Sort(se.EntitlementIds);
                  int[] dedupedEnts;
                  if (DedupEnts(se.EntitlementIds, out dedupedEnts))
                     se.setEids(dedupedEnts);
               }
            }
         }
      }

      /// <summary>
      /// Doubles single quotes so a security name such as O'Neil fits inside a quoted
      /// DataTable.Select filter literal.
      /// </summary>
      private static string EscapeFilterValue(string value)
      {
         return null == value ? null : value.Replace("'", "''");
      }
		#endregion

		#region Event handling
      private void RaiseEvent(EntitlementsEventArgs eventArgs)
		{
         Delegate[] invocationList = null;
         // The invocation list is copied under the lock so handlers run outside it, and
         // subscribing during a raise cannot deadlock.
         lock(_entitlementsSingletonLock) 
         {
            if (null != _requestCompleteEvent)
               invocationList = _requestCompleteEvent.GetInvocationList();
         }
         if (null == invocationList) 
            return;

         foreach(EntitlementsRequestCompleteHandler requestHandler in invocationList)
         {
            try
            {
               // Each handler is isolated, so one throwing does not stop the rest from being
               // notified.
               requestHandler(this, eventArgs);
            }
            catch (Exception e)
            {
               Logger.WriteLineIf(
                  e is ThreadAbortException ? TraceLevel.Info : TraceLevel.Warning, 
                  String.Format("{0} exception while invoking RequestCompleteHandler with RequestId: {1}",
                  e.ToString(), eventArgs.RequestId));
            }
         }
		}
      
      /// <summary>
      /// Called by the expiring cache when a request outlives its time; it reports failure with a
      /// null DataSet and disposes the request. RequestId falls back to Guid.Empty if the state
      /// cannot be found.
      /// </summary>
      private void CacheItemExpired(object state)
      {
         try
         {
            EntitlementsRequestState requestState = null;
            RequestProcessorUpdateLocalCache request = state as RequestProcessorUpdateLocalCache;
            if (null != request) requestState = request.AsyncState as EntitlementsRequestState;
            Guid rid;
            if (null != requestState)
               rid = requestState.RequestId;
            else
               rid = Guid.Empty;

            EntitlementsEventArgs eventArgs = new EntitlementsEventArgs(rid, false,
               null, "EntitlementsManager has expired an incomplete Request.");

            RaiseEvent(eventArgs);
            if (null != request)
               request.Dispose();
         }
         catch (Exception e)
         {
            Logger.WriteLineIf(TraceLevel.Warning, "Exception in \"CacheItemExpired\": {0}", 
               e.ToString());
         }
      }

      private void EndUpdateLocalCache(IAsyncResult ar)
      {
         try 
         {
            if (null == ar) 
               return;

            RequestProcessorUpdateLocalCache requestProcessor = ar as RequestProcessorUpdateLocalCache;
            if (null == requestProcessor) 
               return;

            EntitlementsRequestState requestState = requestProcessor.AsyncState as EntitlementsRequestState;
            // Removing the entry first keeps CacheItemExpired from also raising an event for a
            // request that finished.
            if (null != requestState)
               _theEntitlementsManager._expiringCache.RemoveItem(requestState.RequestId);

            if (null != requestState)
            {

               string statusMessage;
               if(null != requestState.EntitlementsException) 
                  statusMessage = requestState.EntitlementsException.Message;
               else if(requestState.CompletedSuccessfully) 
                  statusMessage = "Success";
               else
                  statusMessage = "Timeout";

               EntitlementsEventArgs eventArgs = new EntitlementsEventArgs(requestState.RequestId,
                  requestState.CompletedSuccessfully, requestState.EntitlementsDataSet, statusMessage);
               RaiseEvent(eventArgs);
            }
            requestProcessor.Dispose();
         }
         catch (Exception e)
         {
            Logger.WriteLineIf(TraceLevel.Warning, "Exception in \"EndUpdateLocalCache\": {0}", 
               e.ToString());
         }
      }
      #endregion Event handling 

		#region Instance methods
      private void _ClearCache()
      {
			bool acquiredMutex = false;
			try 
			{
            acquiredMutex = _entitlementsMutex.WaitOne(
               _defaultMutexWaitMilliseconds, 
               false);
				if(!acquiredMutex) 
               throw new TimeoutException(
                  String.Format("Timed out after {0} minutes.",
                  (double) _defaultUpdateMilliseconds / (60 * 1000)));

            if (null != _userRestrictionsChecked)
               _userRestrictionsChecked.Clear();

            if (null != _userEntitlementsChecked)
               _userEntitlementsChecked.Clear();

            if (null != _securityEntitlementsChecked)
               _securityEntitlementsChecked.Clear();

            if (null != _userEntitlements)
               _userEntitlements.Clear();

            if (null != _securityEntitlements)
               _securityEntitlements.Clear();

            if (null != _userRestrictions)
               _userRestrictions.Clear();

            lock (_internalTablesLock)
            {
               _securityEntitlementsTable.Clear();
               _userSecurityEntitlementsTable.Clear();
               _errorTable.Clear();
            }
			}
			finally
			{
				if(acquiredMutex)
					_entitlementsMutex.ReleaseMutex();
			}
      }

		/// <summary>
      /// Clears security and user entitlements
		/// </summary>
		private void _ClearEntitlements()
		{
			bool acquiredMutex = false;
			try 
			{
            acquiredMutex = _entitlementsMutex.WaitOne(
               _defaultMutexWaitMilliseconds, 
               false);
				if(!acquiredMutex) 
               throw new TimeoutException(
                  String.Format("Timed out after {0} minutes.",
                  (double) _defaultUpdateMilliseconds / (60 * 1000)));

            if (null != _userEntitlements) 
               _userEntitlements.Clear();

            if (null != _securityEntitlements)
               _securityEntitlements.Clear();

            if (null != _userEntitlementsChecked)
               _userEntitlementsChecked.Clear();

            if (null != _securityEntitlementsChecked)
               _securityEntitlementsChecked.Clear();

            lock (_internalTablesLock)
            {
               _securityEntitlementsTable.Clear();
               _userSecurityEntitlementsTable.Clear();
               _errorTable.Clear();
            }
			}
			finally
			{
				if(acquiredMutex)
					_entitlementsMutex.ReleaseMutex();
			}
		}

		/// <summary>
      /// Clears security and user restrictions.
		/// </summary>
		private void _ClearRestrictions()
		{
			bool acquiredMutex = false;
			try 
			{
            acquiredMutex = _entitlementsMutex.WaitOne(
               _defaultMutexWaitMilliseconds, 
               false);
				if(!acquiredMutex) 
               throw new TimeoutException(
                  String.Format("Timed out after {0} minutes.",
                  (double) _defaultUpdateMilliseconds / (60 * 1000)));

            if (null != _userRestrictions)
               _userRestrictions.Clear();

            if (null != _userRestrictionsChecked)
               _userRestrictionsChecked.Clear();

            lock (_internalTablesLock)
            {
               _errorTable.Clear();
            }
			}
			finally
			{
				if(acquiredMutex)
					_entitlementsMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Both data kinds start enabled. The mutex guards the dictionaries; the separate lock
		/// guards the internal tables.
		/// </summary>
		private EntitlementsManager ()
		{
         _userRestrictions = new HybridDictionary();
         _userEntitlements = new HybridDictionary();
         _securityEntitlements = new HybridDictionary();

         _userRestrictionsChecked = new HybridDictionary();
         _userEntitlementsChecked = new HybridDictionary();
         _securityEntitlementsChecked = new HybridDictionary();

         _userSecurityEntitlementsTable = CreateUserSecurityEntitlementsTable();
         _securityEntitlementsTable = CreateSecurityEntitlementsTable();
         _errorTable = CreateErrorTable();

         _entitlementsMutex = new System.Threading.Mutex(false);
         _internalTablesLock = new object();

         _localCacheIncludesUserRestrictionData = true;
         _localCacheIncludesEntitlementsData = true;

         _expiringCache = new ExpiringCache();
		}

      private void BuildDataSetImpl(EntitlementsRequestState reqState)
      {
         EntitlementsRequestStateBuildDatabase state = 
            reqState as EntitlementsRequestStateBuildDatabase;

         try
         {
            state.CompletedSuccessfully = false;
            state.EntitlementsDataSet = _theEntitlementsManager._getEntitlementsDataSet(state.TimeoutMilliseconds);

            state.CompletedSuccessfully = true;
         }
         catch (Exception intervening)
         {
            state.EntitlementsException = intervening;
            Logger.WriteLineIf(TraceLevel.Warning, "Exception of type {0} in \"UpdateLocalCacheImpl\": {1}", 
               intervening.GetType().Name, intervening.ToString());

            // This error row is added without a DateTime and without _internalTablesLock.
            DataRow errorRow = this._errorTable.NewRow();
            errorRow["Category"] = intervening.GetType().Name;
            errorRow["Message"] = intervening.Message;
            this._errorTable.Rows.Add(errorRow);
            // Synchronous callers get the exception rethrown; asynchronous callers see it through
            // EntitlementsException in the event.
            if (state.ProcessSynchronously) throw;
         }
      }

      private void UpdateLocalCacheImpl(EntitlementsRequestState reqState)
      {
         EntitlementsRequestStateUpdateLocalCache state = reqState as EntitlementsRequestStateUpdateLocalCache;
         // Starts as false so every early return or exception leaves the request marked as failed.
         state.CompletedSuccessfully = false;

         int timeoutMilliseconds = state.TimeoutMilliseconds;
         bool synchronousRequest = state.ProcessSynchronously;

         DataRow errorRow = null;
         RequestProcessorGetUserEntitlements userRequest = null;
         RequestProcessorGetSecurityEntitlements secRequest = null;
         RequestProcessorGetUserRestrictions restRequest = null;
         int waitHandleCount = 0;

         // 1st Pass: calculate the wait handle count (number of requests issued)
         if (state.ProcessEntitlements)
         {
            if (null != state.ServerApiLicenses)
            { 
               userRequest = new RequestProcessorGetUserEntitlements(state.ServerApiLicenses, timeoutMilliseconds);
               ++waitHandleCount;
            }
            if(null != state.Securities)
            {
               secRequest = new RequestProcessorGetSecurityEntitlements(state.Securities, timeoutMilliseconds);
               ++waitHandleCount;
            }
         }
   
        
         if (state.ProcessRestrictions)
         {
            // Restrictions are fetched even when entitlements are off; the validation above
            // guarantees licenses are present in that case.
            restRequest = new RequestProcessorGetUserRestrictions(state.ServerApiLicenses, timeoutMilliseconds);
            ++waitHandleCount;
         }

         try
         {
            TimeSpan startTime = new TimeSpan(DateTime.Now.Ticks);
            state.WaitHandles =  new ManualResetEvent[waitHandleCount];
            int index= 0;
            if (null != userRequest)
               state.WaitHandles[index++] = userRequest.AsyncWaitHandle as ManualResetEvent;
            if (null != secRequest)
               state.WaitHandles[index++] = secRequest.AsyncWaitHandle as ManualResetEvent;
            if (null != restRequest)
               state.WaitHandles[index++] = restRequest.AsyncWaitHandle as ManualResetEvent;    

            // paranoid check
            foreach (object wh in state.WaitHandles)
            {
               if (null == wh)
                  throw new ApplicationException(
                     "EntitlementsManager: invalid event type. Expected ManualResetEvent");
            }

            // Wait for all requests to complete.
            TimeSpan afterStart = new TimeSpan(DateTime.Now.Ticks);
            int adjustedTimeout = timeoutMilliseconds;
            // TimeSpan.Milliseconds is only the 0-999 component, not the total, so an elapsed time
            // of 2.5 seconds subtracts 500 here rather than 2500.
            int waitTime = afterStart.Subtract(startTime).Duration().Milliseconds;
            adjustedTimeout -= waitTime;
            // If the setup took longer than the timeout, the wait still gets 3000 ms instead of a
            // negative value that WaitAll would reject.
            if (adjustedTimeout < 0)
               adjustedTimeout = 3000;

            // The extra 2000 ms lets each request's own server timeout expire and report through
            // RequestException before this wait gives up.
            bool didSucceed = state.WaitAll(adjustedTimeout + 2000);
            // A cancelled request returns without recording an error row, so CompletedSuccessfully
            // stays false.
            if (state.IsCancelled)
            {
               Logger.WriteLineIf(TraceLevel.Warning, 
                  "WaitAll cancelled in \"UpdateLocalCacheImpl\".");
               return;
            }
            if (!didSucceed)
               throw new TimeoutException("Timed out waiting for all API requests to complete.");

            // Observe any errors thrown by the requests
            if (null != userRequest && null != userRequest.RequestException)
               throw userRequest.RequestException;

            if (null != secRequest && null != secRequest.RequestException)
               throw secRequest.RequestException;

            if (null != restRequest && null != restRequest.RequestException)
               throw restRequest.RequestException;

            SortEids(userRequest, secRequest);

            // Insert the results into the cache and update the internal entitlments tables
            startTime = new TimeSpan(DateTime.Now.Ticks);
            waitTime = startTime.Subtract(afterStart).Duration().Milliseconds;
            adjustedTimeout -= waitTime;

            UpdateLocalCacheImplAppendResults(
               null != userRequest ? userRequest.UserEntitlements : null,
               null != secRequest ? secRequest.SecurityEntitlements : null,
               null != restRequest ? restRequest.UserRestrictions : null,
               adjustedTimeout);

            UpdateLocalCacheUserSecurityEntitlementsTable(
               null != userRequest ? userRequest.UserEntitlements : null,
               null != secRequest ? secRequest.SecurityEntitlements : null);

            // Record the times of this operation
            if (null != state.Securities)
               foreach(Security sec in state.Securities)
                  _securityEntitlementsChecked[sec] = DateTime.Now;

            if (null != state.ServerApiLicenses)
               foreach(ServerApiLicense license in state.ServerApiLicenses)
                  this._userEntitlementsChecked[license.UUID] = DateTime.Now;

            if (state.ProcessRestrictions)
               foreach(ServerApiLicense license in state.ServerApiLicenses) 
                  _userRestrictionsChecked[license.UUID] = DateTime.Now;

            // Insert the results into the DataSet if DataSet was requested
            if (state.BuildDataSet)
               state.EntitlementsDataSet = _getEntitlementsDataSet(adjustedTimeout);

            state.CompletedSuccessfully = true;
         }
         catch (TimeoutException te)
         {
            Logger.WriteLineIf(TraceLevel.Warning, 
               "TimeoutException in \"UpdateLocalCacheImpl\". {0}", 
               te.ToString());
            errorRow = this._errorTable.NewRow();
            errorRow["Category"] = te.GetType().Name;
            errorRow["Message"] = te.Message;
         }
         catch (InvalidUserCredentialsException ine)
         {
            state.EntitlementsException = ine;
            Logger.WriteLineIf(TraceLevel.Warning, 
               "InvalidUserCredentialsException in \"UpdateLocalCacheImpl\". {0}",
               ine.ToString()); 
            errorRow = this._errorTable.NewRow();
            errorRow["Category"] = ine.GetType().Name;
            errorRow["Message"] = ine.Message;
            if (synchronousRequest) throw;
         }
         catch (DataLimitExceededException dle)
         {
            state.EntitlementsException = dle;
            Logger.WriteLineIf(TraceLevel.Warning,  
               "DataLimitExceeded Exception in \"UpdateLocalCacheImpl\". {0}",
               dle.ToString());
            errorRow = this._errorTable.NewRow();
            errorRow["Category"] = dle.GetType().Name;
            errorRow["Message"] = dle.Message;
            if (synchronousRequest) throw;
         }
         catch (InvalidApiInstallationException iae)
         {
            state.EntitlementsException = iae;
            Logger.WriteLineIf(TraceLevel.Warning, 
               "InvalidApiInstallation Exception in \"UpdateLocalCacheImpl\". {0}",
               iae.ToString());
            errorRow = this._errorTable.NewRow();
            errorRow["Category"] = iae.GetType().Name;
            errorRow["Message"] = iae.Message;
            if (synchronousRequest) throw;
         }
         catch(MarketDataAdapterNotStartedException ne)
         {
            state.EntitlementsException = ne;
            Logger.WriteLineIf(TraceLevel.Warning, 
               "MarketDataNotStartedException in \"UpdateLocalCacheImpl\". {0}",
               ne.ToString());
            errorRow = this._errorTable.NewRow();
            errorRow["Category"] = ne.GetType().Name;
            errorRow["Message"] = ne.Message;
            if (synchronousRequest) throw;
         }
         catch(Exception e)
         {
            state.EntitlementsException = e;
            Logger.WriteLineIf(TraceLevel.Warning,
               "Exception in \"UpdateLocalCacheImpl\". {0}", e.ToString());
            errorRow = this._errorTable.NewRow();
            errorRow["Category"] = e.GetType().Name;
            errorRow["Message"] = e.Message;
            if (synchronousRequest) throw;
         }
         finally
         {
            // The error row is stamped and added in finally, whichever catch created it, and
            // always before the sub-requests are disposed.
            if (null != errorRow)
            {
               errorRow["DateTime"] = DateTime.Now;
               _errorTable.Rows.Add(errorRow);
            }
            if (null != userRequest)
               userRequest.Dispose();
            if (null != secRequest)
               secRequest.Dispose();
            if (null != restRequest)
               restRequest.Dispose();
         }
      }

		/// <summary>
		/// Dedup entitlements returned by AEID (API Entitlements Server) in properties
		/// of ServerApiUserEntitlements and ServerApiSecurityEntitlements.  XML Serialization
		/// properties of these objects depends upon local de-duping.
		/// </summary>
		private static bool DedupEnts(int[] sortedEnts, out int[] dedupedEnts)
		{
			dedupedEnts = null;

			bool hadDups = false;
			if (null == sortedEnts) return false;
			if (sortedEnts.Length < 2) return false;

			for (int i=1; i<sortedEnts.Length; i++)
				if (sortedEnts[i] == sortedEnts[i-1])
				{
					hadDups = true;
					break;
				}

			if (hadDups)
			{
				ArrayList dedups = new ArrayList();
				dedups.Add(sortedEnts[0]);
				for (int i=1; i<sortedEnts.Length; i++)
					if (sortedEnts[i] != sortedEnts[i-1])
						dedups.Add(sortedEnts[i]);

				if (dedups.Count > 0)
				{
					dedupedEnts = new int[dedups.Count];
					for (int i=0; i<dedups.Count; i++)
						dedupedEnts[i] = (int) dedups[i];
				}
			}

			return hadDups;
		}

		private void UpdateLocalCacheImplAppendResults(ServerApiUserEntitlements[] userReqs, 
			ServerApiSecurityEntitlements[] secReqs, ServerApiUserRestrictions[] userRestrictions, int timeoutMilliseconds)
		{
			// Synchronize access to internal data with mutex, since this non-static method might process repeated
			// calls from API user.
			bool acquiredMutex = false;
			try 
			{
				// exitContext is true here, unlike the other waits, so a synchronization context
				// is left while waiting.
				acquiredMutex  = _entitlementsMutex.WaitOne(timeoutMilliseconds, true);
				if(!acquiredMutex) 
					throw new TimeoutException(String.Format("Timed out after {0} minutes.", (double) timeoutMilliseconds / 1000 / 60));

				if (null != userReqs) 
				{
					foreach (ServerApiUserEntitlements userEnts in userReqs)
						if (!userEnts.IsError) 
							_userEntitlements[userEnts.UserIdentity.UUID] = userEnts;
						else 
						{
                     // A user whose lookup failed is removed, so stale entitlements are not
                     // reported alongside the new error row.
                     if (_userEntitlements.Contains(userEnts.UserIdentity.UUID))
                        _userEntitlements.Remove(userEnts.UserIdentity.UUID);

							DataRow errorRow = this._errorTable.NewRow();
                     errorRow["Category"] = userEnts.Error.DisplayName;
							errorRow["Message"] = userEnts.ErrorDescription;
							errorRow["Code"] = userEnts.Error.Code;
                     // -1 marks an error row that came from a per-user result rather than from a
                     // service call.
                     errorRow["ServiceCode"] = -1;
							errorRow["DateTime"] = DateTime.Now;
							_errorTable.Rows.Add(errorRow);
						}
				}

				if (null != secReqs) 
				{
					foreach (ServerApiSecurityEntitlements secEnts in secReqs)
						_securityEntitlements[secEnts.Security] = secEnts;
				}

				if (null != userRestrictions) 
				{
					foreach (ServerApiUserRestrictions userRestriction in userRestrictions)
						_userRestrictions[userRestriction.ServerApiUserIdentity.UUID] = userRestriction;
				}
			} 
			finally
			{
				if(acquiredMutex) 
					_entitlementsMutex.ReleaseMutex();
			}
		}
	

		/// <summary>
		/// With copyInternalTables false, the internal tables are cloned for schema only, giving
		/// the empty DataSet layout; true copies their rows as well.
		/// </summary>
		private DataSet CreateDataSet(bool copyInternalTables)
		{
			DataSet ds = new DataSet();

			DataTable usersTable = new DataTable("TalrotroUsers");
			usersTable.Columns.Add(new DataColumn("UUID", typeof(Int32)));
			usersTable.Columns.Add(new DataColumn("SID", typeof(Int32)));
			usersTable.Columns.Add(new DataColumn("SIDInstance", typeof(Int32)));
			usersTable.Columns.Add(new DataColumn("TerminalSID", typeof(Int32)));
			usersTable.Columns.Add(new DataColumn("TerminalSIDInstance", typeof(Int32)));
			usersTable.Columns.Add(new DataColumn("CustomerAlias", typeof(string)));
			usersTable.PrimaryKey = new DataColumn[] {usersTable.Columns[0]};

			DataTable userEntitlementsTable = new DataTable("UserEntitlements");
			userEntitlementsTable.Columns.Add(new DataColumn("UUID",typeof(Int32)));
			userEntitlementsTable.Columns.Add(new DataColumn("EID", typeof(Int32)));
			userEntitlementsTable.PrimaryKey = new DataColumn[] {userEntitlementsTable.Columns["UUID"], 
																													userEntitlementsTable.Columns["EID"]};

			DataTable securitiesTable = new DataTable("Securities");
			securitiesTable.Columns.Add(new DataColumn("Security", typeof(string)));
			securitiesTable.PrimaryKey = new DataColumn[] {securitiesTable.Columns[0]};

			DataTable entitlementsTable = new DataTable("Entitlements");
			entitlementsTable.Columns.Add(new DataColumn("EID",typeof(Int32)));
			entitlementsTable.Columns.Add(new DataColumn("Description", typeof(string)));
			entitlementsTable.PrimaryKey = new DataColumn[] {entitlementsTable.Columns["EID"]};

			DataTable userRestrictionsTable = new DataTable("UserRestrictions");
			userRestrictionsTable.Columns.Add(new DataColumn("UUID", typeof(Int32)));
			userRestrictionsTable.Columns.Add(new DataColumn("EID", typeof(Int32)));
			userRestrictionsTable.Columns.Add(new DataColumn("PricingClass", typeof(Int32)));
			userRestrictionsTable.Columns.Add(new DataColumn("PricingSource", typeof(Int32)));
			userRestrictionsTable.Columns.Add(new DataColumn("MismatchReasonCode", typeof(Int32)));
			userRestrictionsTable.Columns.Add(new DataColumn("ASID_MOPLevel", typeof(Int32)));
			userRestrictionsTable.Columns.Add(new DataColumn("ASID_ShowInsidePrice", typeof(Int32)));
			userRestrictionsTable.Columns.Add(new DataColumn("USER_MOPLevel", typeof(Int32)));
			userRestrictionsTable.Columns.Add(new DataColumn("USER_ShowInsidePrice", typeof(Int32)));
			userRestrictionsTable.PrimaryKey = new DataColumn[] {userRestrictionsTable.Columns["UUID"], 
																														userRestrictionsTable.Columns["EID"]};

			DataTable restrictionReasonsTable = new DataTable("RestrictionReasons");
			restrictionReasonsTable.Columns.Add(new DataColumn("MismatchReasonCode", typeof(Int32)));
			restrictionReasonsTable.Columns.Add(new DataColumn("Description", typeof(string)));
			restrictionReasonsTable.PrimaryKey = new DataColumn[] {restrictionReasonsTable.Columns["MismatchReasonCode"]};

			DataTable customerTalrotroUsers = new DataTable("CustomerTalrotroUsers");
			customerTalrotroUsers.Columns.Add(new DataColumn("CustomerId", typeof(string)));
			customerTalrotroUsers.Columns.Add(new DataColumn("UUID", typeof(Int32)));

			ds.Tables.Add(usersTable);
			ds.Tables.Add(userEntitlementsTable);
			ds.Tables.Add(securitiesTable);

			try
			{
				lock(_internalTablesLock)
				{
               if (copyInternalTables)
               {
			         ds.Tables.Add(_userSecurityEntitlementsTable.Copy());
			         ds.Tables.Add(_securityEntitlementsTable.Copy());
               }
               else
               {
			         ds.Tables.Add(this._userSecurityEntitlementsTable.Clone());
			         ds.Tables.Add(_securityEntitlementsTable.Clone());
               }
				}
			}
			catch (Exception e)
			{
				Logger.WriteLineIf(TraceLevel.Warning, "Exception while adding \"UserSecurityEntitlementsTable\" to DataSet. {0}", e.ToString());
				throw;
			}

			ds.Tables.Add(entitlementsTable);
			ds.Tables.Add(userRestrictionsTable);
			ds.Tables.Add(restrictionReasonsTable);

			try
			{
            if (copyInternalTables)
				   ds.Tables.Add(_errorTable.Copy());
            else
				   ds.Tables.Add(_errorTable.Clone());
			}
			catch (Exception e)
			{
				Logger.WriteLineIf(TraceLevel.Warning, 
					"Exception while adding \"ErrorTable\" to DataSet. {0}", e.ToString());
				throw;
			}

			ds.Tables.Add(customerTalrotroUsers);

			return ds;
		}

		private void PopulateSecuritiesTables(DataTable securitiesTable, DataTable entitlementsTable, ServerApiSecurityEntitlements[] secEnts)
		{
			for(int i=0; i<secEnts.Length; i++) 
			{
				// Securities, EIDs and user rows are shared across sources, so each is inserted
				// only if its key is missing; without this Rows.Add would throw on a duplicate
				// primary key.
				if (!securitiesTable.Rows.Contains(secEnts[i].Security.DisplayName))
				{
					DataRow secRow = securitiesTable.NewRow();
					secRow["Security"] = secEnts[i].Security.DisplayName;
					securitiesTable.Rows.Add(secRow);
				}
				if (secEnts[i].EntitlementIds != null) 
				{
					foreach (int eid in secEnts[i].EntitlementIds)
					{
						if (!entitlementsTable.Rows.Contains(eid))
						{
							DataRow entsRow = entitlementsTable.NewRow();
							entsRow["EID"] = eid;
							entitlementsTable.Rows.Add(entsRow);
						}
					}
				}
			}
		}

      private void PopulateUserTables(DataTable usersTable, DataTable userEntitlementsTable,
         DataTable entitlementsTable, ServerApiUserEntitlements[] userEnts)
		{
			for(int i=0; i<userEnts.Length; i++) 
			{
				if (!usersTable.Rows.Contains(userEnts[i].UserIdentity.UUID))
				{
					DataRow userRow = usersTable.NewRow();
					userRow["UUID"] = userEnts[i].UserIdentity.UUID;
					userRow["SID"] = userEnts[i].UserIdentity.SID;
					userRow["SIDInstance"] = userEnts[i].UserIdentity.SIDInstance;
					userRow["TerminalSID"] = userEnts[i].UserIdentity.TerminalSID;
					userRow["TerminalSIDInstance"] = userEnts[i].UserIdentity.TerminalSIDInstance;
					userRow["CustomerAlias"] = userEnts[i].UserIdentity.CustomerAlias;
					usersTable.Rows.Add(userRow);
				}
				if (userEnts[i].EntitlementIds != null) 
				{
					foreach (int eid in userEnts[i].EntitlementIds) 
					{
						object[] entPositions = new object[]{userEnts[i].UserIdentity.UUID, eid};
						if (!entitlementsTable.Rows.Contains(eid))
						{
							DataRow entsRow = entitlementsTable.NewRow();
							entsRow["EID"] = eid;
							entitlementsTable.Rows.Add(entsRow);
						}
						if (!userEntitlementsTable.Rows.Contains(entPositions)) 
						{
							DataRow userEntsRow = userEntitlementsTable.NewRow();
							userEntsRow["UUID"] = userEnts[i].UserIdentity.UUID;
							userEntsRow["EID"] = eid;
							userEntitlementsTable.Rows.Add(userEntsRow);
						}
					}
				}
			}
		}

      private void PopulateRestrictionTables(DataTable userRestrictionsTable, DataTable restrictionReasonsTable,
         DataTable entitlementsTable, ServerApiUserRestrictions[] userRestrictions)
      {
         for (int i=0; i<userRestrictions.Length; i++)
         {
            if(!userRestrictions[i].HasRestrictions)
               continue;

            foreach (Restriction r in userRestrictions[i].Restrictions)
            {
               int eid = r.RestrictedProduct.EID;
               if (!entitlementsTable.Rows.Contains(eid))
               {
                  DataRow entsRow = entitlementsTable.NewRow();
                  entsRow["EID"] = eid;
                  entitlementsTable.Rows.Add(entsRow);
               }

               object[] entPositions = new object[]{userRestrictions[i].ServerApiUserIdentity.UUID, eid};
               // The reason code row is added only with the first restriction row for each
               // UUID/EID pair; a repeated pair is skipped, so the reason table has no orphan
               // codes.
               if (!userRestrictionsTable.Rows.Contains(entPositions)) 
               {
                  // ensure uniqueness
                  if (!restrictionReasonsTable.Rows.Contains(r.RestrictionMismatchReasonCode))
                  {
                     DataRow restRow = restrictionReasonsTable.NewRow();
                     restRow["MismatchReasonCode"] = r.RestrictionMismatchReasonCode;
                     restRow["Description"] = 
                        Restriction.GetMismatchReasonCodeDescription(r.RestrictionMismatchReasonCode);
                     restrictionReasonsTable.Rows.Add(restRow);
                  }

                  DataRow userRestRow = userRestrictionsTable.NewRow();
                  userRestRow["UUID"] = userRestrictions[i].ServerApiUserIdentity.UUID;
                  userRestRow["EID"] = eid;
                  userRestRow["PricingClass"] = r.RestrictedProduct.PricingClass;
                  userRestRow["PricingSource"] = r.RestrictedProduct.PricingSource;
                  userRestRow["MismatchReasonCode"] = r.RestrictionMismatchReasonCode;
                  userRestRow["ASID_MOPLevel"] = r.AsidMOPLevel;
                  userRestRow["ASID_ShowInsidePrice"] = r.AsidShowInsidePrice;
                  userRestRow["USER_MOPLevel"] = r.UserMOPLevel;
                  userRestRow["USER_ShowInsidePrice"] = r.UserShowInsidePrice;
                  userRestrictionsTable.Rows.Add(userRestRow);
               }
            }
         }
      }

      private void PopulateDataSet(DataSet entitlementsDataSet, 
         ServerApiUserEntitlements[] userEnts, 
         ServerApiSecurityEntitlements[] secEnts, 
         ServerApiUserRestrictions[] userRestrictions)
      {
         DataTable usersTable, userEntitlementsTable, securitiesTable, entitlementsTable,
            userSecurityEntitlementsTable, userRestrictionsTable, restrictionReasonsTable, 
            errorTable;

         ExtractDataTables(entitlementsDataSet, out usersTable, out userEntitlementsTable, 
            out securitiesTable, out entitlementsTable, out userSecurityEntitlementsTable,
            out userRestrictionsTable, out restrictionReasonsTable, out errorTable);

         try
			{
            if (null != userEnts)
               PopulateUserTables(usersTable,userEntitlementsTable,entitlementsTable,userEnts);

            if (null != secEnts)
               PopulateSecuritiesTables(securitiesTable,entitlementsTable,secEnts);

            if (null != userRestrictions)
               PopulateRestrictionTables(userRestrictionsTable, restrictionReasonsTable,
                  entitlementsTable, userRestrictions);
			}
			catch (Exception e)
			{
				Logger.WriteLineIf(TraceLevel.Warning, "Exception in \"BuildFullDataSet\" {0}", e.ToString());
				throw;
			}
      }

		private void UpdateLocalCacheUserSecurityEntitlementsTable(ServerApiUserEntitlements[] userReqs, 
			ServerApiSecurityEntitlements[] secReqs)
		{
			// The joined user/security table needs both sides; a request with only users or only
			// securities leaves it unchanged.
			if (null == userReqs || null == secReqs)
				return;

			lock (_internalTablesLock)
			{
				// Remove existing rows for all security requests.  These will be replaced immediately
				// from the secReqs array.
				for(int i=0; i<secReqs.Length;i++) 
				{
					DataRow[] rowsSec = GetRowsSecurityEntitlementsTable(secReqs[i].Security);
					if (rowsSec != null) 
					{
						foreach (DataRow rowSec in rowsSec)
							_securityEntitlementsTable.Rows.Remove(rowSec);
					}
					for(int j=0; j<userReqs.Length; j++) // for each user, for each security
					{
						DataRow[] rowsUserSec = GetRowsUserSecurityEntitlementsTable(userReqs[j].UserIdentity.UUID,
							secReqs[i].Security);
						if (rowsUserSec != null) 
						{
							foreach (DataRow rowUserSec in rowsUserSec)
								_userSecurityEntitlementsTable.Rows.Remove(rowUserSec);
						}
					}
				}

				_userSecurityEntitlementsTable.BeginLoadData();
				_securityEntitlementsTable.BeginLoadData();
				try 
				{
					// Load sec/ent and user/sec/ent info.  A security and a user must have EIDs 
					// in "common" for the permissions to appear in "_userSecuritesTable"
					for(int i=0; i<secReqs.Length;i++) 
					{
						if (null != secReqs[i].EntitlementIds) 
						{
							object[] secEids = new object[] {secReqs[i].Security.DisplayName, null};
							foreach (int secEid in secReqs[i].EntitlementIds) 
							{
								// do the securities entitlements
								secEids[1] = secEid;
								// With a primary key of Security+EID, LoadDataRow updates an
								// existing row rather than adding a duplicate key.
								_securityEntitlementsTable.LoadDataRow(secEids, true);
							}
							for(int j=0; j<userReqs.Length; j++)  // for each user, for each security
							{
								if (null != userReqs[j].EntitlementIds) 
								{
									// MergeUserSecEids relies on the user's EIDs being sorted for
									// BinarySearch; SortEids runs before this call to ensure that.
									int[] mergedEids = MergeUserSecEids(userReqs[j].EntitlementIds,
										secReqs[i].EntitlementIds);
									if (null != mergedEids) 
									{
										object[] userSecRow = new object[] {userReqs[j].UserIdentity.UUID, 
																															 secReqs[i].Security.DisplayName, 
																															 -1, DateTime.Now};
										foreach (int mergedEid in mergedEids) 
										{
											userSecRow[2] = mergedEid;
											_userSecurityEntitlementsTable.LoadDataRow(userSecRow, false);
										}
									}
								}
							}
						}
						else if (!secReqs[i].IsError)
						{
							// No entitlement on this security for any user - do the securities entitlements
							object[] secEids = new object[] {secReqs[i].Security.DisplayName, null};
							// EID 0 marks a security that resolved without error but carries no
							// entitlements, so it still has a row and the local check can count
							// it.
							secEids[1] = 0;
							_securityEntitlementsTable.LoadDataRow(secEids, true);

							for(int j=0; j<userReqs.Length; j++)  // for each user, for each security
							{
								if (null != userReqs[j].EntitlementIds) 
								{
									// Do the users entitlements
									object[] userSecRow = new object[] {userReqs[j].UserIdentity.UUID, 
																														 secReqs[i].Security.DisplayName, 
																														 -1, DateTime.Now};
									// The matching user row also uses EID 0, so users with any
									// entitlement list match the security's single 0 row one to
									// one.
									userSecRow[2] = 0;
									_userSecurityEntitlementsTable.LoadDataRow(userSecRow, false);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					Logger.WriteLineIf(TraceLevel.Warning, "Exception in \"UpdateLocalCacheUserSecurityEntitlementsTable\" {0}", e.ToString());
					throw;
				}
			}
			// EndLoadData runs after the lock is released and is skipped if loading throws, which
			// leaves the tables in load mode.
			_userSecurityEntitlementsTable.EndLoadData();
			_securityEntitlementsTable.EndLoadData();
		}

		/// <summary>
		/// Returns the EIDs shared by a sorted user list and a security list, each only once, or
		/// null when none are shared. Example: user {3,5,9} and security {5,9,12} give {5,9}.
		/// </summary>
		private int[] MergeUserSecEids(int[] userEids, int[] secEids)
		{
			if (null == secEids || null == userEids)
				return null;

			ArrayList MergedEids = new ArrayList();
			foreach (int secEid in secEids)
				if (Array.BinarySearch(userEids, secEid) >= 0)
				{
					if (!MergedEids.Contains(secEid))
						MergedEids.Add(secEid);
				}

			if (MergedEids.Count > 0)
				return (int[]) MergedEids.ToArray(typeof(int));
			
			return null;
		}

		private DataRow[] GetRowsSecurityEntitlementsTable(Security security)
		{
			lock (_internalTablesLock)
			{
				if (_securityEntitlementsTable.Rows.Count == 0) 
					return null;

				string filter = String.Format("Security='{0}'", EscapeFilterValue(security.DisplayName));
				return _securityEntitlementsTable.Select(filter);
			}
		}

		private DataRow[] GetRowsUserSecurityEntitlementsTable(int UUID, Security security)
		{
			lock (_internalTablesLock)
			{
				if (_userSecurityEntitlementsTable.Rows.Count == 0) 
					return null;

				// The UUID is quoted and relies on DataTable conversion from string to the Int32
				// column for the comparison.
				string filter = String.Format("UUID='{0}' AND Security='{1}'", UUID, EscapeFilterValue(security.DisplayName));
				return _userSecurityEntitlementsTable.Select(filter);
			}
		}

		private bool IsUserEntitledForSecurityLocal(ServerApiLicense sapiLicense, Security security)
		{
			DataRow[] userSecRows = null;
			DataRow[] secRows = null;
			lock (_internalTablesLock)
			{
				secRows = GetRowsSecurityEntitlementsTable(security);
				if (secRows != null && secRows.Length == 0)
					secRows = null;
				if (secRows != null) 
				{
					userSecRows = GetRowsUserSecurityEntitlementsTable(sapiLicense.UUID, security);
					if (userSecRows != null && userSecRows.Length == 0)
						userSecRows = null;
				}
			}
			// A user counts as entitled only when a user/security row exists for every
			// security/EID row of that security; a security with no rows at all, or a user with
			// none, yields false.
			return(userSecRows != null && secRows != null && userSecRows.Length == secRows.Length);
		}

      private bool _IsUserRestricted(ServerApiLicense serverApiLicense, DateTime refreshIfOlderThan, int timeoutMilliseconds)
      {
         if (!_localCacheIncludesUserRestrictionData)
            throw new ApplicationException(_includeRestrictionsNotTrue);

         // default value
         bool isUserRestricted = false;

         // first query the current cache
         if (null != _userRestrictions && _userRestrictions.Count > 0)
         {
            ServerApiUserRestrictions restrictions = (ServerApiUserRestrictions)(_userRestrictions[serverApiLicense.UUID]);
            if (null != restrictions)
               isUserRestricted = restrictions.HasRestrictions;
         }

         // determine whether to requery the cache now
         bool inCache = true;
         // A missing entry, or one older than refreshIfOlderThan, forces a server query; otherwise
         // the cached answer is returned even if it is false.
         if(!_userRestrictionsChecked.Contains(serverApiLicense.UUID)  
            || (DateTime) _userRestrictionsChecked[serverApiLicense.UUID] < refreshIfOlderThan)
            inCache = false;

         if (inCache)  
            return isUserRestricted;

         // if not in the cache or is out of date then requery
         ServerApiLicense[] licenses = new ServerApiLicense[]{serverApiLicense};
         // This runs synchronously on the calling thread with restrictions only: no securities, no
         // entitlements, no DataSet. Errors are rethrown to the caller.
         EntitlementsRequestStateUpdateLocalCache state = new EntitlementsRequestStateUpdateLocalCache(
            true, 
            timeoutMilliseconds, 
            licenses, 
            null, 
            true, 
            false,
            false); 

         try
         {
            _theEntitlementsManager.UpdateLocalCacheImpl(state);
         }
         catch(Exception e)
         {
            Logger.WriteLineIf(TraceLevel.Warning, 
               "Exception thrown from \"UpdateLocalCacheImpl\" in \"_IsUserRestricted\": {0}", e.ToString());
            throw;
         }

         // query the cache now
         if (null != _userRestrictions && _userRestrictions.Count > 0)
         {
            ServerApiUserRestrictions restrictions = _userRestrictions[serverApiLicense.UUID] as ServerApiUserRestrictions;
            if (null != restrictions && restrictions.HasRestrictions)
               return true;
         }

         return false;
      }

      private bool _IsUserEntitledForSecurity(ServerApiLicense serverApiLicense, Security security, 
         DateTime refreshIfOlderThan, int timeoutMilliseconds)
      {
			if (!_localCacheIncludesEntitlementsData)
				throw new ApplicationException(_includeEntitlementsNotTrue);

         bool havePermission = IsUserEntitledForSecurityLocal(serverApiLicense, security);

			bool inCache = true;
			// The result is served from the cache only when both the user and the security were
			// checked on or after refreshIfOlderThan.
			if(!_userEntitlementsChecked.Contains(serverApiLicense.UUID) 
				|| !_securityEntitlementsChecked.Contains(security)
				|| (DateTime) _userEntitlementsChecked[serverApiLicense.UUID] < refreshIfOlderThan
				|| (DateTime) _securityEntitlementsChecked[security] < refreshIfOlderThan) 
				inCache = false;

			if (inCache)  
				return havePermission;

			try
			{
				ServerApiLicense[] licenses = new ServerApiLicense[]{serverApiLicense};
				SecurityCollection secs = new SecurityCollection(new Security[]{security});
				// Asks for entitlements only, not restrictions, so a restricted user may still
				// read as entitled here.
				EntitlementsRequestStateUpdateLocalCache state = 
               new EntitlementsRequestStateUpdateLocalCache(true, timeoutMilliseconds, licenses, secs,
                  false, true, false);
				_theEntitlementsManager.UpdateLocalCacheImpl(state);
			}
			catch (Exception e)
			{
				Logger.WriteLineIf(TraceLevel.Warning, 
					"Exception from \"UpdateLocalCacheImpl\" in \"IsUserEntitledForSecurity\": {0}", e.ToString());
				throw;
			}

         return IsUserEntitledForSecurityLocal(serverApiLicense, security);
		}

      // this method builds an entitlements DataSet.  This mechanism may block
		// for a long time while the Data is returned
		private DataSet _getEntitlementsDataSet(int timeoutMilliseconds)
		{
			// Temporarily hold tables within internal cache.
			DataSet ds = null;
			bool acquiredMutex = false;
			try 
			{
				acquiredMutex  = _entitlementsMutex.WaitOne(timeoutMilliseconds, true);
				if(!acquiredMutex) 
               throw new TimeoutException(
                  String.Format("Timed out after {0} milliseconds.", timeoutMilliseconds));

				ServerApiUserEntitlements[] userEnts = GetUserEntitlementsArray();
				ServerApiSecurityEntitlements[] secEnts = GetSecurityEntitlementsArray();
			   ServerApiUserRestrictions[] userRestrictions = GetUserRestrictionsArray();

				ds = CreateDataSet(true);
				// The mutex is released as soon as the cache has been copied into arrays and
				// tables, so the slow table population and relation building below do not block
				// other cache users.
				_entitlementsMutex.ReleaseMutex();
				// Clearing the flag keeps the finally block from releasing a mutex this thread no
				// longer owns.
				acquiredMutex = false;

				// Populate work tables using local method and local data in "DataSet"
            PopulateDataSet(ds, userEnts, secEnts, userRestrictions);
				UpdateUserCustomerTalrotroUsers(ds.Tables["CustomerTalrotroUsers"],
					ds.Tables["TalrotroUsers"]);
            SetupRelationships(ds);
			}
			finally
			{
				if(acquiredMutex) _entitlementsMutex.ReleaseMutex();
			}

			return ds;
		}

		private void UpdateUserCustomerTalrotroUsers(DataTable customerUsers, DataTable blpUsers)
		{
			customerUsers.BeginLoadData();
			object[] data = new object[2];
			try 
			{
				foreach(DataRow blpUserRow in blpUsers.Rows)
				{
					// Only UUID is filled in; CustomerId is left null for each user row.
					data[1] = blpUserRow["UUID"];
					customerUsers.LoadDataRow(data, false);
				}
			}
			finally
			{
				customerUsers.EndLoadData();
			}
		}

      private ServerApiUserEntitlements[] GetUserEntitlementsArray()
		{
			ServerApiUserEntitlements[] users = null;
			if (_userEntitlements.Values.Count > 0)
			{
				users = new ServerApiUserEntitlements[_userEntitlements.Values.Count];
				_userEntitlements.Values.CopyTo(users, 0);
			}
         return users;
		}

      private ServerApiSecurityEntitlements[] GetSecurityEntitlementsArray()
		{
			ServerApiSecurityEntitlements[] secs = null;
			if (_securityEntitlements.Values.Count > 0)
			{
				secs = new ServerApiSecurityEntitlements[_securityEntitlements.Values.Count];
				_securityEntitlements.Values.CopyTo(secs, 0);
			}
         return secs;
		}

      private ServerApiUserRestrictions[] GetUserRestrictionsArray()
      {
         ServerApiUserRestrictions[] userRests = null;
         if (_userRestrictions.Count > 0)
         {
            userRests = new ServerApiUserRestrictions[_userRestrictions.Count];
            _userRestrictions.Values.CopyTo(userRests, 0);
         }
         return userRests;
      }
		#endregion

      #region Public API Exceptions 
      /// <summary>
      /// Exception thrown when duplicate arguments are passed to an "UpdateLocalCache" family 
      /// of methods.
      /// </summary>
      public class DuplicateArgumentException: ArgumentException
      {
         private object[] _dupList;

         /// <summary>
         /// Creates an exception without message or duplicate list.
         /// </summary>
         public DuplicateArgumentException() 
         {
         }

         internal DuplicateArgumentException(string msg)
            : base(msg)
         {
         }

         internal DuplicateArgumentException(string msg, string param)
            : base(msg, param)
         {
         }

         internal DuplicateArgumentException(string msg, string param, object[] dupList)
            : base(msg, param)
         {
            this._dupList = dupList;
         }

         /// <summary>
         /// Returns list of duplicate objects which caused exception during argument validation.
         /// Type of object depends upon method called when exception was instantiated.
         /// </summary>
         public object[] DuplicateList
         {
            get {return this._dupList;}
         }
      }
      #endregion

      #region Private providers
      private static object _entitlementsSingletonLock = new object();
      /// <summary>
      /// A single instance is created during type initialization, and every static member works
      /// through it.
      /// </summary>
      private static readonly EntitlementsManager _theEntitlementsManager = new EntitlementsManager ();

		// private delegate allows asynchronous requests
		private delegate void EntitlementsDelegate(EntitlementsRequestState requestState);

		private event EntitlementsRequestCompleteHandler _requestCompleteEvent;
		private DataTable _userSecurityEntitlementsTable;
      private DataTable _securityEntitlementsTable;
      private DataTable _errorTable;

		// used access to "_userSecurityEntitlementsTable" in methods that may be invoked from multiple threads
		private object _internalTablesLock;

      private HybridDictionary _userEntitlements; // ServerApiUserEntitlements
      private HybridDictionary _securityEntitlements;  // ServerApiSecurityEntitlements
		private HybridDictionary _userRestrictions;  // ServerApiUserRestrictions

      private HybridDictionary _userEntitlementsChecked; // Date time when user's entitlements were last checked
      private HybridDictionary _securityEntitlementsChecked; // Date time when security's entitlements were last checked
      private HybridDictionary _userRestrictionsChecked; // Date time when user's restrictions were last checked

      private System.Threading.Mutex _entitlementsMutex;
		private bool _localCacheIncludesUserRestrictionData;
		private bool _localCacheIncludesEntitlementsData;
      private ExpiringCache _expiringCache;

      // default value for asynchronous requests
      private const int _defaultUpdateMilliseconds = 20 * 60 * 1000; // 20 minutes for asynchronous requests

      /// <summary>
      /// 1000 × 1,200,000 = 1,200,000,000 ms, about 13.9 days; this still fits in an Int32.
      /// </summary>
      private const int _defaultMutexWaitMilliseconds = 1000 * _defaultUpdateMilliseconds;
      private const int _requestCacheExpirationBuffer = 10000;

      private const int _defaultIsEntitledRestrictedMilliseconds = 30 * 1000; // 30 seconds for IsEntitled and IsRestricted
      private const int _defaultFromDays = 1;

		private const string _removeDupUsers = "Please remove duplicate user licenses and resbubmit request.";
		private const string _removeDupSecs = "Please remove duplicate securities and resubmit request.";

		private const string _mustHaveLicenseInfo = "You must provide at least 1 user license when EntitlementsManager is processing Restrictions only. If you wish to process Entitlements then set the \"IncludeEntitlements\" property to true.";
		private const string _securitiesNotProcessed = "It is invalid to pass Securities as an argument  to any EntitlementsManager method when processing Restrictions only. If you wish to process Entitlements then set the \"IncludeEntitlements\" property to true";

		private const string bothFalseErrMsg = "Cannot set both \"IncludeEntitlements\" and \"IncludeRestrictions\" to false";
		private const string _includeRestrictionsNotTrue = "The value of  EntitlementsManager.IncludeRestriction must be set to true";
		private const string _includeEntitlementsNotTrue = "The value of  EntitlementsManager.IncludeEntitlements must be set to true";

      #region Classes for collecting parameters within the System.IAsyncResult.AsyncState member.
      private class EntitlementsRequestState
      {
         internal readonly Guid RequestId;
         internal readonly int TimeoutMilliseconds;
         internal readonly bool ProcessSynchronously;
         internal bool CompletedSuccessfully;
         internal DataSet EntitlementsDataSet;
         internal Exception EntitlementsException;
         private int _isCancelled;

         internal EntitlementsRequestState(bool processSynchronously, int timeout)
         {
            this.RequestId = Guid.NewGuid();
            TimeoutMilliseconds = timeout;
            ProcessSynchronously = processSynchronously;
            CompletedSuccessfully = false;
            EntitlementsDataSet = null;
         }

         internal bool IsCancelled
         {
            get 
            {
               // The comparand 2 never equals a stored value of 0 or 1, so this exchange never
               // writes and acts only as an atomic read of the flag.
               return (1 == Interlocked.CompareExchange(ref (this._isCancelled), 1, 2));
            }
         }

         internal void Cancel()
         {
            Interlocked.Exchange(ref this._isCancelled, 1);
         }
      }

      private class EntitlementsRequestStateUpdateLocalCache : EntitlementsRequestState
      {
         internal ServerApiLicense[] ServerApiLicenses;
         internal SecurityCollection Securities;
         internal bool ReturnDataSet;
         internal bool ProcessRestrictions;
         internal bool ProcessEntitlements;
         internal bool BuildDataSet;

         internal ManualResetEvent[] WaitHandles;

         public EntitlementsRequestStateUpdateLocalCache(bool processSynchronously, int timeoutMilliseconds,
            ServerApiLicense[] serverApiLicenses, SecurityCollection securities, bool processRestrictions,
            bool processEntitlements, bool buildDataSet)
            : base(processSynchronously, timeoutMilliseconds)
         {
            this.ServerApiLicenses = serverApiLicenses;
            this.Securities = securities;
            this.ReturnDataSet = false;
            this.ProcessRestrictions = processRestrictions;
            this.ProcessEntitlements = processEntitlements;
            this.BuildDataSet = buildDataSet;
         }

         public bool WaitAll(int timeout)
         {
            bool didSucceed = true;
            // WaitHandle.WaitAll with several handles throws on an STA thread, so STA callers wait
            // on the handles one at a time instead.
            if (ApartmentState.STA != Thread.CurrentThread.GetApartmentState())
               didSucceed = WaitHandle.WaitAll(this.WaitHandles, timeout, false);
            else
            {
               DateTime start = DateTime.Now;
               foreach(WaitHandle wh in this.WaitHandles)
               {
                  if (IsCancelled) break;

                  if (null != wh)
                  {
                     didSucceed = wh.WaitOne(timeout, false);
                     if (!didSucceed)
                        break;
                     TimeSpan wait = DateTime.Now - start;
                     // The elapsed time is measured from the start, yet it is taken off the
                     // remaining timeout after every handle; Milliseconds is only the sub-second
                     // part.
                     timeout -= wait.Milliseconds;
                     if (timeout <= 0)
                        timeout = 500;
                  }
               }
            }
            if (IsCancelled) return false;
            return didSucceed;
         }
      }

      private class EntitlementsRequestStateBuildDatabase: EntitlementsRequestState
      {
         public EntitlementsRequestStateBuildDatabase(bool processSynchronously, int timeoutMilliseconds)
            : base(processSynchronously, timeoutMilliseconds)
         {
         }
      }
      #endregion Classes for collecting parameters within the System.IAsyncResult.AsyncState member.

		#region Internal Private RequestProcessor Class
      private abstract class RequestProcessor: IAsyncResult, IDisposable
      {
         public RequestProcessor(object asyncState, bool startThread)
         {
            this._asyncState = asyncState;
            this._waitHandle = new ManualResetEvent(false);
            this._isCompleted = false;
            _thread = new Thread(new ThreadStart(Execute));
            _thread.IsBackground = true;
            // Subclasses pass false and call StartThread at the end of their own constructors, so
            // Execute never sees their fields unset.
            if (startThread) this._thread.Start();
         }

         /// <summary>
         /// The finalizer closes the wait handle if Dispose was never called.
         /// </summary>
         ~RequestProcessor()
         {
            Dispose();
         }

         public void StartThread()
         {
            this._thread.Start();
         }

         public Exception RequestException
         {
            get {return _requestException;}
         }

         public virtual void Cancel()
         {
            Interlocked.Exchange(ref this._isCancelled, 1);
         }

         public void Dispose()
         {
            // The exchange makes Dispose idempotent, so the finalizer, CacheItemExpired and
            // Execute can all call it and the handle is closed once.
            if(0 == Interlocked.Exchange(ref _isDisposed, 1))
            {
               _waitHandle.Close();
            }
         }
         
         public abstract void Execute();

         protected readonly ManualResetEvent _waitHandle;
         protected readonly object _asyncState;
         protected bool _isCompleted;
         protected Exception _requestException;
         protected int _isCancelled;
         protected int _isDisposed;

         #region IAsyncResult Interface
         public object AsyncState 
         {
            get {return _asyncState;}
         }

         public bool CompletedSynchronously
         {
            get{return false;}
         }

         public WaitHandle AsyncWaitHandle
         {
            get {return _waitHandle;}
         }

         public bool IsCompleted 
         {
            get {return _isCompleted;}
         }
         #endregion IAsyncResult Interface

         private readonly Thread _thread;
      }
		#endregion

		#region Non-public classes
		private sealed class RequestProcessorGetUserEntitlements: RequestProcessor
		{
			private readonly int _timeoutMilliseconds;
			private readonly ServerApiLicense[] _licenses;
         private ServerApiUserEntitlements[] _userEntitlements;

			public RequestProcessorGetUserEntitlements(ServerApiLicense[] licenses, int timeout) : base(null, false)
			{
				_licenses = licenses;
				_timeoutMilliseconds = timeout;
            StartThread();
			}

			public override void Execute()
			{
				try
				{
					_userEntitlements = LicenseManager.GetUserEntitlements(_licenses, _timeoutMilliseconds);
				}
				catch (Exception intervening)
				{
					_requestException = intervening;
				}

				try // best effort - don't bubble up exception
				{
					_isCompleted = true;
					// Only an uncancelled request signals its handle; after Cancel the canceller
					// has already set the handles itself.
					if (0 == Interlocked.CompareExchange(ref this._isCancelled, 1, 2)) 
						_waitHandle.Set();
				}
				catch
				{
				}
			}

         public ServerApiUserEntitlements[] UserEntitlements
         {
            get {return _userEntitlements;}
         }
		}

		private sealed class RequestProcessorGetSecurityEntitlements: RequestProcessor
		{
			private readonly int _timeoutMilliseconds;
			private readonly SecurityCollection _secs;
			private ServerApiSecurityEntitlements[] _securityEntitlements;

			public RequestProcessorGetSecurityEntitlements(SecurityCollection secs, int timeout) : base(null, false)
			{
				_secs = secs;
				_timeoutMilliseconds = timeout;
            StartThread();
			}

			public override void Execute()
			{
				try
				{
					_securityEntitlements = LicenseManager.GetSecurityEntitlements(_secs, _timeoutMilliseconds);
				}
				catch (Exception intervening)
				{
					_requestException = intervening;
				}

				try // best effort - don't bubble up exception
				{
					_isCompleted = true;
					if (0 == Interlocked.CompareExchange(ref this._isCancelled, 1, 2)) 
						_waitHandle.Set();
				}
				catch
				{
				}
			}

         public ServerApiSecurityEntitlements[] SecurityEntitlements
         {
            get {return _securityEntitlements;}
         }
		}

		private sealed class RequestProcessorGetUserRestrictions: RequestProcessor
		{
			private readonly int _timeoutMilliseconds;
			private readonly ServerApiLicense[] _licenses;

			public ServerApiUserRestrictions[] _userRestrictions;

			public RequestProcessorGetUserRestrictions(ServerApiLicense[] licenses, int timeout) : base(null, false)
			{
				_licenses = licenses;
				_timeoutMilliseconds = timeout;
            StartThread();
			}

			public override void Execute()
			{
				try
				{
               ArrayList restrictionsList = new ArrayList();
					foreach(ServerApiLicense sapiLicense in _licenses)
					{
						// Checks for cancellation between licenses, so a long list stops after the
						// license in progress.
						if(1 == Interlocked.CompareExchange(ref this._isCancelled, 1, 2)) 
							break;
						ServerApiUserRestrictions restrictions = 
							LicenseManager.GetRestrictions(sapiLicense, _timeoutMilliseconds);
                  restrictionsList.Add(restrictions);
					}
					// A cancelled run, or one with no licenses, publishes no restriction array,
					// and the property stays null.
					if (0 == Interlocked.CompareExchange(ref this._isCancelled, 1, 2) 
                  && restrictionsList.Count > 0)
               {
                     this._userRestrictions = new ServerApiUserRestrictions[restrictionsList.Count];
                     int offset = 0;
                     foreach (ServerApiUserRestrictions sapiRestrictions in restrictionsList)
                        this._userRestrictions[offset++] = sapiRestrictions;
               }
				}
				catch (Exception intervening)
				{
					_requestException = intervening;
				}

				try // best effort - don't bubble up exception
				{
					_isCompleted = true;
					if (0 == Interlocked.CompareExchange(ref this._isCancelled, 1, 2)) 
						_waitHandle.Set();
				}
				catch
				{
				}
			}
         public ServerApiUserRestrictions[] UserRestrictions
         {
            get{return this._userRestrictions;}
         }
		}

		private sealed class RequestProcessorUpdateLocalCache: RequestProcessor
		{
			private EntitlementsDelegate _entitlementsDelegate;
			private System.AsyncCallback _requestCompleteHandler;
			
			public RequestProcessorUpdateLocalCache(EntitlementsDelegate entitlementsDelegate, 
				EntitlementsRequestState requestState, 
				System.AsyncCallback requestCompleteHandler) 
            : base(requestState, false)
			{
				_entitlementsDelegate = entitlementsDelegate;
				_requestCompleteHandler = requestCompleteHandler;
            StartThread();
			}

         public override void Cancel()
         {
            base.Cancel();
            EntitlementsRequestState state = AsyncState as EntitlementsRequestState;
            if (null != state)
            {
               // Setting every sub-request handle wakes the WaitAll in UpdateLocalCacheImpl, which
               // then sees IsCancelled and returns.
               state.Cancel();
               EntitlementsRequestStateUpdateLocalCache statelc = state as EntitlementsRequestStateUpdateLocalCache;
               if (null != statelc && null != statelc.WaitHandles)
               { 
                 foreach (ManualResetEvent wh in statelc.WaitHandles)
                  {
                     wh.Set();
                  }
               }
            }
         }

			public override void Execute()
			{
            try
            {
               // Exceptions are logged and swallowed here; callers read the outcome from the
               // request state, not from this thread.
               _entitlementsDelegate(AsyncState as EntitlementsRequestState);
            }
            catch (Exception e)
            {
               Logger.WriteLineIf(TraceLevel.Warning, 
                  "Exception while calling Executing \"EntitlementsDelegate\": {0}",
                  e.ToString());
            }

            try
            {
					_isCompleted = true;
					if (0 == Interlocked.CompareExchange(ref this._isCancelled, 1, 2)) 
						this._waitHandle.Set();
            }
            catch(Exception e)
            {
               Logger.WriteLineIf(TraceLevel.Warning, 
                  "Exception while setting WaitHandle after Executing \"EntitlementsDelegate\": {0}",
                  e.ToString());
            }
            try
            {
					// The completion callback runs only if the request was not cancelled, so a
					// cancelled request raises no completion event from here.
					if (0 == Interlocked.CompareExchange(ref this._isCancelled, 1, 2)
                  && null != this._requestCompleteHandler)
						this._requestCompleteHandler(this);
            }
            catch(Exception e)
            {
               Logger.WriteLineIf(TraceLevel.Warning,
                  "Exception while calling RequestCompleteHandler: {0}",
                  e.ToString());
            }
            // The processor disposes itself after the callback, which means EndUpdateLocalCache's
            // Dispose call is a no-op.
            Dispose();
			}
		}
		#endregion 
		#endregion 
	}
}
