using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Threading;

namespace TellaVio.Devices.Libs
{
    /// <summary>
    /// Buffers reads per tag ID. Every 5 seconds it publishes a direction for each tag whose oldest
    /// buffered read is at least 30 s old.
    /// </summary>
    public class TagDirectionalityProcessor
    {

        public event EventHandler<TagObservation> TagObservationEvent;

        //Direction is determined by counting direction of reads over a time period
        //MIN_TAG_READ_THRESHOLD_SECONDS is how long to wait after the first read, before 
        //directionality is calculated and published to listeners
        private int MIN_TAG_READ_THRESHOLD_SECONDS = 30;

        //TAGGROUPING_THRESHOLD_SECONDS determines, in a rolling fashion, if OUT antenna reads for instance,
        //over a long period that fall outside of the coalescing window and are separated by 15 or more seconds,
        //each cluster will be counted and the dominant direction will be declared. If the time between two directions
        //disrupts the MIN_TAG_READ_THRESHOLD_SECONDS, regardless of the dominance, the current direction is
        //published and the read that occurred over the time gap becomes the read of a new direction
        private int TAGGROUPING_THRESHOLD_SECONDS = 15;

        private int TAG_AGED_TIMEOUT_SECONDS = 360;

        System.Threading.Timer timer;

        private object lockObj = new object();

        Dictionary<string, List<TagObservation>> tagReads = new Dictionary<string, List<TagObservation>>();

        private bool started = false;

        public TagDirectionalityProcessor() {
        }

        public void Start()
        {
            if (started) return;
            started = true;
            // One-shot timer (period -1). DoWork re-arms it in its finally block, so passes never
            // overlap even when one runs longer than 5 s.
            timer = new System.Threading.Timer(DoWork, null, 5000, -1);
        }

        public void Stop()
        {
            started = false;
            if (timer!=null)
            {
                timer.Change(-1, -1);
            }
        }

        private async void DoWork(Object state)
        {
            try
            {
                timer.Change(-1, -1);

                List<TagObservation> directionSignaled = new List<TagObservation>();

                lock (lockObj)
                {
                    List<string> deleteKeys = new List<string>();

                    foreach (string tagKey in tagReads.Keys)
                    {

                        List<TagObservation> observations = tagReads[tagKey];
                       
                        if (observations.Count==0)
                        {
                            continue;
                        }

                        TagObservation observation = observations[0];

                        // Any direction other than exactly "Out" counts as In.
                        int outCount = observation.Direction == "Out" ? 1 : 0;
                        int inCount = observation.Direction != "Out" ? 1 : 0;
                        double ageSeconds = (DateTimeOffset.Now - observation.Received).TotalSeconds;
                        // A tag whose first read is younger than the threshold is left untouched
                        // until a later pass.
                        if (ageSeconds >= MIN_TAG_READ_THRESHOLD_SECONDS)
                        {
                            //publish

                            int i = 1;
                            for (; i < observations.Count; i++)
                            {
                                TagObservation current = observations[i];

                                ageSeconds = (System.DateTimeOffset.Now - current.Received).TotalSeconds;
                                // The gap is measured from the group's first read, not the
                                // previous read, so one group spans at most 15 s.
                                double gapSeconds = (current.Received - observation.Received).TotalSeconds;

                                // Example with reads at 0, 5, 20 and 22 s: the read at 20 s is
                                // more than 15 s after 0, so the 0–5 group is published and 20
                                // starts a new group.
                                if (gapSeconds > TAGGROUPING_THRESHOLD_SECONDS)
                                {
                                 
                                    string direction = (outCount > inCount) ? "Out" : "In";
                                    observation.Direction = direction;

                                    directionSignaled.Add(observation);

                                    // A new group that is not yet 30 s old stops the walk for this
                                    // pass.
                                    if (ageSeconds < MIN_TAG_READ_THRESHOLD_SECONDS) { i--; break; }
                                       

                                    observation = current;
                                    outCount = observation.Direction == "Out" ? 1 : 0;
                                    inCount = observation.Direction != "Out" ? 1 : 0;
                                }
                                else
                                {
                                    if (current.Direction == "Out") outCount++;
                                    else inCount++;
                                }

                                // The last buffered read ends the walk and the current group is
                                // published. That read has already been counted in, or has started, the current group.
                                if (i == observations.Count - 1) 
                                {
                                    // Ties go to In: for example, 2 Out and 2 In reads publish In.
                                    string direction = (outCount > inCount) ? "Out" : "In";
                                    observation.Direction = direction;
                                    directionSignaled.Add(observation);
                                    break;
                                }

                               
                            }

                           
                            // With a single read the loop never runs and i stays 1. Resetting it
                            // to 0 publishes that read with its own direction and removes just
                            // that entry.
                            if (observations.Count == 1) i = 0;

                            if (observations.Count == 1)
                            {
                                directionSignaled.Add(observation);
                            }

                            // Removes every read up to and including index i. Reads after i stay
                            // buffered for later passes.
                            for (int y = i; y >= 0; y--)
                            {
                                observations.RemoveAt(y);
                            }

                            if (observations.Count == 0)
                            {
                                deleteKeys.Add(tagKey);
                            }
                        }
                    }

                    // Emptied tags are removed only after the loop, because the key collection
                    // cannot change while it is being enumerated.
                    foreach (string k in deleteKeys)
                    {
                        tagReads.Remove(k);
                    }
                }

                // Handlers run outside lockObj, so a handler may call AddTagRead without
                // deadlocking. Each published object is the buffered instance with its Direction
                // overwritten.
                foreach (TagObservation observation in directionSignaled)
                {
                    TagObservationEvent?.Invoke(this, observation);
                }

            }
            catch (Exception)
            {
                //catch all because are still want to ensure we clear
                //all reads
                tagReads.Clear();
            }
            finally
            {
                timer.Change(5000, -1);
            }
        }

        /// <summary>
        /// Reads are appended in call order, and DoWork treats the first entry as the oldest.
        /// </summary>
        public void AddTagRead(TagObservation tagObservation)
        {
            lock (lockObj)
            {
                if (!tagReads.ContainsKey(tagObservation.TagID))
                {
                    tagReads.Add(tagObservation.TagID, new List<TagObservation>());
                }

                tagReads[tagObservation.TagID].Add(tagObservation);
            }
        }
    }
}
