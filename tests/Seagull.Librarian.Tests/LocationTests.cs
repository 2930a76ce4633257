/*
 * Tests FileStrategy copying and moving a settings file inside a temporary folder, and
 * SeagullDirectory.GetParent on a vault path. The copy must leave the source in place for the move
 * that follows, and the move must remove it.
 */
using System;
using System.IO;
using Seagull.Librarian.Core;
using Seagull.Librarian.LocationSetup;
using Xunit;

namespace Seagull.Librarian.Tests
{
    /// <summary>
    /// Moving a setup location: the file strategy's copy and move, and the parent of a vault folder.
    /// </summary>
    public class LocationTests
    {
        [Fact]
        public void FileStrategy_CopyAndMoveToANewFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "location-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // finally removes the temporary folder even when an assertion fails.
            try
            {
                string source = Path.Combine(folder, "a.xml");
                File.WriteAllText(source, "a");
                var strategy = new FileStrategy("Location", "Settings", "xml");

                Assert.True(strategy.Copy(source, null, Path.Combine(folder, "b.xml")));
                Assert.True(strategy.Move(source, null, Path.Combine(folder, "c.xml")));

                Assert.Equal("a", File.ReadAllText(Path.Combine(folder, "b.xml")));
                Assert.Equal("a", File.ReadAllText(Path.Combine(folder, "c.xml")));
                Assert.False(File.Exists(source));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void VaultFolderParent_IsTheEnclosingFolder()
        {
            // GetParent drops the last segment: the root plus "labels/old" gives the root plus
            // "labels", with no trailing slash.
            Assert.Equal(Constants.VaultRootString + "labels", SeagullDirectory.GetParent(Constants.VaultRootString + "labels/old"));
        }
    }
}
