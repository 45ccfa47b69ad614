using System;
using System.Reflection;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Provides read access to data 'injected' by the generic-client program to the current managed AppDomain.
	/// </summary>
	public sealed class GenericClientInjectedData
	{
		#region data
		private const string _errorMessageNotLoaded = "You must call \"GenericClientInjectedData.Load\" before accessing any other members of this class.";
		private const string _errorMessageNoAppId = "The Generic Client host has not set a value for the GenericClientApplicationId";

		private object _syncObj;
		private bool _applicationIdAvailable;
		private bool _loadHasBeenCalled;
		private byte[] _GenericClientApplicationId;

		#endregion

		#region constructors
		/// <summary>
		/// Constructs a new instance of this class.
		/// </summary>
		public GenericClientInjectedData()
		{
			_syncObj = new object();
		}
		#endregion

		#region properties
		/// <summary>
		/// Loads the data injected by the Generic Client into the memory are of the current process.
		/// </summary>
		/// <remarks>The application must call this method at initialization, before accessing the 
		/// properties of this class.</remarks>
		/// <returns>true if the data has been loaded from the current app domain, false otherwise.</returns>
		public bool Load()
		{
			// Load may be called again. Each call re-queries and overwrites the availability flag.
			lock (_syncObj)
			{
				_loadHasBeenCalled = true;
				_applicationIdAvailable = InvokeQueryAppInfo();
				return _applicationIdAvailable;
			}
		}

		/// <summary>
		/// Returns true if a value has been set for <code>GenericClientApplicationId</code>.
		/// </summary>
		public bool IsGenericClientApplicationIdAvailable
		{
			get
			{
				lock (_syncObj)
				{
					if (!_loadHasBeenCalled)
						throw new GenericClientInjectedDataException(_errorMessageNotLoaded);

					return _applicationIdAvailable;
				}
			}
		}

		/// <summary>
		/// Returns a system-dependent byte representation of the EMRS application ID that has been explicitly designated as for the current 
		/// process by the host GenericClient program.
		/// </summary>
		public byte[] GenericClientApplicationId
		{
			get
			{
				lock (_syncObj)
				{
					if (!_loadHasBeenCalled)
						throw new GenericClientInjectedDataException(_errorMessageNotLoaded);
					if (!_applicationIdAvailable)
						throw new GenericClientInjectedDataException(_errorMessageNoAppId);
					
					return _GenericClientApplicationId;
				}
			}
		}
		#endregion

		#region methods
		/// <summary>
		/// Looks up an object stored in AppDomain data under a fixed key and reflects on its
		/// non-public QueryAppInfo, passing this instance. That object is expected to call back
		/// SetAppId. Success is judged only by the id no longer being null.
		/// </summary>
		internal bool InvokeQueryAppInfo()
		{
			bool rv = false;

			try
			{
				object ar = AppDomain.CurrentDomain.GetData(@"804B4E5E-DD23-412c-8DC6-3ED45E38981D");

				if (ar != null)
				{
					MethodInfo method = ar.GetType().GetMethod("QueryAppInfo", BindingFlags.NonPublic | BindingFlags.Instance);

					if (method != null)
					{
						method.Invoke(ar, new object[] {this});

						//If the invocation succeeds, the application ID will not be null
						if (_GenericClientApplicationId != null)
						{
							rv = true;
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
			return rv;
		}

		/// <summary>
		/// Has no callers here; reached only through reflection from the host object.
		/// </summary>
		private void SetAppId(byte[] appId)
		{
			_GenericClientApplicationId = appId;
		}

		#endregion
	}

	/// <summary>
	/// Provides error detail for exceptions in Generic Client injected data operations.
	/// </summary>
	public sealed class GenericClientInjectedDataException : ApplicationException
	{
		#region constructors
		/// <summary>
		/// Constructs an instance of this class.
		/// </summary>
		/// <param name="errorMessage">Describes the reason for the exception.</param>
		public GenericClientInjectedDataException(string errorMessage)
			:
			base(errorMessage)
		{
		}
		#endregion
	}
}
