/*
 * Covers shared-memory performance counters, counter data sets, the XScript writer, inventory
 * names and units, channel URLs and a Win32 exception message. The counter test follows a set
 * order: create a group from definitions, open it for writing, then open a reader on the same name
 * while the writer is still open. Guid-based names keep groups and data sets from colliding
 * between runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Maestro;
using Maestro.Library.Networking;
using Maestro.Library.Scripting;
using Seagull.Interop;
using Seagull.Performance;
using Seagull.Performance.CounterDataSets;
using Seagull.Performance.SharedMemoryCounters;
using Xunit;

namespace Seagull.Framework.Tests
{
    public class PerformanceAndMaestroTests
    {
        [Fact]
        public void SharedMemoryCounters_WriterValuesReachReaders()
        {
            string group = "TestGroup" + Guid.NewGuid().ToString("N");
            var defs = new List<PerformanceCounterDefinition>
            {
                new PerformanceCounterDefinition("Jobs", "jobs", PerformanceCounterType.NumberOfItems),
                new PerformanceCounterDefinition("Queued", "queued", PerformanceCounterType.NumberOfItems)
            };
            MemoryPerformanceManager.CreateMemoryPerformanceCounterGroup(group, defs);
            using (var writers = MemoryPerformanceManager.GetMemoryPerformanceCounterGroup(group, defs, false))
            {
                // IncrementBy(5) then Decrement leaves 4, and UpdateValue sets 7. The readers
                // return these as floats.
                writers.GetMemoryPerformanceCounterWriter(defs[0]).IncrementBy(5);
                writers.GetMemoryPerformanceCounterWriter(defs[0]).Decrement();
                writers.GetMemoryPerformanceCounterWriter(defs[1]).UpdateValue(7L);
                // Opened inside the writers' using, so the group is still open while it is read.
                using (var readers = MemoryPerformanceManager.GetReadMemoryPerformanceCounterGroup(group))
                {
                    Assert.Equal(4f, readers.GetMemoryPerformanceCounterReader(defs[0]).NextValue());
                    Assert.Equal(7f, readers.GetMemoryPerformanceCounterReader(defs[1]).NextValue());
                }
            }
        }

        [Fact]
        public void SharedMemoryCounters_UnknownGroupIsRefused()
        {
            var defs = new List<PerformanceCounterDefinition> { new PerformanceCounterDefinition("X") };
            // A group name that was never created must throw PerformanceException.
            Assert.Throws<PerformanceException>(() => MemoryPerformanceManager.GetMemoryPerformanceCounterGroup("NoSuchGroup" + Guid.NewGuid(), defs, false));
        }

        [Fact]
        public void CounterDataSetManager_KeepsOneSetPerName()
        {
            string name = "set" + Guid.NewGuid();
            var set = CounterDataSetManager.CreateNewCounterDataSet(name);
            // Creating a set under a name already in use returns the same instance.
            Assert.Same(set, CounterDataSetManager.CreateNewCounterDataSet(name));
            set.AddRecord(2);
            set.AddRecord(4);
            // Average over records 2 and 4 is (2 + 4) / 2 = 3.
            Assert.Equal(3.0, CounterDataSetManager.GetCounterDataSet(name).Average());
            CounterDataSetManager.RemoveCounterDataSet(name);
            // After removal, looking the name up throws exactly Exception, since Assert.Throws
            // matches the exact type.
            Assert.Throws<Exception>(() => CounterDataSetManager.GetCounterDataSet(name));
        }

        [Fact]
        public void XScript_WritesTheJobScript()
        {
            var script = new XScript();
            // The second argument ends up as the root's version attribute, as the assertion on
            // DocumentElement shows.
            script.BeginScript("XMLScript", "2.0");
            script.WriteStartElement("Command");
            script.WriteAttribute("Name", "Job1");
            script.WriteElement("Print", "Label.btw");
            script.WriteEndElement("Command");
            script.EndScript();

            var doc = new XmlDocument();
            // Script holds UTF-8 bytes. A byte order mark decodes to U+FEFF, which TrimStart
            // removes so LoadXml accepts the text.
            doc.LoadXml(Encoding.UTF8.GetString(script.Script).TrimStart('\uFEFF'));
            Assert.Equal("2.0", doc.DocumentElement.GetAttribute("version"));
            // The XPath checks that Print sits inside the Command whose Name attribute was written
            // before it.
            Assert.Equal("Label.btw", doc.SelectSingleNode("/XMLScript/Command[@Name='Job1']/Print").InnerText);
        }

        [Fact]
        public void InventoryUtility_MapsNamesAndUnits()
        {
            // A predefined type matches in any casing and comes back in its listed form. A name
            // such as "Custom" that is not predefined comes back unchanged.
            Assert.Equal("Print Head", InventoryUtility.GetLocalizedItemType("print head"));
            Assert.Equal("Custom", InventoryUtility.GetLocalizedItemType("Custom"));
            Assert.True(InventoryUtility.IsPredefinedItemType("Memory Card"));
            // Feet to base units and back must give 2 within 6 decimal places. An unknown unit
            // such as Miles converts to 0.
            Assert.Equal(2.0, InventoryUtility.ConvertToTrackingUnits("Feet", InventoryUtility.ConvertToBaseUnits("Feet", 2)), 6);
            Assert.Equal(0, InventoryUtility.ConvertToBaseUnits("Miles", 5));
        }

        [Fact]
        public void InventoryUtility_ShowsRemainingUsage()
        {
            var data = new NetworkDataSet();
            var definition = data.ItemDefinition.AddItemDefinitionRow("Ribbon", "Ribbon", "Media", "PercentageRemaining");
            var association = data.ItemAssociation.AddItemAssociationRow("Ribbon", "P1", "Meters", true);
            association.UsageLevelMaximum = 100000;   // 100 m
            association.UsageLevel = 20000;           // 20 m
            association.UsageLevelAdjustment = 5000;  // +5 m
            // With maximum 100000, level 20000 and adjustment 5000, the expected text is 75%,
            // which fits (100000 − 20000 − 5000) / 100000. It is formatted with N0 and a percent
            // sign.
            Assert.Equal(string.Format("{0:N0}%", 75.0), InventoryUtility.GenerateUsageTrackingText(data, association, definition));

            association.TrackingEnabled = false;
            // With tracking turned off, the text is empty.
            Assert.Equal("", InventoryUtility.GenerateUsageTrackingText(data, association, definition));
        }

        [Fact]
        public void Channel_UsesThePipeLocallyAndTcpElsewhere()
        {
            Assert.StartsWith("ipc://", Channel.GetURL("LOCALHOST"));
            Assert.Equal(string.Format("tcp://127.0.0.1:{0}/{1}", Channel.Port, Channel.Name), Channel.GetURL("127.0.0.1"));
        }

        [Fact]
        public void Win32SupportException_NamesTheFailure()
        {
            Assert.Equal("Access is denied.", new Win32SupportException(1, null).Message);
        }
    }
}
