/*
 * Exercises many framework pieces, one per test: log level filtering through a configured target,
 * XML and JSON round trips, typed dictionary serialization, undo and redo, a size-bounded cache,
 * the TemplateThread worker loop, encrypted strings and the Rijndael helpers, serial naming,
 * JavaScript error messages, array coercion and string comparison. Each test builds its own
 * objects. Only the logging test touches shared configuration, and it removes its target again
 * when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Seagull.Framework.Collections;
using Seagull.Framework.Encryption;
using Seagull.Framework.JavaScriptEngine;
using Seagull.Framework.Logging;
using Seagull.Framework.Logging.Targets;
using Seagull.Framework.Serialization;
using Seagull.Framework.Threading;
using Seagull.Framework.Undo;
using Seagull.Framework.Utility;
using Xunit;

// Resources with images load through System.Resources.Extensions, which Mono does not load safely from parallel tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seagull.Framework.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void Log_ReachesTarget_AtOrAboveItsLevel()
        {
            // LowestLogLevel Warning should let the Warning call through and drop the Info call.
            // The test turns off asynchronous delivery and still calls Flush before asserting.
            var target = new LoggerMethodLogTarget { Name = "test-method", LowestLogLevel = LogLevel.Warning, Asynchronous = false };
            var messages = new List<string>();
            // Each event's field values are joined with "|" so the assertions can search for the
            // formatted text, such as "loud 2" built from "loud {0}" and 2.
            target.LogEvent += (s, e) => messages.Add(string.Join("|", e.Fields.Values));
            var config = new LoggerConfiguration { Targets = { target } };
            config.Initialize();
            try
            {
                var log = new Log();
                log.Info("quiet {0}", 1);
                log.Warning("loud {0}", 2);
                config.Flush();
                Assert.Contains(messages, m => m.Contains("loud 2"));
                Assert.DoesNotContain(messages, m => m.Contains("quiet"));
            }
            finally
            {
                // Runs even when an assertion fails, so the target named above does not stay in
                // the configuration for later tests.
                config.RemoveTarget("test-method");
            }
        }

        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void Serializer_RoundTripsXmlAndJson()
        {
            var item = new Item { Name = "label", Count = 3 };
            // Only Count is checked for the XML pair and only Name for the JSON pair.
            Assert.Equal(3, Serializer.FromString<Item>(Serializer.ToString(item)).Count);
            Assert.Equal("label", JsonSerializer.FromString<Item>(JsonSerializer.ToString(item)).Name);

            // A dictionary needs its own check, since XmlSerializer does not handle IDictionary
            // types. The value for "b" must come back as 2.
            var dictionary = new SerializableDictionary<string, int> { { "a", 1 }, { "b", 2 } };
            var back = Serializer.FromString<SerializableDictionary<string, int>>(Serializer.ToString(dictionary));
            Assert.Equal(2, back["b"]);
        }

        [Fact]
        public void DynamicConcurrentDictionary_WritesTypedValues_AndReportsUnknownTypes()
        {
            var variables = new DynamicConcurrentDictionary("Variable");
            variables.Add("Name", "text");
            variables.Add("Copies", 4);
            // The dictionary holds a string and an int, and both must keep their types across the
            // XML round trip. Assert.Equal on objects would fail if Copies came back as the string
            // "4".
            var xml = Serializer.ToString(variables);
            var back = Serializer.FromString<DynamicConcurrentDictionary>(xml);
            Assert.Equal("text", back["Name"]);
            Assert.Equal(4, back["Copies"]);

            // Putting a type name that cannot be resolved into the XML must not throw. The entry
            // is expected back as a string that mentions that name.
            var unknown = Serializer.FromString<DynamicConcurrentDictionary>(xml.Replace("System.Int32", "No.Such.Type"));
            Assert.Contains("No.Such.Type", unknown["Copies"] as string);
        }

        [Fact]
        public void UndoRedo_RevertsAndReappliesNamedChanges()
        {
            int copies = 1;
            var undo = new NamedUndoRedoOperation();
            // Records a change from 1 to 5 named "Copies" and runs the setter at once, so copies
            // becomes 5.
            undo.SubmitAndExecute("Copies", copies, 5, v => copies = v);
            undo.SubmitAndExecute("Unchanged", copies, 5, v => copies = v);   // equal values: not recorded
            Assert.Equal(5, copies);
            Assert.Equal("Copies", undo.CurrentUndoCommandName);

            Assert.True(undo.Undo());
            Assert.Equal(1, copies);
            Assert.Equal("Copies", undo.CurrentRedoCommandName);
            // Only one command was recorded, so a second Undo has nothing left and returns false.
            Assert.False(undo.Undo());
            Assert.True(undo.Redo());
            Assert.Equal(5, copies);
        }

        [Fact]
        public void UndoRedo_UndoesMinorCommandsWithTheNextOne()
        {
            int a = 0, b = 0;
            var undo = new UndoRedoOperation();
            // The minor command is expected to be undone together with the command before it, so
            // one Undo resets both a and b to 0.
            undo.SubmitAndExecute(new UndoableCommand<int>(0, 1, v => a = v));
            undo.SubmitAndExecute(new UndoableCommand<int>(0, 1, v => b = v, isMinor: true));
            undo.Undo();
            Assert.Equal(0, a);
            Assert.Equal(0, b);
        }

        [Fact]
        public void Cache_DropsTheLeastRecentlyUsedItem()
        {
            // Capacity 2. Reading "a" makes "b" the least recently used entry, so setting "c"
            // evicts "b" and keeps "a".
            var cache = new Cache<string, int>(2);
            cache.Set("a", 1);
            cache.Set("b", 2);
            cache.Get("a");
            cache.Set("c", 3);
            Assert.Equal(1, cache.Get("a"));
            Assert.Null(cache.Get("b"));
        }

        /// <summary>
        /// Counts Execute calls and returns false on the third. Shutdown signals Done so a test can
        /// wait for the thread to finish.
        /// </summary>
        private class Worker : IThreadWorker
        {
            public int Runs;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public bool NeedsReset { get { return false; } }
            public bool Initialize(TemplateThread t) { return true; }
            public bool Execute(TemplateThread t) { return ++Runs < 3; }
            public void Reset(TemplateThread t) { }
            public void Shutdown(TemplateThread t) { Done.Set(); }
            public void OnException(Exception ex) { }
        }

        [Fact]
        public void TemplateThread_RunsWorkerUntilItStops()
        {
            var worker = new Worker();
            // With no wait handles added, the loop is expected to call Execute until it returns
            // false. Runs 1 and 2 return true and run 3 returns false, so Runs ends at 3.
            var thread = new TemplateThread { Worker = worker, SyncroTimeout = TimeSpan.FromMilliseconds(10) };
            Assert.True(thread.Start());
            Assert.True(worker.Done.WaitOne(TimeSpan.FromSeconds(10)));
            Assert.Equal(3, worker.Runs);
        }

        [Fact]
        public void TemplateThread_ShutdownHandleEndsTheLoop()
        {
            var worker = new Worker();
            // The handle starts out signalled and is added with true. The thread is expected to
            // see it before the first Execute and shut down with Runs still 0.
            var shutdown = new ManualResetEvent(true);
            var thread = new TemplateThread { Worker = worker, SyncroTimeout = TimeSpan.FromSeconds(5) };
            thread.AddWaitHandle(shutdown, true);
            thread.Start();
            Assert.True(worker.Done.WaitOne(TimeSpan.FromSeconds(10)));
            Assert.Equal(0, worker.Runs);
        }

        [Fact]
        public void EncryptedString_WritesCipherText_AndReadsItBack()
        {
            var secret = new EncryptedString { Value = "p@ssw0rd" };
            // The plain text must not appear in the XML. The root written as Password is renamed
            // to the type's name before reading back with FromString, which takes no root name.
            string xml = Serializer.ToString(secret, "Password");
            Assert.DoesNotContain("p@ssw0rd", xml);
            var back = Serializer.FromString<EncryptedString>(xml.Replace("Password", "EncryptedString"));
            // Two separately built instances with the same text are expected to be equal.
            Assert.True(back.Equals(new EncryptedString { Value = "p@ssw0rd" }));
        }

        [Fact]
        public void Rijndael_RoundTripsAndRejectsMissingKey()
        {
            // A 32-byte key and a 16-byte IV, filled with 1 to 32 and 1 to 16 in turn.
            byte[] key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            byte[] iv = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            string cipher = Rijndael.Base64EncryptString("Server=db", Encoding.Unicode, key, iv);
            Assert.NotEqual("Server=db", cipher);
            Assert.Equal("Server=db", Rijndael.Base64DecryptString(cipher, Encoding.Unicode, key, iv));
            // A null key must throw ArgumentNullException rather than encrypt.
            Assert.Throws<ArgumentNullException>(() => Rijndael.Base64EncryptString("x", Encoding.Unicode, null, iv));
        }

        [Fact]
        public void SerialNamer_ReusesFreedNumbers()
        {
            // Numbers are handed out in order, reserved names are skipped, and freed names are
            // reused. 1 is taken and 2 reserved, so the next is 3; once 1 is freed, it comes out
            // again.
            var namer = new SerialNamer("Printer", "{0}{1}", 1, 4);
            Assert.Equal("Printer1", namer.NextName());
            namer.ReserveName("Printer2");
            Assert.Equal("Printer3", namer.NextName());
            namer.FreeName("Printer1");
            Assert.Equal("Printer1", namer.NextName());
            Assert.Equal("Printer-1", namer.NextName());
        }

        [Fact]
        public void JavaScriptException_TellsTheExpression()
        {
            // Both messages must carry the script expression, and the second one also the inner
            // exception's message.
            var missing = new JavaScriptException(JavaScriptException.ErrorCode.ScriptMissingReturnValue, "var x = 1");
            var failed = new JavaScriptException(JavaScriptException.ErrorCode.ScriptExecutionFailed, "f()", new Exception("f is not defined"));
            Assert.Contains("var x = 1", missing.Message);
            Assert.Contains("f()", failed.Message);
            Assert.Contains("f is not defined", failed.Message);
        }

        [Fact]
        public void CoerceToValidVariableValue_WrapsANestedArrayAsItIsNow()
        {
            // The first result is discarded. Changing inner afterwards and coercing again must
            // show 2, so the nested wrapper reflects the array as it is at the second call.
            var inner = new object[] { 1 };
            VariableValueUtility.CoerceToValidVariableValue(new object[] { inner });
            inner[0] = 2;
            var outer = (SparseObjectArray)VariableValueUtility.CoerceToValidVariableValue(new object[] { inner });
            Assert.Equal(2, ((SparseObjectArray)outer[0])[0]);
        }

        [Fact]
        public void StringValueComparer_ComparesNumbersAsNumbers()
        {
            // "9" against "10" compares as numbers (9 < 10); as text, "9" would sort after "10".
            // The two-argument form is true for identical strings, and NotEqual between "" and
            // "abc" is expected to be false.
            Assert.True(StringValueComparer.Compare("9", "10", ComparisonType.Less));
            Assert.True(StringValueComparer.Compare("abc", "abc"));
            Assert.False(StringValueComparer.Compare("", "abc", ComparisonType.NotEqual));
        }
    }
}
