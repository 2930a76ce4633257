/*
 * Keeps a process-wide map from host names or addresses to short resolved host names in
 * MemoryCache.Default, and runs a background task that re-resolves entries. GetHostName reads the
 * cache and, on a miss, either resolves at once (sync) or stores the raw input flagged as new. All
 * writes in this class go through SetHostNameCacheValue. Start launches the refresh loop and Stop
 * cancels it. Each entry is a Tuple of mapped name and new flag, stored under a key built from the
 * input plus a fixed marker, with a two-hour sliding expiration.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Caching;

namespace Seagull.Framework.Utility
{
	/// <summary>
	/// Caches host names resolved from host names or addresses and refreshes them in the background.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class DnsHostnameCache
	{
		/// <summary>
		/// The refresh task; it is null while stopped, which is what lets Start run again after
		/// Stop.
		/// </summary>
		private Task _updateCacheTask;
		private CancellationTokenSource _updateCacheTaskCancelTokenSource;
		/// <summary>
		/// Marker appended to every cache key so this class can pick out its own entries in the
		/// shared default cache.
		/// </summary>
		private static string _guid = "{815a6ca1-68af-4c54-9700-28c1537d071c}"; //Lets create a GUID
		/// <summary>
		/// The cache is static, so this instance and the static methods all work on the same
		/// entries.
		/// </summary>
		private static Lazy<DnsHostnameCache> _instance = new Lazy<DnsHostnameCache>(() => { return new DnsHostnameCache(); });
		public static DnsHostnameCache Instance => _instance.Value;

		/// <summary>
		/// One policy with a two-hour sliding expiration, created on first use and shared by all
		/// entries.
		/// </summary>
		private static CacheItemPolicy CachedHostNameSlidingExpiration
		{
			get
			{
				if (_cachedHostNameSlidingExpiration == null)
				{
					_cachedHostNameSlidingExpiration = new CacheItemPolicy() { SlidingExpiration = TimeSpan.FromHours(2) };
				}
				return _cachedHostNameSlidingExpiration;
			}
		}
		private static CacheItemPolicy _cachedHostNameSlidingExpiration = null;
		/// <summary>
		/// True when any entry still carries the new flag, meaning a non-sync GetHostName stored it
		/// and the loop has not resolved it yet.
		/// </summary>
		private static bool HasAnyNewItem
		{
			get
			{
				foreach (var item in MemoryCache.Default)
				{
					if (item.Key.Contains(_guid))
					{
						var cachedHostNameInfo = ConvertToCachedTuple(item.Value);

						if (cachedHostNameInfo != null && cachedHostNameInfo.Item2)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// updateDuration is in milliseconds; a call made while a task already exists does nothing.
		/// </summary>
		public void Start(int updateDuration)
		{
			if (_updateCacheTask == null)
			{
				_updateCacheTaskCancelTokenSource = new CancellationTokenSource();
				CancellationToken updateCacheTaskCancelToken = _updateCacheTaskCancelTokenSource.Token;

				_updateCacheTask = Task.Factory.StartNew(() =>
				{
					Stopwatch sw = Stopwatch.StartNew();
					// Wakes every 10 s; WaitOne returns true once the token is cancelled, which
					// ends the loop. The period is checked only on these ticks, so an
					// updateDuration of 25000 refreshes after about 30 s.
					while (!updateCacheTaskCancelToken.WaitHandle.WaitOne(10000))
					{
						// A pending new entry forces a pass at the next tick without waiting for
						// the full period.
						if (sw.ElapsedMilliseconds >= updateDuration || HasAnyNewItem)
						{
							if (NetworkUtility.HasAnyDnsServer)
							{								
								foreach (var item in MemoryCache.Default)
								{
									if (item.Key.Contains(_guid))
									{
										var cachedHostNameInfo = ConvertToCachedTuple(item.Value);
										var hostNameOrAddress = cachedHostNameInfo.Item1;
										var newItem = cachedHostNameInfo.Item2;

										// Item1 is the stored name, so a non-new entry matches its
										// own key only while that name still equals the original
										// input; entries already mapped to a different name are
										// skipped.
										if (newItem || item.Key == GetHostNameCacheKey(hostNameOrAddress))
										{
											var mappedName = hostNameOrAddress;
											try
											{
												var entry = Dns.GetHostEntry(hostNameOrAddress);
												// Keeps only the first label, so "host1.corp.local"
												// becomes "host1"; on any failure the unresolved
												// name is kept.
												mappedName = entry.HostName.Split('.')[0];
											}
											catch { }
											bool remove = false;
											// Clears the new flag so the entry no longer forces
											// early passes.
											SetHostNameCacheValue(hostNameOrAddress, mappedName, remove);
										}
									}
								}
							}
							// The timer restarts even when no DNS server is found, so the next try
							// waits a full period.
							sw.Restart();
						}
					}
				}, TaskCreationOptions.LongRunning);
			}
		}

		/// <summary>
		/// Waits at most 5 s; the finally block clears the task and token even if the wait throws.
		/// </summary>
		public void Stop()
		{
			if (_updateCacheTask != null)
			{
				try
				{
					_updateCacheTaskCancelTokenSource.Cancel();
					_updateCacheTask.Wait(TimeSpan.FromSeconds(5));
				}
				finally
				{
					_updateCacheTask = null;
					_updateCacheTaskCancelTokenSource.Dispose();
					_updateCacheTaskCancelTokenSource = null;
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public static string GetHostName(string hostNameOrAddress, bool sync)
		{
			if (string.IsNullOrWhiteSpace(hostNameOrAddress))
			{
				return null;
			}

			var cachedHostNameInfo = GetHostNameFromCache(hostNameOrAddress);
			string mappedName = cachedHostNameInfo?.Item1;
			if (string.IsNullOrEmpty(mappedName))
			{
				mappedName = hostNameOrAddress;

				if (sync && NetworkUtility.HasAnyDnsServer)
				{
					try
					{
						var entry = Dns.GetHostEntry(hostNameOrAddress);
						mappedName = entry.HostName.Split('.')[0];
					}
					catch { }
				}

				bool isNew = !sync;
				SetHostNameCacheValue(hostNameOrAddress, mappedName, isNew);
			}
			return mappedName;
		}

		/// <summary>
		/// Writes only when there is no entry yet, when the new flag changes, or when the name
		/// differs from the input ignoring case.
		/// </summary>
		internal static void SetHostNameCacheValue(string hostNameOrAddress, string mappedName, bool newItem)
		{
			if (string.IsNullOrWhiteSpace(hostNameOrAddress) || string.IsNullOrWhiteSpace(mappedName))
			{
				return;
			}

			var cachedHostNameInfo = GetHostNameFromCache(hostNameOrAddress);
			bool isInit = cachedHostNameInfo == null; //No key is found in cache, Initialize
			bool isChanged = isInit == false && cachedHostNameInfo.Item2 != newItem; //Check if cached Value is new or not
			bool isResolvedNameFound = !string.Equals(hostNameOrAddress, mappedName, StringComparison.InvariantCultureIgnoreCase);

			if (isInit || isChanged || isResolvedNameFound)
			{
				MemoryCache.Default.Set(GetHostNameCacheKey(hostNameOrAddress), new Tuple<string, bool>(mappedName, newItem), CachedHostNameSlidingExpiration);
			}
		}

		/// <summary>
		/// Returns null when the key is absent or its value is not the expected tuple.
		/// </summary>
		private static Tuple<string, bool> GetHostNameFromCache(string hostNameOrAddress)
		{
			var cachedKey = GetHostNameCacheKey(hostNameOrAddress);
			foreach (var item in MemoryCache.Default)
			{
				if (item.Key == cachedKey)
				{
					return ConvertToCachedTuple(item.Value);
				}
			}
			return null;
		}

		private static string GetHostNameCacheKey(string hostNameOrAddress)
		{
			return $"{ hostNameOrAddress}_{_guid}";
		}

		private static Tuple<string, bool> ConvertToCachedTuple(object cahcedObj)
		{
			try
			{
				return (Tuple<string, bool>)cahcedObj;
			}
			catch { }
			return null;
		}
	}
}
