using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Services.SecuritySettings.Client
{
	/// <summary>
	/// wrapper on top of the client's interface handling retries
	/// and all of the caching logic.
	/// </summary>
	internal class SecuritySettingsIntermediate : ISecuritySettings
	{
		private ISecuritySettings _security;
		private DateTime _reconnectTime = new DateTime(0L);

		// don't try to reconnect more often than this many seconds
		readonly int retrySeconds = 10;
		// consider cachedvales stale after this many minutes
		readonly int staleMinutes = 60;
		// cached boolean values, have to have their own storage
		// because there is no good 'empty' value for bool.
		enum CacheEntry
		{
			GetEncryptLabelFormats,
			GetActiveFormatEncryptionKey,
			GetFormatEncryptionKeys,
			AllowLoginOverride,
			IsSecurityEnabled,
			GetLastLibFileStateLastUpdate
		}

		class CachedValue
		{
			public DateTime written;
		}

		class CachedValueT<T> : CachedValue
		{
			public T value;
		}

		private Dictionary<CacheEntry, CachedValue> _cache
			= new Dictionary<CacheEntry, CachedValue>();

		internal SecuritySettingsIntermediate(ISecuritySettings security)
		{
			_security = security;
		}

		/// <summary>
		/// Reads through the service and caches the answer under key. On a declined retry it
		/// returns the cached value if it was written within staleMinutes, otherwise fallbackValue;
		/// a stale entry is removed so the next failure goes straight to fallbackValue.
		/// </summary>
		private T GetValue<T>(Func<ISecuritySettings, T> get,
								  CacheEntry key, T fallbackValue)
		{
			bool forceReconnect = false;		// never, unless set for a retry later in code
			while (true)						// retry forever until we get a hard failure or success
			{
				try
				{
					TryReconnect(forceReconnect);
					T result = get(_security);						// if we got an answer, use it.
					CachedValueT<T> cacheEntry = new CachedValueT<T>();
					cacheEntry.value = result;
					cacheEntry.written = DateTime.Now;
					_cache[key] = cacheEntry;
					return result;
				}
				catch (Exception)									// if we got any failure, announce the error...
				{
					// Dropping the client makes TryReconnect build a fresh one; a forced retry
					// reconnects at once instead of waiting for _reconnectTime.
					_security = null;
					if (AnnounceErrorAndDecideIfShouldRetry(false))
					{												// if the user said try again...
						forceReconnect = true;
						continue;									// ... try again...
					}
					else
					{												// ... otherwise take the failover action...
						// Holds off automatic reconnects for retrySeconds, so later calls during
						// that window skip CreateClient and fail straight into the retry prompt or
						// the fallback.
						_reconnectTime = DateTime.Now.AddSeconds(retrySeconds);
						CachedValue cv;
						if (!_cache.TryGetValue(key, out cv))
						{
							return fallbackValue;					// ... null value.
						}
						else if (cv.written.CompareTo(DateTime.Now.AddMinutes(-staleMinutes)) > 0)
						{
							return ((CachedValueT<T>)cv).value;		// ... cached value
						}
						else
						{										// ... cached value was stale...
							_cache.Remove(key);							// ... remove the cache entry...
							return fallbackValue;					// ... and return a null value.
						}
					}
				}
			}
		}

		/// <summary>
		/// similar to GetValue in the case that the underlying call 
		/// fails, except that this one throws the error, rather than
		/// translating it into a fallback value.  Used for things that
		/// really have to have a proper return.
		/// </summary>
		private T GetValueOrThrow<T>(Func<ISecuritySettings, T> get)
		{
			bool forceReconnect = false;		// never, unless set for a retry later in code
			while (true)						// retry forever until we get a hard failure or success
			{
				try
				{
					TryReconnect(forceReconnect);
					return get(_security);						// if we got an answer, use it.
				}
				catch (Exception e)									// if we got any failure, announce the error...
				{
					_security = null;
					if (AnnounceErrorAndDecideIfShouldRetry(true))
					{												// if the user said try again...
						forceReconnect = true;
						continue;									// ... try again...
					}
					else
					{												// ... otherwise...
						_reconnectTime = DateTime.Now.AddSeconds(retrySeconds);
						throw e;									// ... give 'em the exception...
					}
				}
			}
		}

		/// <summary>
		/// Similar to GetValueOrThrow, but there's no value returned, just a potential 
		/// failure if we can't reach the underlying service.
		/// </summary>
		private void DoAction(Action<ISecuritySettings> action, bool doThrow=false)
		{
			bool forceReconnect = false;		// never, unless set for a retry later in code
			while (true)						// retry forever until we get a hard failure or success
			{
				try
				{
					TryReconnect(forceReconnect);
					action(_security);							// if we got an answer, use it.
					break;
				}
				catch (FaultException fe)						// the service threw an exception...
				{
					// This always throws, so a service-side fault reaches the caller as a plain
					// exception type and never prompts the user to retry.
					ReThrowTranslatedException(fe);				// anti-corruption layer...
					continue;									// ...because we can't reach this code.
				}
				catch (Exception e)									// if the service call itself failed...
				{
					_security = null;
					if (AnnounceErrorAndDecideIfShouldRetry(doThrow))
					{												// if the user said try again...
						forceReconnect = true;
						continue;									// ... try again...
					}
					else
					{												// ... otherwise throw
						_reconnectTime = DateTime.Now.AddSeconds(retrySeconds);
						throw e;
					}
				}
			}
		}

		// translate the promiscuous exception types used in the .NET exceptions into the simple types 
		// accepted as the API version. We don't really throw back a FaultException because 
		// then the client would have to know about those as well. Instead, we parse the exception
		// name passed back into our API from the service.
		private void ReThrowTranslatedException(FaultException e)
		{
			// anti-corruption: clr mapping
			string message = e.Message;
			if (string.IsNullOrWhiteSpace(message))
			{
				throw new Exception("unknown service error");
			}
			string[] pieces = message.Split(':');
			// Everything after the first colon is kept, so "ArgumentException: a:b" gives the
			// message " a:b" with its leading space; text with no colon gives an empty message and
			// falls to the default case.
			string letter = (pieces.Length > 1) ? message.Substring(pieces[0].Length + 1) : "";
			switch (pieces[0])
			{
			case "ArgumentException":
				throw new ArgumentException(letter);
			case "UnauthorizedAccessException":
				throw new UnauthorizedAccessException(letter);
			default:
				throw new Exception(letter);
			}
		}

		/// <summary>
		/// Handlers of the lost-service event set args.retry; if none sets it, the result is false
		/// and the caller takes its no-retry path.
		/// </summary>
		private bool AnnounceErrorAndDecideIfShouldRetry(bool critical)
		{
			SecurityManager.LostServiceEventArgs args = new SecurityManager.LostServiceEventArgs();
			args.critical = critical;
			SecurityManager.TriggerLostServiceEvent(args);
			return args.retry;
		}

		void TryReconnect(bool force)
		{
			if (_security == null)								// if we're actively disconnected...
			{
				// Reconnects only when forced or once _reconnectTime has passed; CreateClient may
				// return null, which leaves the next service call to throw and come back through
				// the retry prompt.
				if (force || _reconnectTime.CompareTo(DateTime.Now) < 0)
				{
					_security = SecuritySettingsClient.CreateClient();
					if (_security != null)
					{
						_reconnectTime = DateTime.Now;
					}
				}
			}
		}

		// used for PerformanceCheck return
		enum PermissionState
		{
			Denied,
			Allowed,
			Sign,
		}

		/// <summary>
		/// Overwrites any older state for each permission, so the latest service answer wins and a
		/// permission named in several lists keeps the state of the last list cached.
		/// </summary>
		private void CachePermissions(List<SecurityPermission> list, Dictionary<SecurityPermission, CachedValueT<PermissionState>> dict, DateTime time, PermissionState state2)
		{
			foreach (var sp in list)
			{
				CachedValueT<PermissionState> state;

				if (!dict.TryGetValue(sp, out state))
				{
					state = new CachedValueT<PermissionState>();
					dict.Add(sp, state);
				}
				state.value = state2;
				state.written = time;
			}
		}

		// permission check results are cached to support fallback security.
		private Dictionary<string, Dictionary<SecurityPermission, CachedValueT<PermissionState>>> _permissionCache
			= new Dictionary<string, Dictionary<SecurityPermission, CachedValueT<PermissionState>>>();


		// ***** from ISecuritySettings...

		public bool CanCommunicateWithService()
		{
			try
			{
				// Calls _security without reconnecting; while disconnected it is null, the call
				// throws, and the catch reports false.
				return _security.CanCommunicateWithService();
			}
			catch
			{
				return false;
			}
		}
		public void SetDatabaseConfiguredState()
		{
			DoAction((security) => security.SetDatabaseConfiguredState());
		}

		public void ClearAllCaches ()
		{
			DoAction((security) => security.ClearAllCaches());
		}

		public bool GetEncryptLabelFormats ()
		{
			return GetValue((security) => security.GetEncryptLabelFormats(), CacheEntry.GetEncryptLabelFormats, false);
		}

		public EncryptionKey GetActiveFormatEncryptionKey ()
		{
			return GetValue((security) => security.GetActiveFormatEncryptionKey(), CacheEntry.GetActiveFormatEncryptionKey, null);
		}

		public ReadOnlyCollection<EncryptionKey> GetFormatEncryptionKeys ()
		{
			return GetValue((security) => security.GetFormatEncryptionKeys(),
				CacheEntry.GetFormatEncryptionKeys, new ReadOnlyCollection<EncryptionKey>(new List<EncryptionKey>()));
		}

		public void RefreshDynamicPermissions (bool force = true)
		{
			DoAction((security) => security.RefreshDynamicPermissions(force));
		}

		public void RefreshEditionInformation()
		{
			DoAction((security) => security.RefreshEditionInformation());
		}

		public bool AllowLoginOverride ()
		{
			return GetValue((security) => security.AllowLoginOverride(), CacheEntry.AllowLoginOverride, false);
		}

		public bool IsSecurityEnabled ()
		{
			return GetValue((security) => security.IsSecurityEnabled(), CacheEntry.IsSecurityEnabled, true);
		}

		public void LogPermissionCheck(string loggedInUser, List<LogEventBunch> events)
		{
			DoAction((security) => security.LogPermissionCheck(loggedInUser, events));
		}

		public SecurityResult PermissionCheck (SecurityQuery query)
		{
			bool forceReconnect = false;
			// Opens a retrySeconds window: after a null result, the loop keeps asking the
			// service until that window closes, and only then uses the cache; a declined retry
			// goes straight to the cache.
			_reconnectTime = DateTime.Now.AddSeconds(retrySeconds);
			do
			{
				try
				{
					TryReconnect(forceReconnect);
					SecurityResult result = _security.PermissionCheck(query);
					if (result != null)
					{
						var time = DateTime.Now;
						Dictionary<SecurityPermission, CachedValueT<PermissionState>> dict;

						if (!_permissionCache.TryGetValue(query.user.name, out dict))
						{
							dict = new Dictionary<SecurityPermission, CachedValueT<PermissionState>>();
							_permissionCache.Add(query.user.name, dict);
						}
						CachePermissions(result.allowed, dict, time, PermissionState.Allowed);
						CachePermissions(result.denied, dict, time, PermissionState.Denied);
						CachePermissions(result.digitalSignature, dict, time, PermissionState.Sign);
						return result;
					}
				}
				catch (Exception)
				{
					_security = null;
					// announce & decide whether to retry...
					if (AnnounceErrorAndDecideIfShouldRetry(false))
					{
						forceReconnect = true;
						// In a do-while, continue jumps to the time condition, so even a
						// user-requested retry ends once the window has passed.
						continue;			// at the end of the do-while loop.
					}
						// ...or provide a cached result...
					break;
				}
			} while (DateTime.Compare(DateTime.Now, _reconnectTime) < 0);
			// Fallback result: override is never offered, and every requested permission comes
			// from the cache, being denied when it has no entry or its entry is stale.
			SecurityResult res = new SecurityResult();
			res.allowed = new List<SecurityPermission>();
			res.denied = new List<SecurityPermission>();
			res.digitalSignature = new List<SecurityPermission>();
			res.fileSecurity = query.fileSecurity;
			res.canOverride = false;
			Dictionary<SecurityPermission, CachedValueT<PermissionState>> dict2;
			if (!_permissionCache.TryGetValue(query.user.name, out dict2))
			{
				// A user with no cached results is denied everything requested.
				res.denied.AddRange(query.requested);
				return res;
			}
			foreach (var sp in query.requested)
			{
				CachedValueT<PermissionState> state;
				if (!dict2.TryGetValue(sp, out state))
				{
					res.denied.Add(sp);
				}
				else if (state.written.CompareTo(DateTime.Now.AddMinutes(-staleMinutes)) <= 0)
				{
					res.denied.Add(sp);
					dict2.Remove(sp);
				}
				else if (state.value == PermissionState.Denied)
				{
					res.denied.Add(sp);
				}
				else if (state.value == PermissionState.Allowed)
				{
					res.allowed.Add(sp);
				}
				else
				{
					res.digitalSignature.Add(sp);
				}
			}
			return res;
		}

		public int GetLastLibFileStateLastUpdate ()
		{
			return GetValue((security) => security.GetLastLibFileStateLastUpdate(), CacheEntry.GetLastLibFileStateLastUpdate, 0);
		}

		public bool SystemDatabaseConfigured ()
		{
			return GetValueOrThrow((security) => security.SystemDatabaseConfigured());
		}

		public bool SystemDatabaseCanConnect (out string errorMessage)
		{
			// The out value is copied into a captured local, because a lambda cannot assign an out
			// parameter directly.
			string localMessage = string.Empty;
			bool ret = GetValueOrThrow((security) => security.SystemDatabaseCanConnect(out localMessage));
			errorMessage = localMessage;
			return ret;
		}
			
		public string GetSecurityXmlDocument ()
		{
			return GetValueOrThrow((security) => security.GetSecurityXmlDocument());
		}

		public void WriteUpdatedSecurityXmlDocument(string oldXml, string xmlString)
		{
			bool doThrow = true;
			DoAction((security) => security.WriteUpdatedSecurityXmlDocument(oldXml, xmlString), doThrow);
		}

		public bool IsLocalSecurityFile (string file)
		{
			return GetValueOrThrow((security) => security.IsLocalSecurityFile(file));
		}

		public SecurityPermissionCollection GetCurrentUserEffectivePermissions ()
		{
			return GetValueOrThrow<SecurityPermissionCollection>((security) => security.GetCurrentUserEffectivePermissions());
		}

		public SecurityPermissionCollection GetAllPermissionsForApplication (SecurityApplication application, bool omitHidden = true, bool includeDynamic = true)
		{
			return GetValueOrThrow((security) => security.GetAllPermissionsForApplication(application, omitHidden, includeDynamic));
		}

		public SecurityPermissionDictionary GetDynamicPermissionTextForApplications ()
		{
			return GetValueOrThrow((security) => security.GetDynamicPermissionTextForApplications());
		}
	}
}
