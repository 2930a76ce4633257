/*
 * Checks that redo reapplies a major command together with its minor one, that a serialized name
 * counts up after its separator, and that a byte count stops before a character it would split.
 */
using System.Text;
using Seagull.Framework.Undo;
using Seagull.Framework.Utility;
using Xunit;

namespace Seagull.Framework.Tests
{
    public class UndoAndUtilityTests
    {
        [Fact]
        public void UndoRedo_RedoesMinorCommandsWithTheirMajorOne()
        {
            int a = 0, b = 0;
            var undo = new UndoRedoOperation();
            undo.SubmitAndExecute(new UndoableCommand<int>(0, 1, v => a = v));
            undo.SubmitAndExecute(new UndoableCommand<int>(0, 1, v => b = v, isMinor: true));
            undo.Undo();
            // One Redo reapplies both a and b. CanRedo is then false, since nothing is left to
            // redo.
            Assert.True(undo.Redo());
            Assert.Equal(1, a);
            Assert.Equal(1, b);
            Assert.False(undo.CanRedo);
        }

        [Fact]
        public void GetNextSerializedName_CountsUpAfterTheSeparator()
        {
            // The predicate is false only for "Analyte - 1", so the number after " - " moves on to
            // 2.
            string name = StringUtility.GetNextSerializedName("Analyte - 1", n => n != "Analyte - 1", "{0} - {1}");
            Assert.Equal("Analyte - 2", name);
        }

        [Fact]
        public void CountAvailableEncodingBytes_KeepsWholeUtf8Characters()
        {
            // "A€" in UTF-8; the euro sign's three bytes do not fit in the first three.
            byte[] bytes = { 0x41, 0xE2, 0x82, 0xAC };
            Assert.Equal(1, TextEncodingUtility.CountAvailableEncodingBytes(new UTF8Encoding(false), bytes, 3));
        }
    }
}
