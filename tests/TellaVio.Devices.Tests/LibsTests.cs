using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TellaVio.Devices.Libs;
using TellaVio.Entities.Libs;
using Xunit;

namespace TellaVio.Devices.Tests
{
    public class LibsTests
    {
        [Fact]
        public void TagRecentlySeen_SuppressesRepeatsPerReaderAntennaUntilTimeout()
        {
            Assert.False(TagUtils.TagRecentlySeen(900, 1, "T1", 1));
            Assert.True(TagUtils.TagRecentlySeen(900, 1, "T1", 1));
            Assert.False(TagUtils.TagRecentlySeen(900, 2, "T1", 1));
            Assert.False(TagUtils.TagRecentlySeen(901, 1, "T1", 1));
            Assert.False(TagUtils.TagRecentlySeen(900, 1, "T1", 0));
            Thread.Sleep(1100);
            Assert.False(TagUtils.TagRecentlySeen(900, 1, "T1", 1));
            Assert.True(TagUtils.TagRecentlySeen(900, 1, "T1", 1));
        }

        [Fact]
        public void DirectionalityProcessor_PublishesMajorityPerReadGroup()
        {
            var processor = new TagDirectionalityProcessor();
            var published = new BlockingCollection<TagObservation>();
            processor.TagObservationEvent += (s, o) => published.Add(o);
            void Read(string tag, int secondsAgo, string direction) =>
                processor.AddTagRead(new TagObservation(tag) { Received = DateTimeOffset.Now.AddSeconds(-secondsAgo), Direction = direction });

            // A: two Out and two In, the closing read counted too: a tie goes to In.
            Read("A", 40, "Out"); Read("A", 39, "Out"); Read("A", 38, "In"); Read("A", 37, "In");
            // B: the closing read counts: two Out against one In, Out wins.
            Read("B", 40, "Out"); Read("B", 39, "In"); Read("B", 38, "Out");
            // C: a gap of more than 15 s from the group's first read starts a new group.
            Read("C", 60, "Out"); Read("C", 58, "Out"); Read("C", 40, "In"); Read("C", 39, "In");
            // D: younger than 30 s, not published yet.
            Read("D", 5, "Out");
            // E: a new group not yet 30 s old stays buffered and is published on a later pass.
            Read("E", 50, "Out"); Read("E", 22, "In");
            processor.Start();
            try
            {
                var got = new List<string>();
                while (got.Count < 6 && published.TryTake(out var o, 8000)) got.Add(o.TagID + ":" + o.Direction);
                Assert.Equal(new[] { "A:In", "B:Out", "C:In", "C:Out", "E:In", "E:Out" }, got.OrderBy(x => x, StringComparer.Ordinal));
                Assert.False(published.TryTake(out _, 500));
            }
            finally
            {
                processor.Stop();
            }
        }
    }
}
