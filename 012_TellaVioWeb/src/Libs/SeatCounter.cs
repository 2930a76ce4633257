using TellaVio.Entities.Exceptions;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Messages;
using Microsoft.Extensions.Logging;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TellaVio.Web.Libs
{
    /// <summary>
    /// Seat counter counts the number of seats being used.
    /// Each session for a user using the webui should register it's idToken with this class.
    /// 
    /// Every 180 seconds thereafter that user should update their idtoken with the server so that it remains "current"
    /// (validTo will change to be an extra 300 seconds). If we haven't seen them for 180 then we'll mark them as 
    /// having timed out and won't count the seat.
    /// 
    /// </summary>
    public class SeatCounter
    {
        /// <summary>
        /// Set in the constructor, so static callers reach whichever instance was constructed last.
        /// </summary>
        public static SeatCounter Instance { get; set; }

        
        readonly private IApplicationSettingRepository appSettingsRepo;
        readonly private IDataCache dataCache;
        readonly private ILogger<SeatCounter> logger;

        /// <summary>
        /// mValidTo and mName always share the same keys. Every add and remove touches both, and
        /// numActiveSeats reads mName for each key of mValidTo.
        /// </summary>
        Dictionary<string, DateTimeOffset> mValidTo = new Dictionary<string, DateTimeOffset>(); 
        Dictionary<string, string> mName = new Dictionary<string, string>();

        /// <summary>
        /// Guards both dictionaries and the cached settings. It is public so other code can take
        /// the same lock.
        /// </summary>
        public SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);


        public SeatCounter(IApplicationSettingRepository appSettingsRepo, IDataCache dataCache, ILogger<SeatCounter> logger)
        {
            this.appSettingsRepo = appSettingsRepo;
            this.dataCache = dataCache;
            this.logger = logger;

            // Any application setting change clears the cached seat limit, and the next
            // registration reloads it.
            PubSub.Hub.Default.Subscribe<ApplicationSettingUpdatedMessage>(ApplicationSettingUpdated);
            Instance = this;
        }

        private void ApplicationSettingUpdated(ApplicationSettingUpdatedMessage obj)
        {
            //Clear the cache of how many seats we're allowed to connect to.
            nLicenseSeats = null;
        }



        /// <summary>
        /// Throws TellaVioLicenseException when the limit is reached. In evaluation mode, or when
        /// the token is already known, it returns without registering or counting anything.
        /// </summary>
        public async Task RegisterIdToken(string idToken, DateTimeOffset validTo, string name)
        {

            try
            {
                logger.LogDebug("***********!!!!!!!!!!!!*************RegisterIdToken for " + name);
                await Semaphore.WaitAsync();

                var evaluation = await getEvaluation();
                if (evaluation)
                {
                    //If in evaluation mode we're always allowed to connect.
                    return;
                }


                //Cleanup old ones.
                CleanupOld();

                var tokenExists = TokenExists(idToken);
                if (tokenExists)
                {
                    //The token already exists, let's return the token that already exists.
                    //This seems to only happen some times, strange.
                    return;
                }

                //How many seats we're using from live tokens.
                var seatsActive = numActiveSeats(name);

                //How many seats are we allowed to connect to.
                var maxSeats = await getLicenseSeats();
                // A limit of -1 means unlimited seats.
                if (seatsActive >= maxSeats && maxSeats != -1)
                {
                    // Thrown inside the try block, so the finally block still releases the
                    // semaphore.
                    throw new TellaVioLicenseException($"License Exceeded: Max {maxSeats} users and {seatsActive} user currently logged in");
                }

                //Register that id token.
                mValidTo[idToken] = validTo;
                mName[idToken] = name;
            }
            finally
            {
                Semaphore.Release();
            }
        }



        public async Task UnregisterIdToken(string idToken)
        {
            try
            {

                //Find the idToken in the dictionary and unregister it.
                logger.LogDebug("***********!!!!!!!!!!!!*************Unregistering token");
                await Semaphore.WaitAsync();

                if (TokenExists(idToken))
                {
                    mValidTo.Remove(idToken);
                    mName.Remove(idToken);
                }
            }
            finally
            {
                Semaphore.Release();
            }
        }


        private bool TokenExists(string token)
        {
            return mValidTo.ContainsKey(token);
        }


        /// <summary>
        /// The caller's own sessions count only with more than 180 seconds left. For example, a
        /// same-name token with 150 seconds left is skipped, while another user's token with 1
        /// second left still counts.
        /// </summary>
        private int numActiveSeats(string name)
        {
            var seatsActive = 0;

            foreach (var token in mValidTo.Keys)
            {
                var validTo = mValidTo[token];
                var clientName = mName[token];

                var secondsLeft = (validTo - DateTimeOffset.Now).TotalSeconds;
                logger.LogDebug("***********!!!!!!!!!!!!*************Iterating tokens. SecondsLeft=" + secondsLeft.ToString() + ", record_name=" + clientName);


                if (name.Equals(clientName))
                {
                    //This is an existing user session so we will ignore it if they have not refreshed it in the last 3 minutes.
                    if (secondsLeft > (300 - 120))
                    {
                        seatsActive++;
                    }
                }
                else
                {
                    //Other sessions count for as long as their token is still valid.
                    if (secondsLeft > 0)
                    {
                        seatsActive++;
                    }
                }
            }

            return seatsActive;
        }



        /// <summary>
        /// Removes tokens whose validTo has passed. Keys are copied first because removing entries
        /// while enumerating the dictionary would throw.
        /// </summary>
        private void CleanupOld()
        {
            var keys = mValidTo.Keys.ToList();

            //If it has expired we'll remove it.
            foreach (var key in keys)
            {
                var hoursOld = (mValidTo[key] - DateTimeOffset.Now).TotalMinutes;
                if (hoursOld < 0)
                {
                    mValidTo.Remove(key);
                    mName.Remove(key);
                }
            }
        }




        DateTime lastGetEvaluationQuery = new DateTime();
        bool bGetEvaluation = false;
        /// <summary>
        /// Re-reads the flag at most once every 30 seconds and returns the cached value in between.
        /// The initial DateTime is MinValue, so the first call always queries.
        /// </summary>
        private async Task<bool> getEvaluation()
        {
            if (lastGetEvaluationQuery != null && (DateTime.Now - lastGetEvaluationQuery).TotalSeconds > 30)
            {
                bGetEvaluation = await appSettingsRepo.GetEvaluation();

                lastGetEvaluationQuery = DateTime.Now;
            }

            return bGetEvaluation;
        }


        DateTime lastGetLicenseSeatsQuery = new DateTime();
        int? nLicenseSeats = null;
        /// <summary>
        /// Once loaded, the limit is kept until ApplicationSettingUpdated clears it.
        /// </summary>
        private async Task<int> getLicenseSeats()
        {
            /*
            Cached until the application settings are updated.
             */
            if (nLicenseSeats == null)
            {
                nLicenseSeats = await appSettingsRepo.GetLicenseSeats();
            }

            return nLicenseSeats.Value;
        }



    }
}
