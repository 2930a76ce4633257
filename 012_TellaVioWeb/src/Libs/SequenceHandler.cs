using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TellaVio.Web.Libs
{
    /// <summary>
    /// Remembers when each tag and sequence-number pair was last seen, so repeats can be dropped.
    /// The dictionary has no locking.
    /// </summary>
    public class SequenceHandler
    {
        private Dictionary<string, DateTime> _activeTagMessageSeen = new Dictionary<string, DateTime>();

        protected Dictionary<string, DateTime> ActiveTagMessageSeen { get => _activeTagMessageSeen; set => _activeTagMessageSeen = value; }
        /// <summary>
        /// True when the same tag and sequence number were seen less than 30 minutes ago. The
        /// timestamp is refreshed either way, so steady repeats stay "seen". A null or -1 sequence
        /// number is never flagged and never recorded.
        /// </summary>
        public bool RecentlySeen(string tagId, int? sequenceNumber)
        {
            /*
            If it's a legacy tag, we don't have a sequencenumber. Just return false
            */
            if (sequenceNumber == null || sequenceNumber == -1)
            {
                return false;
            }

            bool recentlySeen = false;

            var key = tagId + ":" + sequenceNumber;




            //Has this message been seen within the last 30 minutes.
            //When the tellavio client is initially plugged in we may get a LOT of data. We want to be able to let the client get caught
            //up with the latest data without bogging the system down loading crap that might not make any sense.
            //so if this message is the most recent one seen then just return that we have already seen it).
            if (ActiveTagMessageSeen.ContainsKey(key))
            {
                var diff = DateTime.Now.Subtract(ActiveTagMessageSeen[key]);

                if (diff.TotalMinutes < 30)
                {
                    recentlySeen = true;
                }
            }



            // About one call in twenty removes entries older than an hour. This spreads the
            // pruning cost instead of paying it on every call.
            Random random = new Random();
            if (random.NextDouble() < .05)
            {
                List<string> toRemove = new List<string> { };
                //Occasionally weed stale entries (greater then an hour).
                var cutoff = DateTime.Now.AddHours(-1);
                toRemove = ActiveTagMessageSeen.Where(r => r.Value < cutoff).Select(r => r.Key).ToList();

                foreach (var staleKey in toRemove)
                {
                    ActiveTagMessageSeen.Remove(staleKey);
                }

            }
            ActiveTagMessageSeen[key] = DateTime.Now;

            return recentlySeen;

        }
        /*
        
        Movement process utilizes sequence number to suppress duplicates. We need to suppress them for 2 reasons.
        1) VTags have the same sequence number.
        2) IoT systems retransmit after 3 seconds if they don't get a response to their movement which was acknowledged. 
        With our current design we don't store the sequence number properly to eliminate it.
       
       We need to call this function after "RecenlySeen" Otherwise this function will toss the perfect movement we want to save.
        */
        protected bool TagMovementReportSuperceded(string tagId, string sequenceNumber)
        {
            if (sequenceNumber == null || sequenceNumber.Length == 0 || sequenceNumber == "-1")
            {
                //This is a legacy unit. So let's skip all the sequencenumber processing.
                return false;
            }

            // The "MOV:" prefix keeps movement keys apart from RecentlySeen keys in the shared
            // dictionary.
            string key = "MOV:" + tagId + ":" + sequenceNumber;
            bool match = false;


            /*
            Movements sometimes occur out of order because some tags have broken sequencing. 
            For each new tag we get we are going to compare the next 3 sequence numbers and return true if we have already
            seen a message with those values... That will prevent processing sometimes when the "-1" makes it past our earlier filters.
            */
            for (int i = 1; i < 4; i++)
            {
                // Checks the next three sequence numbers. For "FE" these are "FF", "00" and "01".
                var keyiMinus = "MOV:" + tagId + ":" + incremented_sequence_number(sequenceNumber, i);
                if (ActiveTagMessageSeen.ContainsKey(keyiMinus))
                {
                    var timeSinceSeen = DateTime.Now.Subtract(ActiveTagMessageSeen[keyiMinus]);
                    if (timeSinceSeen.TotalMinutes < 30)
                    {
                        match = true;
                    }
                }
            }

            ActiveTagMessageSeen[key] = DateTime.Now;

            return match;
        }

        /// <summary>
        /// Treats the value as an 8-bit hex counter: it adds the increment, wraps once at 256 and
        /// returns two upper-case hex digits. Non-hex input throws FormatException.
        /// </summary>
        protected string incremented_sequence_number(string sequenceNumber, int increment)
        {
            var currentValue = Convert.ToInt32(sequenceNumber, 16);
            var incrementedSequenceNumber = currentValue + increment;
            if (incrementedSequenceNumber >= 256)
            {
                incrementedSequenceNumber -= 256;
            }

            string hexsequence = String.Format("{0:X2}", incrementedSequenceNumber);

            return hexsequence;
        }





    }
}
