/*
 * Lets processes share counter values through named memory-mapped files, one per group, with each
 * counter an 8-byte slot at a fixed offset. Each group's layout, its total size and each counter's
 * offset, is kept in a binary definition file, and a named mutex guards writes to it.
 * CreateMemoryPerformanceCounterGroup must run first to record a layout.
 * GetMemoryPerformanceCounterGroup then opens or creates the map and wraps each requested slot in
 * a writer or reader. GetReadMemoryPerformanceCounterGroup opens an existing map with readers for
 * all its counters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using Seagull.Framework.Logging;

namespace Seagull.Performance.SharedMemoryCounters
{
    public static class MemoryPerformanceManager
    {
        private static Log _log = new Log();

        public static void CreateMemoryPerformanceCounterGroup(string groupName, List<PerformanceCounterDefinition> counterDefinitions)
        {
            if (String.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException("The group name can not be null or empty");
            }

            // The file is read again under the mutex before saving, so a concurrent writer's
            // change is kept.
            Dictionary<string, GroupDefinition> groupDefinitions = GetGroupDefinitionsFromFile(MemoryPeformanceGroupDefinitionFilePath);
            // A group redefined under the same name is removed first, so the Add further down does
            // not throw a duplicate-key exception.
            if (groupDefinitions != null && groupDefinitions.ContainsKey(groupName))
            {
                _log.Trace("CreateMemoryPerformanceCounterGroup -- Group {0} already defined.  Deleting the existing group definition.", groupName);
                groupDefinitions.Remove(groupName);
            }
            // Offsets are assigned in list order, 8 bytes apart: counters A, B, C get 0, 8 and 16
            // and a total size of 24. A repeated counter name throws ArgumentException here before
            // anything is saved, and an empty list gives a group of size 0.
            Dictionary<string, int> counters = new Dictionary<string, int>();
            int totalsize = 0;
            foreach (PerformanceCounterDefinition def in counterDefinitions)
            {
                counters.Add(def.CounterName, totalsize);
                totalsize += 8;
            }
            GroupDefinition groupDef = new GroupDefinition();
            groupDef.TotalSize = totalsize;
            groupDef.CountersList = counters;
            groupDefinitions.Add(groupName, groupDef);

            try
            {
                // The named mutex is visible to other processes, so concurrent group creators
                // serialise their read-modify-write of the definition file; initiallyOwned is
                // false, so ownership comes only from WaitOne.
                using (Mutex lockfile = new Mutex(false, "MemoryPerformanceManager"))
                {
                    _log.Trace("Aquiring definition file mutex.");
                    // A wait that times out after 30 seconds is only logged; the file update below
                    // still runs.
                    if (lockfile.WaitOne(TimeSpan.FromSeconds(30), false) == false)
                    {
                        _log.Error("Could not acquire lock for memory performance binary file.");
                    }

                    groupDefinitions = GetGroupDefinitionsFromFile(MemoryPeformanceGroupDefinitionFilePath);
                    // Remove then Add replaces whatever another process stored under this name in
                    // the freshly read file.
                    groupDefinitions.Remove(groupName);
                    groupDefinitions.Add(groupName, groupDef);
                    SaveGroupdefinitionsToFile(groupDefinitions, MemoryPeformanceGroupDefinitionFilePath);

                    _log.Trace("Releasing definition file mutex.");
                    lockfile.ReleaseMutex();
                }
            }
            catch (Exception e)
            {
                // Failures while locking, reading or writing are logged and swallowed, so the
                // caller gets no exception and the group may be absent from the file.
                _log.Error("Error while attempting to save group definition file to disk. Details {0}", e.Message);
            }
        }

        public static MemoryPerformanceCounterGroup GetReadMemoryPerformanceCounterGroup(string groupName)
        {
            var definitions = GetGroupDefinitionsFromFile(MemoryPeformanceGroupDefinitionFilePath);

            MemoryPerformanceCounterGroup counterGroup = null;
            // An undefined group returns null here rather than throwing.
            if (definitions != null && definitions.ContainsKey(groupName))
            {
                var groupDef = definitions[groupName];
                // The map must already exist, since OpenExisting throws FileNotFoundException when
                // no process has created it.
                var mmf = MemoryMappedFile.OpenExisting(groupName);
                counterGroup = new MemoryPerformanceCounterGroup(groupName, mmf);
                // Wraps every counter listed in the file, not a caller-chosen subset, each in a
                // reader over its own 8-byte view at the stored offset.
                foreach (var counterDef in groupDef.CountersList)
                {
                    int counterOffset = counterDef.Value;
                    var viewer = mmf.CreateViewAccessor(counterOffset, 8);
                    if (viewer != null)
                    {
                        counterGroup.AddCounter(new MemoryPerformanceCounterReader(groupName, counterDef.Key, viewer));
                    }
                }
            }
            return counterGroup;
        }

        public static MemoryPerformanceCounterGroup GetMemoryPerformanceCounterGroup(string groupName, List<PerformanceCounterDefinition> counterDefinitions, bool readOnly)
        {
            var definitions = GetGroupDefinitionsFromFile(MemoryPeformanceGroupDefinitionFilePath);

            MemoryPerformanceCounterGroup counterGroup = null;
            // Unlike the read-only variant, an undefined group throws PerformanceException rather
            // than returning null.
            if (definitions != null && definitions.ContainsKey(groupName))
            {
                var groupDef = definitions[groupName];
                MemoryMappedFile mmf = null;

                if (readOnly)
                {
                    mmf = MemoryMappedFile.OpenExisting(groupName);
                }
                else
                {
                    // A writing process creates the map at the recorded total size if no process
                    // has it open yet; read-only callers use OpenExisting and fail if it does not
                    // exist.
                    mmf = MemoryMappedFile.CreateOrOpen(groupName, groupDef.TotalSize);
                }
                counterGroup = new MemoryPerformanceCounterGroup(groupName, mmf);
                foreach (PerformanceCounterDefinition pd in counterDefinitions)
                {
                    // Requested counters missing from the recorded layout are logged at Info level
                    // and skipped, so the group can hold fewer counters than requested.
                    if (groupDef.CountersList.ContainsKey(pd.CounterName))
                    {
                        int counterOffset = groupDef.CountersList[pd.CounterName];
                        var viewer = mmf.CreateViewAccessor(counterOffset, 8);
                        if (viewer != null)
                        {
                            if (readOnly)
                            {
                                counterGroup.AddCounter(new MemoryPerformanceCounterReader(groupName, pd.CounterName, viewer));
                            }
                            else
                            {
                                MemoryPerformanceCounterWriter counterWriter = null;
                                // Only NumberOfItems gets a plain writer; Average and every other
                                // type, ItemsPerSecond included, get the averaging writer.
                                if (pd.Type == PerformanceCounterType.NumberOfItems)
                                {
                                    counterWriter = new MemoryPerformanceCounterWriter(groupName, pd.CounterName, viewer);
                                }
                                else
                                {
                                    counterWriter = new MemoryAveragePerformanceCounterWriter(groupName, pd.CounterName, viewer);
                                }

                                counterGroup.AddCounter(counterWriter);
                            }
                        }
                    }
                    else
                    {
                        _log.Info("Requested counter {0} hasn't been defined.", pd.CounterName);
                    }

                }
            }
            else
            {
                throw new PerformanceException("Group does not exist.  You must create it before calling this method.");
            }

            return counterGroup;
        }

        #region Helper Methods

        /// <summary>
        /// Resolves to one machine-wide file under the common application data folder, so all
        /// processes read and write the same definitions.
        /// </summary>
        private static string MemoryPeformanceGroupDefinitionFilePath
        {
            get
            {
                var commonAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                string[] path = { commonAppData, "Seagull", "Services", "Data", "memoryPerformanceGroupDefinitions.bin" };
                return Path.Combine(path);
            }
        }

        /// <summary>
        /// Reads the format written by SaveGroupdefinitionsToFile: an Int32 group count, then per
        /// group a length-prefixed name, an Int32 total size and an Int32 counter count, then per
        /// counter a length-prefixed name and an Int32 byte offset. A missing file yields an empty
        /// dictionary; a truncated file throws EndOfStreamException.
        /// </summary>
        private static Dictionary<string, GroupDefinition> GetGroupDefinitionsFromFile(string file)
        {
            Dictionary<string, GroupDefinition> groupDefinitions = new Dictionary<string, GroupDefinition>();
            if (!File.Exists(file))
            {
                _log.Warning("Could not find file to create group definition from.");
                return groupDefinitions;
            }

            using (var fileStream = File.OpenRead(file))
            {
                using (var reader = new BinaryReader(fileStream))
                {
                    int numGroups = reader.ReadInt32();
                    for (int i = 0; i < numGroups; i++)
                    {
                        string groupName = reader.ReadString();
                        int totalCounterGroupSize = reader.ReadInt32();
                        int numberOfCounters = reader.ReadInt32();
                        Dictionary<string, int> counters = new Dictionary<string, int>();
                        for (int j = 0; j < numberOfCounters; j++)
                        {
                            string counterName = reader.ReadString();
                            int byteOffset = reader.ReadInt32();
                            counters.Add(counterName, byteOffset);
                        }
                        groupDefinitions.Add(groupName, new GroupDefinition() { CountersList = counters, TotalSize = totalCounterGroupSize });
                    }
                }
            }

            return groupDefinitions;
        }

        private static void SaveGroupdefinitionsToFile(Dictionary<string, GroupDefinition> groupDefinitions, string file)
        {
            // The directory is created on first save, so File.OpenWrite does not fail when the
            // folder is absent.
            var path = Path.GetDirectoryName(file);
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            _log.Trace("Writing group definition to file {0}", file);
            // File.OpenWrite does not truncate an existing file; bytes left past the new content
            // are never read, because the reader stops after the counts it has read.
            using (var fileStream = File.OpenWrite(file))
            {
                using (var writer = new BinaryWriter(fileStream))
                {
                    writer.Write(groupDefinitions.Count);
                    foreach (var group in groupDefinitions)
                    {
                        writer.Write(group.Key);
                        writer.Write(group.Value.TotalSize);
                        writer.Write(group.Value.CountersList.Count);
                        foreach (var counter in group.Value.CountersList)
                        {
                            writer.Write(counter.Key);
                            writer.Write(counter.Value);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// CountersList maps each counter name to its byte offset within the group's map, and
        /// TotalSize is the map's length in bytes, 8 per counter.
        /// </summary>
        private class GroupDefinition
        {
            public int TotalSize { get; set; }
            public Dictionary<string, int> CountersList { get; set; }
        }

        #endregion


    }
}
